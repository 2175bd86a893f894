/*
 * Nested helper types for the web viewer control: delegate signatures for its events, a mouse-mode
 * enum, a native-window hook and a mouse listener for measuring. FirefoxWindow subclasses a native
 * window so that its repaint, resize and two custom deferred-initialisation messages reach the
 * owning control and its _evFirefoxListener. MeasuringMouseListener takes render-control mouse
 * events and drives the control's _svcMeasuring service: left clicks add segments, right clicks
 * stop, and moves update the live measure. Both types reach private members of the enclosing
 * control directly, so they depend on its fields being set up.
 */
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using log4net;
using Microsoft.Xna.Framework;
using Shared;
using Shared.Classes;
using Shared.ProxyClient.XML;
using Shared.UI.Forms;
using SlimMath;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MelnoNo.WebViewer.UI.General;
using MelnoNo.WebViewer.UI.Tools;
using WebViewer;
using Shared.UpdateClient;
using Shared.FeedbackClient;
using ProjNet;
using CityViewer.XML;

namespace MelnoNo.WebViewer {
	public partial class WebViewerControl : UserControl, IWebViewerNETEvents, IObjectSafety, IWebViewerAccess, IBrowserProxy, ICityViewerControl, IWin32Window {
		[ComVisible(false)]
		public delegate void SimpleVoidDelegate();

		[ComVisible(false)]
		public delegate void SimpleMeasureDelegate(int iId);

		[ComVisible(false)]
		public delegate void CameraModifiedEventHandler(double dX, double dY, double dZ, float fAngle);

		[ComVisible(false)]
		public delegate bool LegalNoticeEventHandler(string strLegalNotice);

		[ComVisible(false)]
		public delegate void ObjectSelectedEventHandler(string strId);

		[ComVisible(false)]
		public delegate void ObjectPropertiesEventHandler(string strProperties);

		[ComVisible(false)]
		public delegate void AllowBrowserScrollEventHandler(int bAllowBrowserScroll);

		/// <summary>
		/// Read once at type initialisation from RuntimePolicyHelper and exposed so callers can
		/// check whether the legacy runtime policy could be applied.
		/// </summary>
		public static readonly bool LegacyV2RuntimeEnabledSuccessfully = RuntimePolicyHelper.LegacyV2RuntimeEnabledSuccessfully;
		private static readonly object _instanceLock = new object();
		
		protected enum MouseMode {
			None = 0,
			Moving = 1,
			Rotating = 2,
			RiseFall = 3
		}

		/// <summary>
		/// Only acts on four message kinds; every other message passes unchanged to the default
		/// window procedure.
		/// </summary>
		protected class FirefoxWindow : NativeWindow {
			private readonly WebViewerControl _ctrlWebViewer;

			private const int WM_SIZE = 0x0005;
			private const int WM_PAINT = 0x000F;
			private const int WM_SIGNAL_DEFERRED_INIT_COMPLETE = 33769;
			private const int WM_SIGNAL_DEFERRED_INIT_FAILED = 33770;

			internal FirefoxWindow(WebViewerControl ctrlWebViewer) {
				_ctrlWebViewer = ctrlWebViewer;
			}

			protected override void WndProc(ref Message m) {
				try {
					switch (m.Msg) {
						case WM_PAINT: {
							_ctrlWebViewer.Refresh();
						}
							break;
						case WM_SIZE: {
							// Any modification of the parent window will also modify the Size-Property of our dummy EM_Gecko_Container_Control.
							Native.Rect clientRect = new Native.Rect();
							// Reads the client area of the window that got the message, so the
							// control takes the inner size without borders, not the size packed
							// into the message parameters.
							Native.GetClientRect(m.HWnd, ref clientRect);

							_ctrlWebViewer.Size = new Size(clientRect.Width, clientRect.Height);
						}
							break;
						// Both deferred-init outcomes first report success or failure, then pass 1
						// to re-enable scrolling, so scrolling is restored either way.
						case WM_SIGNAL_DEFERRED_INIT_COMPLETE: {
							_ctrlWebViewer._evFirefoxListener.InitializationCompleteEvent();

							// Restore browser scrollbar navigation
							_ctrlWebViewer._evFirefoxListener.AllowBrowserScrollEvent(1);
						}
							break;
						case WM_SIGNAL_DEFERRED_INIT_FAILED: {
							_ctrlWebViewer._evFirefoxListener.InitializationFailedEvent();

							// Restore browser scrollbar navigation
							_ctrlWebViewer._evFirefoxListener.AllowBrowserScrollEvent(1);
						}
							break;
					}
				} catch (Exception ex) {
					// Errors are logged and swallowed so that base.WndProc below still runs for
					// the message; the debugger break only happens when one is attached.
					if (Debugger.IsAttached)
						Debugger.Break();

					LogManager.GetLogger(typeof(ScreenshotForm)).Error(ex.Message, ex);
				}

				// Pass every message on to the default WndProc functionality
				base.WndProc(ref m);
			}
		}

		private class MeasuringMouseListener : IToolMouseListener {
			private readonly WebViewerControl _parent;

			public MeasuringMouseListener(WebViewerControl parent) {
				_parent = parent;
			}

			public void OnRenderControlMouseDown(MouseEventArgs args, out bool bCancelEvent) {
				bCancelEvent = false;

				// With Shift held, bCancelEvent stays false and the press goes on to the other
				// handlers, such as normal navigation.
				if ((Control.ModifierKeys & Keys.Shift) != 0)
					return;

				// Set before the service checks, so a press without Shift is consumed even when no
				// measuring service exists or it is inactive.
				bCancelEvent = true;

				try {
					if (_parent._svcMeasuring == null) return;
					// Left adds a segment at the click's pixel position and right stops the
					// measurement, both only while measuring is active; other buttons are consumed
					// with no effect.
					switch (args.Button) {
						case MouseButtons.Left:
							if (_parent._svcMeasuring.Active) {
								_parent._svcMeasuring.AddSegment(args.X, args.Y, false, false);
							}
							break;
						case MouseButtons.Right:
							if (_parent._svcMeasuring.Active) {
								_parent._svcMeasuring.Stop();
							}
							break;
					}
				} catch (Exception ex) {
					LogManager.GetLogger(GetType()).Error(ex.Message, ex);
					TemplateMessageBox.ShowDialog(_parent, Properties.Resources.strError, ex, true);
				}
			}

			public void OnRenderControlMouseMove(MouseEventArgs args, out bool bCancelEvent) {
				bCancelEvent = false;

				try {
					if ((Control.ModifierKeys & Keys.Shift) != 0)
						return;

					// A move is consumed only while measuring is active, and each one re-renders
					// so the updated measurement shows at once.
					if (_parent._svcMeasuring != null && _parent._svcMeasuring.Active) {
						bCancelEvent = true;
						_parent._svcMeasuring.UpdateMeasure(args.X, args.Y, false, false);
						_parent.Runtime.Render();
					}
				} catch (Exception ex) {
					LogManager.GetLogger(GetType()).Error(ex.Message, ex);
					TemplateMessageBox.ShowDialog(_parent, Properties.Resources.strError, ex, true);
				}
			}

			/// <summary>
			/// The remaining events are never cancelled, so they always reach the other listeners.
			/// </summary>
			public void OnRenderControlMouseMoveIntermittent(MouseEventArgs args, out bool bCancelEvent) {
				bCancelEvent = false;
			}

			public void OnRenderControlMouseUp(MouseEventArgs args, bool bMouseMovedAfterDown, out bool bCancelEvent) {
				bCancelEvent = false;
			}

			public void OnRenderControlMouseWheel(MouseEventArgs args, out bool bCancelEvent) {
				bCancelEvent = false;
			}

			public void OnRenderControlMouseDoubleClick(MouseEventArgs args, out bool bCancelEvent) {
				bCancelEvent = false;
			}

			/// <summary>
			/// Stops any running measurement when the listener is removed, so it is not left active
			/// without input.
			/// </summary>
			public void OnMouseListenerUnregistered() {
				try {
					if (_parent._svcMeasuring != null) {
						_parent._svcMeasuring.Stop();
					}
				} catch (Exception ex) {
					LogManager.GetLogger(GetType()).Error(ex.Message, ex);
					TemplateMessageBox.ShowDialog(_parent, Properties.Resources.strError, ex, true);
				}
			}
		}
	}
}
