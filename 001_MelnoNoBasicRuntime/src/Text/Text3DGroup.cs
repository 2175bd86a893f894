/*
 * Caches labels by text, so each distinct string builds its vertex buffer once and later requests
 * get clones that share it. Create and the disposal handler both lock the dictionary. A label's
 * Disposed event removes it from its set, and an emptied set drops its key so the next Create
 * builds afresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;
using Point = Microsoft.Xna.Framework.Point;

namespace MelnoNo.BasicRuntime.Text
{
	public class Text3DGroup : IDisposable
	{
		internal Dictionary<string, HashSet<Text3D>> _dicTexts;
		private TextRenderingManager _textRenderingManager;

		public string GroupName { get; private set; }
		internal VertexBuffer vb;


		public Text3DGroup(TextRenderingManager textRenderingManager, string groupName)
		{
			this._dicTexts = new Dictionary<string, HashSet<Text3D>>();
			this._textRenderingManager = textRenderingManager;
			this.GroupName = groupName;
		}

		public Text3D Create(string text, GraphicsDevice device, Dictionary<string, float[]> coords, bool renderIn3D)
		{
			HashSet<Text3D> hash;
			lock (_dicTexts)
			{
				if (!_dicTexts.TryGetValue(text, out hash))
				{
					hash = new HashSet<Text3D>();
					var created = new Text3D(this, text, device, coords, renderIn3D);
					created.Disposed += OnText3DOnDisposed;
					hash.Add(created);
					_dicTexts.Add(text, hash);
					return created;
				}
				else
				{
					Text3D clone = null;
					// Only the first label the HashSet yields is tried. A clone copies that
					// label's geometry, so device and coords are used only when cloning fails.
					foreach (var t in hash)
					{
						try
						{
							clone = new Text3D(t, renderIn3D);
						}
						catch (ObjectDisposedException)
						{
							// Its last owner has just freed the shared buffer, so it is built anew.
							clone = new Text3D(this, text, device, coords, renderIn3D);
						}
						clone.Disposed += OnText3DOnDisposed;
						break;
					}
					// Reached only when the key exists but its set is empty.
					if (clone == null)
					{
						if (Debugger.IsAttached)
						{
							Debugger.Break();
						}
						return null;
					}
					hash.Add(clone);
					return clone;
				}
			}
		}
		private void OnText3DOnDisposed(object sender, EventArgs eventArgs)
		{
			var text = (Text3D)sender;
			if (_dicTexts != null)
			{
				lock (_dicTexts)
				{
					if (_dicTexts.TryGetValue(text.Text, out var hash))
					{
						hash.Remove(text);
						if (hash.Count == 0)
							_dicTexts.Remove(text.Text);
					}
				}
				// After the group is disposed, _dicTexts is null, so this handler does nothing and
				// stays subscribed.
				text.Disposed -= OnText3DOnDisposed;
			}
		}

		public void Dispose()
		{
			if (_dicTexts != null)
			{
				// Clearing forgets the labels without disposing them, so each keeps its buffer
				// share.
				_dicTexts.Clear();
				Disposed?.Invoke(this, EventArgs.Empty);
				_dicTexts = null;
			}
		}

		internal event EventHandler Disposed;
	}
}
