/*
 * Tracks whether frames have drawn anything lately, across calls made in the order BeginRender,
 * any SetHasRenderedSomething calls, then EndRender. After two quiet frames in a row, EndRender
 * opens a two-second window. The public flag drops to false only if nothing renders before that
 * window has passed.
 */
namespace MelnoNo.BasicRuntime.CCF {
	using System;

	internal class RecentlyRenderedSomething {
		public bool HasRecentlyRenderedSomething { get; private set; }
		public bool BeginRenderCalled { get; private set; }

		private bool _lastHasRecentlyRenderedSomething;
		private bool _lastHasRecentlyRenderedSomethingTemp;
		private DateTime? _timeCheckRecentlyRenderedTime;

		const int checkIntervalSeconds = 2;

		public RecentlyRenderedSomething() {
			// Starting true means the object reports activity until a full quiet window has
			// elapsed.
			this.HasRecentlyRenderedSomething = true;
		}

		public void BeginRender() {
			this.BeginRenderCalled = true;

			// Keeps the previous frame's result so that EndRender can require two quiet frames in
			// a row.
			this._lastHasRecentlyRenderedSomethingTemp = this._lastHasRecentlyRenderedSomething;

			// While a window is pending the flag is not reset, so any render inside the window
			// keeps it true.
			if (!this._timeCheckRecentlyRenderedTime.HasValue) {
				this._lastHasRecentlyRenderedSomething = false;
			}
		}

		public void SetHasRenderedSomething() {
			this.HasRecentlyRenderedSomething = this._lastHasRecentlyRenderedSomething = true;
		}

		public void EndRender() {
			if (this._timeCheckRecentlyRenderedTime != null) {
				// Checked at the first EndRender after the deadline. A render anywhere in the
				// window prevents the drop.
				if (DateTime.Now > this._timeCheckRecentlyRenderedTime) {
					if (!this._lastHasRecentlyRenderedSomething) {
						this.HasRecentlyRenderedSomething = false;
					}
					this._timeCheckRecentlyRenderedTime = null;
				}
			} else if (!this._lastHasRecentlyRenderedSomethingTemp && !this._lastHasRecentlyRenderedSomething && this.HasRecentlyRenderedSomething) {
				this._timeCheckRecentlyRenderedTime = DateTime.Now + new TimeSpan(0, 0, 0, checkIntervalSeconds);
			}

			this.BeginRenderCalled = false;
		}
	}
}
