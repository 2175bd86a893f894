/*
 * Provides a tool window that drives the viewer's shared camera for inspecting road condition
 * shapes against panorama pictures and a point cloud. In orthographic mode it installs itself as
 * the camera's matrix provider, and UpdateViewMatrix and UpdateMatrices rebuild the cached view
 * and projection matrices from width, height, distance, offsets and tilt. Mouse and keyboard
 * callbacks from the render control pan, zoom, tilt, drag a zoom rectangle or reshape a HUD grid.
 * A flight service plays a tour through a range of panorama positions and feeds each frame back
 * through OnFrameReady. Form controls write street height, offset, transparency and style into the
 * shared data manager, while UpdateUI copies fields back into controls under _bUpdatingUI so their
 * change handlers ignore that echo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;
using System.Windows.Forms;

using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Hud;
using MelnoNo.BasicRuntime.Panorama;
using MelnoNo.BasicRuntime.Utils;
using static MelnoNo.BasicRuntime.Utils.RouteManager;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.DesktopViewer.UI.Tools.Panorama;
using MelnoNo.WebViewer.UI.Tools;

using CityViewer.XML;
using CityViewer.XML.Types;

using Shared.Classes;
using Shared.UI.Controls.ColorChooser;

using Matrix = Microsoft.Xna.Framework.Matrix;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using XNAGraphics = Microsoft.Xna.Framework.Graphics;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    /// <summary>
    /// Implements the route, camera-matrix, tool-mouse, tool-keyboard and panorama-button
    /// interfaces, so the runtime camera, the flight service, the viewer control and
    /// PanoramaPictureController all call back into this one form and share its fields.
    /// </summary>
    [ComVisible(false)]
    internal class ModelViewControlForm : Form, IRouteManagerListener, ICameraMatrixProvider, IToolMouseListener, IToolKeyboardListener, IPanoramaButtonProvider
    {
        #region Fields

        /// <summary>
        /// Depth of the orthographic box in model units. UpdateMatrices centres it on the camera,
        /// so 1 gives near -0.5 and far 0.5.
        /// </summary>
        protected float _fFarplane = 1f;
        /// <summary>
        /// Visible width in model units. Together with _fOrthoHeight it defines the projection and
        /// the per-pixel resolution used for panning, the zoom rectangle and grid labels.
        /// </summary>
        protected float _fOrthoWidth = 10f;
        /// <summary>
        /// These three services are activated once in the constructor and used for the rest of the
        /// form's life.
        /// </summary>
        protected readonly FlightService _FlightManager;
        protected readonly PanoramaService _PanoramaService;
        protected readonly PointcloudService _PointCloudService;
        protected readonly CityViewerControl _ctrlViewer;
        protected readonly RoadConditionDataManager _dataManager;
        protected readonly RoadConditionForm _form;
        /// <summary>
        /// Keys currently held on the render control. KeyDown adds them without duplicates and
        /// KeyUp removes them; a held T turns a mouse drag into a tilt.
        /// </summary>
        protected readonly List<Keys> _listPressedKeys;
        /// <summary>
        /// Handles panorama-picture mode on this form's behalf. It reads its trackbars, buttons and
        /// labels through the IPanoramaButtonProvider properties below.
        /// </summary>
        internal readonly PanoramaPictureController _picController;
        protected readonly BasicRuntime.BasicRuntime _runtime;
        /// <summary>
        /// Shift of the eye along the camera's right and up axes, in model units, added to the
        /// camera position in UpdateViewMatrix. The Left and Down boxes only display their
        /// negatives.
        /// </summary>
        protected float _OffsetRight;
        protected float _OffsetUp;
        /// <summary>
        /// _bDrawingRect is set while Control is held and _bManupilatingGrid while Shift is held;
        /// they pick the drag and wheel behaviour. _bUpdatingUI is true while UpdateUI or a resize
        /// writes controls, so value-changed handlers skip.
        /// </summary>
        protected bool _bDrawingRect, _bManupilatingGrid, _bUpdatingUI;
        /// <summary>
        /// _curSelected is non-null only while start and end pictures are being picked, starting at
        /// (-1, -1). _curTour keeps the pair for the next tour.
        /// </summary>
        protected Pair<int> _curSelected, _curTour;
        protected float _fOrthoHeight;

        /// <summary>
        /// Negated into the Y component of the view direction; a positive tilt lowers the look
        /// target.
        /// </summary>
        protected float _fTilt;
        /// <summary>
        /// HUD overlays for the line grid and the drag rectangle. Each is disposed and set to null
        /// whenever it is replaced or no longer shown.
        /// </summary>
        protected HudElement _hudGrid, _hudRect;
        /// <summary>
        /// Last frame received from the flight service; OnFormOffsetValueChanged replays it to
        /// rebuild the view with new offsets.
        /// </summary>
        protected FrameValues _lastFrame;
        /// <summary>
        /// Returned as-is by the ICameraMatrixProvider methods; the world matrix stays identity.
        /// </summary>
        protected Matrix _matProjection, _matView;
        protected Matrix _matWorld = Matrix.Identity;
        /// <summary>
        /// Mouse-down position. Panning moves it after every step so deltas are incremental, and
        /// mouse up resets it to (-1, -1).
        /// </summary>
        protected Point _ptPanningEnd, _ptPanningStart;
        /// <summary>
        /// Camera state saved by EnterOrthoMode and restored by LeaveOrthoMode, CleanUp or
        /// StartStopTour.
        /// </summary>
        protected CameraMode _saveCameraMode;
        protected float _saveFarPlane, _saveNearPlane;
        protected bool _savePointCloudVisible;

		#endregion Fields

		#region Constructors

		internal ModelViewControlForm(CityViewerControl ctrlViewer, RoadConditionForm form)
		{
			// Must run first, because the following lines and UpdateUI read and write the designer
			// controls.
			InitializeComponent();

			_ctrlViewer = ctrlViewer;
			_form = form;
			_dataManager = form._dataManager;
			_runtime = ctrlViewer.Runtime;

			_PanoramaService = _runtime.Model.ServiceManager.ActivateService<PanoramaService>();
			_PointCloudService = _runtime.Model.ServiceManager.ActivateService<PointcloudService>();
			_FlightManager = _runtime.Model.ServiceManager.ActivateService<FlightService>();

			_listPressedKeys = new List<Keys>();

			_picController = new PanoramaPictureController(_ctrlViewer, this);
			// This is set on the type rather than on _picController, so every reader of the static
			// flag sees tooltips turned off.
			PanoramaPictureController.ShowPanoramaToolTip = false;

			// Every handler subscribed here is removed again in OnFormClosing.
			_ctrlViewer.ModelLoaded += OnRuntimeOnModelLoaded;

			_runtime.ModelClosed += OnRuntimeOnModelClosed;
			_runtime.Camera.ViewPortModified += OnRuntimeCameraViewPortModified;
			_runtime.Camera.CameraPositionModified += OnRuntimeCameraPositionModified;

			// Seeds the fixed-height box from the street height that the data manager already
			// holds.
			Shared.Classes.ExtensionMethods.SetValueSafe(_udShapeHeightFixed, (decimal)_dataManager.StreetHeight);

			// Derives the height from the width so the box matches the viewport shape: a width of
			// 10 and an aspect ratio of 1.6 give 6.25.
			_fOrthoHeight = _fOrthoWidth / _runtime.Camera.AspectRatio;

			// Pushes the initial field values into the controls and sets which groups are enabled.
			UpdateUI();
		}

		#endregion Constructors

		private void OnRuntimeOnModelLoaded(object sender, EventArgs<CityModel> e)
		{
			// Passes the loaded model on to the picture controller with its flag set to true.
			_picController.OnModelLoaded(e, true);
		}

		/// <summary>
		/// Notifies the controller, disposes the HUDs, restores the camera mode and then closes the
		/// form. Close runs OnFormClosing, which calls CleanUp again; that second call finds the
		/// HUD fields already null.
		/// </summary>
		private void OnRuntimeOnModelClosed(object sender, EventArgs eventArgs)
		{
			_picController.OnModelClosed();
			CleanUp();
			Close();
		}

		#region Event handling

		/// <summary>
		/// Reacts only when the height changes. The new street height is built from the camera's
		/// current Position, not from e.Value: a camera at 12.0 with a relative value of -1.5 gives
		/// 10.5, which is written to both the fixed box and the data manager.
		/// </summary>
		private void OnRuntimeCameraPositionModified(object sender, EventArgs<Location> e)
		{
			float oldHeight = _runtime.Camera.Position.ModelY;
			float newHeight = e.Value.ModelY;
			if(oldHeight != newHeight)
			{
				if(_radioRelativeCameraHeight.Checked == true)
				{
					float fRelHeight = (float)_udShapeHeightRelative.Value;
					Shared.Classes.ExtensionMethods.SetValueSafe(_udShapeHeightFixed, (decimal)(oldHeight + fRelHeight));
					_dataManager.StreetHeight = oldHeight + fRelHeight;
				}
			}
		}
		/// <summary>
		/// Keeps model units per pixel constant when the viewport is resized. A width of 10 over
		/// 800 px resized to 1000 px becomes 12.5, and height scales the same way.
		/// </summary>
		private void OnRuntimeCameraViewPortModified(object sender, EventArgs<Pair<int>> e)
		{
			int iOldW = e.Value.value1;
			int iOldH = e.Value.value2;

			int iNewW = ViewPortWidth;
			int iNewH = ViewPortHeight;

			double fFactorW = _fOrthoWidth / iOldW;
			double fFactorH = _fOrthoHeight / iOldH;

			_fOrthoWidth = (float)(iNewW * fFactorW);
			_fOrthoHeight = (float)(iNewH * fFactorH);

			// Stops OnFormZoomValueChanged from reading the boxes back while they are being
			// updated here.
			_bUpdatingUI = true;
			Shared.Classes.ExtensionMethods.SetValueSafe(_udZoomWidth, (decimal)_fOrthoWidth);
			Shared.Classes.ExtensionMethods.SetValueSafe(_udZoomHeight, (decimal)_fOrthoHeight);
			_bUpdatingUI = false;

			UpdateGrid();
			UpdateMatrices();
		}

		#region Window Message PreProcessing

		/// <summary>
		/// Returns false without acting while a TextBox or NumericUpDown has focus on this form or
		/// the parent form, so typing reaches that control. Handled keys return true to consume
		/// them; Escape acts but returns false. The render control's key path also calls this
		/// through OnRenderControlProcessCmdKey.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Hier keine Events abfangen, wenn wir an einem TextFeld arbeiten
			if((_form.ActiveControl != null && _form.ActiveControl.Focused == true && (_form.ActiveControl is TextBox == true ||
				                                                                       _form.ActiveControl is NumericUpDown == true))
			   || (this.ActiveControl != null && this.ActiveControl.Focused == true && (this.ActiveControl is TextBox == true ||
				                                                                        this.ActiveControl is NumericUpDown == true)))
			{
				return (false);
			}

			bool bReturn = false;
			// keyData includes modifier bits, so each plain-key case matches only without
			// modifiers, and Shift plus Oem5 needs its own case.
			switch(Convert.ToInt32(keyData))
			{
				// Esc
				case (int)Keys.Escape:
				{
					// Escape ends start/end picking, leaves picture mode if active, then refreshes
					// the controls.
					LeaveSelectStartEndIndex();
					if(_picController.InPanoMode == true)
					{
						_picController.LeavePanoramaPictureMode();
					}
					UpdateUI();
					break;
				}
				// PageUp
				case (int)Keys.PageUp:
				{
					// A CurrentActivatedIndex of -1 means no picture is active, so paging does
					// nothing, although the key is still consumed.
					if(_PanoramaService.CurrentActivatedIndex != -1)
					{
						_picController.OnNextPanoramaButtonClick();
					}
					bReturn = true;
					break;
				}
				// PageDown
				case (int)Keys.PageDown:
				{
					if(_PanoramaService.CurrentActivatedIndex != -1)
					{
						_picController.OnPreviousPanoramaButtonClick();
					}
					bReturn = true;
					break;
				}
				// +
				case (int)Keys.Oemplus:
				case (int)Keys.Add:
				{
					// Steps whichever height box matches the selected radio button by that box's
					// own Increment.
					if(_radioFixedHeight.Checked == true)
					{
						Shared.Classes.ExtensionMethods.SetValueSafe(_udShapeHeightFixed, (_udShapeHeightFixed.Value + _udShapeHeightFixed.Increment));
					}
					else
					{
						Shared.Classes.ExtensionMethods.SetValueSafe(_udShapeHeightRelative, (_udShapeHeightRelative.Value + _udShapeHeightRelative.Increment));
					}

					bReturn = true;
					break;
				}
				// -
				case (int)Keys.OemMinus:
				case (int)Keys.Subtract:
				{
					if(_radioFixedHeight.Checked == true)
					{
						Shared.Classes.ExtensionMethods.SetValueSafe(_udShapeHeightFixed, (_udShapeHeightFixed.Value - _udShapeHeightFixed.Increment));
					}
					else
					{
						Shared.Classes.ExtensionMethods.SetValueSafe(_udShapeHeightRelative, (_udShapeHeightRelative.Value - _udShapeHeightRelative.Increment));
					}

					bReturn = true;
					break;
				}
				// ^
				case (int)Keys.Oem5:
				{
					// Toggling Checked raises CheckedChanged, so
					// OnFormCheckShowStreetCheckedChanged applies the change.
					_checkShowStreet.Checked = !_checkShowStreet.Checked;
					bReturn = true;
					break;
				}
				// Shift + ^
				case (int)(Keys.Shift | Keys.Oem5):
				{
					_checkRenderPanorama.Checked = !_checkRenderPanorama.Checked;
					bReturn = true;
					break;
				}
			}
			return (bReturn);
		}

		#endregion Window Message PreProcessing

		#endregion Event handling

		#region Window Gui handling

		private void OnFormCheckShowStreetCheckedChanged(object sender, EventArgs e)
		{
			// Shows or hides the street parts on the parent form's highlighter, then resets
			// overlay visibility so the change takes effect.
			_form._highlighter.ShowParts = _checkShowStreet.Checked;
			_form._highlighter.ResetOverlayVisibility();
		}
		/// <summary>
		/// Switching radios raises this once for the button being unchecked and once for the one
		/// being checked. Each call re-enables the matching box and recomputes the street height.
		/// </summary>
		private void OnFormRadioHeightCheckedChanged(object sender, EventArgs e)
		{
			UpdateUI();
			OnFormShapeHeightValueChanged(sender, e);
		}
		private void OnFormSelectPanoClick(object sender, EventArgs e)
		{
			// Enters picking mode; UpdateUI then disables every control group until both pictures
			// are clicked or Escape is pressed.
			EnterSelectStartEndIndex();
			UpdateUI();
		}
		private void OnFormAllwaysOnTopCheckedChanged(object sender, EventArgs e)
		{
			TopMost = _checkAllwaysOnTop.Checked;
		}
		private void OnFormPanelGridcolorDoubleClick(object sender, EventArgs e)
		{
			// The grid colour changes only when the dialog ends with OK, and the grid bitmap is
			// then redrawn in the new colour.
			ColorChooser colorChooser = new ColorChooser(false);
			colorChooser.Color = _panelGridcolor.BackColor;

			if(colorChooser.ShowDialog() == DialogResult.OK)
			{
				_panelGridcolor.BackColor = colorChooser.Color;
				UpdateGrid();
			}
		}

		/// <summary>
		/// Unhooks the runtime and camera events, stops a running or paused tour, which restores
		/// the camera planes, and disposes the HUDs.
		/// </summary>
		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			_ctrlViewer.ModelLoaded -= OnRuntimeOnModelLoaded;
			_runtime.ModelClosed -= OnRuntimeOnModelClosed;
			_runtime.Camera.ViewPortModified -= OnRuntimeCameraViewPortModified;
			_runtime.Camera.CameraPositionModified -= OnRuntimeCameraPositionModified;

			if(_FlightManager.Status != RouteStatus.NeverStarted)
			{
				StartStopTour();
			}

			CleanUp();
		}
		private void OnFormBtnResetTourClick(object sender, EventArgs e)
		{
			// Nothing happens until panorama pictures are loaded; the same guard protects the
			// start button.
			if(_PanoramaService.ArePanoramaPicturesLoaded == false)
			{
				return;
			}
			if(_FlightManager.Status != RouteStatus.NeverStarted)
			{
				StartStopTour();
			}

			_btnStartTour.Text = "Start";
			UpdateUI();
		}

		private void OnFormBtnStartTourClick(object sender, EventArgs e)
		{
			if(_PanoramaService.ArePanoramaPicturesLoaded == false)
			{
				return;
			}

			// The button cycles the tour: running pauses, paused resumes, and never started starts
			// it through StartStopTour.
			switch(_FlightManager.Status)
			{
				case RouteStatus.Started:
				{
					_FlightManager.Pause();
					break;
				}
				case RouteStatus.Paused:
				{
					_FlightManager.Resume();
					break;
				}
				case RouteStatus.NeverStarted:
				{
					StartStopTour();
					break;
				}
			}

			UpdateUI();
		}

		private void OnFormSpeedValueChanged(object sender, EventArgs e)
		{
			// Ignored while UpdateUI writes the box, so only user edits reach the flight service.
			if(_PanoramaService.ArePanoramaPicturesLoaded == false || _bUpdatingUI == true) return;
			_FlightManager.CameraSpeed = (float)_udSpeed.Value;
		}

		/// <summary>
		/// Shared by the north and east boxes. The sender is disabled while a worker thread applies
		/// both corrections and renders, then re-enabled on the UI thread through BeginInvoke;
		/// changes from a disabled control return early.
		/// </summary>
		private void OnFormShapeOffsetValueChanged(object sender, EventArgs e)
		{
			Control upDown = (Control)sender;
			if(upDown.Enabled == false)
				return;

			upDown.Enabled = false;

			Thread thread = new Thread(
				() =>
				{
					_dataManager.SetStreetCorrectionOffset(_udNorthCorrection.Value, _udEastCorrection.Value);

					_runtime.Render();

					this.BeginInvoke(new MethodInvoker(() => { upDown.Enabled = true; }));
				});

			thread.Start();
		}
		/// <summary>
		/// Fixed mode takes the box value directly. Relative mode adds the relative value to the
		/// camera height and mirrors the sum into the fixed box. If neither radio is checked, an
		/// attached debugger breaks.
		/// </summary>
		private void OnFormShapeHeightValueChanged(object sender, EventArgs e)
		{
			if(_radioFixedHeight.Checked == true)
			{
				_dataManager.StreetHeight = (float)_udShapeHeightFixed.Value;
			}
			else if(_radioRelativeCameraHeight.Checked == true)
			{
				float fRelHeight = (float)_udShapeHeightRelative.Value;

				float fCamHeight = _ctrlViewer.Runtime.Camera.Position.ModelY;

				Shared.Classes.ExtensionMethods.SetValueSafe(_udShapeHeightFixed, (decimal)(fCamHeight + fRelHeight));
				_dataManager.StreetHeight = fCamHeight + fRelHeight;
			}
			else if(Debugger.IsAttached == true)
			{
				Debugger.Break();
			}

			_runtime.Render();
		}

		/// <summary>
		/// Width and height are read independently, so this can change the aspect ratio. The label
		/// compares metres per pixel: 0.05 wide and 0.025 high gives 2.0, shown as "1 : 2.00",
		/// while 0.5 is shown inverted as "2.00 : 1".
		/// </summary>
		private void OnFormZoomValueChanged(object sender, EventArgs e)
		{
			if(_PanoramaService.ArePanoramaPicturesLoaded == false || _bUpdatingUI == true) return;
			_fOrthoWidth = (float)_udZoomWidth.Value;
			_fOrthoHeight = (float)_udZoomHeight.Value;

			float fAspectRatio = (float)WPixelResolution / (float)HPixelResolution;
			string sAspectRatio;
			if(fAspectRatio > 1.0f)
				sAspectRatio = string.Format("1 : " + fAspectRatio.ToString("#,0.00",CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
			else if(fAspectRatio < 1.0f)
			{
				float fInvAspectRatio = 1 / fAspectRatio;
				sAspectRatio = string.Format(fInvAspectRatio.ToString("#,0.00", CultureInfo.InvariantCulture) + " : 1", CultureInfo.InvariantCulture);
			}
			else
				sAspectRatio = "1 : 1";
			
			_lblAspectRatio.Text = sAspectRatio;

			UpdateGrid();
			UpdateMatrices();
		}

		private void OnFormDistanceValueChanged(object sender, EventArgs e)
		{
			// This one is guarded on a loaded point cloud, unlike the other camera handlers, which
			// need panorama pictures.
			if(_PointCloudService.IsPointcloudLoaded == false || _bUpdatingUI == true) return;

			_fFarplane = (float)_udDistance.Value;
			UpdateMatrices();
		}

		private void OnFormOffsetValueChanged(object sender, EventArgs e)
		{
			if(_PanoramaService.ArePanoramaPicturesLoaded == false || _bUpdatingUI == true) return;

			_OffsetUp = (float)_udUpOffset.Value;
			_OffsetRight = (float)_udRightOffset.Value;
			// The Left and Down boxes are disabled and only show the negatives of Right and Up.
			Shared.Classes.ExtensionMethods.SetValueSafe(_udDownOffset, (-_udUpOffset.Value));
			Shared.Classes.ExtensionMethods.SetValueSafe(_udLeftOffset, (-_udRightOffset.Value));

			// In orthographic mode with a known frame, replaying the frame rebuilds the view
			// matrix through UpdateViewMatrix; otherwise the new offsets apply at the next view
			// update.
			if(IsInOrthoMode() && _lastFrame != null)
			{
				OnFrameReady(_lastFrame);
			}
		}

		private void OnFormTiltValueChanged(object sender, EventArgs e)
		{
			if(_PanoramaService.ArePanoramaPicturesLoaded == false || _bUpdatingUI == true) return;

			_fTilt = (float)_udTilt.Value;
			UpdateViewMatrix();
		}

		private void OnFormRenderPanoramaCheckedChanged(object sender, EventArgs e)
		{
			// Sets whether the panorama service draws its place markers, then re-renders.
			bool bInner = _PanoramaService.InnerPanoramaView != null ? true : false;

			_PanoramaService.RenderPlaceMarks = _checkRenderPanorama.Checked;
			_ctrlViewer.Runtime.Render();
		}

		/// <summary>
		/// Keeps the width at 5 or more, restores the height from the camera aspect ratio, and
		/// zeroes tilt and both offsets before rebuilding the controls, grid and both matrices.
		/// </summary>
		private void OnFormBtnResetCameraClick(object sender, EventArgs e)
		{
			_fOrthoWidth = Math.Max(5, _fOrthoWidth);
			_fOrthoHeight = _fOrthoWidth / _runtime.Camera.AspectRatio;
			_fTilt = 0.0f;
			_OffsetRight = 0.0f;
			_OffsetUp = 0.0f;

			UpdateUI();
			UpdateGrid();
			UpdateViewMatrix();
			UpdateMatrices();
		}
		private void OnFormBtnLeavePanomodeClick(object sender, EventArgs e)
		{
			_picController.LeavePanoramaPictureMode();
			UpdateUI();
		}
		private void OnFormBtnToggle3DViewClick(object sender, EventArgs e)
		{
			ToggleOrthoMode();
		}
		/// <summary>
		/// Also wired to the rotate box, so line counts and grid angle both redraw the grid.
		/// </summary>
		private void OnFormGridLinesValueChanged(object sender, EventArgs e)
		{
			UpdateGrid();
			_runtime.Render();
		}

		private void OnFormBtnNextPanoramaClick(object sender, EventArgs e)
		{
			_picController.OnNextPanoramaButtonClick();
		}
		private void OnFormBtnPreviousPanoramaClick(object sender, EventArgs e)
		{
			_picController.OnPreviousPanoramaButtonClick();
		}

		private void OnFormTrackPanoramaZoomScroll(object sender, EventArgs e)
		{
			_picController.OnPanoramaZoomScroll();
		}

		/// <summary>
		/// One handler serves the gamma, brightness and contrast bars, and the sender selects which
		/// one changed. It is skipped while OnBtnResetClick moves the bars.
		/// </summary>
		private void OnFormTrackPanoramaGammaScroll(object sender, EventArgs e)
		{
			if(_bChangingAttributeScrollBars == true) return;

			if(sender == _trackPanoramaGamma)
			{
				_picController.OnPanoramaGammaScroll();
				return;
			}
			if(sender == _trackPanoramaBrightness)
			{
				_picController.OnPanoramaBrightnessScroll();
				return;
			}
			if(sender == _trackPanoramaContrast)
			{
				_picController.OnPanoramaContrastScroll();
				return;
			}
		}
		private void OnFormTrackTransparencyScroll(object sender, EventArgs e)
		{
			// The bar measures transparency, so alpha is inverted: 250 of 1000 gives an alpha of
			// 0.75.
			float fAlpha = (1.0f - ((float)_trackTransparency.Value / (float)_trackTransparency.Maximum));
			if(_PanoramaService.ArePanoramaPicturesLoaded == true)
			{
				bool bInner = _PanoramaService.InnerPanoramaView != null ? true : false;
			}

			_dataManager.StreetAlpha = fAlpha;
			_runtime.Render();
		}

		/// <summary>
		/// Moves gamma to 0 and brightness and contrast to half their maximum (500 of 1000). It
		/// sets the service attributes to 1, 0 and 1 directly, with the flag keeping the scroll
		/// handler out.
		/// </summary>
		private void OnBtnResetClick(object sender, EventArgs e)
		{
			_bChangingAttributeScrollBars = true;
			Shared.Classes.ExtensionMethods.SetValueSafe(_trackPanoramaGamma, 0);
			Shared.Classes.ExtensionMethods.SetValueSafe(_trackPanoramaBrightness, (int)(0.5  * _trackPanoramaBrightness.Maximum));
			Shared.Classes.ExtensionMethods.SetValueSafe(_trackPanoramaContrast, (int)(0.5 * _trackPanoramaContrast.Maximum));
			_bChangingAttributeScrollBars = false;

			_PanoramaService.SetPanoramaAttributes(1.0f, 0.0f, 1.0f);

			_runtime.Render();
		}

		#endregion Window Gui handling

		#region CleanUp and Mode Changes

		/// <summary>
		/// Disposes both HUDs. It restores the saved camera mode only while the camera is still
		/// orthographic, so it can run more than once.
		/// </summary>
		private void CleanUp()
		{
			if(_hudGrid != null)
			{
				_hudGrid.Dispose();
				_hudGrid = null;
			}

			if(_hudRect != null)
			{
				_hudRect.Dispose();
				_hudRect = null;
			}

			if(IsInOrthoMode() == true)
			{
				_runtime.Camera.Mode = _saveCameraMode;
			}
		}

		private bool IsInOrthoMode()
		{
			return (_runtime.Camera.Mode == CameraMode.Orthographic);
		}

		/// <summary>
		/// Saves mode and planes before anything changes, so leaving or stopping a tour can restore
		/// them. Both matrices are built before the camera is switched to this provider, so its
		/// first request gets current matrices.
		/// </summary>
		private void EnterOrthoMode()
		{
			_saveCameraMode = _runtime.Camera.Mode;
			_saveFarPlane = _runtime.Camera.Farplane;
			_saveNearPlane = _runtime.Camera.Nearplane;

			UpdateViewMatrix();
			UpdateMatrices();

			_runtime.Camera.MatrixProvider = this;
			_runtime.Camera.Mode = CameraMode.Orthographic;
			// The point cloud is forced on in orthographic mode; the previous visibility is saved
			// for LeaveOrthoMode.
			_savePointCloudVisible = _PointCloudService.RenderPointCloud;

			_PointCloudService.RenderPointCloud = true;

			_form._dataManager.StreetStyle = SimpleFeatureStyle.Outline_Gray50;
		}
		private void LeaveOrthoMode()
		{
			// Restores the black outline style and the point cloud visibility. A saved
			// orthographic mode maps to FournPi so that leaving always exits orthographic mode.
			// Near and far planes are restored only in StartStopTour.
			_form._dataManager.StreetStyle = SimpleFeatureStyle.Outline_Black;
			_runtime.Camera.Mode = (_saveCameraMode == CameraMode.Orthographic ? CameraMode.FournPi : _saveCameraMode);
			_PointCloudService.RenderPointCloud = _savePointCloudVisible;

			if(_hudGrid != null)
			{
				_hudGrid.Dispose();
			}
			_hudGrid = null;

			if(_hudRect != null)
			{
				_hudRect.Dispose();
			}
			_hudRect = null;
		}

		private void ToggleOrthoMode()
		{
			// Either branch ends in UpdateUI, which enables the camera group only while
			// orthographic.
			if(IsInOrthoMode() == false)
			{
				EnterOrthoMode();
			}
			else
			{
				LeaveOrthoMode();
			}

			UpdateUI();
			_runtime.Render();
		}

		private bool HasTour()
		{
			// A tour range exists only after LeaveSelectStartEndIndex has copied a picked pair
			// here.
			return (_curTour != null);
		}

		private bool IsInSelectStartEndIndex()
		{
			return (_curSelected != null);
		}

		private void EnterSelectStartEndIndex()
		{
			_btnSelectPano.Enabled = false;
			// -1 marks an unfilled slot; mouse down fills value1 first and then value2.
			_curSelected = new Pair<int>(-1, -1);
		}

		private void LeaveSelectStartEndIndex()
		{
			_btnSelectPano.Enabled = true;

			// Copies whatever was picked, including -1 slots after Escape. Escape with no picking
			// in progress sets _curTour to null, and HasTour is then false.
			_curTour = _curTour = _curSelected;
			_curSelected = null;
		}

		/// <summary>
		/// Calls from other threads are re-posted to the UI thread with BeginInvoke and return at
		/// once.
		/// </summary>
		public void UpdateUI()
		{
			if(this.InvokeRequired == true)
			{
				this.BeginInvoke(new Func(UpdateUI));
				return;
			}

			UpdatePanoramaLabel();

			// Raised around the control writes below, so the value-changed handlers return early
			// instead of feeding values back into the fields.
			_bUpdatingUI = true;

			Shared.Classes.ExtensionMethods.SetValueSafe(_udSpeed, (decimal)_FlightManager.CameraSpeed);

			Shared.Classes.ExtensionMethods.SetValueSafe(_udUpOffset, (decimal)_OffsetUp);
			Shared.Classes.ExtensionMethods.SetValueSafe(_udRightOffset, (decimal)_OffsetRight);
			Shared.Classes.ExtensionMethods.SetValueSafe(_udDownOffset, -(decimal)_OffsetUp);
			Shared.Classes.ExtensionMethods.SetValueSafe(_udLeftOffset, -(decimal)_OffsetRight);

			Shared.Classes.ExtensionMethods.SetValueSafe(_udDistance, (decimal)_fFarplane);
			Shared.Classes.ExtensionMethods.SetValueSafe(_udZoomWidth, (decimal)_fOrthoWidth);
			Shared.Classes.ExtensionMethods.SetValueSafe(_udZoomHeight, (decimal)_fOrthoHeight);
			Shared.Classes.ExtensionMethods.SetValueSafe(_udTilt, (decimal)_fTilt);

			float fAspectRatio = (float)WPixelResolution / (float)HPixelResolution;
			string sAspectRatio;
			if(fAspectRatio > 1.0f)
				sAspectRatio = "1 : " + fAspectRatio.ToString("#,0.00",CultureInfo.InvariantCulture);
			else if(fAspectRatio < 1.0f)
			{
				float fInvAspectRatio = 1 / fAspectRatio;
				sAspectRatio = fInvAspectRatio.ToString("#,0.00", CultureInfo.InvariantCulture) + " : 1";
			}
			else
				sAspectRatio = "1 : 1";

			_lblAspectRatio.Text = sAspectRatio;

			// Button text follows the flight status: Pause while running, Resume while paused,
			// Start before the first start.
			switch(_FlightManager.Status)
			{
				case RouteStatus.Started:
				{
					_btnStartTour.Text = "Pause";
					break;
				}
				case RouteStatus.Paused:
				{
					_btnStartTour.Text = "Resume";
					break;
				}
				case RouteStatus.NeverStarted:
				{
					_btnStartTour.Text = "Start";
					break;
				}
			}

			_btnSelectPano.Enabled = (IsInSelectStartEndIndex() == false);

			_picController.UpdatePanoramaLabel();
			_btnLeavePanomode.Enabled = _picController.InPanoMode;

			// While picking, every group is disabled. Otherwise all groups are enabled except
			// camera control, which follows orthographic mode.
			if(IsInSelectStartEndIndex() == true)
			{
				_groupCameraControl.Enabled = _groupPanoramaControl.Enabled = _groupTourControl.Enabled = _groupShapecontrol.Enabled = false;
			}
			else
			{
				_groupShapecontrol.Enabled = _groupPanoramaControl.Enabled = _groupTourControl.Enabled = true;
				_groupCameraControl.Enabled = IsInOrthoMode();
			}

			_udShapeHeightFixed.Enabled = _radioFixedHeight.Checked;
			_udShapeHeightRelative.Enabled = _radioRelativeCameraHeight.Checked;

			_bUpdatingUI = false;
		}

		#endregion CleanUp and Mode Changes

		#region Tour Handling

		/// <summary>
		/// Branches on flight status. A started or paused tour restores camera mode and planes,
		/// stops, and unregisters this form's keyboard listener. A tour that has never started
		/// registers the listener, enters orthographic mode and plays.
		/// </summary>
		private void StartStopTour()
		{
			if(_FlightManager.Status != RouteStatus.NeverStarted)
			{
				_runtime.Camera.Mode = (_saveCameraMode == CameraMode.Orthographic ? CameraMode.FournPi : _saveCameraMode);
				_runtime.Camera.Nearplane = _saveNearPlane;
				_runtime.Camera.Farplane = _saveFarPlane;
				_FlightManager.Stop();

				_ctrlViewer.UnregisterToolListener((IToolKeyboardListener)this);
				_runtime.Render();
			}
			else
			{
				_ctrlViewer.RegisterToolListener((IToolKeyboardListener)this);

				EnterOrthoMode();
				UpdateWayPointsAndPlay();
			}
		}

		/// <summary>
		/// Chooses the picture range in order of priority: both text boxes filled, then a picked
		/// tour, then up to 50 pictures from the active one clamped to the last index, otherwise
		/// every image.
		/// </summary>
		private void UpdateWayPointsAndPlay()
		{
			_FlightManager.CameraSpeed = (float)_udSpeed.Value;

			List<Location> wayPoints = new List<Location>(_PanoramaService.TotalPanoramaCount);
			int iStart = 0, iEnd = _PanoramaService.Images.Count;

			if(string.IsNullOrEmpty(_textStartPic.Text) == false &&
			   string.IsNullOrEmpty(_textEndPic.Text) == false)
			{
				iStart = int.Parse(_textStartPic.Text);
				iEnd = int.Parse(_textEndPic.Text);
			}
			else if(HasTour() == true)
			{
				iStart = _curTour.value1;
				iEnd = _curTour.value2;
			}
			else if(_PanoramaService.CurrentActivatedIndex != -1)
			{
				iStart = _PanoramaService.CurrentActivatedIndex;
				iEnd = iStart + 50;
				if(iEnd >= _PanoramaService.TotalPanoramaCount)
					iEnd = _PanoramaService.TotalPanoramaCount - 1;
			}

			// iEnd is exclusive in both directions: 10 to 14 visits 10 to 13, and 14 to 10 visits
			// 14 down to 11. Equal bounds produce no waypoints.
			int iDir = iStart < iEnd ? 1 : -1;
			float iLength = 0.0f;
			SlimMath.Vector3 vLast = SlimMath.Vector3.Zero;
			for(int i = iStart; (iDir > 0 ? i < iEnd : i > iEnd); i += iDir)
			{
				SlimMath.Vector3 vCur = _PanoramaService.Images[i].Position.Model;
				// The length sums straight distances between consecutive picture positions,
				// skipping the first because it has no predecessor.
				if(i != iStart)
					iLength += (vCur-vLast).Length;
				vLast = vCur;
				wayPoints.Add(_PanoramaService.Images[i].Position);
			}

			_lblCurrentLength.Text = iLength.ToString("#.000", CultureInfo.InvariantCulture);

			_FlightManager.Play(this, wayPoints);
		}

		/// <summary>
		/// Builds the orthographic view from the camera pose, the offsets and the tilt. The right
		/// axis is the normalised cross product of direction and up, scaled by _OffsetRight, and up
		/// scaled by _OffsetUp is added to it. Tilt replaces the direction's Y. Only the view
		/// matrix is invalidated.
		/// </summary>
		private void UpdateViewMatrix()
		{
			Location pos = _runtime.Camera.Position;
			Vector3 position = MelnoNo.BasicRuntime.Utils.SlimToXna.V(pos.Model);

			Vector3 direction = MelnoNo.BasicRuntime.Utils.SlimToXna.V(_runtime.Camera.Direction);
			Location lookAt = pos + (_runtime.Camera.Direction * (_fFarplane / 2.0f));

			Vector3 vPosition;
			Vector3 vTarget;

			if(_OffsetRight != 0.0f || _OffsetUp != 0.0f)
			{
				Vector3 vRight;
				if(_OffsetRight != 0.0f)
				{
					vRight = Vector3.Cross(direction, MelnoNo.BasicRuntime.Utils.SlimToXna.V(_runtime.Camera.Up));
					vRight.Normalize();
					vRight *= _OffsetRight;
				}
				else
				{
					vRight = new Vector3();
				}

				vRight += MelnoNo.BasicRuntime.Utils.SlimToXna.V(_runtime.Camera.Up * _OffsetUp);
				vPosition = position + vRight;
				direction.Y = -_fTilt;
				vTarget = vPosition + direction;
			}
			else
			{
				vPosition = position;
				direction.Y = -_fTilt;
				vTarget = vPosition + direction;
			}

			_matView = Matrix.CreateLookAt(vPosition, vTarget, MelnoNo.BasicRuntime.Utils.SlimToXna.V(_runtime.Camera.Up));
			_runtime.Camera.InvalidateMatrices(true, false);
			_runtime.Render();
		}
		private void UpdateMatrices()
		{
			// Centres the depth range on the eye, so anything within half the distance, even
			// behind the camera, is drawn: 20 gives -10 to 10.
			float fNear = -_fFarplane / 2.0f;
			float fFar = _fFarplane / 2.0f;

			_matProjection = Matrix.CreateOrthographic(_fOrthoWidth, _fOrthoHeight, fNear, fFar);
			_runtime.Camera.InvalidateMatrices(false, true);
			_runtime.Render();
		}
		/// <summary>
		/// Pixel offset from the viewport centre: (500, 300) in an 800 by 600 viewport gives (100,
		/// 0).
		/// </summary>
		private Size GetRelativeToCenter(Point p)
		{
			Size szVP = new Size(ViewPortWidth / 2, ViewPortHeight / 2);
			return new Size(p) - szVP;
		}

		/// <summary>
		/// Draws the grid into a viewport-sized bitmap and replaces the grid HUD with it. With zero
		/// lines in both directions, or outside orthographic mode, it only removes the HUD.
		/// </summary>
		private void UpdateGrid()
		{
			int iLinesHorizontal = (int)_udHorizontal.Value;
			int iLinesVertical = (int)_udVertical.Value;
			float fDegRotate = SlimMath.MathHelper.DegreesToRadians((float)_udRotate.Value);

			if((iLinesHorizontal == 0 && iLinesVertical == 0) || IsInOrthoMode() == false)
			{
				if(_hudGrid != null)
				{
					_hudGrid.Dispose();
					_hudGrid = null;
				}

				_runtime.Render();
				return;
			}

			using(var bitmap = new Bitmap(ViewPortWidth, ViewPortHeight))
			{
				PointF pCenter = new PointF(ViewPortWidth / 2.0f, ViewPortHeight / 2.0f);
				// Lines run the viewport diagonal to each side of the centre, so they still cross
				// the whole viewport after rotating to any angle in the ±89° range.
				float fViewPortDiag = (float)Math.Sqrt(pCenter.X * pCenter.X + pCenter.Y * pCenter.Y);

				Pair<Vector3>[] horizontal = null;
				Pair<Vector3>[] vertical = null;
				Pair<string, Vector3>[] metricLabelsHorizontal = null;
				Pair<string, Vector3>[] metricLabelsVertical = null;

				if(iLinesHorizontal > 0)
				{
					// n lines split the height into n+1 gaps, plus one edge line at each border.
					// Each step's label is the gap in pixels times metres per pixel.
					float fHeightPerLine = (float)ViewPortHeight / (float)(iLinesHorizontal + 1);
					float fStep = fHeightPerLine * HPixelResolution;

					//+2: 2 zusätzliche Linien an den Rand!
					horizontal = new Pair<Vector3>[iLinesHorizontal + 2];
					metricLabelsHorizontal = new Pair<string, Vector3>[iLinesHorizontal + 2];
					// Shows three decimals below a 4-unit view so that small steps stay distinct.
					string sMetricLabelFormat = (_fOrthoHeight < 4 ? "#,0.000" : "#,0.00");

					Vector3 vLeft = new Vector3(pCenter.X - fViewPortDiag, -1, 0.0f);
					Vector3 vRight = new Vector3(pCenter.X + fViewPortDiag, -1, 0.0f);
					Vector3 vLabel = new Vector3(0.0f, 0.0f, 0.0f);
					// The first label is minus the rounded-up half count of steps. For 3 lines
					// over 600 px at 0.05 m/px, the gap is 150 px and the step 7.5, giving labels
					// -15, -7.5, 0, 7.5, 15 with 0 on the centre line.
					float fLabel = -(iLinesHorizontal / 2 + (iLinesHorizontal % 2)) * fStep;

					horizontal[0] = new Pair<Vector3>(vLeft, vRight);
					metricLabelsHorizontal[0] = new Pair<string, Vector3>(fLabel.ToString(sMetricLabelFormat, CultureInfo.InvariantCulture), vLabel);

					float fY = fHeightPerLine;
					fLabel += fStep;
					for(int h = 1; h < iLinesHorizontal + 1; ++h)
					{
						vLeft = new Vector3(pCenter.X - fViewPortDiag, fY, 0.0f);
						vRight = new Vector3(pCenter.X + fViewPortDiag, fY, 0.0f);
						vLabel = new Vector3(0.0f, fY, 0.0f);

						horizontal[h] = new Pair<Vector3>(vLeft, vRight);
						metricLabelsHorizontal[h] = new Pair<string, Vector3>(fLabel.ToString(sMetricLabelFormat, CultureInfo.InvariantCulture), vLabel);

						fY += fHeightPerLine;
						fLabel += fStep;
					}

					vLeft = new Vector3(pCenter.X - fViewPortDiag, ViewPortHeight, 0.0f);
					vRight = new Vector3(pCenter.X + fViewPortDiag, ViewPortHeight, 0.0f);
					vLabel = new Vector3(0.0f, ViewPortHeight, 0.0f);

					horizontal[iLinesHorizontal + 1] = new Pair<Vector3>(vLeft, vRight);
					metricLabelsHorizontal[iLinesHorizontal + 1] = new Pair<string, Vector3>(fLabel.ToString(sMetricLabelFormat, CultureInfo.InvariantCulture), vLabel);
				}

				if(iLinesVertical > 0)
				{
					// Vertical lines mirror the horizontal case along X, using the width and the
					// horizontal resolution.
					float fWidthPerLine = (float)ViewPortWidth / (float)(iLinesVertical + 1);
					float fStep = fWidthPerLine * WPixelResolution;

					//+2: 2 zusätzliche Linien an den Rand!
					vertical = new Pair<Vector3>[iLinesVertical + 2];
					metricLabelsVertical = new Pair<string, Vector3>[iLinesVertical + 2];
					string sMetricLabelFormat = (_fOrthoWidth < 4 ? "#,0.000" : "#,0.00");

					Vector3 vTop = new Vector3(-1, pCenter.Y - fViewPortDiag, 0.0f);
					Vector3 vBottom = new Vector3(-1, pCenter.Y + fViewPortDiag, 0.0f);
					Vector3 vLabel = new Vector3(0.0f, 0.0f, 0.0f);

					float fLabel = -(iLinesVertical / 2 + iLinesVertical % 2) * fStep;

					vertical[0] = new Pair<Vector3>(vTop, vBottom);
					metricLabelsVertical[0] = new Pair<string, Vector3>(fLabel.ToString(sMetricLabelFormat, CultureInfo.InvariantCulture), vLabel);

					float fX = fWidthPerLine;
					fLabel += fStep;
					for(int v = 1; v < iLinesVertical + 1; ++v)
					{
						vTop = new Vector3(fX, pCenter.Y - fViewPortDiag, 0.0f);
						vBottom = new Vector3(fX, pCenter.Y + fViewPortDiag, 0.0f);
						vLabel = new Vector3(fX, 0.0f, 0.0f);

						vertical[v] = new Pair<Vector3>(vTop, vBottom);
						metricLabelsVertical[v] = new Pair<string, Vector3>(fLabel.ToString(sMetricLabelFormat, CultureInfo.InvariantCulture), vLabel);

						fX += fWidthPerLine;
						fLabel += fStep;
					}

					vTop = new Vector3(ViewPortWidth, pCenter.Y - fViewPortDiag, 0.0f);
					vBottom = new Vector3(ViewPortWidth, pCenter.Y + fViewPortDiag, 0.0f);
					vLabel = new Vector3(ViewPortWidth, 0.0f, 0.0f);

					vertical[iLinesVertical + 1] = new Pair<Vector3>(vTop, vBottom);
					metricLabelsVertical[iLinesVertical + 1] = new Pair<string, Vector3>(fLabel.ToString(sMetricLabelFormat, CultureInfo.InvariantCulture), vLabel);
				}

				// Rotates about the viewport centre by translating to the origin, rotating around
				// Z and translating back. XNA multiplies row vectors, so the product applies left
				// to right.
				if(fDegRotate != 0)
				{
					Matrix matRot = Matrix.CreateTranslation(-pCenter.X, -pCenter.Y, 0.0f);
					matRot = matRot * Matrix.CreateRotationZ(fDegRotate);
					matRot = matRot * Matrix.CreateTranslation(pCenter.X, pCenter.Y, 0.0f);

					if(horizontal != null)
					{
						for(int h = 0; h < horizontal.Length; ++h)
						{
							horizontal[h].value1 = Vector3.Transform(horizontal[h].value1, matRot);
							horizontal[h].value2 = Vector3.Transform(horizontal[h].value2, matRot);
						}
					}
					if(metricLabelsHorizontal != null)
					{
						for(int h = 0; h < metricLabelsHorizontal.Length; ++h)
						{
							metricLabelsHorizontal[h].value2 = Vector3.Transform(metricLabelsHorizontal[h].value2, matRot);
						}
					}

					if(vertical != null)
					{
						for(int v = 0; v < vertical.Length; ++v)
						{
							vertical[v].value1 = Vector3.Transform(vertical[v].value1, matRot);
							vertical[v].value2 = Vector3.Transform(vertical[v].value2, matRot);
						}
					}
					if(metricLabelsVertical != null)
					{
						for(int v = 0; v < metricLabelsVertical.Length; ++v)
						{
							metricLabelsVertical[v].value2 = Vector3.Transform(metricLabelsVertical[v].value2, matRot);
						}
					}
				}

				// Lines use the panel colour at full opacity; labels are black text on white
				// plates.
				float fPen = 1.0f;
				Color penColor = System.Drawing.Color.FromArgb(255, _panelGridcolor.BackColor);
				Pen stdGridHorizontalPen = new Pen(penColor, fPen);
				Brush stdGridMetricLabelHorizontalFontBrush = new SolidBrush(Color.Black);
				Brush stdGridMetricLabelHorizontalFontBackplateBrush = new SolidBrush(Color.White);

				Pen stdGridVerticalPen = new Pen(penColor, fPen); ;
				Brush stdGridMetricLabelVerticalFontBrush = new SolidBrush(Color.Black);
				Brush stdGridMetricLabelVerticalFontBackplateBrush = new SolidBrush(Color.White);

				float fontSize = 8.25f;
				var gridMetricLabelFont = new Font("Microsoft Sans Serif", fontSize);
				var gridMetricLabelFormat = new StringFormat();

				using(Graphics g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.Transparent);

					if(horizontal != null)
					{
						foreach(var pair in horizontal)
						{
							g.DrawLine(stdGridHorizontalPen, pair.value1.X, pair.value1.Y, pair.value2.X, pair.value2.Y);
						}
					}
					if(vertical != null)
					{
						foreach(var pair in vertical)
						{
							g.DrawLine(stdGridVerticalPen, pair.value1.X, pair.value1.Y, pair.value2.X, pair.value2.Y);
						}
					}

					int iWidthAdded = 0;
					if(metricLabelsHorizontal != null)
					{
						int iFirst = 0;
						foreach(var pair in metricLabelsHorizontal)
						{
							SizeF labelSize = g.MeasureString(pair.value1, gridMetricLabelFont);

							float fX = pair.value2.X;
							float fY = pair.value2.Y;

							// These loops nudge a label one pixel at a time until a partly hidden
							// label fits inside the viewport. Labels lying wholly beyond the right
							// or bottom edge are left where they are.
							while(fX < 0 && fX > -labelSize.Width)
							{
								++fX;
							}
							while(fY < 0 && fY > -labelSize.Height)
							{
								++fY;
							}
							while(fX > 0 && fX > ViewPortWidth - labelSize.Width)
							{
								if(fX - labelSize.Width > ViewPortWidth)
									break;
								--fX;
							}
							while(fY > 0 && fY > ViewPortHeight - labelSize.Height)
							{
								if(fY - labelSize.Height > ViewPortHeight)
									break;
								--fY;
							}
							// The first horizontal label is moved down by its own height when
							// vertical labels exist. Its width is recorded so the first vertical
							// label can be pushed right past it, keeping the two from covering
							// each other.
							if(iFirst++ == 0)
							{
								if(vertical != null)
									fY += labelSize.Height;
								iWidthAdded += (int)labelSize.Width;
							}

							g.FillRectangle(stdGridMetricLabelHorizontalFontBackplateBrush, fX, fY, labelSize.Width, labelSize.Height);
							g.DrawString(pair.value1, gridMetricLabelFont, stdGridMetricLabelHorizontalFontBrush, fX, fY, gridMetricLabelFormat);
						}
					}
					if(metricLabelsVertical != null)
					{
						int iFirst = 0;
						foreach(var pair in metricLabelsVertical)
						{
							SizeF labelSize = g.MeasureString(pair.value1, gridMetricLabelFont);

							float fX = pair.value2.X;
							float fY = pair.value2.Y;

							while(fX < 0 && fX > -labelSize.Width)
							{
								++fX;
							}
							while(fY < 0 && fY > -labelSize.Height)
							{
								++fY;
							}
							while(fX > 0 && fX > ViewPortWidth - labelSize.Width)
							{
								if(fX - labelSize.Width > ViewPortWidth)
									break;
								--fX;
							}
							while(fY > 0 && fY > ViewPortHeight - labelSize.Height)
							{
								if(fY - labelSize.Height > ViewPortHeight)
									break;
								--fY;
							}
							if(iFirst++ == 0 && fX >= 0.0f && fX < iWidthAdded)
							{
								fX = iWidthAdded;
							}

							g.FillRectangle(stdGridMetricLabelVerticalFontBackplateBrush, fX, fY, labelSize.Width, labelSize.Height);
							g.DrawString(pair.value1, gridMetricLabelFont, stdGridMetricLabelVerticalFontBrush, fX, fY, gridMetricLabelFormat);
						}
					}
				}
				// The bitmap is encoded as BMP into a memory stream rewound to the start, because
				// the HUD element is created from that stream.
				var stream = new MemoryStream();

				bitmap.Save(stream, ImageFormat.Bmp);
				stream.Position = 0;

				if(_hudGrid != null)
				{
					_hudGrid.Dispose();
				}

				_hudGrid = _runtime.Hud.CreateHudElement(0, 0, ViewPortHeight, ViewPortWidth, stream);
			}

			_runtime.Render();
		}

		/// <summary>
		/// Draws a square, a quarter of the viewport width, with an 8-pixel half-transparent red
		/// border. Mouse move then stretches it to the dragged area with SetPosition.
		/// </summary>
		private void CreateRectHud(int x, int y, int width, int height)
		{
			using(var bitmap = new Bitmap(ViewPortWidth / 4, ViewPortWidth / 4))
			{
				Graphics g = Graphics.FromImage(bitmap);

				Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
				g.DrawRectangle(new Pen(Color.FromArgb(128, 255, 0, 0), 8), rect);

				var stream = new MemoryStream();

				bitmap.Save(stream, ImageFormat.Bmp);
				stream.Position = 0;

				if(_hudRect != null)
				{
					_hudRect.Dispose();
				}

				_hudRect = _runtime.Hud.CreateHudElement(x, y, y + height, x + width, stream);
			}
		}

		#endregion Tour Handling

		#region IRouteManagerListener interface

		/// <summary>
		/// Moves the camera to the frame's position and flattens its direction onto the horizontal
		/// plane, so a tour never pitches the view. Only _fTilt adds a vertical component, when the
		/// view matrix is rebuilt.
		/// </summary>
		public void OnFrameReady(FrameValues value)
		{
			_lastFrame = value;

			_runtime.Camera.Position = value.Pos;

			SlimMath.Vector3 dir = new SlimMath.Vector3(value.Direction.X, 0.0f, value.Direction.Z);
			dir.Normalize();
			_runtime.Camera.Direction = dir;

			UpdateViewMatrix();
		}

		public void OnStatusChanged(RouteStatus status)
		{
			// Updates controls only when called on the UI thread; other calls change nothing here.
			if(this.InvokeRequired == false)
			{
				UpdateUI();
			}
		}

		public void OnExceptionOccured(Exception ex)
		{
			if(Debugger.IsAttached == true)
				Debugger.Break();
		}

		#endregion IRouteManagerListener interface

		#region ICameraMatrixProvider interface

		/// <summary>
		/// Returns the cached matrix and ignores the camera's arguments, so changes reach the
		/// screen only through UpdateViewMatrix or OnFrameReady.
		/// </summary>
		public Matrix GetView(Location pos, SlimMath.Vector3 dir)
		{
			return _matView;
		}
		public Matrix GetProjection()
		{
			return _matProjection;
		}
		public Matrix GetWorld()
		{
			return _matWorld;
		}

		#endregion ICameraMatrixProvider interface

		#region IMouseHandlerListener interface

		/// <summary>
		/// Records the press point for panning, rectangles and grid rotation. While picking, the
		/// event is always cancelled. A left click picks only when pictures are loaded and picture
		/// mode is off: the first click sets the start, the second sets the end and ends picking.
		/// </summary>
		public void OnRenderControlMouseDown(MouseEventArgs args, out bool bCancelEvent)
		{
			bCancelEvent = false;

			_ptPanningStart.X = args.X;
			_ptPanningStart.Y = args.Y;

			if(IsInSelectStartEndIndex() == true)
			{
				//Derzeit nur bei Pano-Modus möglich
				if(_PanoramaService.ArePanoramaPicturesLoaded == true && _picController.InPanoMode == false)
				{
					if(args.Button == MouseButtons.Left)
					{
						PanoramaPicture panoPic = _PanoramaService.TrySelect(args.X, args.Y);
						if(panoPic != null)
						{
							if(_curSelected.value1 == -1)
							{
								_curSelected.value1 = panoPic.Index;
								_textStartPic.Text = _curSelected.value1.ToString();
							}
							else
							{
								_curSelected.value2 = panoPic.Index;
								_textEndPic.Text = _curSelected.value2.ToString();
								LeaveSelectStartEndIndex();
								UpdateUI();
							}
							_ctrlViewer.Runtime.Render();
						}
					}
				}
				bCancelEvent = true;
			}
		}

		/// <summary>
		/// While picking, hovering re-renders when the pointer is over a picture. In orthographic
		/// mode a pressed button selects one action: with T held it tilts, with Control it drags
		/// the rectangle, with Shift it rotates the grid, and otherwise it pans.
		/// </summary>
		public void OnRenderControlMouseMove(MouseEventArgs args, out bool bCancelEvent)
		{
			bCancelEvent = false;
			if(IsInSelectStartEndIndex() == true)
			{
				PanoramaPicture panoPic = _PanoramaService.TryHover(args.X, args.Y);
				if(panoPic != null)
				{
					_ctrlViewer.Runtime.Render();
				}
			}

			if(IsInOrthoMode() == false)
				return;

			if(args.Button != MouseButtons.None)
			{
				if(_listPressedKeys.Contains(Keys.T))
				{
					// dY is measured from the press point, which this branch leaves unchanged.
					// Each 100 pixels changes tilt by 0.01, clamped to the tilt box range.
					int dY = args.Y - _ptPanningStart.Y;
					if(dY != 0)
					{
						decimal dvNextTilt = (decimal)_fTilt - (dY / 10000m);
						dvNextTilt = Math.Max(_udTilt.Minimum, dvNextTilt);
						dvNextTilt = Math.Min(_udTilt.Maximum, dvNextTilt);
						_fTilt = (float)dvNextTilt;

						UpdateUI();
						UpdateViewMatrix();
					}
				}
				else if(_bDrawingRect == true)
				{
					int dX = args.X - _ptPanningStart.X;
					int dY = args.Y - _ptPanningStart.Y;

					if(dX != 0 || dY != 0)
					{
						if(_hudRect == null)
						{
							CreateRectHud(_ptPanningStart.X, _ptPanningStart.Y, dX, dY);
						}

						_hudRect.SetPosition(_ptPanningStart.Y, _ptPanningStart.X,
											  _ptPanningStart.Y + dY, _ptPanningStart.X + dX);
						_runtime.Render();
					}
				}
				else if(_bManupilatingGrid == true)
				{
					// Grid rotation also measures from the press point: 0.01 degrees per pixel,
					// with dragging down turning it negative.
					int dY = args.Y - _ptPanningStart.Y;

					Shared.Classes.ExtensionMethods.SetValueSafe(_udRotate, (_udRotate.Value - (decimal)(dY * 0.01f)));
					UpdateGrid();
					_runtime.Render();
				}
				else
				{
					int dX = _ptPanningStart.X - args.X;
					int dY = _ptPanningStart.Y - args.Y;

					if(dX != 0 || dY != 0)
					{
						// Pixel drag times metres per pixel gives the offset change. Dragging 80
						// px left with a width of 10 over 800 px adds 1 to _OffsetRight, so the
						// content follows the pointer.
						float dvx = _fOrthoWidth * (dX) / ViewPortWidth;
						float dvy = _fOrthoHeight * (dY) / ViewPortHeight;

						_OffsetRight += dvx;
						_OffsetUp -= dvy;

						UpdateUI();
						UpdateViewMatrix();
					}
					// Moving the start point after each step makes the next move's delta
					// incremental.
					_ptPanningStart = args.Location;
				}
			}

			_ptPanningEnd = args.Location;
			bCancelEvent = true;
		}

		public void OnRenderControlMouseUp(MouseEventArgs args, bool bMouseMovedAfterDown, out bool bCancelEvent)
		{
			bCancelEvent = false;
			if(IsInOrthoMode() == false)
				return;

			// Zooms to the dragged rectangle. Its pixel size times the current resolution becomes
			// the new view size, and the offsets shift by its centre's distance from the viewport
			// centre. A drag with zero width or height only removes the overlay.
			if(_bDrawingRect == true)
			{
				if(_hudRect != null)
				{
					_hudRect.Dispose();
					_hudRect = null;
				}

				int iWidth = Math.Abs(_ptPanningStart.X - args.X);
				int iHeight = Math.Abs(_ptPanningStart.Y - args.Y);

				if(iWidth != 0 && iHeight != 0)
				{
					int iX = Math.Min(_ptPanningStart.X, args.X);
					int iY = Math.Min(_ptPanningStart.Y, args.Y);
					Point pCenter = new Point(iX + iWidth / 2, iY + iHeight / 2);
					Size szRelFromCenter = GetRelativeToCenter(pCenter);

					// The resolutions are read before the width and height change, because both
					// properties are computed from those fields. Example: 800 by 600 at 0.0125
					// m/px, with a 200 by 150 rectangle centred at (500, 300), gives 2.5 by 1.875
					// and adds 1.25 to _OffsetRight.
					float pixelResolutionW = WPixelResolution;
					float pixelResolutionH = HPixelResolution;

					_fOrthoWidth = (pixelResolutionW * iWidth);
					_fOrthoHeight = (pixelResolutionH * iHeight);

					//Offset nach rechts und oben sollen positiv sein! Daher "invertieren"
					_OffsetRight += szRelFromCenter.Width * pixelResolutionW;
					_OffsetUp -= szRelFromCenter.Height * pixelResolutionH;

					UpdateUI();
					UpdateGrid();
					UpdateViewMatrix();
					UpdateMatrices();
				}
			}

			// Marks that no drag is in progress until the next mouse down.
			_ptPanningStart.X = _ptPanningStart.Y = -1;
			bCancelEvent = true;
		}

		public void OnRenderControlMouseMoveIntermittent(MouseEventArgs args, out bool bCancelEvent)
		{
			bCancelEvent = false;
		}

		/// <summary>
		/// Outside orthographic mode the wheel goes to the picture controller. In orthographic
		/// mode, holding Shift changes both grid line counts by one per event. Otherwise each notch
		/// of 120 changes the width by one unit and the height keeps the aspect ratio: 10 by 7.5
		/// scrolled up becomes 9 by 6.75.
		/// </summary>
		public void OnRenderControlMouseWheel(MouseEventArgs args, out bool bCancelEvent)
		{
			bCancelEvent = false;
			if(IsInOrthoMode() == false)
			{
				_picController.OnRenderControlMouseWheel(args, out bCancelEvent);
			}
			if(bCancelEvent == true)
			{
				return;
			}

			if(IsInOrthoMode() == false)
				return;

			float fDelta = args.Delta / 120f;
			bool bAction = true;
			if(_bManupilatingGrid == true)
			{
				Shared.Classes.ExtensionMethods.SetValueSafe(_udHorizontal, _udHorizontal.Value + (fDelta > 0.0f ? 1 : -1));
				Shared.Classes.ExtensionMethods.SetValueSafe(_udVertical, _udVertical.Value + (fDelta > 0.0f ? 1 : -1));

				UpdateGrid();

				_runtime.Render();
				bAction = false;
			}

			if(bAction == true)
			{
				float fAspectRatio = _fOrthoWidth / _fOrthoHeight;

				// The width changes only while it stays positive, so zooming in can never invert
				// or collapse the projection.
				if(_fOrthoWidth - fDelta > 0.0f)
					_fOrthoWidth -= fDelta;
				_fOrthoHeight = (_fOrthoWidth / fAspectRatio);

				UpdateUI();
				UpdateGrid();
				UpdateMatrices();
				UpdateViewMatrix();
			}

			bCancelEvent = true;
		}

		public void OnRenderControlMouseDoubleClick(MouseEventArgs args, out bool bCancelEvent)
		{
			bCancelEvent = _picController.OnRenderControlMouseDoubleClick(args);
		}

		/// <summary>
		/// Clears held keys and stops a running or paused tour, so no mode survives after the
		/// listener is removed.
		/// </summary>
		public void OnMouseListenerUnregistered()
		{
			_listPressedKeys.Clear();
			_bDrawingRect = _bDrawingRect = false;

			if(_FlightManager.Status != RouteStatus.NeverStarted)
			{
				StartStopTour();
			}
		}

		#endregion IMouseHandlerListener interface

		#region IKeyboardHandlerListener interface

		public void OnRenderControlProcessCmdKey(ref Message msg, Keys keyData, out bool bCancel)
		{
			// A key that ProcessCmdKey handles cancels further processing in the render control.
			bCancel = ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// Control and Shift switch on the rectangle and grid modes. Key up clears each mode only
		/// when its modifier is no longer reported as down.
		/// </summary>
		public void OnRenderControlKeyDown(KeyEventArgs e, out bool bCancel)
		{
			if(e.Control == true)
			{
				_bDrawingRect = true;
			}
			if(e.Shift == true)
			{
				_bManupilatingGrid = true;
			}

			IsControlPressed = e.Control;
			IsShiftPressed = e.Shift;

			if(_listPressedKeys.Contains(e.KeyCode) == false)
			{
				_listPressedKeys.Add(e.KeyCode);
			}

			bCancel = false;
		}

		public void OnRenderControlKeyUp(KeyEventArgs e, out bool bCancel)
		{
			if(e.Control == false)
			{
				_bDrawingRect = false;
			}
			if(e.Shift == false)
			{
				_bManupilatingGrid = false;
			}

			IsControlPressed = e.Control;
			IsShiftPressed = e.Shift;

			_listPressedKeys.Remove(e.KeyCode);

			bCancel = false;
		}

		public void OnKeyboardListenerUnregistered()
		{
			_listPressedKeys.Clear();
			_bDrawingRect = false;

			if(_FlightManager.Status != RouteStatus.NeverStarted)
			{
				StartStopTour();
			}
		}

		#endregion IKeyboardHandlerListener interface

		#region IPanoramaButtonProvider interface

		public Control InvokeControl
		{
			get
			{
				//Dies muss Control sein, weil wir hier nicht in "querschnittlicher" Art und Weise Referenzen auf die Form erhalten!
				return this;
			}
		}
		public TrackBar TrackZoom
		{
			get
			{
				return (_trackPanoramaZoom);
			}
		}
		public TrackBar TrackGamma
		{
			get
			{
				return (_trackPanoramaGamma);
			}
		}
		public TrackBar TrackBrightness
		{
			get
			{
				return (_trackPanoramaBrightness);
			}
		}
		public TrackBar TrackContrast
		{
			get
			{
				return (_trackPanoramaContrast);
			}
		}

		public Button NextPanoramaButton
		{
			get
			{
				return _btnNextPanorama;
			}
		}
		public Button PreviousPanoramaButton
		{
			get
			{
				return _btnPreviousPanorama;
			}
		}
		public CheckBox RenderPanoramaCheckBox
		{
			get
			{
				return _checkRenderPanorama;
			}
		}
		public TextBox PanoramaIndexBox
		{
			get
			{
				return _textPanoramaIndex;
			}
		}
		public Label PanoramaIndexLabel
		{
			get
			{
				return _labelPanoramaIndex;
			}
		}
		public Label PanoramaNameLabel
		{
			get
			{
				return (null);
			}
		}
		#endregion IPanoramaButtonProvider interface

		#region IPanoramaModeListener interface

		public void OnFlyingToPano()
		{
			if(IsInOrthoMode() == true)
			{
				LeaveOrthoMode();
			}
		}
		/// <summary>
		/// Orthographic mode is left first. The slider then shows the panorama's transparency: an
		/// alpha of 0.25 puts it at 750 of 1000.
		/// </summary>
		public void OnPanoramaModeEntered()
		{
			if(IsInOrthoMode() == true)
			{
				LeaveOrthoMode();
			}
			Shared.Classes.ExtensionMethods.SetValueSafe(_trackTransparency, (int)((1.0f - _PanoramaService.PanoramaAlpha) * _trackTransparency.Maximum));

			UpdateUI();
		}
		public void OnPanoramaModeLeft()
		{
			// After leaving picture mode the slider again shows the street's transparency, which
			// the slider handler writes.
			Shared.Classes.ExtensionMethods.SetValueSafe(_trackTransparency, (int)((1.0f - _dataManager.StreetAlpha) * _trackTransparency.Maximum));

			UpdateUI();
		}

		private void UpdatePanoramaLabel()
		{
			// Shows the active picture's path on the parent form, or clears the label when no
			// picture is active.
			if(_PanoramaService != null && _PanoramaService.CurrentActivatedIndex != -1)
			{
				_form._formParts._labelCurrentPanorama.Text = _PanoramaService.Images[_PanoramaService.CurrentActivatedIndex].PanoramaPath;
			}
			else
			{
				_form._formParts._labelCurrentPanorama.Text = "";
			}
		}

		#endregion IPanoramaModeListener interface

		#region Getters

		private int ViewPortWidth
		{
			get
			{
				return _runtime.Camera.ViewportWidth;
			}
		}
		private int ViewPortHeight
		{
			get
			{
				return _runtime.Camera.ViewportHeight;
			}
		}

		/// <summary>
		/// Model units per pixel: a height of 7.5 over 600 px gives 0.0125. Panning, zoom
		/// rectangles, grid labels and the aspect label all scale by it.
		/// </summary>
		public float HPixelResolution
		{
			get
			{
				return (_fOrthoHeight / (float)ViewPortHeight);
			}
		}
		public float WPixelResolution
		{
			get
			{
				return (_fOrthoWidth / (float)ViewPortWidth);
			}
		}

		/// <summary>
		/// Mirrors the modifier state reported by the last key down or key up on the render
		/// control.
		/// </summary>
		public bool IsControlPressed { get; protected set; }

		public bool IsShiftPressed { get; protected set; }

		#endregion Getters

		#region Designer Data
		private global::System.Windows.Forms.NumericUpDown _udUpOffset;
		private global::System.Windows.Forms.NumericUpDown _udLeftOffset;
		private global::System.Windows.Forms.NumericUpDown _udRightOffset;
		private global::System.Windows.Forms.NumericUpDown _udDownOffset;
		private global::System.Windows.Forms.Button _btnStartTour;
		private global::System.Windows.Forms.NumericUpDown _udSpeed;
		private global::System.Windows.Forms.Label label1;
		private global::System.Windows.Forms.Label label2;
		private global::System.Windows.Forms.Label label3;
		private global::System.Windows.Forms.NumericUpDown _udDistance;
		private global::System.Windows.Forms.Button _btnResetTour;
		private global::System.Windows.Forms.NumericUpDown _udZoomWidth;
		private global::System.Windows.Forms.Label label4;
		private global::System.Windows.Forms.NumericUpDown _udTilt;
		private global::System.Windows.Forms.Label label5;
		private global::System.Windows.Forms.Button _btnResetCamera;
		private global::System.Windows.Forms.NumericUpDown _udZoomHeight;
		private global::System.Windows.Forms.NumericUpDown _udHorizontal;
		private global::System.Windows.Forms.NumericUpDown _udVertical;
		private global::System.Windows.Forms.Label label7;
		private global::System.Windows.Forms.Label label8;
		private global::System.Windows.Forms.Label label9;
		private global::System.Windows.Forms.NumericUpDown _udRotate;
		private global::System.Windows.Forms.Label label10;
		private global::System.Windows.Forms.Label _lblAspectRatio;
		private global::System.Windows.Forms.GroupBox groupBox1;
		private global::System.Windows.Forms.TextBox _textStartPic;
		private global::System.Windows.Forms.GroupBox _groupTourControl;
		private global::System.Windows.Forms.Button _btnSelectPano;
		private global::System.Windows.Forms.Label label11;
		private global::System.Windows.Forms.Label label13;
		private global::System.Windows.Forms.Label _lblCurrentLength;
		private global::System.Windows.Forms.TextBox _textEndPic;
		private global::System.Windows.Forms.GroupBox _groupPanoramaControl;
		private global::System.Windows.Forms.Panel _panelGridcolor;
		private global::System.Windows.Forms.Label label14;
		private global::System.Windows.Forms.Button _btnNextPanorama;
		private global::System.Windows.Forms.CheckBox _checkRenderPanorama;
		private global::System.Windows.Forms.Button _btnPreviousPanorama;
		private global::System.Windows.Forms.Label _labelZoom;
		private global::System.Windows.Forms.TrackBar _trackPanoramaZoom;
		private global::System.Windows.Forms.Label _labelPanoramaIndex;
		private global::System.Windows.Forms.GroupBox _groupCameraControl;
		private global::System.Windows.Forms.CheckBox _checkAllwaysOnTop;
		private global::System.Windows.Forms.Button _btnToggle3DView;
		private global::System.Windows.Forms.Button _btnLeavePanomode;
		private Label label15;
		private Label label6;
		private NumericUpDown _udShapeHeightFixed;
		private GroupBox _groupShapecontrol;
		private RadioButton _radioRelativeCameraHeight;
		private RadioButton _radioFixedHeight;
		private NumericUpDown _udShapeHeightRelative;
		private TrackBar _trackTransparency;
		private Label label16;
		private CheckBox _checkShowStreet;
		private NumericUpDown _udNorthCorrection;
		private Label label18;
		private Label label17;
		private NumericUpDown _udEastCorrection;
		private Label label20;
		private Label label12;
		private TrackBar _trackPanoramaGamma;
		private Label label22;
		private Label Brightness;
		private TrackBar _trackPanoramaContrast;
		private TrackBar _trackPanoramaBrightness;
		private Button _btnReset;
        private TextBox _textPanoramaIndex;
        /// <summary>
        /// Raised by OnBtnResetClick while it moves the picture bars, so the shared scroll handler
        /// ignores those moves.
        /// </summary>
        private bool _bChangingAttributeScrollBars;
 
        private IContainer components;

        /// <summary>
        /// Disposes the designer's component container when it exists, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, sets its range and starting value, and wires the change handlers
        /// above. KeyPreview is on so that the form sees keys before its controls; tour control
        /// starts disabled until UpdateUI enables it.
        /// </summary>
        private void InitializeComponent()
        {
            this._udUpOffset = new System.Windows.Forms.NumericUpDown();
            this._udLeftOffset = new System.Windows.Forms.NumericUpDown();
            this._udRightOffset = new System.Windows.Forms.NumericUpDown();
            this._udDownOffset = new System.Windows.Forms.NumericUpDown();
            this._btnStartTour = new System.Windows.Forms.Button();
            this._udSpeed = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this._udDistance = new System.Windows.Forms.NumericUpDown();
            this._btnResetTour = new System.Windows.Forms.Button();
            this._udZoomWidth = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this._udTilt = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this._btnResetCamera = new System.Windows.Forms.Button();
            this._udZoomHeight = new System.Windows.Forms.NumericUpDown();
            this._udHorizontal = new System.Windows.Forms.NumericUpDown();
            this._udVertical = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this._udRotate = new System.Windows.Forms.NumericUpDown();
            this.label10 = new System.Windows.Forms.Label();
            this._lblAspectRatio = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._panelGridcolor = new System.Windows.Forms.Panel();
            this.label14 = new System.Windows.Forms.Label();
            this._textStartPic = new System.Windows.Forms.TextBox();
            this._groupTourControl = new System.Windows.Forms.GroupBox();
            this._btnSelectPano = new System.Windows.Forms.Button();
            this.label11 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this._lblCurrentLength = new System.Windows.Forms.Label();
            this._textEndPic = new System.Windows.Forms.TextBox();
            this._groupPanoramaControl = new System.Windows.Forms.GroupBox();
            this._btnLeavePanomode = new System.Windows.Forms.Button();
            this._btnNextPanorama = new System.Windows.Forms.Button();
            this._checkRenderPanorama = new System.Windows.Forms.CheckBox();
            this._btnPreviousPanorama = new System.Windows.Forms.Button();
            this.label15 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this._textPanoramaIndex = new System.Windows.Forms.TextBox();
            this.label22 = new System.Windows.Forms.Label();
            this.Brightness = new System.Windows.Forms.Label();
            this._btnReset = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this._labelZoom = new System.Windows.Forms.Label();
            this._trackPanoramaContrast = new System.Windows.Forms.TrackBar();
            this._trackPanoramaBrightness = new System.Windows.Forms.TrackBar();
            this._trackPanoramaGamma = new System.Windows.Forms.TrackBar();
            this._trackPanoramaZoom = new System.Windows.Forms.TrackBar();
            this._labelPanoramaIndex = new System.Windows.Forms.Label();
            this._groupCameraControl = new System.Windows.Forms.GroupBox();
            this._checkAllwaysOnTop = new System.Windows.Forms.CheckBox();
            this._btnToggle3DView = new System.Windows.Forms.Button();
            this._udShapeHeightFixed = new System.Windows.Forms.NumericUpDown();
            this._groupShapecontrol = new System.Windows.Forms.GroupBox();
            this._checkShowStreet = new System.Windows.Forms.CheckBox();
            this._trackTransparency = new System.Windows.Forms.TrackBar();
            this._radioRelativeCameraHeight = new System.Windows.Forms.RadioButton();
            this._radioFixedHeight = new System.Windows.Forms.RadioButton();
            this.label18 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this._udEastCorrection = new System.Windows.Forms.NumericUpDown();
            this.label16 = new System.Windows.Forms.Label();
            this._udNorthCorrection = new System.Windows.Forms.NumericUpDown();
            this._udShapeHeightRelative = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this._udUpOffset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udLeftOffset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udRightOffset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udDownOffset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udSpeed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udDistance)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udZoomWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udTilt)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udZoomHeight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udHorizontal)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udVertical)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udRotate)).BeginInit();
            this.groupBox1.SuspendLayout();
            this._groupTourControl.SuspendLayout();
            this._groupPanoramaControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackPanoramaContrast)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackPanoramaBrightness)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackPanoramaGamma)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackPanoramaZoom)).BeginInit();
            this._groupCameraControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udShapeHeightFixed)).BeginInit();
            this._groupShapecontrol.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackTransparency)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udEastCorrection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udNorthCorrection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._udShapeHeightRelative)).BeginInit();
            this.SuspendLayout();
            // 
            // _udUpOffset
            // 
            this._udUpOffset.DecimalPlaces = 2;
            this._udUpOffset.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this._udUpOffset.Location = new System.Drawing.Point(377, 12);
            this._udUpOffset.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this._udUpOffset.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            -2147483648});
            this._udUpOffset.Name = "_udUpOffset";
            this._udUpOffset.Size = new System.Drawing.Size(46, 20);
            this._udUpOffset.TabIndex = 16;
            this._udUpOffset.ValueChanged += new System.EventHandler(this.OnFormOffsetValueChanged);
            // 
            // _udLeftOffset
            // 
            this._udLeftOffset.DecimalPlaces = 2;
            this._udLeftOffset.Enabled = false;
            this._udLeftOffset.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this._udLeftOffset.Location = new System.Drawing.Point(329, 35);
            this._udLeftOffset.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this._udLeftOffset.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            -2147483648});
            this._udLeftOffset.Name = "_udLeftOffset";
            this._udLeftOffset.Size = new System.Drawing.Size(46, 20);
            this._udLeftOffset.TabIndex = 16;
            // 
            // _udRightOffset
            // 
            this._udRightOffset.DecimalPlaces = 2;
            this._udRightOffset.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this._udRightOffset.Location = new System.Drawing.Point(422, 35);
            this._udRightOffset.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this._udRightOffset.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            -2147483648});
            this._udRightOffset.Name = "_udRightOffset";
            this._udRightOffset.Size = new System.Drawing.Size(46, 20);
            this._udRightOffset.TabIndex = 16;
            this._udRightOffset.ValueChanged += new System.EventHandler(this.OnFormOffsetValueChanged);
            // 
            // _udDownOffset
            // 
            this._udDownOffset.DecimalPlaces = 2;
            this._udDownOffset.Enabled = false;
            this._udDownOffset.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this._udDownOffset.Location = new System.Drawing.Point(377, 59);
            this._udDownOffset.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this._udDownOffset.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            -2147483648});
            this._udDownOffset.Name = "_udDownOffset";
            this._udDownOffset.Size = new System.Drawing.Size(46, 20);
            this._udDownOffset.TabIndex = 16;
            // 
            // _btnStartTour
            // 
            this._btnStartTour.Enabled = false;
            this._btnStartTour.Location = new System.Drawing.Point(90, 95);
            this._btnStartTour.Name = "_btnStartTour";
            this._btnStartTour.Size = new System.Drawing.Size(75, 23);
            this._btnStartTour.TabIndex = 17;
            this._btnStartTour.Text = "Start tour";
            this._btnStartTour.UseVisualStyleBackColor = true;
            this._btnStartTour.Click += new System.EventHandler(this.OnFormBtnStartTourClick);
            // 
            // _udSpeed
            // 
            this._udSpeed.DecimalPlaces = 2;
            this._udSpeed.Enabled = false;
            this._udSpeed.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this._udSpeed.Location = new System.Drawing.Point(79, 68);
            this._udSpeed.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this._udSpeed.Name = "_udSpeed";
            this._udSpeed.Size = new System.Drawing.Size(46, 20);
            this._udSpeed.TabIndex = 16;
            this._udSpeed.ValueChanged += new System.EventHandler(this.OnFormSpeedValueChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(49, 13);
            this.label1.TabIndex = 18;
            this.label1.Text = "Distance";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(381, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 13);
            this.label2.TabIndex = 18;
            this.label2.Text = "Offset";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Enabled = false;
            this.label3.Location = new System.Drawing.Point(6, 70);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(72, 13);
            this.label3.TabIndex = 18;
            this.label3.Text = "Speed (km/h)";
            // 
            // _udDistance
            // 
            this._udDistance.DecimalPlaces = 2;
            this._udDistance.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this._udDistance.Location = new System.Drawing.Point(63, 17);
            this._udDistance.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this._udDistance.Name = "_udDistance";
            this._udDistance.Size = new System.Drawing.Size(100, 20);
            this._udDistance.TabIndex = 16;
            this._udDistance.ValueChanged += new System.EventHandler(this.OnFormDistanceValueChanged);
            // 
            // _btnResetTour
            // 
            this._btnResetTour.Enabled = false;
            this._btnResetTour.Location = new System.Drawing.Point(9, 95);
            this._btnResetTour.Name = "_btnResetTour";
            this._btnResetTour.Size = new System.Drawing.Size(75, 23);
            this._btnResetTour.TabIndex = 17;
            this._btnResetTour.Text = "Reset tour";
            this._btnResetTour.UseVisualStyleBackColor = true;
            this._btnResetTour.Click += new System.EventHandler(this.OnFormBtnResetTourClick);
            // 
            // _udZoomWidth
            // 
            this._udZoomWidth.DecimalPlaces = 2;
            this._udZoomWidth.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this._udZoomWidth.Location = new System.Drawing.Point(63, 38);
            this._udZoomWidth.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this._udZoomWidth.Name = "_udZoomWidth";
            this._udZoomWidth.Size = new System.Drawing.Size(48, 20);
            this._udZoomWidth.TabIndex = 16;
            this._udZoomWidth.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this._udZoomWidth.ValueChanged += new System.EventHandler(this.OnFormZoomValueChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 40);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(51, 13);
            this.label4.TabIndex = 18;
            this.label4.Text = "Zoom (m)";
            // 
            // _udTilt
            // 
            this._udTilt.DecimalPlaces = 2;
            this._udTilt.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this._udTilt.Location = new System.Drawing.Point(63, 64);
            this._udTilt.Maximum = new decimal(new int[] {
            95,
            0,
            0,
            131072});
            this._udTilt.Minimum = new decimal(new int[] {
            95,
            0,
            0,
            -2147352576});
            this._udTilt.Name = "_udTilt";
            this._udTilt.Size = new System.Drawing.Size(102, 20);
            this._udTilt.TabIndex = 16;
            this._udTilt.ValueChanged += new System.EventHandler(this.OnFormTiltValueChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 68);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(21, 13);
            this.label5.TabIndex = 18;
            this.label5.Text = "Tilt";
            // 
            // _btnResetCamera
            // 
            this._btnResetCamera.Location = new System.Drawing.Point(329, 162);
            this._btnResetCamera.Name = "_btnResetCamera";
            this._btnResetCamera.Size = new System.Drawing.Size(133, 23);
            this._btnResetCamera.TabIndex = 17;
            this._btnResetCamera.Text = "Reset camera";
            this._btnResetCamera.UseVisualStyleBackColor = true;
            this._btnResetCamera.Click += new System.EventHandler(this.OnFormBtnResetCameraClick);
            // 
            // _udZoomHeight
            // 
            this._udZoomHeight.DecimalPlaces = 2;
            this._udZoomHeight.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this._udZoomHeight.Location = new System.Drawing.Point(117, 38);
            this._udZoomHeight.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this._udZoomHeight.Name = "_udZoomHeight";
            this._udZoomHeight.Size = new System.Drawing.Size(48, 20);
            this._udZoomHeight.TabIndex = 16;
            this._udZoomHeight.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this._udZoomHeight.ValueChanged += new System.EventHandler(this.OnFormZoomValueChanged);
            // 
            // _udHorizontal
            // 
            this._udHorizontal.Location = new System.Drawing.Point(67, 14);
            this._udHorizontal.Name = "_udHorizontal";
            this._udHorizontal.Size = new System.Drawing.Size(37, 20);
            this._udHorizontal.TabIndex = 20;
            this._udHorizontal.ValueChanged += new System.EventHandler(this.OnFormGridLinesValueChanged);
            // 
            // _udVertical
            // 
            this._udVertical.Location = new System.Drawing.Point(67, 37);
            this._udVertical.Name = "_udVertical";
            this._udVertical.Size = new System.Drawing.Size(37, 20);
            this._udVertical.TabIndex = 20;
            this._udVertical.ValueChanged += new System.EventHandler(this.OnFormGridLinesValueChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(9, 16);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(54, 13);
            this.label7.TabIndex = 18;
            this.label7.Text = "Horizontal";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(9, 39);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(42, 13);
            this.label8.TabIndex = 18;
            this.label8.Text = "Vertical";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(9, 63);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(34, 13);
            this.label9.TabIndex = 18;
            this.label9.Text = "Angle";
            // 
            // _udRotate
            // 
            this._udRotate.DecimalPlaces = 1;
            this._udRotate.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this._udRotate.Location = new System.Drawing.Point(67, 61);
            this._udRotate.Maximum = new decimal(new int[] {
            89,
            0,
            0,
            0});
            this._udRotate.Minimum = new decimal(new int[] {
            89,
            0,
            0,
            -2147483648});
            this._udRotate.Name = "_udRotate";
            this._udRotate.Size = new System.Drawing.Size(37, 20);
            this._udRotate.TabIndex = 20;
            this._udRotate.ValueChanged += new System.EventHandler(this.OnFormGridLinesValueChanged);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(171, 40);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(65, 13);
            this.label10.TabIndex = 18;
            this.label10.Text = "AspectRatio";
            // 
            // _lblAspectRatio
            // 
            this._lblAspectRatio.AutoSize = true;
            this._lblAspectRatio.Location = new System.Drawing.Point(240, 40);
            this._lblAspectRatio.Name = "_lblAspectRatio";
            this._lblAspectRatio.Size = new System.Drawing.Size(28, 13);
            this._lblAspectRatio.TabIndex = 18;
            this._lblAspectRatio.Text = "1 : 1";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this._panelGridcolor);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this._udRotate);
            this.groupBox1.Controls.Add(this._udHorizontal);
            this.groupBox1.Controls.Add(this._udVertical);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.label14);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Location = new System.Drawing.Point(9, 99);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(172, 91);
            this.groupBox1.TabIndex = 21;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Rasterlines control (SHIFT)";
            // 
            // _panelGridcolor
            // 
            this._panelGridcolor.BackColor = System.Drawing.SystemColors.Window;
            this._panelGridcolor.Location = new System.Drawing.Point(110, 37);
            this._panelGridcolor.Name = "_panelGridcolor";
            this._panelGridcolor.Size = new System.Drawing.Size(46, 44);
            this._panelGridcolor.TabIndex = 21;
            this._panelGridcolor.DoubleClick += new System.EventHandler(this.OnFormPanelGridcolorDoubleClick);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(110, 16);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(31, 13);
            this.label14.TabIndex = 18;
            this.label14.Text = "Color";
            // 
            // _textStartPic
            // 
            this._textStartPic.Enabled = false;
            this._textStartPic.Location = new System.Drawing.Point(114, 13);
            this._textStartPic.Name = "_textStartPic";
            this._textStartPic.Size = new System.Drawing.Size(35, 20);
            this._textStartPic.TabIndex = 22;
            // 
            // _groupTourControl
            // 
            this._groupTourControl.Controls.Add(this._btnSelectPano);
            this._groupTourControl.Controls.Add(this.label11);
            this._groupTourControl.Controls.Add(this.label20);
            this._groupTourControl.Controls.Add(this.label13);
            this._groupTourControl.Controls.Add(this._lblCurrentLength);
            this._groupTourControl.Controls.Add(this.label3);
            this._groupTourControl.Controls.Add(this._textEndPic);
            this._groupTourControl.Controls.Add(this._textStartPic);
            this._groupTourControl.Controls.Add(this._btnResetTour);
            this._groupTourControl.Controls.Add(this._btnStartTour);
            this._groupTourControl.Controls.Add(this._udSpeed);
            this._groupTourControl.Enabled = false;
            this._groupTourControl.Location = new System.Drawing.Point(12, 25);
            this._groupTourControl.Name = "_groupTourControl";
            this._groupTourControl.Size = new System.Drawing.Size(268, 182);
            this._groupTourControl.TabIndex = 23;
            this._groupTourControl.TabStop = false;
            this._groupTourControl.Text = "Tour control (SPACE)";
            // 
            // _btnSelectPano
            // 
            this._btnSelectPano.Enabled = false;
            this._btnSelectPano.Location = new System.Drawing.Point(210, 10);
            this._btnSelectPano.Name = "_btnSelectPano";
            this._btnSelectPano.Size = new System.Drawing.Size(53, 23);
            this._btnSelectPano.TabIndex = 23;
            this._btnSelectPano.Text = "Select";
            this._btnSelectPano.UseVisualStyleBackColor = true;
            this._btnSelectPano.Click += new System.EventHandler(this.OnFormSelectPanoClick);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Enabled = false;
            this.label11.Location = new System.Drawing.Point(151, 15);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(12, 13);
            this.label11.TabIndex = 18;
            this.label11.Text = "/";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Enabled = false;
            this.label20.Location = new System.Drawing.Point(14, 17);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(94, 13);
            this.label20.TabIndex = 18;
            this.label20.Text = "Start- / Endpicture";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Enabled = false;
            this.label13.Location = new System.Drawing.Point(6, 42);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(80, 13);
            this.label13.TabIndex = 18;
            this.label13.Text = "Total length (m)";
            // 
            // _lblCurrentLength
            // 
            this._lblCurrentLength.AutoSize = true;
            this._lblCurrentLength.Enabled = false;
            this._lblCurrentLength.Location = new System.Drawing.Point(92, 42);
            this._lblCurrentLength.Name = "_lblCurrentLength";
            this._lblCurrentLength.Size = new System.Drawing.Size(13, 13);
            this._lblCurrentLength.TabIndex = 18;
            this._lblCurrentLength.Text = "0";
            // 
            // _textEndPic
            // 
            this._textEndPic.Enabled = false;
            this._textEndPic.Location = new System.Drawing.Point(169, 13);
            this._textEndPic.Name = "_textEndPic";
            this._textEndPic.Size = new System.Drawing.Size(35, 20);
            this._textEndPic.TabIndex = 22;
            // 
            // _groupPanoramaControl
            // 
            this._groupPanoramaControl.Controls.Add(this._btnLeavePanomode);
            this._groupPanoramaControl.Controls.Add(this._btnNextPanorama);
            this._groupPanoramaControl.Controls.Add(this._checkRenderPanorama);
            this._groupPanoramaControl.Controls.Add(this._btnPreviousPanorama);
            this._groupPanoramaControl.Controls.Add(this.label15);
            this._groupPanoramaControl.Controls.Add(this.label6);
            this._groupPanoramaControl.Controls.Add(this._textPanoramaIndex);
            this._groupPanoramaControl.Controls.Add(this.label22);
            this._groupPanoramaControl.Controls.Add(this.Brightness);
            this._groupPanoramaControl.Controls.Add(this._btnReset);
            this._groupPanoramaControl.Controls.Add(this.label12);
            this._groupPanoramaControl.Controls.Add(this._labelZoom);
            this._groupPanoramaControl.Controls.Add(this._trackPanoramaContrast);
            this._groupPanoramaControl.Controls.Add(this._trackPanoramaBrightness);
            this._groupPanoramaControl.Controls.Add(this._trackPanoramaGamma);
            this._groupPanoramaControl.Controls.Add(this._trackPanoramaZoom);
            this._groupPanoramaControl.Controls.Add(this._labelPanoramaIndex);
            this._groupPanoramaControl.Location = new System.Drawing.Point(286, 25);
            this._groupPanoramaControl.Name = "_groupPanoramaControl";
            this._groupPanoramaControl.Size = new System.Drawing.Size(201, 245);
            this._groupPanoramaControl.TabIndex = 24;
            this._groupPanoramaControl.TabStop = false;
            this._groupPanoramaControl.Text = "Panoramapicture control";
            // 
            // _btnLeavePanomode
            // 
            this._btnLeavePanomode.Location = new System.Drawing.Point(10, 216);
            this._btnLeavePanomode.Name = "_btnLeavePanomode";
            this._btnLeavePanomode.Size = new System.Drawing.Size(171, 23);
            this._btnLeavePanomode.TabIndex = 17;
            this._btnLeavePanomode.Text = "Leave Picture (ESC)";
            this._btnLeavePanomode.UseVisualStyleBackColor = true;
            this._btnLeavePanomode.Click += new System.EventHandler(this.OnFormBtnLeavePanomodeClick);
            // 
            // _btnNextPanorama
            // 
            this._btnNextPanorama.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._btnNextPanorama.Location = new System.Drawing.Point(146, 35);
            this._btnNextPanorama.Name = "_btnNextPanorama";
            this._btnNextPanorama.Size = new System.Drawing.Size(32, 20);
            this._btnNextPanorama.TabIndex = 30;
            this._btnNextPanorama.Text = ">>";
            this._btnNextPanorama.UseVisualStyleBackColor = true;
            this._btnNextPanorama.Click += new System.EventHandler(this.OnFormBtnNextPanoramaClick);
            // 
            // _checkRenderPanorama
            // 
            this._checkRenderPanorama.AutoSize = true;
            this._checkRenderPanorama.Checked = true;
            this._checkRenderPanorama.CheckState = System.Windows.Forms.CheckState.Checked;
            this._checkRenderPanorama.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._checkRenderPanorama.Location = new System.Drawing.Point(9, 16);
            this._checkRenderPanorama.Name = "_checkRenderPanorama";
            this._checkRenderPanorama.Size = new System.Drawing.Size(101, 17);
            this._checkRenderPanorama.TabIndex = 26;
            this._checkRenderPanorama.Text = "Show marker (°)";
            this._checkRenderPanorama.UseVisualStyleBackColor = true;
            this._checkRenderPanorama.CheckedChanged += new System.EventHandler(this.OnFormRenderPanoramaCheckedChanged);
            // 
            // _btnPreviousPanorama
            // 
            this._btnPreviousPanorama.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._btnPreviousPanorama.Location = new System.Drawing.Point(17, 37);
            this._btnPreviousPanorama.Name = "_btnPreviousPanorama";
            this._btnPreviousPanorama.Size = new System.Drawing.Size(32, 20);
            this._btnPreviousPanorama.TabIndex = 31;
            this._btnPreviousPanorama.Text = "<<";
            this._btnPreviousPanorama.UseVisualStyleBackColor = true;
            this._btnPreviousPanorama.Click += new System.EventHandler(this.OnFormBtnPreviousPanoramaClick);
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label15.Location = new System.Drawing.Point(140, 56);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(46, 13);
            this.label15.TabIndex = 28;
            this.label15.Text = "(PG UP)";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label6.Location = new System.Drawing.Point(6, 56);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(66, 13);
            this.label6.TabIndex = 28;
            this.label6.Text = "(PG DOWN)";
            // 
            // _textPanoramaIndex
            // 
            this._textPanoramaIndex.Enabled = false;
            this._textPanoramaIndex.Location = new System.Drawing.Point(55, 36);
            this._textPanoramaIndex.Name = "_textPanoramaIndex";
            this._textPanoramaIndex.Size = new System.Drawing.Size(35, 20);
            this._textPanoramaIndex.TabIndex = 22;
            this._textPanoramaIndex.Text = "0";
            this._textPanoramaIndex.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label22.Location = new System.Drawing.Point(6, 146);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(46, 13);
            this.label22.TabIndex = 28;
            this.label22.Text = "Contrast";
            // 
            // Brightness
            // 
            this.Brightness.AutoSize = true;
            this.Brightness.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.Brightness.Location = new System.Drawing.Point(6, 125);
            this.Brightness.Name = "Brightness";
            this.Brightness.Size = new System.Drawing.Size(56, 13);
            this.Brightness.TabIndex = 28;
            this.Brightness.Text = "Brightness";
            // 
            // _btnReset
            // 
            this._btnReset.Enabled = false;
            this._btnReset.Location = new System.Drawing.Point(134, 167);
            this._btnReset.Name = "_btnReset";
            this._btnReset.Size = new System.Drawing.Size(47, 23);
            this._btnReset.TabIndex = 17;
            this._btnReset.Text = "Reset";
            this._btnReset.UseVisualStyleBackColor = true;
            this._btnReset.Click += new System.EventHandler(this.OnBtnResetClick);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label12.Location = new System.Drawing.Point(6, 103);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(43, 13);
            this.label12.TabIndex = 28;
            this.label12.Text = "Gamma";
            // 
            // _labelZoom
            // 
            this._labelZoom.AutoSize = true;
            this._labelZoom.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._labelZoom.Location = new System.Drawing.Point(6, 74);
            this._labelZoom.Name = "_labelZoom";
            this._labelZoom.Size = new System.Drawing.Size(34, 13);
            this._labelZoom.TabIndex = 28;
            this._labelZoom.Text = "Zoom";
            // 
            // _trackPanoramaContrast
            // 
            this._trackPanoramaContrast.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._trackPanoramaContrast.Location = new System.Drawing.Point(68, 145);
            this._trackPanoramaContrast.Maximum = 1000;
            this._trackPanoramaContrast.Name = "_trackPanoramaContrast";
            this._trackPanoramaContrast.Size = new System.Drawing.Size(120, 45);
            this._trackPanoramaContrast.TabIndex = 25;
            this._trackPanoramaContrast.TickFrequency = 0;
            this._trackPanoramaContrast.Value = 500;
            this._trackPanoramaContrast.Scroll += new System.EventHandler(this.OnFormTrackPanoramaGammaScroll);
            // 
            // _trackPanoramaBrightness
            // 
            this._trackPanoramaBrightness.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._trackPanoramaBrightness.Location = new System.Drawing.Point(68, 124);
            this._trackPanoramaBrightness.Maximum = 1000;
            this._trackPanoramaBrightness.Name = "_trackPanoramaBrightness";
            this._trackPanoramaBrightness.Size = new System.Drawing.Size(120, 45);
            this._trackPanoramaBrightness.TabIndex = 25;
            this._trackPanoramaBrightness.TickFrequency = 0;
            this._trackPanoramaBrightness.Value = 500;
            this._trackPanoramaBrightness.Scroll += new System.EventHandler(this.OnFormTrackPanoramaGammaScroll);
            // 
            // _trackPanoramaGamma
            // 
            this._trackPanoramaGamma.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._trackPanoramaGamma.Location = new System.Drawing.Point(68, 102);
            this._trackPanoramaGamma.Maximum = 1000;
            this._trackPanoramaGamma.Name = "_trackPanoramaGamma";
            this._trackPanoramaGamma.Size = new System.Drawing.Size(120, 45);
            this._trackPanoramaGamma.TabIndex = 25;
            this._trackPanoramaGamma.TickFrequency = 0;
            this._trackPanoramaGamma.Scroll += new System.EventHandler(this.OnFormTrackPanoramaGammaScroll);
            // 
            // _trackPanoramaZoom
            // 
            this._trackPanoramaZoom.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._trackPanoramaZoom.Location = new System.Drawing.Point(46, 73);
            this._trackPanoramaZoom.Maximum = 120;
            this._trackPanoramaZoom.Minimum = 1;
            this._trackPanoramaZoom.Name = "_trackPanoramaZoom";
            this._trackPanoramaZoom.Size = new System.Drawing.Size(142, 45);
            this._trackPanoramaZoom.TabIndex = 25;
            this._trackPanoramaZoom.TickFrequency = 0;
            this._trackPanoramaZoom.Value = 1;
            this._trackPanoramaZoom.Scroll += new System.EventHandler(this.OnFormTrackPanoramaZoomScroll);
            // 
            // _labelPanoramaIndex
            // 
            this._labelPanoramaIndex.AutoSize = true;
            this._labelPanoramaIndex.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._labelPanoramaIndex.Location = new System.Drawing.Point(92, 39);
            this._labelPanoramaIndex.MinimumSize = new System.Drawing.Size(48, 0);
            this._labelPanoramaIndex.Name = "_labelPanoramaIndex";
            this._labelPanoramaIndex.Size = new System.Drawing.Size(48, 13);
            this._labelPanoramaIndex.TabIndex = 27;
            this._labelPanoramaIndex.Text = "/0";
            this._labelPanoramaIndex.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _groupCameraControl
            // 
            this._groupCameraControl.Controls.Add(this.label1);
            this._groupCameraControl.Controls.Add(this._udDistance);
            this._groupCameraControl.Controls.Add(this.label4);
            this._groupCameraControl.Controls.Add(this.groupBox1);
            this._groupCameraControl.Controls.Add(this._udZoomWidth);
            this._groupCameraControl.Controls.Add(this._udZoomHeight);
            this._groupCameraControl.Controls.Add(this._btnResetCamera);
            this._groupCameraControl.Controls.Add(this.label2);
            this._groupCameraControl.Controls.Add(this._udLeftOffset);
            this._groupCameraControl.Controls.Add(this._udRightOffset);
            this._groupCameraControl.Controls.Add(this.label10);
            this._groupCameraControl.Controls.Add(this.label5);
            this._groupCameraControl.Controls.Add(this._lblAspectRatio);
            this._groupCameraControl.Controls.Add(this._udTilt);
            this._groupCameraControl.Controls.Add(this._udDownOffset);
            this._groupCameraControl.Controls.Add(this._udUpOffset);
            this._groupCameraControl.Location = new System.Drawing.Point(12, 398);
            this._groupCameraControl.Name = "_groupCameraControl";
            this._groupCameraControl.Size = new System.Drawing.Size(475, 196);
            this._groupCameraControl.TabIndex = 25;
            this._groupCameraControl.TabStop = false;
            this._groupCameraControl.Text = "Orthographic camera control (CTRL)";
            // 
            // _checkAllwaysOnTop
            // 
            this._checkAllwaysOnTop.AutoSize = true;
            this._checkAllwaysOnTop.Location = new System.Drawing.Point(1, 2);
            this._checkAllwaysOnTop.Name = "_checkAllwaysOnTop";
            this._checkAllwaysOnTop.Size = new System.Drawing.Size(161, 17);
            this._checkAllwaysOnTop.TabIndex = 26;
            this._checkAllwaysOnTop.Text = "Keep Window always on top";
            this._checkAllwaysOnTop.UseVisualStyleBackColor = true;
            this._checkAllwaysOnTop.CheckedChanged += new System.EventHandler(this.OnFormAllwaysOnTopCheckedChanged);
            // 
            // _btnToggle3DView
            // 
            this._btnToggle3DView.Enabled = false;
            this._btnToggle3DView.Location = new System.Drawing.Point(341, 600);
            this._btnToggle3DView.Name = "_btnToggle3DView";
            this._btnToggle3DView.Size = new System.Drawing.Size(133, 23);
            this._btnToggle3DView.TabIndex = 17;
            this._btnToggle3DView.Text = "Toggle 3D View (TAB)";
            this._btnToggle3DView.UseVisualStyleBackColor = true;
            this._btnToggle3DView.Click += new System.EventHandler(this.OnFormBtnToggle3DViewClick);
            // 
            // _udShapeHeightFixed
            // 
            this._udShapeHeightFixed.DecimalPlaces = 2;
            this._udShapeHeightFixed.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this._udShapeHeightFixed.Location = new System.Drawing.Point(60, 42);
            this._udShapeHeightFixed.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this._udShapeHeightFixed.Minimum = new decimal(new int[] {
            100000,
            0,
            0,
            -2147483648});
            this._udShapeHeightFixed.Name = "_udShapeHeightFixed";
            this._udShapeHeightFixed.Size = new System.Drawing.Size(48, 20);
            this._udShapeHeightFixed.TabIndex = 16;
            this._udShapeHeightFixed.ValueChanged += new System.EventHandler(this.OnFormShapeHeightValueChanged);
            // 
            // _groupShapecontrol
            // 
            this._groupShapecontrol.Controls.Add(this._checkShowStreet);
            this._groupShapecontrol.Controls.Add(this._trackTransparency);
            this._groupShapecontrol.Controls.Add(this._radioRelativeCameraHeight);
            this._groupShapecontrol.Controls.Add(this._radioFixedHeight);
            this._groupShapecontrol.Controls.Add(this.label18);
            this._groupShapecontrol.Controls.Add(this.label17);
            this._groupShapecontrol.Controls.Add(this._udEastCorrection);
            this._groupShapecontrol.Controls.Add(this.label16);
            this._groupShapecontrol.Controls.Add(this._udNorthCorrection);
            this._groupShapecontrol.Controls.Add(this._udShapeHeightRelative);
            this._groupShapecontrol.Controls.Add(this._udShapeHeightFixed);
            this._groupShapecontrol.Location = new System.Drawing.Point(12, 276);
            this._groupShapecontrol.Name = "_groupShapecontrol";
            this._groupShapecontrol.Size = new System.Drawing.Size(475, 116);
            this._groupShapecontrol.TabIndex = 27;
            this._groupShapecontrol.TabStop = false;
            this._groupShapecontrol.Text = "Shape control";
            // 
            // _checkShowStreet
            // 
            this._checkShowStreet.AutoSize = true;
            this._checkShowStreet.Checked = true;
            this._checkShowStreet.CheckState = System.Windows.Forms.CheckState.Checked;
            this._checkShowStreet.Location = new System.Drawing.Point(9, 19);
            this._checkShowStreet.Name = "_checkShowStreet";
            this._checkShowStreet.Size = new System.Drawing.Size(105, 17);
            this._checkShowStreet.TabIndex = 19;
            this._checkShowStreet.Text = "Show shapes (^)";
            this._checkShowStreet.UseVisualStyleBackColor = true;
            this._checkShowStreet.CheckedChanged += new System.EventHandler(this.OnFormCheckShowStreetCheckedChanged);
            // 
            // _trackTransparency
            // 
            this._trackTransparency.Location = new System.Drawing.Point(92, 65);
            this._trackTransparency.Maximum = 1000;
            this._trackTransparency.Name = "_trackTransparency";
            this._trackTransparency.Size = new System.Drawing.Size(376, 45);
            this._trackTransparency.TabIndex = 17;
            this._trackTransparency.TickFrequency = 10;
            this._trackTransparency.Scroll += new System.EventHandler(this.OnFormTrackTransparencyScroll);
            // 
            // _radioRelativeCameraHeight
            // 
            this._radioRelativeCameraHeight.AutoSize = true;
            this._radioRelativeCameraHeight.Location = new System.Drawing.Point(120, 42);
            this._radioRelativeCameraHeight.Name = "_radioRelativeCameraHeight";
            this._radioRelativeCameraHeight.Size = new System.Drawing.Size(102, 17);
            this._radioRelativeCameraHeight.TabIndex = 0;
            this._radioRelativeCameraHeight.Text = "Relative camera";
            this._radioRelativeCameraHeight.UseVisualStyleBackColor = true;
            this._radioRelativeCameraHeight.CheckedChanged += new System.EventHandler(this.OnFormRadioHeightCheckedChanged);
            // 
            // _radioFixedHeight
            // 
            this._radioFixedHeight.AutoSize = true;
            this._radioFixedHeight.Checked = true;
            this._radioFixedHeight.Location = new System.Drawing.Point(9, 42);
            this._radioFixedHeight.Name = "_radioFixedHeight";
            this._radioFixedHeight.Size = new System.Drawing.Size(50, 17);
            this._radioFixedHeight.TabIndex = 0;
            this._radioFixedHeight.TabStop = true;
            this._radioFixedHeight.Text = "Fixed";
            this._radioFixedHeight.UseVisualStyleBackColor = true;
            this._radioFixedHeight.CheckedChanged += new System.EventHandler(this.OnFormRadioHeightCheckedChanged);
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(298, 41);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(108, 13);
            this.label18.TabIndex = 18;
            this.label18.Text = "East/West correction";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(298, 18);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(116, 13);
            this.label17.TabIndex = 18;
            this.label17.Text = "North/South correction";
            // 
            // _udEastCorrection
            // 
            this._udEastCorrection.DecimalPlaces = 2;
            this._udEastCorrection.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this._udEastCorrection.Location = new System.Drawing.Point(420, 39);
            this._udEastCorrection.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this._udEastCorrection.Minimum = new decimal(new int[] {
            100000,
            0,
            0,
            -2147483648});
            this._udEastCorrection.Name = "_udEastCorrection";
            this._udEastCorrection.Size = new System.Drawing.Size(48, 20);
            this._udEastCorrection.TabIndex = 16;
            this._udEastCorrection.ValueChanged += new System.EventHandler(this.OnFormShapeOffsetValueChanged);
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(12, 65);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(72, 13);
            this.label16.TabIndex = 18;
            this.label16.Text = "Transparency";
            // 
            // _udNorthCorrection
            // 
            this._udNorthCorrection.DecimalPlaces = 2;
            this._udNorthCorrection.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this._udNorthCorrection.Location = new System.Drawing.Point(420, 16);
            this._udNorthCorrection.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this._udNorthCorrection.Minimum = new decimal(new int[] {
            100000,
            0,
            0,
            -2147483648});
            this._udNorthCorrection.Name = "_udNorthCorrection";
            this._udNorthCorrection.Size = new System.Drawing.Size(48, 20);
            this._udNorthCorrection.TabIndex = 16;
            this._udNorthCorrection.ValueChanged += new System.EventHandler(this.OnFormShapeOffsetValueChanged);
            // 
            // _udShapeHeightRelative
            // 
            this._udShapeHeightRelative.DecimalPlaces = 2;
            this._udShapeHeightRelative.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this._udShapeHeightRelative.Location = new System.Drawing.Point(223, 42);
            this._udShapeHeightRelative.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this._udShapeHeightRelative.Minimum = new decimal(new int[] {
            100000,
            0,
            0,
            -2147483648});
            this._udShapeHeightRelative.Name = "_udShapeHeightRelative";
            this._udShapeHeightRelative.Size = new System.Drawing.Size(48, 20);
            this._udShapeHeightRelative.TabIndex = 16;
            this._udShapeHeightRelative.Value = new decimal(new int[] {
            280,
            0,
            0,
            -2147352576});
            this._udShapeHeightRelative.ValueChanged += new System.EventHandler(this.OnFormShapeHeightValueChanged);
            // 
            // ModelViewControlForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(494, 662);
            this.Controls.Add(this._groupShapecontrol);
            this.Controls.Add(this._checkAllwaysOnTop);
            this.Controls.Add(this._groupCameraControl);
            this.Controls.Add(this._groupPanoramaControl);
            this.Controls.Add(this._groupTourControl);
            this.Controls.Add(this._btnToggle3DView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ModelViewControlForm";
            this.Text = "ModelViewControlForm MODELCONTROLL";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            ((System.ComponentModel.ISupportInitialize)(this._udUpOffset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udLeftOffset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udRightOffset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udDownOffset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udSpeed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udDistance)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udZoomWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udTilt)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udZoomHeight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udHorizontal)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udVertical)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udRotate)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this._groupTourControl.ResumeLayout(false);
            this._groupTourControl.PerformLayout();
            this._groupPanoramaControl.ResumeLayout(false);
            this._groupPanoramaControl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackPanoramaContrast)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackPanoramaBrightness)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackPanoramaGamma)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._trackPanoramaZoom)).EndInit();
            this._groupCameraControl.ResumeLayout(false);
            this._groupCameraControl.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udShapeHeightFixed)).EndInit();
            this._groupShapecontrol.ResumeLayout(false);
            this._groupShapecontrol.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trackTransparency)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udEastCorrection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udNorthCorrection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._udShapeHeightRelative)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
