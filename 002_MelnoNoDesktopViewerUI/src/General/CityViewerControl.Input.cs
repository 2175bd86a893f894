/*
 * Turns runtime callbacks and input on the render control into dialogs, tool notifications and
 * camera actions. Load failures and runtime errors are first moved onto the UI thread. Load
 * failures become message boxes, and runtime errors go to the last-chance handler. Key and mouse
 * events go first to the single active tool listener, then to the permanent listeners in
 * registration order, and the first one that reports handled ends the dispatch. Only when no
 * listener handles an event does the control run its own navigation. That navigation uses shared
 * state: the pressed-key list, the mouse mode, the panning start point, the moved-after-down flag
 * and the last move arguments. StartInput and StopInput bracket camera movement, and the input
 * timer drives each step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopRuntime;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.WebViewer;
using MelnoNo.WebViewer.UI.Popups;
using MelnoNo.WebViewer.UI.Tools;
using CityViewer.XML.Settings;
using Shared.Classes;
using Shared.FeedbackClient;
using Shared.UI.Forms;
using Shared.UpdateClient;
using MelnoNo.BasicRuntime.Exceptions;
using Shared.Auth.Exceptions;
using System.Net;
using static MelnoNo.BasicRuntime.Exceptions.StreamingException;
using System.Xml;
using log4net;
using System.Diagnostics;
using System.Drawing;
using Microsoft.Xna.Framework;
using Shared.Log;

namespace MelnoNo.DesktopViewer.UI.General
{
	/// <summary>
	/// Fenster für den Renderkanal.
	/// </summary>
	public partial class CityViewerControl : UserControl, ICityViewerControl
	{
		#region methods

		#region Event handler

		/// <summary>
		/// value1 is a string that is removed from the MRU list and shown in some messages, and
		/// value2 is the exception. If the call arrives off the UI thread, the method re-posts
		/// itself with BeginInvoke and returns at once. A null exception still raises
		/// ModelLoadingFailed but shows no dialog.
		/// </summary>
		private void OnModelLoadingFailed(object sender, EventArgs<Pair<string, Exception>> eventArgs)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler<EventArgs<Pair<string, Exception>>>(OnModelLoadingFailed), sender, eventArgs);
				return;
			}

			try
			{
				// The flag is cleared and the progress control hidden before UpdateUi, so that
				// call runs with loading already marked as finished.
				_bGettingModelInformation = false;

				_ctrlProgress.Visible = false;
				UpdateUi();

				// A null value1 means there is no MRU entry to remove or save.
				if (eventArgs.Value.value1 != null)
				{
					ViewerSettings.GetDefaultInstance().ModelMruList.Remove(eventArgs.Value.value1);
					ViewerSettings.GetDefaultInstance().Save();
				}

				// Subscribers receive only the exception; the string in value1 is not passed on.
				if (ModelLoadingFailed != null)
				{
					ModelLoadingFailed(this, new EventArgs<Exception>(eventArgs.Value.value2));
				}

				var ex = eventArgs.Value.value2;
				if (ex != null)
				{
                    LogManager.GetLogger(GetType()).Info(ex.Message, ex);

                    var strTitle = Resources.strLoadingFailedTitle;
					var strMessage = Resources.strLoadingFailedMessage;

					// The type checks run in order and the first match picks the dialog, so moving
					// a branch can change which message a given exception gets.
					if (ex is NotAuthenticException)
                        TemplateMessageBox.ShowDialog(this, Resources.strLoadingFailedTitle,
                            Resources.strModelNotAuthenticated, Resources.icoBrokenCertificate);
                    else if (ex is ModelExpiredException)
                        TemplateMessageBox.ShowDialog(this, Resources.strLoadingFailedTitle, ex.Message,
                            Resources.icoAlarmclock);
                    else if (ex is ServiceException)
                    {
                        // This overload receives the exception object itself together with false,
                        // not a text built here.
                        TemplateMessageBox.ShowDialog(this, Resources.strLoadingFailedTitle, eventArgs.Value.value2, false);
                    }
                    else if (ex is ModelVersionException)
                    {
                        TemplateMessageBox.ShowDialog(this, Resources.strLoadingFailedTitle,
                            String.Format(Resources.strUnsupportedModelVersion,
                                   ((ModelVersionException)ex).FoundVersion, ((ModelVersionException)ex).ExpectedVersion),
                            SystemIcons.Error);
                    }
                    else if (ex is WebException)
					{
                        // The text is the generic message, a blank line, the exception text, a
                        // blank line, then value1. A null value1 concatenates as empty, and
                        // TrimEnd then drops the trailing newlines it leaves.
                        TemplateMessageBox.ShowDialog(this, strTitle, (strMessage + Environment.NewLine + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + eventArgs.Value.value1).TrimEnd(), SystemIcons.Error);
                    }
                    else if (ex is StreamingException streamingEx)
                    {
                        // For a network error that has an inner exception, the inner message is
                        // shown. In every other case the exception's own message is shown, with
                        // each "\n" replaced by Environment.NewLine.
                        if (streamingEx.Status == ErrorStatus.NetworkError && streamingEx.InnerException != null)
                            TemplateMessageBox.ShowDialog(this, Resources.strLoadingFailedTitle, Resources.strLoadingFailedMessage + Environment.NewLine + Environment.NewLine + streamingEx.InnerException.Message, SystemIcons.Error);
                        else
                            TemplateMessageBox.ShowDialog(this, Resources.strLoadingFailedTitle, Resources.strLoadingFailedMessage + Environment.NewLine + Environment.NewLine + eventArgs.Value.value2.Message.Replace("\n", Environment.NewLine) + Environment.NewLine, SystemIcons.Error);
                    }
					else if (ex is XmlException)
					{
                        TemplateMessageBox.ShowDialog(this, strTitle, ex.Message, SystemIcons.Error);
                    }
					else if (!(ex is ThreadAbortException)) TemplateMessageBox.ShowDialog(this, strTitle, strMessage + Environment.NewLine + Environment.NewLine + eventArgs.Value.value2.Message + Environment.NewLine + eventArgs.Value.value2.StackTrace, ex, true);
				}
			}
			catch (Exception ex)
			{
				// Errors raised while reporting the failure break into an attached debugger and
				// are then logged, never rethrown, so the event source is not disturbed.
				if (Debugger.IsAttached)
					Debugger.Break();

                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Marshals onto the UI thread and then hands value1 and value2 to
		/// LastChanceExceptionHandler with false as the third argument.
		/// </summary>
		private void OnRuntimeErrorOccurred(object sender, EventArgs<Pair<string, Exception>> eventArgs)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new EventHandler<EventArgs<Pair<string, Exception>>>(OnRuntimeErrorOccurred), sender, eventArgs);
				return;
			}

			LastChanceExceptionHandler.ProcessException(eventArgs.Value.value1, eventArgs.Value.value2, false);
		}

		/// <summary>
		/// Stub für Allgemeine Anmeldung
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnPasswordRequest(object sender, ServiceAccessArgs e)
		{
			if (InvokeRequired)
			{
				// Unlike the other handlers this one uses Invoke, not BeginInvoke. The raising
				// thread therefore blocks until the modal UserPasswordForm, which receives e, has
				// closed.
				Invoke(new EventHandler<ServiceAccessArgs>(OnPasswordRequest), sender, e);
				return;
			}

			new UserPasswordForm(e).ShowDialog(this);
		}

		/// <summary>
		/// Handles failed proxy login
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnProxyAuthenticationFailed(object sender, System.EventArgs e)
		{
			if (InvokeRequired)
			{
				// The lambda captures sender and e, so the same call runs again on the UI thread
				// with the original arguments.
				BeginInvoke(new MethodInvoker(() => OnProxyAuthenticationFailed(sender, e)));
				return;
			}

			// Unregister event handler (called before new handler gets added)
			_runtime.ProxyAuthenticationFailed -= OnProxyAuthenticationFailed;

			// Because the handler has just been detached, later failures show no dialog until the
			// handler is subscribed again.
			TemplateMessageBox.ShowDialog(this, Resources.strProxyAuthFailedTitle, Resources.strProxyAuthFailedText, SystemIcons.Error);
		}

		/// <summary>
		/// Handles proxy authentication requests by showing asking user to check settings
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnProxyAuthenticationRequired(object sender, System.EventArgs e)
		{
			// Same marshalling pattern as the failure handler; after detaching, the information
			// dialog is shown once per subscription.
			if (InvokeRequired)
			{
				BeginInvoke(new MethodInvoker(() => OnProxyAuthenticationRequired(sender, e)));
				return;
			}

			// Unregister event handler (called before new handler gets added)
			_runtime.ProxyAuthenticationRequired -= OnProxyAuthenticationRequired;

			TemplateMessageBox.ShowDialog(this, Resources.strProxyAuthRequiredTitle, Resources.strProxyAuthRequiredText, SystemIcons.Information);
		}

		/// <summary>
		/// Registriert ein neues Tool als dauerhaften Listener für Mausereignisse.
		/// </summary>
		/// <param name="listener"></param>
		public void RegisterPermanentToolListener(IToolMouseListener listener)
		{
			// Duplicates are ignored. The list order is the order in which permanent listeners are
			// asked, after the active listener.
			if (!_listPermanentToolMouseListeners.Contains(listener))
				_listPermanentToolMouseListeners.Add(listener);
		}

		/// <summary>
		/// Entfernt ein dauerhaftes Tool als Mausereignislistener.
		/// </summary>
		/// <param name="listener"></param>
		public void UnregisterPermanentToolListener(IToolMouseListener listener)
		{
			// OnMouseListenerUnregistered is called only for a listener that was in the list;
			// unknown listeners are a no-op.
			if (_listPermanentToolMouseListeners.Contains(listener))
			{
				_listPermanentToolMouseListeners.Remove(listener);
				listener.OnMouseListenerUnregistered();
			}
		}

		/// <summary>
		/// Registriert ein neues Tool als Listener für Mausereignisse.
		/// </summary>
		/// <param name="listener"></param>
		/// <param name="cursor"></param>
		public void RegisterToolListener(IToolMouseListener listener, Cursor cursor)
		{
			// Only one active mouse tool exists. Replacing it notifies the previous tool, while
			// registering the same tool again sends no notification and only updates the cursor.
			if (_tmlMouseListener != null && _tmlMouseListener != listener)
				_tmlMouseListener.OnMouseListenerUnregistered();
			_tmlMouseListener = listener;

			_wndRender.RenderTarget.Cursor = cursor;
		}

		/// <summary>
		/// Entfernt ein Tool als Mausereignislistener.
		/// </summary>
		/// <param name="listener"></param>
		public void UnregisterToolListener(IToolMouseListener listener)
		{
			// A listener that is not the active one is ignored. Clearing the active one notifies
			// it and restores the default cursor that RegisterToolListener had replaced.
			if (_tmlMouseListener == listener)
			{
				_tmlMouseListener = null;
				listener.OnMouseListenerUnregistered();
				_wndRender.RenderTarget.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Registriert ein neues Tool als dauerhaften Listener für Tastaturereignisse.
		/// </summary>
		/// <param name="listener"></param>
		public void RegisterPermanentToolListener(IToolKeyboardListener listener)
		{
			// Keyboard counterpart of the mouse list; duplicates are ignored and order decides
			// dispatch.
			if (!_listPermanentToolKeyboardListeners.Contains(listener))
				_listPermanentToolKeyboardListeners.Add(listener);
		}

		/// <summary>
		/// Entfernt ein dauerhaftes Tool als Tastaturereignislistener.
		/// </summary>
		/// <param name="listener"></param>
		public void UnregisterPermanentToolListener(IToolKeyboardListener listener)
		{
			// The unregister notification goes only to listeners that were actually in the list.
			if (_listPermanentToolKeyboardListeners.Contains(listener))
			{
				_listPermanentToolKeyboardListeners.Remove(listener);
				listener.OnKeyboardListenerUnregistered();
			}
		}

		/// <summary>
		/// Registriert ein neues Tool als Listener für Tastaturereignisse.
		/// </summary>
		/// <param name="listener"></param>
		public void RegisterToolListener(IToolKeyboardListener listener)
		{
			// Same single-active rule as for mouse tools, but no cursor is changed here.
			if (_tmlKeyboardListener != null && _tmlKeyboardListener != listener)
				_tmlKeyboardListener.OnKeyboardListenerUnregistered();
			_tmlKeyboardListener = listener;
		}

		/// <summary>
		/// Entfernt ein Tool als Tastaturereignislistener.
		/// </summary>
		/// <param name="listener"></param>
		public void UnregisterToolListener(IToolKeyboardListener listener)
		{
			// Only the current keyboard tool is cleared and notified; any other argument changes
			// nothing.
			if (_tmlKeyboardListener == listener)
			{
				_tmlKeyboardListener = null;
				listener.OnKeyboardListenerUnregistered();
			}
		}

		/// <summary>
		/// Thread-sichere Methode für Render-Control-Invoke.
		/// </summary>
		/// <param name="del"></param>
		/// <param name="o"></param>
		public void BeginControlInvoke(Delegate del, object o)
		{
			// With o typed as object, BeginInvoke receives one argument. For example, an object[]
			// passed here arrives as a single array argument.
			BeginInvoke(del, o);
		}

		/// <summary>
		/// Thread-sichere Methode für Control-Invoke.
		/// </summary>
		/// <param name="del"></param>
		/// <param name="o"></param>
		public void BeginControlInvoke(Delegate del, object[] o)
		{
			// Here the array itself is the argument list, so { a, b } calls del with two
			// arguments.
			BeginInvoke(del, o);
		}

		/// <summary>
		/// The active keyboard tool is asked first, then each permanent keyboard tool. Returning
		/// true on the first handled key stops WinForms from processing it further. A throwing
		/// listener is logged at debug level and the next listener still gets the key.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (_tmlKeyboardListener != null)
			{
				try
				{
					_tmlKeyboardListener.OnRenderControlProcessCmdKey(ref msg, keyData, out var bHandled);
					if (bHandled) return true;
				}
				catch (Exception ex)
				{
                    LogManager.GetLogger(GetType()).Debug("ProcessCmdKey: "+_tmlKeyboardListener, ex);
                }
            }

			foreach (var tml in _listPermanentToolKeyboardListeners)
				try
				{
					tml.OnRenderControlProcessCmdKey(ref msg, keyData, out var bHandled);
					if (bHandled) return true;
				}
				catch (Exception ex)
				{
                    LogManager.GetLogger(GetType()).Debug("ProcessCmdKey: "+tml, ex);
                }
            return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Dispatch order matches ProcessCmdKey, and a handled key skips the built-in navigation
		/// below.
		/// </summary>
		private void OnRenderControlKeyDown(object sender, KeyEventArgs e)
		{
			if (_tmlKeyboardListener != null)
			{
				try
				{
					_tmlKeyboardListener.OnRenderControlKeyDown(e, out var bHandled);
					if (bHandled) return;
				}
				catch (Exception ex)
				{
                    LogManager.GetLogger(GetType()).Debug("OnRenderControlKeyDown: "+_tmlKeyboardListener, ex);
                }
            }

			foreach (var tml in _listPermanentToolKeyboardListeners)
				try
				{
					tml.OnRenderControlKeyDown(e, out var bHandled);
					if (bHandled) return;
				}
				catch (Exception ex)
				{
                    LogManager.GetLogger(GetType()).Debug("OnRenderControlKeyDown: "+tml, ex);
                }
            // Only navigation keys in _listValidKeys count, and only with a model loaded. The
            // pressed-list check means auto-repeated KeyDown for a held key adds nothing.
            // StartInput runs only when the camera is not already moving, so a second key joins
            // the ongoing movement.
            if (_listValidKeys.Contains(e.KeyCode) && _runtime.IsModelLoaded && !_listPressedKeys.Contains(e.KeyCode))
			{
				_listPressedKeys.Add(e.KeyCode);
				if (!_runtime.IsMoving) StartInput();
				_bContiuousKeyPress = true;
			}

		}

		private void OnRenderControlKeyUp(object sender, KeyEventArgs e)
		{
			// Unlike KeyDown, key-up returns before any listener sees the event when no model is
			// loaded.
			if (!_runtime.IsModelLoaded) return;


			if (_tmlKeyboardListener != null)
			{
				try
				{
					_tmlKeyboardListener.OnRenderControlKeyUp(e, out var bHandled);
					if (bHandled) return;
				}
				catch(Exception ex)
				{
                    LogManager.GetLogger(GetType()).Debug("OnRenderControlKeyUp: "+_tmlKeyboardListener, ex);
                }
			}


			foreach (var tml in _listPermanentToolKeyboardListeners)
				try
				{
					tml.OnRenderControlKeyUp(e, out var bHandled);
					if (bHandled) return;
				}
				catch(Exception ex)
				{
                    LogManager.GetLogger(GetType()).Debug("OnRenderControlKeyUp: "+tml, ex);
                }

            try
			{
				// Removing a key that was never added is harmless. Movement ends only when the
				// last held navigation key is released, for example when W is released while A is
				// still held, nothing stops.
				_listPressedKeys.Remove(e.KeyCode);
				if (_listPressedKeys.Count == 0)
				{
					if (_wndRender.AddressInfo.Visible)
						_wndRender.AddressInfo.ForceUpdate(_runtime.Camera);
					// With a zero interval, one input step is run directly through OnInputTimer,
					// which ignores its null arguments.
					if (_timerInput.Interval == 0)
						OnInputTimer(null, null);

					//camera movement
					if (_runtime.IsMoving && _mouseMode == MouseMode.None)
						StopInput();

					// Clearing the flag lets the next mouse-up stop movement again, and the next
					// key movement starts from a speed of 0.
					_bContiuousKeyPress = false;
					_fCurrentButtonMoveSpeed = 0;
				}
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached)
					Debugger.Break();

                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Mouse wheel events on the render Control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRenderControlMouseWheel(object sender, MouseEventArgs e)
		{
			// The wheel is ignored entirely when no model is loaded.
			if (!_runtime.IsModelLoaded) return;

			try
			{
				if (_tmlMouseListener != null)
				{
					try
					{
						_tmlMouseListener.OnRenderControlMouseWheel(e, out var bHandled);
						if (bHandled) return;
					}
					catch (Exception ex)
					{
                        LogManager.GetLogger(GetType()).Debug("OnRenderControlMouseWheel: "+_tmlMouseListener, ex);
                    }
                }

				foreach (var tml in _listPermanentToolMouseListeners)
					try
					{
						tml.OnRenderControlMouseWheel(e, out var bHandled);
						if (bHandled) return;
					}
					catch (Exception ex)
					{
                        LogManager.GetLogger(GetType()).Debug("OnRenderControlMouseWheel: "+tml, ex);
                    }


                // The zoom amount is the wheel delta times MouseWheelFactor, so a notch of 120
                // gives 120 * MouseWheelFactor. The setting decides whether the zoom targets the
                // cursor position e.X, e.Y. The frame is rendered at once and the address info is
                // only flagged for its next update.
                _runtime.Camera.Zoom(e.Delta * MouseWheelFactor,
					ViewerSettings.GetInstance().ZoomToCoordinateOnMouseWheel, e.X, e.Y);
				_runtime.Render();
				if (_wndRender.AddressInfo.Visible)
					_wndRender.AddressInfo.ForceNextUpdate(_runtime.Camera);
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached)
					Debugger.Break();

                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Double-Click events on the render Control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRenderControlMouseDoubleClick(object sender, EventArgs e)
		{
			if (!_runtime.IsModelLoaded) return;

			try
			{
				if (_tmlMouseListener != null)
				{
					try
					{
						// EventArgs carries no position, so listeners receive the arguments saved
						// at the last mouse-down. The control has no default double-click action
						// of its own.
						_tmlMouseListener.OnRenderControlMouseDoubleClick(_argsLastMouseDown, out var bHandled);
						if (bHandled) return;
					}
					catch (Exception ex)
					{
                        LogManager.GetLogger(GetType()).Debug("OnRenderControlMouseDoubleClick: "+_tmlMouseListener, ex);
                    }
                }

				foreach (var tml in _listPermanentToolMouseListeners)
					try
					{
						tml.OnRenderControlMouseDoubleClick(_argsLastMouseDown, out var bHandled);
						if (bHandled) return;
					}
					catch (Exception ex)
					{
                        LogManager.GetLogger(GetType()).Debug("OnRenderControlMouseDoubleClick: "+tml, ex);
                    }
            }
			catch (Exception ex)
			{
				if (Debugger.IsAttached)
					Debugger.Break();

                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Mouse-Down-Events auf dem Render Control.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRenderControlMouseDown(object sender, MouseEventArgs e)
		{
			// The arguments are saved before the model check, so a later double-click always sees
			// the most recent press.
			_argsLastMouseDown = e;
			if (!_runtime.IsModelLoaded) return;

			try
			{
				// The runtime's render handle takes keyboard focus and mouse capture.
				// Native.ReleaseCapture in OnRenderControlMouseUp is the matching release.
				Native.SetFocus(_runtime.RenderControlHandle);
				Native.SetCapture(_runtime.RenderControlHandle);

				if (_tmlMouseListener != null)
				{
					try
					{
						_tmlMouseListener.OnRenderControlMouseDown(e, out var bHandled);
						if (bHandled) return;
					}
					catch (Exception ex)
					{
                        LogManager.GetLogger(GetType()).Debug("OnRenderControlMouseDown: "+_tmlMouseListener, ex);
                    }
                }

				foreach (var tml in _listPermanentToolMouseListeners)
					try
					{
						tml.OnRenderControlMouseDown(e, out var bHandled);
						if (bHandled) return;
					}
					catch (Exception ex)
					{
                        LogManager.GetLogger(GetType()).Debug("OnRenderControlMouseDown: "+tml, ex);
                    }

                // While a drag mode is active, a further button press keeps the existing panning
                // start point.
                if (_mouseMode != MouseMode.None) return;

				// The press position is the reference for the drag threshold in
				// OnRenderControlMouseMove, and the moved flag tells mouse-up listeners whether
				// this was a click or a drag.
				_ptPanningStart.X = e.X;
				_ptPanningStart.Y = e.Y;

				_bMouseMovedAfterDown = false;
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached)
					Debugger.Break();

                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Mouse-Up-Events auf dem Render Control.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRenderControlMouseUp(object sender, MouseEventArgs e)
		{
			if (!_runtime.IsModelLoaded) return;

			try
			{
				// Capture is released and camera movement stopped before the listeners run, so
				// both happen even when a listener handles the release.
				Native.ReleaseCapture();

				// Movement is not stopped while navigation keys are held, so key-driven movement
				// continues after a mouse click.
				if (!_bContiuousKeyPress)
					if (_runtime.IsMoving)
						StopInput();

				if (_tmlMouseListener != null)
				{
					try
					{
						_tmlMouseListener.OnRenderControlMouseUp(e, _bMouseMovedAfterDown, out var bHandled);
						if (bHandled) return;
					}
					catch (Exception ex)
					{
						LogManager.GetLogger(GetType()).Debug("OnRenderControlMouseUp: "+_tmlMouseListener, ex);
					}
				}

				foreach (var tml in _listPermanentToolMouseListeners)
					try
					{
						var bHandled = false;
						tml.OnRenderControlMouseUp(e, _bMouseMovedAfterDown, out bHandled);
						if (bHandled) return;
					}
					catch (Exception ex)
					{
                        LogManager.GetLogger(GetType()).Debug("OnRenderControlMouseUp: "+tml, ex);
                    }

				// do not delete
				if (_wndRender.AddressInfo.Visible && _mouseMode == MouseMode.Moving)
					_wndRender.AddressInfo.ForceUpdate(_runtime.Camera);

				// X = -1 marks that no panning start is recorded; Y is left as it was.
				_ptPanningStart.X = -1;

				RenderControl.Cursor = Cursors.Default;

				// Resetting the mode ends rotating, moving or rise/fall until a new drag passes
				// the threshold.
				_mouseMode = MouseMode.None;
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached)
					Debugger.Break();

                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Mouse-Move-Events auf dem Render-Control.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRenderControlMouseMove(object sender, MouseEventArgs e)
		{
			if (!_runtime.IsModelLoaded) return;


			try
			{
				// Here the permanent listeners are skipped only if the active listener handled the
				// move, and listener exceptions are discarded without logging.
				var bHandled = false;

				if (_tmlMouseListener != null)
				{
					try
					{
						_tmlMouseListener.OnRenderControlMouseMove(e, out bHandled);
					}
					catch (Exception)
					{
					}
				}

				if (!bHandled)
					foreach (var tml in _listPermanentToolMouseListeners)
						try
						{
							tml.OnRenderControlMouseMove(e, out bHandled);
							if (bHandled) break;
						}
						catch (Exception)
						{
						}


				// A handled move stops camera input and returns, which skips drag detection and
				// hover tracking for this event.
				if (bHandled)
				{
					StopInput();
					return;
				}

				// A drag starts once the squared distance from the press point exceeds 40, about
				// 6.3 pixels. From (100,100), a move to (106,102) gives 36+4=40 and does not start
				// a drag, while (107,100) gives 49 and does. Left rotates, right moves and middle
				// raises or lowers; any other button starts input with the mode left at None.
				if (e.Button != MouseButtons.None && _mouseMode == MouseMode.None)
					if ((_ptPanningStart.X - e.X) * (_ptPanningStart.X - e.X) +
						(_ptPanningStart.Y - e.Y) * (_ptPanningStart.Y - e.Y) > 40)
					{
						_fCurrentButtonMoveSpeed = 0;
						_bMouseMovedAfterDown = true;

						switch (e.Button)
						{
							case MouseButtons.Left:
								RenderControl.Cursor = Cursors.NoMove2D;
								_mouseMode = MouseMode.Rotating;
								break;
							case MouseButtons.Right:
								RenderControl.Cursor = Cursors.SizeAll;
								_mouseMode = MouseMode.Moving;
								break;
							case MouseButtons.Middle:
								RenderControl.Cursor = Cursors.SizeNESW;
								_mouseMode = MouseMode.RiseFall;
								break;
						}

						if (!_runtime.IsMoving) StartInput();

						// The start point moves to the current position, so _ptPanningStart now
						// holds where the drag actually began.
						_ptPanningStart = e.Location;
					}

				// The hover timer is stopped on every move and restarted only for a buttonless
				// move to a new position while the camera is still.
				_timerHover.Stop();
				if (e.Button == MouseButtons.None && _lastMoveArgs != null && !_runtime.IsMoving)
				{
					if (_lastMoveArgs.X != e.X || _lastMoveArgs.Y != e.Y)
						_timerHover.Start();

					// If the previous move lies beyond the system hover size from the last
					// intermittent position, the intermittent handler runs at once. For example,
					// with a width of 4, (10,10) to (15,10) triggers it. _lastMoveArgs is set to e
					// first so the handler sees the current point.
					if (_lastMoveArgsHover != null)
						if (Math.Abs(_lastMoveArgsHover.X - _lastMoveArgs.X) > SystemInformation.MouseHoverSize.Width ||
							Math.Abs(_lastMoveArgsHover.Y - _lastMoveArgs.Y) > SystemInformation.MouseHoverSize.Height)
						{
							_lastMoveArgs = e;
							OnRenderControlMouseMoveIntermittent(this, e);
						}
				}

				_lastMoveArgs = e;
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached)
					Debugger.Break();

                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Mouse-Move-Ereignis in unregelmäßigen Abständen bei geringfügiger Mausbewegung.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnRenderControlMouseMoveIntermittent(object sender, EventArgs eventArgs)
		{
			// The timer is stopped first so one resting period produces one call.
			_timerHover.Stop();

			if (!_runtime.IsModelLoaded) return;
			if (_lastMoveArgs == null) return;

			var bHandled = false;
			// Recording the position here gives OnRenderControlMouseMove the reference point for
			// its hover-size distance check.
			_lastMoveArgsHover = _lastMoveArgs;

			try
			{
				if (_tmlMouseListener != null)
				{
					try
					{
						_tmlMouseListener.OnRenderControlMouseMoveIntermittent(_lastMoveArgs, out bHandled);
						if (bHandled) return;
					}
					catch (Exception ex)
					{
                        LogManager.GetLogger(GetType()).Debug("OnRenderControlMouseMoveIntermittent: "+_tmlMouseListener, ex);
                    }
                }

				foreach (var tml in _listPermanentToolMouseListeners)
					try
					{
						tml.OnRenderControlMouseMoveIntermittent(_lastMoveArgs, out bHandled);
						if (bHandled) return;
					}
					catch (Exception ex)
					{
                        LogManager.GetLogger(GetType()).Debug("OnRenderControlMouseMoveIntermittent: "+tml, ex);
                    }
            }
			catch (Exception ex)
			{
				if (Debugger.IsAttached)
					Debugger.Break();

                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
			}

			// A handled result returns inside the try and keeps the tool's cursor. Otherwise the
			// default cursor is restored.
			if (!bHandled) RenderControl.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Input-Ereignis nach regelmäßigem Timerintervall.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnInputTimer(object sender, EventArgs e)
		{
			// The arguments are ignored, which is why OnRenderControlKeyUp can call this with two
			// nulls.
			OnProcessInput();
		}

		#endregion

		#endregion
	}
}
