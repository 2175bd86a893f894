/*
 * Turns the parent's buttons, index box, track bars and render-control mouse input into
 * panorama-photo navigation in the city viewer, using the model's flight and panorama services.
 * Picking a photo flies the camera to it. The flight's completion callback then enters picture
 * mode, which hides the environment, saves the field of view and watches camera moves. Any move
 * off the photo position leaves picture mode again. Per-photo brightness, gamma and contrast are
 * kept in a dictionary keyed by photo index, and are pushed back onto the track bars as photos
 * load. OnModelLoaded and OnModelClosed attach and detach the service handlers around each model.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Panorama;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopViewer.UI.General;
using Shared.Classes;
using Shared.Interfaces.Delegates;
using SlimMath;

namespace MelnoNo.DesktopViewer.UI.Tools.Panorama {
	internal class PanoramaPictureController {

		/// <summary>
		/// True only while the panorama service exists and the camera is inside a photo sphere.
		/// InPanoMode also counts the flight toward a photo.
		/// </summary>
		private bool _bPanoramaPictureMode => PanoramaService != null && PanoramaService.InnerPanoramaView;
		public bool InPanoMode => _bFlying || _bPanoramaPictureMode;

		internal FlightService FlightService { get; private set; }
		internal PanoramaService PanoramaService { get; private set; }
		internal PointcloudService PointcloudService { get; private set; }

		private readonly CityViewerControl _ctrlViewer;
		/// <summary>
		/// Supplies the buttons, index box, labels, track bars and callbacks this controller
		/// drives. Track bars may be null and each use checks for that, but the buttons and index
		/// box are used directly.
		/// </summary>
		private readonly IPanoramaButtonProvider _parent;
		private BasicRuntime.BasicRuntime _runtime;
		private ToolTip _ttipPanorama;
		/// <summary>
		/// Records whether OnCameraPositionModified is attached, so leaving or closing detaches it
		/// exactly once.
		/// </summary>
		private bool _bCameraPositionModifiedRegistered;

		public event EventHandler OnPanoramaServiceCreated;
		/// <summary>
		/// Number of photos the previous/next buttons move by. It is static, so every controller
		/// shares it, and it stays 0 until set.
		/// </summary>
		public static int PanoramaStep { get; set; }
		private bool _bFlying;
		/// <summary>
		/// Image adjustments per photo index: value1 brightness, value2 gamma, value3 contrast. The
		/// neutral triple (0, 1, 1) is removed rather than stored.
		/// </summary>
		private Dictionary<int, Triple<float>> _dicAttributes = new Dictionary<int, Triple<float>>();
		/// <summary>
		/// Environment visibility remembered on entering a photo. It is null until the first entry,
		/// and is restored before each flight and on leaving.
		/// </summary>
		private bool? _bSaveEnvironmentVisible;
		public bool _bZoomedInPanoMode;
		/// <summary>
		/// Field of view restored on leaving a photo. A value of 0 means nothing is saved, which
		/// lets the first zoom capture it.
		/// </summary>
		public float _fOriginalFov;
		public static bool ShowPanoramaToolTip = true;

		internal PanoramaPictureController(CityViewerControl ctrlViewer, IPanoramaButtonProvider parent) {
			_ctrlViewer = ctrlViewer;
			_runtime = _ctrlViewer.Runtime;
			_parent = parent;
			// Captured up front so that leaving a photo can restore a sensible field of view even
			// before any entry has saved one.
			_fOriginalFov = _runtime.Camera.FieldOfView;

			// Services are activated only when a model is already loaded; otherwise OnModelLoaded
			// does it later.
			if (_runtime != null && _runtime.IsModelLoaded) {
				FlightService = _runtime.Model.ServiceManager.TryActivateService<FlightService>();
				PanoramaService = _runtime.Model.ServiceManager.TryActivateService<PanoramaService>();
				if (PanoramaService != null) {
					PanoramaService.BeforePictureLoaded += PanoramaServiceOnBeforePictureLoaded;
					PanoramaService.PanoramaModeChanged += PanoramaServiceOnPanoramaModeChanged;
					if (OnPanoramaServiceCreated != null) {
						OnPanoramaServiceCreated(this, EventArgs.Empty);
					}
				}
				PointcloudService = _runtime.Model.ServiceManager.TryActivateService<PointcloudService>();
			}

			if (_parent.TrackBrightness != null) {
				_parent.TrackBrightness.Click += TrackOnClick;
			}
			if (_parent.TrackGamma != null) {
				_parent.TrackGamma.Click += TrackOnClick;
			}
			if (_parent.TrackContrast != null) {
				_parent.TrackContrast.Click += TrackOnClick;
			}
		}

		/// <summary>
		/// Refreshes the index label, buttons and track bars whenever the service switches picture
		/// mode, then lets the parent refresh the rest of its UI.
		/// </summary>
		private void PanoramaServiceOnPanoramaModeChanged(object sender, EventArgs eventArgs) {
			UpdatePanoramaLabel();
			_parent.UpdateUI();
		}

		private void TrackOnClick(object sender, EventArgs eventArgs) {
		}

		/// <summary>
		/// Drops out of the sphere, asks the service for the photo PanoramaStep places back, and
		/// flies there with duration 0.5. The label is refreshed even when no photo is returned.
		/// </summary>
		public void OnPreviousPanoramaButtonClick() {
			if (PanoramaService != null && PanoramaService.ArePanoramaPicturesLoaded) {
				PanoramaService.InnerPanoramaView = false;
				var pic = PanoramaService.ActivateNext(-PanoramaStep);
				if (pic != null) {
					FlyToPanoramaPosAndEnterPicture(pic, 0.5f);
				}
				UpdatePanoramaLabel();
			}
		}

		/// <summary>
		/// Reacts only to a parsable number that differs from the active index. Because of this,
		/// UpdatePanoramaLabel writing the current index back into the box does not start another
		/// flight.
		/// </summary>
		public void OnPanoramaIndexTextChanged() {
			if (PanoramaService != null && PanoramaService.ArePanoramaPicturesLoaded) {
				int iVal;
				if (int.TryParse(_parent.PanoramaIndexBox.Text, out iVal)) {
					if (iVal != PanoramaService.CurrentActivatedIndex) {
						PanoramaService.InnerPanoramaView = false;
						var pic = PanoramaService.Activate(iVal);
						if (pic != null) {
							FlyToPanoramaPosAndEnterPicture(pic, 0.5f);
						}
						UpdatePanoramaLabel();
					}
				}
			}
		}

		public void OnNextPanoramaButtonClick() {
			if (PanoramaService != null && PanoramaService.ArePanoramaPicturesLoaded) {
				PanoramaService.InnerPanoramaView = false;
				var pic = PanoramaService.ActivateNext(PanoramaStep);
				if (pic != null) {
					FlyToPanoramaPosAndEnterPicture(pic, 0.5f);
				}
				UpdatePanoramaLabel();
			}
		}

		public void OnPanoramaZoomScroll() {
			if (PanoramaService != null && PanoramaService.ArePanoramaPicturesLoaded && _parent.TrackZoom != null && _bPanoramaPictureMode) {
				// Captures the FOV only on the first zoom and only if none was saved on entering the
				// photo, so repeated scrolls keep the pre-zoom value for restoring later.
				if (!_bZoomedInPanoMode && _fOriginalFov == 0.0f) {
					_fOriginalFov = _runtime.Camera.FieldOfView;
				}
				if (_parent.TrackZoom != null) {
					// The track holds degrees; for example, 60 becomes about 1.047 radians for the
					// camera.
					_runtime.Camera.FieldOfView = (float)(_parent.TrackZoom.Value * Math.PI / 180);
				}

				_bZoomedInPanoMode = true;
				_runtime.Render();
			}
		}

		public void OnPanoramaGammaScroll() {
			if (_parent.TrackGamma != null && PanoramaService != null && PanoramaService.ArePanoramaPicturesLoaded && _bPanoramaPictureMode) {
				// The track position is normalised to 0..1 and mapped inversely onto gamma
				// 1.0..0.1. For example, 45 on a 0..90 track gives 0.5, then 1.0 - 0.45 = 0.55.
				// The track minimum gives the neutral gamma of 1.
				var fGamma = ((float)_parent.TrackGamma.Value - _parent.TrackGamma.Minimum) / (_parent.TrackGamma.Maximum - _parent.TrackGamma.Minimum);
				var fMin = 0.1f; var fMax = 1.0f;   //[0.1.....1.0]
				var fGammaVal = fMax - fGamma * (fMax - fMin);
				PanoramaService.PanoramaGamma = fGammaVal;
				_runtime.Render();
			}
		}

		public void OnPanoramaBrightnessScroll() {
			if (_parent.TrackBrightness != null && PanoramaService != null && PanoramaService.ArePanoramaPicturesLoaded && _bPanoramaPictureMode) {
				// The position is normalised to 0..1 and mapped onto -1..1. For example, 75 on a
				// 0..100 track gives 0.75, then -1 + 1.5 = 0.5. The midpoint gives the neutral
				// value 0.
				var fBrightness = ((float)_parent.TrackBrightness.Value - _parent.TrackBrightness.Minimum) / (_parent.TrackBrightness.Maximum - _parent.TrackBrightness.Minimum);
				var fMin = -1f; var fMax = 1.0f;
				var fBrightnessVal = fMin + fBrightness * (fMax - fMin);
				PanoramaService.PanoramaBrightness = fBrightnessVal;
				_runtime.Render();
			}
		}

		public void OnPanoramaContrastScroll() {
			if (_parent.TrackContrast != null && PanoramaService != null && PanoramaService.ArePanoramaPicturesLoaded && _bPanoramaPictureMode) {
				// The position is normalised to 0..1 and mapped onto 0..2. The midpoint gives 1.0,
				// the neutral contrast that BeforePictureLoaded treats as unchanged.
				var fContrast = ((float)_parent.TrackContrast.Value - _parent.TrackContrast.Minimum) / (_parent.TrackContrast.Maximum - _parent.TrackContrast.Minimum);
				var fMin = 0f; var fMax = 2f;
				var fContrastVal = fMin + fContrast * (fMax - fMin);
				PanoramaService.PanoramaContrast = fContrastVal;
				_runtime.Render();
			}
		}

		/// <summary>
		/// Acts only inside a photo. Wheel up lowers the zoom track by 3 (narrower field of view),
		/// wheel down raises it by 3, both clamped to the track range, and the result is applied
		/// through OnPanoramaZoomScroll. bCancelEvent is then set so the viewer's own wheel
		/// navigation is skipped. A zero delta, or being outside a photo, leaves the event to the
		/// caller.
		/// </summary>
		public void OnRenderControlMouseWheel(MouseEventArgs args, out bool bCancelEvent) {
			if (PanoramaService != null && PanoramaService.InnerPanoramaView) {
				if (args.Delta > 0) {
					if (_parent.IsControlPressed) {    //CTRL+Scroll
					}
					if (_parent.TrackZoom != null) {
						var value = _parent.TrackZoom.Value - 3;
						_parent.TrackZoom.SetValueSafe(Math.Max(value, _parent.TrackZoom.Minimum));
					}
					OnPanoramaZoomScroll();
					bCancelEvent = true;
				} else if (args.Delta < 0) {
					if (_parent.IsControlPressed) {    //CTRL+Scroll
					}
					if (_parent.TrackZoom != null) {
						var value = _parent.TrackZoom.Value + 3;
						_parent.TrackZoom.SetValueSafe(Math.Min(value, _parent.TrackZoom.Maximum));
					}
					OnPanoramaZoomScroll();
					bCancelEvent = true;
				} else {
					bCancelEvent = false;
				}
			} else {
				bCancelEvent = false;
			}
		}

		/// <summary>
		/// Takes the runtime and flight service of the new model but keeps an existing panorama
		/// service. Since OnModelClosed nulls it, a fresh one is activated and subscribed here
		/// after each close.
		/// </summary>
		public void OnModelLoaded(EventArgs<CityModel> e, bool bUI) {
			_runtime = _ctrlViewer.Runtime;

			FlightService = _runtime.Model.ServiceManager.TryActivateService<FlightService>();
			if (PanoramaService == null) {
				PanoramaService = _runtime.Model.ServiceManager.TryActivateService<PanoramaService>();
				if (PanoramaService != null) {
					PanoramaService.BeforePictureLoaded += PanoramaServiceOnBeforePictureLoaded;
					PanoramaService.PanoramaModeChanged += PanoramaServiceOnPanoramaModeChanged;
					if (OnPanoramaServiceCreated != null) {
						OnPanoramaServiceCreated(this, EventArgs.Empty);
					}
				}
			}
			if (bUI) {
				UpdatePanoramaLabel();
			}
		}

		/// <summary>
		/// value1 is the outgoing photo and value2 the incoming one; when both are the same object,
		/// the photo is being loaded in place. Neutral values (brightness 0, gamma 1, contrast 1)
		/// are never kept: they clear the photo's TagImageAttributes and its dictionary entry.
		/// </summary>
		private void PanoramaServiceOnBeforePictureLoaded(object sender, EventArgs<Pair<PanoramaPicture>> eventArgs) {
			Pair<PanoramaPicture> imgs = eventArgs.Value;
			var attribs = new Pair<Triple<float>>();

			Triple<float> tGet;
			// Reload: if the photo has a stored entry, that entry is refreshed from the service's
			// current values. Without an entry, TryGetValue leaves tGet null, so the photo gets no
			// attributes and the track bars stay as they are.
			if (imgs.value1 == imgs.value2) {   //--------------> LOADING
				if (_dicAttributes.TryGetValue(imgs.value2.Index, out tGet)) {
					tGet = new Triple<float>(PanoramaService.PanoramaBrightness,
					PanoramaService.PanoramaGamma,
					PanoramaService.PanoramaContrast);
					if (tGet.value1 == 0.0f && tGet.value2 == 1.0f && tGet.value3 == 1.0f) {
						tGet = null;
					}
				}
				imgs.value2.TagImageAttributes = attribs.value2 = tGet;
				if (tGet != null) {
					_dicAttributes[imgs.value2.Index] = tGet;
				} else {
					_dicAttributes.Remove(imgs.value2.Index);
				}
			} else {    //------------> UNLOADING
				// The outgoing photo is tagged with the current service values only if it has no
				// tag yet and the values are not neutral.
				if (imgs.value1 != null) {
					if (imgs.value1.TagImageAttributes == null) {
						if (PanoramaService.PanoramaBrightness != 0.0f ||
						PanoramaService.PanoramaGamma != 1.0f ||
						PanoramaService.PanoramaContrast != 1.0f) {
							imgs.value1.TagImageAttributes = new Triple<float>(PanoramaService.PanoramaBrightness,
							PanoramaService.PanoramaGamma,
							PanoramaService.PanoramaContrast);
							_dicAttributes[imgs.value1.Index] = imgs.value1.TagImageAttributes;
						} else {
							_dicAttributes.Remove(imgs.value1.Index);
							imgs.value1.TagImageAttributes = null;
						}
					}
				}
				// The incoming photo takes its stored values, or else the current service values.
				// attribs.value2 is set before the neutral check, so the track bars are still
				// synced when the values are neutral.
				if (imgs.value2 != null) {
					_dicAttributes.TryGetValue(imgs.value2.Index, out tGet);
					if (tGet == null) {
						tGet = new Triple<float>(PanoramaService.PanoramaBrightness,
						PanoramaService.PanoramaGamma,
						PanoramaService.PanoramaContrast);
					}
					attribs.value2 = tGet;
					if (tGet.value1 == 0.0f && tGet.value2 == 1.0f && tGet.value3 == 1.0f) {
						tGet = null;
					}
					imgs.value2.TagImageAttributes = tGet;
					if (tGet != null) {
						_dicAttributes[imgs.value2.Index] = tGet;
					} else {
						_dicAttributes.Remove(imgs.value2.Index);
					}
				}
			}
			// The track bars are synced only when an incoming photo produced attributes.
			if (imgs.value2 != null && _parent != null && attribs.value2 != null) {
				SetBrightnessValue(attribs.value2.value1);
				SetGammaValue(attribs.value2.value2);
				SetContrastValue(attribs.value2.value3);
			}
		}

		//-1,1 to 0,100
		private void SetBrightnessValue(float imgBrightness) {
			// Inverse of OnPanoramaBrightnessScroll. For example, brightness 0.5 gives 0.75, which
			// is 75 on a 0..100 track; the cast truncates. From another thread it re-invokes
			// itself on the control's thread and returns.
			var iMin = -1; var iMax = 1;
			var fCompare = (imgBrightness - iMin) / (iMax - iMin);

			if (_parent.TrackBrightness != null) {
				if (_parent.TrackBrightness.InvokeRequired) {
					_parent.TrackBrightness.Invoke(new FuncIn<float>(SetBrightnessValue), imgBrightness);
					return;
				}
				_parent.TrackBrightness.SetValueSafe((int)(fCompare * (_parent.TrackBrightness.Maximum - _parent.TrackBrightness.Minimum) + _parent.TrackBrightness.Minimum));
			}
		}

		//0.1, 1 to 0,90
		private void SetGammaValue(float imgGamma) {
			// Inverse of OnPanoramaGammaScroll. For example, gamma 0.55 gives (1 - 0.55) / 0.9 =
			// 0.5, which is 45 on a 0..90 track. Gamma 1.0 lands on the track minimum.
			var iMin = 0.1f; var iMax = 1;
			var fCompare = (iMax - imgGamma) / (iMax - iMin);

			if (_parent.TrackGamma != null) {
				if (_parent.TrackGamma.InvokeRequired) {
					_parent.TrackGamma.Invoke(new FuncIn<float>(SetGammaValue), imgGamma);
					return;
				}

				var iGammaVal = (int)(fCompare*(_parent.TrackGamma.Maximum - _parent.TrackGamma.Minimum));
				iGammaVal += _parent.TrackGamma.Minimum;
				_parent.TrackGamma.SetValueSafe(iGammaVal);
			}
		}

		//0,2 --> 0,100 
		private void SetContrastValue(float imgContrast) {
			// Inverse of OnPanoramaContrastScroll. For example, contrast 1.0 gives 0.5, which is
			// 50 on a 0..100 track.
			var iMin = 0f; var iMax = 2f;
			var fCompare = (imgContrast - iMin) / (iMax - iMin);

			if (_parent.TrackContrast != null) {
				if (_parent.TrackContrast.InvokeRequired) {
					_parent.TrackContrast.Invoke(new FuncIn<float>(SetContrastValue), imgContrast);
					return;
				}

				_parent.TrackContrast.SetValueSafe((int)(fCompare * (_parent.TrackContrast.Maximum - _parent.TrackContrast.Minimum) + _parent.TrackContrast.Minimum));
			}
		}

		public void OnModelClosed() {
			// This must run before InnerPanoramaView is cleared below, because
			// _bPanoramaPictureMode reads it. The field of view is restored only after a zoom
			// inside a photo.
			if (_bZoomedInPanoMode && _bPanoramaPictureMode && _fOriginalFov != 0.0f) {
				_runtime.Camera.FieldOfView = _fOriginalFov;
			}
			_bZoomedInPanoMode = false;

			if (PanoramaService != null) {
				PanoramaService.BeforePictureLoaded -= PanoramaServiceOnBeforePictureLoaded;
				PanoramaService.PanoramaModeChanged -= PanoramaServiceOnPanoramaModeChanged;
				PanoramaService.InnerPanoramaView = false;
			}
			// Only a saved true is applied. A saved false leaves the environment as it currently
			// is.
			if (_bSaveEnvironmentVisible != null) {
				if (_bSaveEnvironmentVisible.Value) {
					_runtime.EnvironmentManager.EnvironmentVisible = _bSaveEnvironmentVisible.Value;
				}
			}
			if (_bCameraPositionModifiedRegistered) {
				_runtime.Camera.CameraPositionModified -= OnCameraPositionModified;
			}
			_bCameraPositionModifiedRegistered = false;
			// With the service nulled, the UpdatePanoramaLabel call below returns at once without
			// touching the controls.
			PanoramaService = null;
			if (_ttipPanorama != null) {
				_ttipPanorama.Dispose();
				_ttipPanorama = null;
			}
			UpdatePanoramaLabel();
		}

		/// <summary>
		/// Hit-tests photo markers only when no mouse button is held. A hit cancels the event and
		/// shows a hand cursor plus a tooltip with the photo's index, preview file and date. The
		/// photo the camera is currently inside gets neither the tooltip nor the hand cursor. Any
		/// outcome that does not cancel the event disposes the tooltip.
		/// </summary>
		public void OnRenderControlMouseMoveIntermittent(MouseEventArgs args, out bool bCancelEvent) {
			if (PanoramaService != null && PanoramaService.ArePanoramaPicturesLoaded && args.Button == MouseButtons.None) {
				var pic = PanoramaService.TryHover(args.X, args.Y);
				bCancelEvent = pic != null;
				if (bCancelEvent) {
					if (_ttipPanorama != null) {
						// The tooltip is discarded when the cursor moved to another photo, or is
						// over the photo being viewed from inside.
						if (_ttipPanorama.Tag != pic || (PanoramaService.CurrentActivatedIndex == pic.Index && PanoramaService.InnerPanoramaView)) {
							_ttipPanorama.Dispose();
							_ttipPanorama = null;
						}
					}
					if (ShowPanoramaToolTip && _ttipPanorama == null) {
						if (PanoramaService.CurrentActivatedIndex != pic.Index || !PanoramaService.InnerPanoramaView) {
							_ttipPanorama = new ToolTip();
							_ttipPanorama.IsBalloon = false;
							_ttipPanorama.ToolTipTitle = "Panorama";
							_ttipPanorama.Tag = pic;
							var sb = new StringBuilder();
							sb.AppendLine("ID: " + pic.Index);
							sb.AppendLine(pic.PreviewPanoramaFile);
							sb.AppendLine(pic.Date.ToShortDateString() + " " + pic.Date.ToShortTimeString());
							var pointToScreen = _ctrlViewer.RenderControl.PointToScreen(args.Location);
							_ctrlViewer._formParent.PointToClient(pointToScreen);
							_ttipPanorama.ToolTipIcon = ToolTipIcon.Info;
							_ttipPanorama.SetToolTip(_ctrlViewer.RenderControl, sb.ToString());
							_ttipPanorama.Show(sb.ToString(), _ctrlViewer.RenderControl, args.Location + new Size(2, 2));
						}
					} else {
						if (_ttipPanorama != null) {
							// The same tooltip is re-shown 2 px off the cursor so it follows the
							// mouse.
							_ttipPanorama.Show(_ttipPanorama.GetToolTip(_ctrlViewer.RenderControl), _ctrlViewer.RenderControl, args.Location + new Size(2, 2));
						}
					}

					if (PanoramaService.CurrentActivatedIndex != pic.Index || !PanoramaService.InnerPanoramaView) {
						_ctrlViewer.RenderControl.Cursor = Cursors.Hand;
					} else {
						_ctrlViewer.RenderControl.Cursor = Cursors.Default;
					}
				} else {
					_ctrlViewer.RenderControl.Cursor = Cursors.Default;
				}
			} else {
				bCancelEvent = false;
			}

			if (!bCancelEvent) {
				if (_ttipPanorama != null) {
					_ttipPanorama.Dispose();
				}
				_ttipPanorama = null;
			}
		}

		/// <summary>
		/// Only a left double-click that hits a photo starts a flight, passing a null duration to
		/// NavigateTo. The method returns true only in that case, so the caller can skip its
		/// default handling.
		/// </summary>
		public bool OnRenderControlMouseDoubleClick(MouseEventArgs args) {
			bool bCancelEvent = false;
			if (PanoramaService != null && PanoramaService.ArePanoramaPicturesLoaded) {
				if (args.Button == MouseButtons.Left) {
					var pic = PanoramaService.TryActivate(args.X, args.Y);
					if (pic != null) {
						FlyToPanoramaPosAndEnterPicture(pic, null);
						bCancelEvent = true;
					}
					UpdatePanoramaLabel();
				}
			}
			return bCancelEvent;
		}

		/// <summary>
		/// Re-posts itself to the UI thread with BeginInvoke and returns, so service events on
		/// other threads can call it. With an active photo it shows the index and total and enables
		/// the adjustments; previous/next stay disabled while flying. Otherwise it disables them
		/// and shows "/ -" when no photos are loaded.
		/// </summary>
		public void UpdatePanoramaLabel() {
			if (_runtime == null) {
				return;
			}
			if (PanoramaService == null) {
				return;
			}

			if (_parent.InvokeControl.InvokeRequired) {
				_parent.InvokeControl.BeginInvoke(new Func(UpdatePanoramaLabel));
				return;
			}

			if (_parent.PanoramaNameLabel != null) {
				var time = PanoramaService.CurrentActiveTimestamp;
				// Reads "date time (name)" when the service has a timestamp, otherwise just the
				// name.
				_parent.PanoramaNameLabel.Text = (time != default(DateTime) ? time.ToShortDateString() + " " + time.ToShortTimeString() + " (" : "") + PanoramaService.CurrentActivatedName + (time != default(DateTime) ? ")" : "");
			}
			if (PanoramaService.ArePanoramaPicturesLoaded && PanoramaService.CurrentActivatedIndex != -1) {
				_parent.NextPanoramaButton.Enabled = _parent.PreviousPanoramaButton.Enabled = !_bFlying;
				var indexText = PanoramaService.CurrentActivatedIndex.ToString();
				// The text is written only when it differs, which keeps OnPanoramaIndexTextChanged
				// from firing needlessly.
				if (_parent.PanoramaIndexBox.Text != indexText) {
					_parent.PanoramaIndexBox.Text = indexText;
				}
				_parent.PanoramaIndexLabel.Text = "/ " + PanoramaService.TotalPanoramaCount.ToString();
				_parent.PanoramaIndexBox.Enabled = _parent.PanoramaIndexLabel.Enabled = true;
				if (_parent.TrackBrightness != null) {
					_parent.TrackBrightness.Enabled = true;
				}
				if (_parent.TrackGamma != null) {
					_parent.TrackGamma.Enabled = true;
				}
				if (_parent.TrackContrast != null) {
					_parent.TrackContrast.Enabled = true;
				}
				if (_parent.TrackZoom != null) {
					_parent.TrackZoom.Enabled = true;
				}
			} else {
				_parent.NextPanoramaButton.Enabled = _parent.PreviousPanoramaButton.Enabled = false;
				if (_parent.TrackBrightness != null) {
					_parent.TrackBrightness.Enabled = false;
				}
				if (_parent.TrackGamma != null) {
					_parent.TrackGamma.Enabled = false;
				}
				if (_parent.TrackContrast != null) {
					_parent.TrackContrast.Enabled = false;
				}
				if (_parent.TrackZoom != null) {
					_parent.TrackZoom.Enabled = false;
				}
				if (PanoramaService.ArePanoramaPicturesLoaded) {
					_parent.PanoramaIndexBox.Text = "";
					_parent.PanoramaIndexLabel.Text = "/ " + PanoramaService.TotalPanoramaCount.ToString();
				} else {
					_parent.PanoramaIndexBox.Text = "";
					_parent.PanoramaIndexLabel.Text = "/ -";
				}
				_parent.PanoramaIndexBox.Enabled = _parent.PanoramaIndexLabel.Enabled = PanoramaService.ArePanoramaPicturesLoaded;
			}
			if (_parent.TrackZoom != null) {
				// The zoom track always ends at the camera's field of view in whole degrees, but
				// no lower than its minimum. For example, 1.0 radian gives 57.
				_parent.TrackZoom.SetValueSafe(Math.Max(_parent.TrackZoom.Minimum, (int)(_ctrlViewer.Runtime.Camera.FieldOfView * 180f / Math.PI)));
			}
		}

		/// <summary>
		/// Reached only from OnRouteStopped, once the flight to a photo has ended.
		/// </summary>
		private void EnterPanoramaPictureMode() {
			PanoramaService.InnerPanoramaView = true;
			// After a zoom (stepping on to the next photo, or a restored panorama) the saved FOV is
			// kept, so leaving restores the FOV from before the photo.
			if (!_bZoomedInPanoMode) {
				_fOriginalFov = _runtime.Camera.FieldOfView;
			}

			// Cleared before OnCameraPositionModified is attached, since that handler ignores
			// moves while flying.
			_bFlying = false;
			if (_parent.TrackZoom != null) {
				_runtime.Camera.FieldOfView = (float)(_parent.TrackZoom.Value * Math.PI / 180);
			}
			_runtime.Camera.CameraPositionModified += OnCameraPositionModified;
			_bCameraPositionModifiedRegistered = true;

			// Once saved as true, the flag stays true on later entries even though the environment
			// is hidden by then, so stepping between photos keeps the original visibility.
			_bSaveEnvironmentVisible = _runtime.EnvironmentManager.EnvironmentVisible || (_bSaveEnvironmentVisible != null && _bSaveEnvironmentVisible.Value);
			_runtime.EnvironmentManager.EnvironmentVisible = false;
			PanoramaService.InnerPanoramaView = true;
			_runtime.Render();

			_parent.NextPanoramaButton.Enabled = _parent.PreviousPanoramaButton.Enabled = true;
			if (_parent.TrackZoom != null) {
				_parent.TrackZoom.Enabled = true;
			}

			_parent.OnPanoramaModeEntered();
		}

		internal void LeavePanoramaPictureMode() {
			PanoramaService.RenderPlaceMarks = _parent.RenderPanoramaCheckBox.Checked;
			PanoramaService.InnerPanoramaView = false;

			// A visibility that was never saved counts as visible.
			_runtime.EnvironmentManager.EnvironmentVisible = _bSaveEnvironmentVisible == null || _bSaveEnvironmentVisible.Value;

			// The handler is detached before LeaveTheSphere moves the camera.
			if (_bCameraPositionModifiedRegistered) {
				_runtime.Camera.CameraPositionModified -= OnCameraPositionModified;
				_bCameraPositionModifiedRegistered = false;
			}
			// Points from the camera to the photo center. It is zero when the camera sits exactly
			// at the center.
			var vDir = PanoramaService.CurrentPanoramaPosition.Model - _runtime.Camera.Position.Model;
			LeaveTheSphere(vDir);

			// The field of view is restored after a zoom, or whenever it differs from the saved
			// value.
			if (_bZoomedInPanoMode || _runtime.Camera.FieldOfView != _fOriginalFov) {
				_runtime.Camera.FieldOfView = _fOriginalFov;
			}

			_bZoomedInPanoMode = false;
			if (_parent.TrackZoom != null) {
				_parent.TrackZoom.Enabled = false;
			}
			
			_parent.OnPanoramaModeLeft();
			_runtime.Render();
		}

		/// <summary>
		/// Any camera move that leaves the camera off the photo's exact position ends picture mode.
		/// Moves during a flight, or with no current photo position, are ignored.
		/// </summary>
		private void OnCameraPositionModified(object sender, EventArgs<Location> eventArgs) {
			if (_bPanoramaPictureMode && !_bFlying) {
				if (PanoramaService.CurrentPanoramaPosition == null) {
					return;
				}
				if (PanoramaService.CurrentPanoramaPosition.Model ==
					_runtime.Camera.Position.Model) {
					return;
				}
				LeavePanoramaPictureMode();
				_runtime.Render();
			}
		}

		/// <summary>
		/// Restores the saved environment visibility and disables stepping, then stops any running
		/// flight and navigates to the photo while keeping the current view direction.
		/// OnRouteStopped enters picture mode when the route ends. While _bFlying is set,
		/// InPanoMode stays true and camera moves cannot end the mode.
		/// </summary>
		public void FlyToPanoramaPosAndEnterPicture(PanoramaPicture pic, float? fDuration) {
			if (_bSaveEnvironmentVisible != null) {
				_runtime.EnvironmentManager.EnvironmentVisible = _bSaveEnvironmentVisible.Value;
			}
			_parent.NextPanoramaButton.Enabled = _parent.PreviousPanoramaButton.Enabled = false;

			var vCamDir = _runtime.Camera.Direction;
			_bFlying = true;
			FlightService.Stop();
			if (fDuration != null) {
				FlightService.NavigateTo(pic.Position, vCamDir, true, OnRouteStopped, fDuration.Value);
			} else {
				FlightService.NavigateTo(pic.Position, vCamDir, true, OnRouteStopped, null);
			}

			_parent.OnFlyingToPano();
			PanoramaService.InnerPanoramaView = false;
		}

		/// <summary>
		/// Places the camera radius + 5 units from the photo center, on the side opposite dir. For
		/// example, radius 10 puts it 15 units out. A zero dir (camera at the center) is replaced
		/// by twice the view direction minus the up vector, which puts the camera behind and above
		/// the center.
		/// </summary>
		private void LeaveTheSphere(Vector3 dir) {
			if (dir == Vector3.Zero) {
				dir = (2 * _runtime.Camera.Direction) - _runtime.Camera.Up;
			}
			dir.Normalize();
			dir *= PanoramaService.PanoramaRadius + 5;

			var vPos = new Location(PanoramaService.CurrentPanoramaPosition.Model - dir);
			_runtime.Camera.Position = vPos;
		}

		/// <summary>
		/// Completion callback handed to NavigateTo; it is the only path into
		/// EnterPanoramaPictureMode.
		/// </summary>
		private void OnRouteStopped() {
			EnterPanoramaPictureMode();
		}
	}
}
