/*
 * Drives camera navigation from held keys and mouse drags, opens docked tool windows and dialogs
 * on the UI thread, applies the results of closing settings, model and project dialogs, and saves
 * settings when the control is disposed. StartInput and StopInput bracket each movement:
 * StartInput resets the timing sums and may start _timerInput, and StopInput can turn the averaged
 * tick length into a new InputTimerInterval. Each OnProcessInput call scales its speeds by the
 * real time since the previous call. It adds up movement from pressed keys and the drag offset,
 * then passes the totals to Camera.Modify and renders. The public Show*Tool methods marshal to the
 * UI thread and hand their form to ShowDockWindow. Each form-closed handler unsubscribes itself
 * before pushing the dialog's values into the runtime or the UI.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.DesktopRuntime;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.DesktopViewer.UI.Tools;
using MelnoNo.DesktopViewer.UI.Tools.AddressSearch;
using MelnoNo.DesktopViewer.UI.Tools.Favorites;
using MelnoNo.DesktopViewer.UI.Tools.Map;
using MelnoNo.DesktopViewer.UI.Tools.ObjectProperties;
using MelnoNo.DesktopViewer.UI.Tools.ObjectSearch;
using MelnoNo.DesktopViewer.UI.Tools.Overlays;
using MelnoNo.DesktopViewer.UI.Tools.PoIs;
using MelnoNo.DesktopViewer.UI.Tools.Recorder;
using MelnoNo.DesktopViewer.UI.Tools.ShadowSimulation;
using MelnoNo.DesktopViewer.UI.Tools.Stereo;
using MelnoNo.DesktopViewer.UI.Tools.Xray;
using MelnoNo.WebViewer;
using MelnoNo.WebViewer.UI.General;
using MelnoNo.WebViewer.UI.Settings;
using MelnoNo.WebViewer.UI.Tools.LayerSelector;
using MelnoNo.WebViewer.UI.Tools.Measuring;
using CityViewer.XML;
using CityViewer.XML.Projects;
using CityViewer.XML.Settings;
using CityViewer.XML.Types;
using Shared;
using Shared.Classes;
using static Shared.Classes.Tools;
using Shared.UI.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Timer = System.Windows.Forms.Timer;

namespace MelnoNo.DesktopViewer.UI.General
{
	/// <summary>
	/// Main window control (desktop viewer).
	/// </summary>
	public partial class CityViewerControl : UserControl, ICityViewerControl
	{
		/// <summary>
		/// Clears the timing sums and restarts the stopwatch so the first tick measures time since
		/// this movement began. When the runtime has no OnProcessInput callback, the input timer is
		/// enabled with a 1 ms interval instead. IsMoving is set in both cases.
		/// </summary>
		private void StartInput()
		{
			this._stopwatchInputElapsedSum = 0;
			this._stopwatchInputElapsedSumCounter = 0;

			this._stopwatchInput.Reset();
			this._stopwatchInput.Start();

			if (this._runtime.OnProcessInput == null)
			{
				_timerInput.Interval = 1;
				_timerInput.Enabled = true;
			}

			this._runtime.IsMoving = true;
		}

		private void StopInput()
		{
			// A measured interval is adopted only after more than 10 timed ticks with a positive
			// total, and only when InputTimerMode is off. For example, 12 ticks summing 245 ms
			// give 245 / 12 = 20 ms after integer truncation, and a RouteManager framerate of 1000
			// / 20 = 50.
			if (this._stopwatchInputElapsedSumCounter > 10 && this._stopwatchInputElapsedSum > 0)
			{
				ViewerSettings settings = ViewerSettings.GetDefaultInstance();
				if (!settings.InputTimerMode)
				{
					settings.InputTimerInterval = (Int32)(this._stopwatchInputElapsedSum / this._stopwatchInputElapsedSumCounter);
					RouteManager.Framerate = 1000F / settings.InputTimerInterval;
				}
			}

			// The timing sums are cleared so the next movement averages only its own ticks.
			this._stopwatchInputElapsedSum = 0;
			this._stopwatchInputElapsedSumCounter = 0;
			this._stopwatchInput.Stop();

			_timerInput.Enabled = _runtime.IsMoving = false;
			// An X of -1 is the "no drag in progress" marker that OnProcessInput tests before
			// reading mouse offsets.
			_ptPanningStart.X = _ptPanningStart.Y = -1;
			this.OnFlightServiceNavigationStopped(this, new EventArgs());

			StartDelayedRenderTimer();
		}

		/// <summary>
		/// Processes the input.
		/// </summary>
		private void OnProcessInput()
		{
			// Each call reads the time since the previous call and restarts the stopwatch, so
			// per-tick movement follows the real tick length. Any exception is logged, and breaks
			// into an attached debugger, instead of reaching the caller.
			try
			{
				#region Time

				Int64 time = this._stopwatchInput.ElapsedMilliseconds;
				if (time > 0)
				{
					this._stopwatchInputElapsedSum += time;
					this._stopwatchInputElapsedSumCounter++;
				}
				this._stopwatchInput.Reset();
				this._stopwatchInput.Start();

				// A zero-length tick is counted in neither sum and returns before Camera.Modify
				// and Render, since a zero squeeze factor would zero every movement anyway.
				if (time == 0)
					return;

				// calculate move squeeze factor (30 ms = no squeeze)
				Single moveSqueezeFactor = time / 30.0f;

				// Sensitivities are mapped linearly, so 0 gives a speed of 0.1 and 1 gives 4.0.
				// For example, a 60 ms tick at sensitivity 0.5 gives a squeeze factor of 2 and a
				// speed of (0.1 + 1.95) × 2 = 4.1.
				ViewerSettings settings = ViewerSettings.GetInstance();
				Single fSpeedLook = 0.1f + 3.9f * settings.SensitivityLook;
				Single fSpeedMove = 0.1f + 3.9f * settings.SensitivityWalk;

				fSpeedLook *= moveSqueezeFactor;
				fSpeedMove *= moveSqueezeFactor;

				#endregion
				#region Move speed

				// The flag tested here still holds the previous tick's value, because it is only
				// set later in this call. While keys stay held, button speed grows by 0.25 per
				// tick up to 3.0, so a full climb from 0 to the cap takes 12 ticks.
				if (_bContiuousKeyPress)
				{
					_fCurrentButtonMoveSpeed += 0.25F;
					if (_fCurrentButtonMoveSpeed > 3.00f)
					{
						_fCurrentButtonMoveSpeed = 3.00f;
					}
				}

				#endregion
				#region Speed up movement

				// Holding T triples only the move speed. Look speed and the pedestrian height step
				// are scaled too, because they use fSpeedMove.
				if (_listPressedKeys.Contains(Keys.T))
				{
					fSpeedMove *= 3.0f;
				}

				#endregion
				#region Navigation (Keys)

				Single fPitch = 0.0f;
				Single fYaw = 0.0f;
				Single fForwardMovement = 0.0f;
				Single fStrideMovement = 0.0f;
				Single fRiseMovement =
					0.0f;
				// The flag is assumed true here and cleared further down only when no key at all
				// is pressed.
				_bContiuousKeyPress = true;

				#region Rise movement

				// In helicopter mode these keys raise the camera. In pedestrian mode they change
				// PedestrianHeight by a step 200 times smaller, and they overwrite
				// fForwardMovement with 1.4E-43F; later W, Up, S or Down presses add to that
				// value. Other camera modes ignore these keys.
				if (_listPressedKeys.Contains(Keys.PageUp) || _listPressedKeys.Contains(Keys.Add))
				{
					switch (this._runtime.Camera.Mode)
					{
						case CameraMode.Helicopter:
							fRiseMovement += _fCurrentButtonMoveSpeed * fSpeedMove;
							break;
						case CameraMode.Pedestrian:
							this._runtime.Camera.PedestrianHeight += _fCurrentButtonMoveSpeed * fSpeedMove * 0.005F;
							fForwardMovement = 1.4E-43F;
							break;
					}
				}
				// This block mirrors the one above: helicopter mode lowers the camera and
				// pedestrian mode reduces PedestrianHeight.
				if (_listPressedKeys.Contains(Keys.PageDown) || _listPressedKeys.Contains(Keys.Subtract))
				{
					switch (this._runtime.Camera.Mode)
					{
						case CameraMode.Helicopter:
							fRiseMovement -= _fCurrentButtonMoveSpeed * fSpeedMove;
							break;
						case CameraMode.Pedestrian:
							this._runtime.Camera.PedestrianHeight -= _fCurrentButtonMoveSpeed * fSpeedMove * 0.005F;
							fForwardMovement = 1.4E-43F;
							break;
					}
				}

				#endregion
				#region Forward movement

				// W and Up each add the same step, so holding both doubles forward speed, and
				// opposite keys such as W and S cancel out.
				if (_listPressedKeys.Contains(Keys.W))
				{
					fForwardMovement += _fCurrentButtonMoveSpeed * fSpeedMove;
				}
				if (_listPressedKeys.Contains(Keys.Up))
				{
					fForwardMovement += _fCurrentButtonMoveSpeed * fSpeedMove;
				}
				if (_listPressedKeys.Contains(Keys.S))
				{
					fForwardMovement -= _fCurrentButtonMoveSpeed * fSpeedMove;
				}
				if (_listPressedKeys.Contains(Keys.Down))
				{
					fForwardMovement -= _fCurrentButtonMoveSpeed * fSpeedMove;
				}
				#endregion
				#region Stride movement

				// A and Left give positive stride, while D and Right give negative stride; as with
				// forward movement, duplicate keys stack.
				if (_listPressedKeys.Contains(Keys.A))
				{
					fStrideMovement += _fCurrentButtonMoveSpeed * fSpeedMove;
				}
				if (_listPressedKeys.Contains(Keys.Left))
				{
					fStrideMovement += _fCurrentButtonMoveSpeed * fSpeedMove;
				}
				if (_listPressedKeys.Contains(Keys.D))
				{
					fStrideMovement -= _fCurrentButtonMoveSpeed * fSpeedMove;
				}
				if (_listPressedKeys.Contains(Keys.Right))
				{
					fStrideMovement -= _fCurrentButtonMoveSpeed * fSpeedMove;
				}

				#endregion

				// Any entry in the pressed-key list keeps the ramp going, including keys such as T
				// that move nothing by themselves.
				if (_listPressedKeys.Count == 0)
				{
					_bContiuousKeyPress = false;
				}

				#endregion
				#region Navigation (Mouse)

				// Offsets are measured from the drag start point, not from the last tick, so
				// holding the cursor still away from the start keeps moving at a constant rate.
				// For example, in Rotating mode a cursor 20 px right of the start gives fYaw = -20
				// × LookFactor × fSpeedLook on every tick. In Moving mode, Straddle turns
				// horizontal drag into stride while the other listed modes turn it into yaw. In
				// RiseFall mode, only Free and Helicopter react.
				if (_ptPanningStart.X != -1)
				{
					Int32 iDiffX = _lastMoveArgs.X - _ptPanningStart.X;
					Int32 iDiffY = _lastMoveArgs.Y - _ptPanningStart.Y;

					switch (_mouseMode)
					{
						case MouseMode.Rotating:
							fPitch -= (iDiffY) * LookFactor * fSpeedLook;
							fYaw -= (iDiffX) * LookFactor * fSpeedLook;
							break;
						case MouseMode.Moving:
							fForwardMovement -= iDiffY * MoveFactor * fSpeedMove;

							switch (this._runtime.Camera.Mode)
							{
								case CameraMode.Straddle:
									fStrideMovement -= iDiffX * MoveFactor * fSpeedMove;
									break;
								case CameraMode.Free:
								case CameraMode.Helicopter:
								case CameraMode.Pedestrian:
									fYaw -= iDiffX * LookFactor * fSpeedLook;
									break;
							}
							break;
						case MouseMode.RiseFall:
							switch (this._runtime.Camera.Mode)
							{
								case CameraMode.Free:
									fForwardMovement -= iDiffY * MoveFactor * fSpeedMove;
									fStrideMovement -= iDiffX * MoveFactor * fSpeedMove;
									break;
								case CameraMode.Helicopter:
									fRiseMovement -= iDiffY * MoveFactor * fSpeedMove;
									fStrideMovement -= iDiffX * MoveFactor * fSpeedMove;
									break;
							}
							break;
					}
				}
				#endregion

				// All key and mouse contributions are applied together in one call, in the order
				// rise, stride, forward, yaw, pitch.
				this._runtime.Camera.Modify(fRiseMovement, fStrideMovement, fForwardMovement, fYaw, fPitch);

				// modify speed
				Int32 iInputTimerInterval = ViewerSettings.GetDefaultInstance().InputTimerInterval;
				// The configured interval is copied to the timer on each tick, so a value derived
				// by StopInput takes effect. Zero or negative values are skipped, because a Timer
				// interval must be at least 1.
				if (iInputTimerInterval > 0)
				{
					_timerInput.Interval = iInputTimerInterval;
				}

				this._runtime.Render();
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached)
					Debugger.Break();
				log4net.LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);
			}
		}

		#region ICityViewerControl Member

		/// <summary>
		/// Shows the PoiSearch tool.
		/// </summary>
		public void ShowPoiSearchTool()
		{
			// If called off the UI thread, each Show*Tool method re-invokes itself synchronously
			// through Invoke and then returns. On the UI thread it passes its form to
			// ShowDockWindow, which does nothing for a null form.
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.ShowPoiSearchTool));
				return;
			}

			this.ShowDockWindow(this._formPoiSearch);
		}

		/// <summary>
		/// Shows the AddressSearch tool.
		/// </summary>
		public void ShowAddressSearchTool()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.ShowAddressSearchTool));
				return;
			}

			this.ShowDockWindow(this._formAddressSearch);
		}

		/// <summary>
		/// Shows the ObjectSearch tool.
		/// </summary>
		public void ShowObjectSearchTool()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.ShowObjectSearchTool));
				return;
			}

			this.ShowDockWindow(this._formObjectSearch);
		}

		/// <summary>
		/// Shows the set selection tool.
		/// </summary>
		public ISetSelectionForm ShowPropertiesTool()
		{
			// Unlike the other tool methods, this one neither shows the form nor marshals to the
			// UI thread; it only returns the field, which may be null.
			return this._formProperties;
		}

		/// <summary>
		/// Shows the ObjectTool.
		/// </summary>
		public void ShowObjectTool()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.ShowObjectTool));
				return;
			}

			this.ShowDockWindow(this._formObjectTool);
		}

		/// <summary>
		/// Shows the MeasuringTool.
		/// </summary>
		public void ShowMeasuringTool()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.ShowMeasuringTool));
				return;
			}

			this.ShowDockWindow(this._formMeasuring);
		}

		/// <summary>
		/// Shows the PointCloudPanorama.
		/// </summary>
		public void ShowPointcloudPanoramaTool()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.ShowPointcloudPanoramaTool));
				return;
			}

			this.ShowDockWindow(this._formPointCloudPanorama);
		}

		/// <summary>
		/// Shows the Recorder.
		/// </summary>
		public void ShowRecorderTool()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.ShowRecorderTool));
				return;
			}

			this.ShowDockWindow(this._formRecorder);
		}

		/// <summary>
		/// Shows the Map.
		/// </summary>
		public void ShowMapTool()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.ShowMapTool));
				return;
			}

			this.ShowDockWindow(this._formMap);
		}

		/// <summary>
		/// Shows the Overlay.
		/// </summary>
		public void ShowOverlayTool()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.ShowOverlayTool));
				return;
			}

			this.ShowDockWindow(this._formOverlays);
		}

		/// <summary>
		/// Shows the Stereo.
		/// </summary>
		public void ShowStereoTool()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.ShowStereoTool));
				return;
			}

			this.ShowDockWindow(this._formStereo);
		}

		/// <summary>
		/// Shows the Xray.
		/// </summary>
		public void ShowXrayTool()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.ShowXrayTool));
				return;
			}

			this.ShowDockWindow(this._formXray);
		}

		/// <summary>
		/// Shows the ShadowSimulation.
		/// </summary>
		public void ShowShadowSimulationTool()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.ShowShadowSimulationTool));
				return;
			}

			this.ShowDockWindow(this._formShadows);
		}

		/// <summary>
		/// Shows the LayerSelector.
		/// </summary>
		public void ShowLayerSelectorTool()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.ShowLayerSelectorTool));
				return;
			}

			this.ShowDockWindow(this._formLayerSelector);
		}

		/// <summary>
		/// Shows the FavoritesTool.
		/// </summary>
		public void ShowFavoritesTool()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(this.ShowFavoritesTool));
				return;
			}

			this.ShowDockWindow(this._formFavorites);
		}

		#endregion

		/// <summary>
		/// The null check comes before marshalling, so a null form costs no Invoke. A DockState of
		/// Unknown means the content is not yet placed in a panel: it is then shown in its own
		/// DockPanel if it has one, otherwise in the main panel, at its ShowHint position. A
		/// content already placed is shown again where it is.
		/// </summary>
		private void ShowDockWindow(DockContent dock)
		{
			if (dock == null)
				return;

			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(() => { this.ShowDockWindow(dock); }));
				return;
			}

			if (dock.DockState == DockState.Unknown)
			{
				DockPanel panel = dock.DockPanel;
				if (panel == null)
					panel = _dockMainPanel;
				dock.Show(panel, dock.ShowHint);
			}
			else
			{
				dock.Show();
			}
		}

		/// <summary>
		/// This runs modally with this control as owner; when called from another thread, Invoke
		/// keeps that thread blocked until the dialog closes.
		/// </summary>
		private void ShowDialogForm(Form form)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(() => { this.ShowDialogForm(form); }));
				return;
			}

			form.ShowDialog(this);
		}

		/// <summary>
		/// This is the modeless counterpart of ShowDialogForm; it returns once the form is shown,
		/// with this control as owner.
		/// </summary>
		private void ShowForm(Form form)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new MethodInvoker(() => { this.ShowForm(form); }));
				return;
			}

			form.Show(this);
		}

		/// <summary>
		/// The handler detaches itself and clears the field, so the closed form is no longer held
		/// by this control.
		/// </summary>
		private void OnDisplaySettingsFormClosed(Object sender, FormClosedEventArgs e)
		{
			((Form)sender).FormClosed -= OnDisplaySettingsFormClosed;
			this._formDisplaySettings = null;
			this.UpdateUi();
		}

		/// <summary>
		/// Into the controls closed form.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		private void OnControlsFormClosed(Object sender, FormClosedEventArgs e)
		{
			((Form)sender).FormClosed -= OnControlsFormClosed;
			// The framerate is recomputed from the configured interval. InputTimerMode on removes
			// the runtime callback, so StartInput drives input with _timerInput; InputTimerMode
			// off installs OnProcessInput as the runtime callback.
			ViewerSettings settings = ViewerSettings.GetDefaultInstance();

			RouteManager.Framerate = 1000F / settings.InputTimerInterval;
			if (settings.InputTimerMode)
			{
				this._runtime.OnProcessInput = null;
			}
			else
			{
				this._runtime.OnProcessInput = OnProcessInput;
			}

			this.UpdateUi();
		}

		/// <summary>
		/// On the collision form closed.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		private void OnCollisionFormClosed(Object sender, FormClosedEventArgs e)
		{
			// The new collision distance is copied to the runtime, and every cached collision hint
			// is dropped so none from the old setting remains.
			CollisionForm colform = (CollisionForm)sender;
			colform.FormClosed -= OnCollisionFormClosed;

			this._runtime.MaxCollisionDistance = colform.MaxCollisionDistance;
			this._dicCheckCollisionHint.Clear();
			this.UpdateUi();
		}

		/// <summary>
		/// On the open model form closed.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		private void OnOpenModelFormClosed(Object sender, FormClosedEventArgs e)
		{
			OpenModelForm openForm = (OpenModelForm)sender;
			openForm.FormClosed -= OnOpenModelFormClosed;

			// Only an OK result is processed. An empty file name gets an invalid-input message.
			// When CheckOpenTemporaryZcf returns true, the message replaces %%% with the file name
			// and turns literal \n sequences into line breaks. The open dialog is then restarted
			// through BeginInvoke, which runs after this handler returns.
			if (openForm.DialogResult == DialogResult.OK)
			{
				if (openForm.FileName.Length > 0)
				{
					if (CheckOpenTemporaryZcf(openForm.FileName))
					{
						String failed = Resources.strLoadingFailedTip.Replace("%%%", openForm.FileName).Replace(@"\n", Environment.NewLine);
						// Failed to load the model
						TemplateMessageBox.ShowDialog(this, Resources.strLoadingFailedTitle, failed,
							SystemIcons.Information, MessageBoxButtons.OK, null, null, true);
						// restart the form
						this.BeginInvoke(new MethodInvoker(() => { this.OnOpenItemClick(sender, e); }));
						return;
					}

					try
					{
						// Only a successful load updates the status bar. Only RuntimeException is
						// caught here, so other exceptions from LoadModel reach the caller.
						if (this.LoadModel(openForm.FileName, null, null, null, null, true))
						{
							this._bGettingModelInformation = true;

							this._tslProject.Text = this._tslModel.Text = Resources.strWaitingForConnection;
							this._tslDescription.Text = openForm.FileName;
						}
					}
					catch (RuntimeException ex)
					{
						log4net.LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);

						// Failed to load the model
						TemplateMessageBox.ShowDialog(this, Resources.strLoadingFailedTitle,
							Resources.strLoadingFailedMessage + Environment.NewLine +
							Environment.NewLine + ex.Message, ex, true);
					}
				}
				else
				{
					// Invalid input
					TemplateMessageBox.ShowDialog(this, Resources.strInputError,
												Resources.strInvalidUri, SystemIcons.Error,
												MessageBoxButtons.OK, null, null, true);
				}
			}
		}

		/// <summary>
		/// Called when [project properties form closed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="FormClosedEventArgs" /> instance containing the event data.</param>
		private void OnProjectPropertiesFormClosed(Object sender, FormClosedEventArgs e)
		{
			ProjectPropertiesForm form = (ProjectPropertiesForm)sender;
			form.FormClosed -= OnProjectPropertiesFormClosed;

			// Nothing is reloaded unless the dialog modified the model. The target is parsed only
			// when a location exists, because StringToTarget needs it as its origin.
			if (form.ModelModified)
			{
				Location location = null;
				Location target = null;

				if (!String.IsNullOrEmpty(this.Project.ModelContext.Location))
				{
					location = new Location(Converter.StringToGeoVector(this.Project.ModelContext.Location));
				}

				if (location != null && !String.IsNullOrEmpty(this.Project.ModelContext.Direction))
				{
					target = Converter.StringToTarget(location, this.Project.ModelContext.Direction);
				}

				#region Load model

				String filename = null;
				Boolean bSelfSearch = false;
				// With no model path set, the project's folder is searched. The found path is then
				// cleared from ModelContext.Model again, so it is used for this load but not kept
				// in the project.
				if (String.IsNullOrEmpty(this.Project.ModelContext.Model))
				{
					// Search model in project directory
					filename = CityViewerControl.SearchModel(Path.GetDirectoryName(this.Project.Filename));

					bSelfSearch = true;
				}
				else
				{
					filename = this.Project.ModelContext.Model;
				}
				
				if (filename != null)
				{
					// A found model is loaded only when a model is already loaded under a
					// different Url. If no model is loaded, none is loaded here.
					if (this.Runtime.IsModelLoaded)
					{
						if (filename != this.Runtime.Model.Url)
						{
							this.LoadModel(filename, location, target, null, null, false);
						}
					}

					if (bSelfSearch)
						this.Project.ModelContext.Model = null;
				}
				else
				{
					// When no model file can be found, the current model is closed and a warning
					// is shown.
					this.CloseModel(false);

					TemplateMessageBox.ShowDialog(this, Resources.strWarning, Resources.strProjectNoModelWarning,
						SystemIcons.Warning, MessageBoxButtons.OK, null, null, true);
				}

				#endregion
			}
			// The project name label is refreshed whether or not the model was modified.
			this._tslProject.Text = this.Project.Name;
		}

		/// <summary>
		/// Files are looked for in this order: .ccf in the top folder, .zcf in the top folder, .ccf
		/// in all subfolders, then .zcf in all subfolders. The first file of the first non-empty
		/// set is returned, and null if none is found. Directory.GetFiles guarantees no order, so
		/// with several matches the chosen file is not fixed.
		/// </summary>
		private static String SearchModel(String searchDir)
		{
			String model = null;
			
			List<String> listZcfFile = new List<String>(Directory.GetFiles(searchDir, "*.ccf", SearchOption.TopDirectoryOnly));
			if (listZcfFile.Count == 0)
			{
				listZcfFile.AddRange(Directory.GetFiles(searchDir, "*.zcf", SearchOption.TopDirectoryOnly));
			}

			if (listZcfFile.Count == 0)
			{
				listZcfFile.AddRange(Directory.GetFiles(searchDir, "*.ccf", SearchOption.AllDirectories));
				if (listZcfFile.Count == 0)
				{
					listZcfFile.AddRange(Directory.GetFiles(searchDir, "*.zcf", SearchOption.AllDirectories));
				}
				if (listZcfFile.Count > 0)
				{
					model = listZcfFile[0];
				}
			}
			else
			{
				model = listZcfFile[0];
			}
			return model;
		}



		#region Dispose

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="T:System.Windows.Forms.Control" /> is reclaimed by garbage collection.
		/// </summary>
		/// <param name="disposing">If set to <c>true</c> dispose managed ressources.</param>
		protected override void Dispose(Boolean disposing)
		{
			// The flag is set before any work, so a second Dispose call returns immediately even
			// if the first one failed partway.
			if (this.m_bDisposed)
				return;

			this.m_bDisposed = true;

			// Settings are read from the runtime before it is disposed below. The settings save
			// and the runtime disposal sit in separate try blocks, so a failed save still lets the
			// runtime, components and base class be disposed.
			try
			{
				log4net.LogManager.GetLogger(this.GetType()).Info("Close CityViewer instance (Desktop)");
				if (this._runtime != null)
				{
					ViewerSettings settings = ViewerSettings.GetDefaultInstance();
					// Runtime values are copied into the default settings, which are saved next,
					// and the dock layout is stored alongside them.
					this.LoadSettingsFromRuntime(settings);

					ViewerSettings.GetDefaultInstance().Save();

					ProjectManager.SaveDefaultSettings(this.DockWindows, this._dockMainPanel);
				}
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached)
					Debugger.Break();
				log4net.LogManager.GetLogger(this.GetType()).Error("Save settings failed", ex);
			}

			try
			{
				// Clean up the manager
				if (this._runtime != null)
				{
					this._runtime.Dispose();
				}
			}
			catch (Exception ex)
			{
				log4net.LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);
			}

			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);

		}

		#endregion
	}
}
