/*
 * Reads and writes viewer settings addressed by numeric ids, mapping each id onto the runtime's
 * camera, render state, HUD, current environment, the ViewerSettings singleton or a lazily built
 * shadow or stereo tool. Writes come in int, float, string and colour forms. An id that the int,
 * float or string writer does not know is passed on once to another of them, and bRek keeps the
 * chain from looping. Readers return the id itself as an unknown marker, which GetFloat and
 * GetString test after probing GetInteger. Caught errors are logged and rethrown only when setting
 * 1001 is on.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Windows.Forms;
namespace MelnoNo.WebViewer {
    public partial class WebViewerControl : System.Windows.Forms.UserControl, global::WebViewer.IWebViewerNETEvents, global::WebViewer.IObjectSafety, global::WebViewer.IWebViewerAccess, Shared.ProxyClient.XML.IBrowserProxy, ICityViewerControl {
        /// <summary>
        /// Applies an integer setting. scrFct names the public entry point for the log and error
        /// texts. bRek is true when this call is itself the fallback from the float writer, so an
        /// id unknown here ends in an error instead of bouncing back. Display-related branches call
        /// Render after the change. ViewerSettings, camera collision, tool and window-flag branches
        /// do not.
        /// </summary>
        private void _SetConfig(string scrFct, int iConfigId, int value, bool bRek) {
            // Set only just before the unknown-id exception is thrown, so the catch block adds the
            // list of valid ids to the log for that case alone.
            bool bThrow = false;
            try {
                // A null runtime makes the whole call a silent no-op, with no exception and no log
                // entry.
                if (_runtime != null) {
                    // Calls from another thread are marshalled to the UI thread by re-entering
                    // this overload with the same arguments. The return keeps the body from also
                    // running on the caller's thread. Control.Invoke passes an exception from the
                    // UI-thread call back here, so with 1001 on the error is logged twice.
                    if (this.InvokeRequired) {
                        this.Invoke(new MethodInvoker(() => { _SetConfig(scrFct, iConfigId, value, bRek); }));
                        return;
                    }

                    switch (iConfigId) {
                        case 1001:
                            // Any nonzero value turns the flag on. Every catch block in this file
                            // checks it to decide whether a caught error is rethrown, and that
                            // covers format and model errors too, not only unknown ids.
                            _bCS_THROW_ERROR_ON_UNKNOWN_CONSTANT = (value != 0);
                            break;
                        case 1010:
                            // Enum.IsDefined rejects numbers outside CameraMode before the cast,
                            // so a bad value raises a FormatException listing the valid values
                            // instead of storing an undefined mode.
                            if (Enum.IsDefined(typeof(CityViewer.XML.Types.CameraMode), value)) {
                                // The old mode is captured before the assignment so the
                                // pedestrian-to-freelook transition can be detected after it.
                                CityViewer.XML.Types.CameraMode oldMode = _runtime.Camera.Mode;
                                CityViewer.XML.Types.CameraMode newMode = (CityViewer.XML.Types.CameraMode)value;
                                _runtime.Camera.Mode = newMode;
                                _runtime.Render();
                                // Only this one transition, and only with a model loaded, lifts
                                // the camera. For example, a pedestrian eye at Z 2 ends at Z 12 in
                                // freelook.
                                if (_runtime.IsModelLoaded && (oldMode == CityViewer.XML.Types.CameraMode.CAMERA_MODE_PEDESTRIAN) && (newMode == CityViewer.XML.Types.CameraMode.CAMERA_MODE_FREELOOK)) {
                                    // From Pedestrian-Mode in Freelook-Mode, move 10 units up
                                    Shared.Classes.Location Coordinate = new Shared.Classes.Location(_runtime.Camera.Position.Geo + new Shared.Classes.GeoVector3(0m, 0m, 10m));
                                    // Without a flight service the camera jumps to the raised
                                    // point and is rendered at once. With one, NavigateTo receives
                                    // the point and the current direction instead of a direct set.
                                    if (_svcFlight == null) {
                                        _runtime.Camera.Position = Coordinate;
                                        _runtime.Render();
                                    }
                                    else {
                                        _svcFlight.NavigateTo(Coordinate, _runtime.Camera.Direction);
                                    }
                                }
                            }
                            else
                                throw new FormatException("Invalid CS_CAMERA_MODE: " + value + Environment.NewLine + "Valid values are: " + Shared.Classes.Tools.Enum<CityViewer.XML.Types.CameraMode>.GetValidValuesAndNamesDescription());

                            break;
                        case 1020:
                            // The integer is cast straight to the XNA CullMode enum, so callers
                            // must pass that enum's numeric values.
                            if (Enum.IsDefined(typeof(Microsoft.Xna.Framework.Graphics.CullMode), value)) {
                                _runtime.CullMode = (Microsoft.Xna.Framework.Graphics.CullMode)value;
                                _runtime.Render();
                            }
                            else
                                throw new FormatException("Invalid CS_SURFACE_ORIENTATION: " + value + Environment.NewLine + "Valid values are: " + Shared.Classes.Tools.Enum<Microsoft.Xna.Framework.Graphics.CullMode>.GetValidValuesAndNamesDescription());

                            break;
                        case 1030:
                            // The same check-then-cast pattern applies here, against the XNA
                            // FillMode enum.
                            if (Enum.IsDefined(typeof(Microsoft.Xna.Framework.Graphics.FillMode), value)) {
                                _runtime.FillMode = (Microsoft.Xna.Framework.Graphics.FillMode)value;
                                _runtime.Render();
                            }
                            else
                                throw new FormatException("Invalid CS_SURFACE_FILLMODE: " + value + Environment.NewLine + "Valid values are: " + Shared.Classes.Tools.Enum<Microsoft.Xna.Framework.Graphics.FillMode>.GetValidValuesAndNamesDescription());

                            break;
                        case 10030:
                            // The value must first be a defined MultiSampleType, and then the
                            // device capabilities in MultiSampleCaps are consulted.
                            if (Enum.IsDefined(typeof(Microsoft.Xna.Framework.Graphics.MultiSampleType), value)) {
                                // Steps the requested level down by one until MultiSampleCaps
                                // contains it. For example, with caps holding 4 but not 8, 7, 6 or
                                // 5, a request for 8 settles on 4, provided each step is a defined
                                // value. If a step lands on an undefined number, the method
                                // returns without changing or rendering anything.
                                while (!_runtime.MultiSampleCaps.Contains((Microsoft.Xna.Framework.Graphics.MultiSampleType)value)) {
                                    if (!Enum.IsDefined(typeof(Microsoft.Xna.Framework.Graphics.MultiSampleType), value))
                                        return;
                                    value += -1;
                                }
                                _runtime.MultiSampleType = (Microsoft.Xna.Framework.Graphics.MultiSampleType)value;
                                _runtime.Render();
                            }
                            else
                                throw new FormatException("Invalid CS_OPTIONS_MULTISAMPLE: " + value + Environment.NewLine + "Valid values are: " + Shared.Classes.Tools.Enum<Microsoft.Xna.Framework.Graphics.MultiSampleType>.GetValidValuesAndNamesDescription());

                            break;
                        // Sets the same property as id 30050. Both ids switch the directional
                        // light of whichever environment is current.
                        case 10050:
                            _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightEnabled = (value != 0);
                            _runtime.Render();
                            break;
                        case 20010:
                            if (Enum.IsDefined(typeof(CityViewer.XML.Types.ElementScaleMode), value)) {
                                _runtime.Hud.CompassScaleMode = (CityViewer.XML.Types.ElementScaleMode)value;
                                _runtime.Render();
                            }
                            else
                                throw new FormatException("Invalid CS_UI_COMPASS_SCALEMODE: " + value + Environment.NewLine + "Valid values are: " + Shared.Classes.Tools.Enum<CityViewer.XML.Types.ElementScaleMode>.GetValidValuesAndNamesDescription());

                            break;
                        case 20030:
                            if (Enum.IsDefined(typeof(CityViewer.XML.Types.CompassSourcePriority), value)) {
                                _runtime.Hud.CompassPriority = (CityViewer.XML.Types.CompassSourcePriority)value;
                                _runtime.Render();
                            }
                            else
                                throw new FormatException("Invalid CS_UI_COMPASS_PRIORITY: " + value + Environment.NewLine + "Valid values are: " + Shared.Classes.Tools.Enum<CityViewer.XML.Types.CompassSourcePriority>.GetValidValuesAndNamesDescription());

                            break;
                        case 20050:
                            if (Enum.IsDefined(typeof(CityViewer.XML.Types.ElementScaleMode), value)) {
                                _runtime.Hud.LegendScaleMode = (CityViewer.XML.Types.ElementScaleMode)value;
                                _runtime.Render();
                            }
                            else
                                throw new FormatException("Invalid CS_UI_LEGEND_SCALEMODE: " + value + Environment.NewLine + "Valid values are: " + Shared.Classes.Tools.Enum<CityViewer.XML.Types.ElementScaleMode>.GetValidValuesAndNamesDescription());

                            break;
                        case 30010:
                            // Values at or above the last index are clamped to the last
                            // environment. For example, with 3 environments, 7 selects index 2.
                            // Lower values, including negatives, are used as given.
                            int index = (value >= _runtime.EnvironmentManager.Environments.Count - 1) ? _runtime.EnvironmentManager.Environments.Count - 1 : value;
                            _runtime.EnvironmentManager.CurrentEnvironment = _runtime.EnvironmentManager.Environments[index];
                            _runtime.Render();
                            break;
                        case 30020:
                            // Environment flags are written to the current environment object
                            // only, so selecting another environment through 30010 afterwards
                            // shows that environment's own settings.
                            _runtime.EnvironmentManager.CurrentEnvironment.FogEnabled = (value != 0);
                            _runtime.Render();
                            break;
                        case 30050:
                            _runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightEnabled = (value != 0);
                            _runtime.Render();
                            break;
                        case 30060:
                            _runtime.EnvironmentManager.CurrentEnvironment.RealTime = (value != 0);
                            _runtime.Render();
                            break;
                        case 30070:
                            // The integer is read as Unix time by the shared helper. This matches
                            // UnixTimeFromDateTime in GetInteger and the date branch of the string
                            // writer.
                            _runtime.EnvironmentManager.CurrentEnvironment.TimeOfDay = Shared.Classes.Tools.DateTimeFromUnixTime(value);
                            _runtime.Render();
                            break;
                        case 30040:
                            // The value is clamped to 0..255 and used as one grey level for all
                            // three channels. For example, 300 becomes 255 (white) and -5 becomes
                            // 0 (black). The byte casts rely on this clamp to stay in range.
                            value = Math.Max(0, value);
                            value = Math.Min(value, 255);
                            _runtime.EnvironmentManager.CurrentEnvironment.AmbientLightColor = new Microsoft.Xna.Framework.Graphics.Color((byte)value, (byte)value, (byte)value);
                            _runtime.Render();
                            break;
                        case 40010:
                            // Percent scale clamped to 1..100 and stored as a fraction. For
                            // example, 50 gives 0.5f, 0 gives 0.01f and 250 gives 1.0f. GetInteger
                            // multiplies by 100 to read it back.
                            value = Math.Max(1, Math.Min(100, value));
                            CityViewer.XML.Settings.ViewerSettings.GetInstance().SensitivityLook = (float)value / 100f;

                            break;
                        case 40020:
                            value = Math.Max(1, Math.Min(100, value));
                            CityViewer.XML.Settings.ViewerSettings.GetInstance().SensitivityWalk = (float)value / 100f;
                            break;
                        case 40030:
                            CityViewer.XML.Settings.ViewerSettings.GetInstance().FocusBuildingOnDoubleClick = (value != 0);
                            break;
                        case 40080:
                            CityViewer.XML.Settings.ViewerSettings.GetInstance().ZoomToCoordinateOnMouseWheel = (value != 0);
                            break;
                        case 40040:
                            CityViewer.XML.Settings.ViewerSettings.GetInstance().NavigateToTerrainOnDoubleClick = (value != 0);
                            break;
                        case 40050:
                            // Stored as given, with no range check in this branch.
                            CityViewer.XML.Settings.ViewerSettings.GetInstance().FlightServiceAnimationTime = value;
                            break;
                        case 40060:
                            CityViewer.XML.Settings.ViewerSettings.GetInstance().OrientateNorthAfterNavigation = (value != 0);
                            break;
                        case 50010:
                            _runtime.Camera.CollisionDetection = (value != 0);
                            break;
                        case 50030:
                            _toolProperty.HighlightObjects = (value != 0);
                            break;
                        case 20070:
                            // Visibility of compass and legend goes through ShowCompass and
                            // ShowLegend rather than a direct Hud assignment. GetInteger reads the
                            // Hud flags back.
                            ShowCompass(value != 0);
                            break;
                        case 20080:
                            ShowLegend(value != 0);
                            break;
                        // All four shadow ids share one ShadowSimulation, created with this
                        // control on first use by any setter or getter. That object then
                        // interprets the id and value itself.
                        case 60010:
                        case 60020:
                        case 60040:
                        case 60060:
                            if (_shadowSimulation == null)
                                _shadowSimulation = new MelnoNo.WebViewer.UI.Tools.ShadowSimulation.ShadowSimulation(this);
                            _shadowSimulation.SetConfig(iConfigId, value);
                            break;
                        // The stereo tool is built on first use in the same way and receives the
                        // id and value unchanged.
                        case 70010:
                            if (_Stereo == null)
                                _Stereo = new MelnoNo.WebViewer.UI.Tools.Stereo.Stereo(this);
                            _Stereo.SetConfig(iConfigId, value);
                            break;
                        // Read-only model ids throw. The catch block logs the error and rethrows
                        // only when 1001 is on, so by default the call just logs.
                        case 2010:
                            throw new Exception("CS_MODEL_ISLOADED can not be set");

                        case 2020:
                            throw new Exception("CS_MODEL_SRID / CS_MODEL_EPSG can not be set");
                        case 80010:
                            _wndRender.FocusOnMouseHover = (value != 0);
                            break;
                        case 80011:
                            _toolProperty.ShowPropertyForm = (value != 0);
                            break;

                        // An id unknown here is retried once through the float writer with bRek
                        // true. That writer either handles it or throws, and never calls back. If
                        // this call already is the fallback, the unknown-id error is raised
                        // instead.
                        default:
                            if (bRek) {
                                bThrow = true;
                                throw new BasicRuntime.Exceptions.RuntimeException("Unknown config identifier in " + scrFct + ": " + iConfigId + Environment.NewLine + "See log file for all available config identifier");
                            }
                            else
                                _SetConfig(scrFct, iConfigId, (float)value, true);
                            break;
                    }
                }
            }
            catch (Exception ex) {
                // Logging happens for every caught error, whether or not it is rethrown.
                log4net.LogManager.GetLogger(this.GetType()).Error("Error in " + scrFct + " (" + iConfigId + "=" + value + ") " + ex.Message, ex);
                if (bThrow) {
                    // The full constant list is logged only for unknown ids, as marked by bThrow.
                    log4net.LogManager.GetLogger(this.GetType()).Info("Unknown config identifier in" + scrFct + ": " + iConfigId + Environment.NewLine + "Available config identifier: " + Environment.NewLine + global::WebViewer.CONFIG_SETTING.GetConstants());
                }
                // With 1001 off, the error is swallowed after logging and the caller sees a normal
                // return.
                if (_bCS_THROW_ERROR_ON_UNKNOWN_CONSTANT) {
                    throw;
                }
            }
        }
        /// <summary>
        /// This is the form that throws on unknown ids. The two-argument form with false is the
        /// probe that GetFloat and GetString use.
        /// </summary>
        public int GetInteger(int iConfigId) {
            return GetInteger(iConfigId, true);
        }
        /// <summary>
        /// Reads an integer setting, with booleans as 0 or 1 and enums as their underlying numbers.
        /// Returns the id itself when the id is unknown and bThrow is false, or when no runtime
        /// exists. Returns 0 when an error is caught and not rethrown.
        /// </summary>
        public int GetInteger(int iConfigId, bool bThrow) {
            bool bThrow_ = false;
            try {
                if (_runtime != null) {
                    switch (iConfigId) {
                        case 1001:
                            return Convert.ToInt32(_bCS_THROW_ERROR_ON_UNKNOWN_CONSTANT);

                        case 1010:
                            return Convert.ToInt32(_runtime.Camera.Mode);
                        case 1020:
                            return Convert.ToInt32(_runtime.CullMode);
                        case 1030:
                            return Convert.ToInt32(_runtime.FillMode);
                        case 10030:
                            return Convert.ToInt32(_runtime.MultiSampleType);
                        case 10050:
                            return Convert.ToInt32(_runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightEnabled);
                        case 20010:
                            return Convert.ToInt32(_runtime.Hud.CompassScaleMode);
                        case 20030:
                            return Convert.ToInt32(_runtime.Hud.CompassPriority);
                        case 20050:
                            return Convert.ToInt32(_runtime.Hud.LegendScaleMode);
                        case 30010:
                            // The position of the current environment in the list, the inverse of
                            // the 30010 setter.
                            return _runtime.EnvironmentManager.Environments.IndexOf(_runtime.EnvironmentManager.CurrentEnvironment);
                        case 30020:
                            return Convert.ToInt32(_runtime.EnvironmentManager.CurrentEnvironment.FogEnabled);
                        case 30050:
                            return Convert.ToInt32(_runtime.EnvironmentManager.CurrentEnvironment.DirectionalLightEnabled);
                        case 30060:
                            return Convert.ToInt32(_runtime.EnvironmentManager.CurrentEnvironment.RealTime);
                        case 30070:
                            return Shared.Classes.Tools.UnixTimeFromDateTime(_runtime.EnvironmentManager.CurrentEnvironment.TimeOfDay);
                        case 30040:
                            // Only the red channel is returned, since the setter writes the same
                            // grey level into all three.
                            return _runtime.EnvironmentManager.CurrentEnvironment.AmbientLightColor.R;
                        case 40010:
                            // Converts the stored fraction back to percent by multiplying by 100
                            // and truncating toward zero.
                            return (int)(CityViewer.XML.Settings.ViewerSettings.GetInstance().SensitivityLook * 100);
                        case 40020:
                            return (int)(CityViewer.XML.Settings.ViewerSettings.GetInstance().SensitivityWalk * 100);
                        case 40030:
                            return Convert.ToInt32(CityViewer.XML.Settings.ViewerSettings.GetInstance().FocusBuildingOnDoubleClick);
                        case 40080:
                            return Convert.ToInt32(CityViewer.XML.Settings.ViewerSettings.GetInstance().ZoomToCoordinateOnMouseWheel);
                        case 40040:
                            return Convert.ToInt32(CityViewer.XML.Settings.ViewerSettings.GetInstance().NavigateToTerrainOnDoubleClick);
                        case 40050:
                            return CityViewer.XML.Settings.ViewerSettings.GetInstance().FlightServiceAnimationTime;
                        case 40060:
                            return Convert.ToInt32(CityViewer.XML.Settings.ViewerSettings.GetInstance().OrientateNorthAfterNavigation);
                        case 20070:
                            return _runtime != null && _runtime.Hud.ShowCompass ? 1 : 0;
                        case 20080:
                            return _runtime != null && _runtime.Hud.ShowLegend ? 1 : 0;
                        case 50010:
                            return Convert.ToInt32(_runtime.Camera.CollisionDetection);
                        case 50030:
                            return Convert.ToInt32(_toolProperty.HighlightObjects);
                        case 60010:
                        case 60020:
                        case 60040:
                        case 60060:
                            // Reading a shadow id also creates the ShadowSimulation if it does not
                            // yet exist.
                            if (_shadowSimulation == null)
                                _shadowSimulation = new MelnoNo.WebViewer.UI.Tools.ShadowSimulation.ShadowSimulation(this);
                            return _shadowSimulation.GetInteger(iConfigId);
                        case 70010:
                            if (_Stereo == null)
                                _Stereo = new MelnoNo.WebViewer.UI.Tools.Stereo.Stereo(this);
                            return _Stereo.GetInteger(iConfigId);

                        case 2010:
                            return Convert.ToInt32(_runtime.IsModelLoaded);
                        case 2020:
                            // The SRID is available only with a model loaded. Otherwise the thrown
                            // error is caught below, and the caller gets 0 unless 1001 is on.
                            if (_runtime.IsModelLoaded)
                                return _runtime.Model.SRID;
                            else
                                throw new Exception("No model loaded");
                        case 80010:
                            return Convert.ToInt32(_wndRender.FocusOnMouseHover);
                        case 80011:
                            return Convert.ToInt32(_toolProperty.ShowPropertyForm);
                        default:
                            // With bThrow false nothing is thrown, and control falls through to
                            // the id-as-result return, which is the marker GetFloat and GetString
                            // test for.
                            if (bThrow) {
                                bThrow_ = true;
                                throw new BasicRuntime.Exceptions.RuntimeException("Unknown integer config identifier: " + iConfigId + Environment.NewLine + "See log file for all available config identifier");
                            }
                            break;
                    }
                }
                return iConfigId;
            }
            catch (Exception ex) {
                log4net.LogManager.GetLogger(this.GetType()).Error("Error in GetInteger (" + iConfigId + ") " + ex.Message, ex);
                if (bThrow_) {
                    log4net.LogManager.GetLogger(this.GetType()).Info("Unknown config identifier: " + iConfigId + Environment.NewLine + "Available config identifier: " + Environment.NewLine + global::WebViewer.CONFIG_SETTING.GetConstants());
                }
                if (_bCS_THROW_ERROR_ON_UNKNOWN_CONSTANT) {
                    throw;
                }
            }
            // Reached only after a caught error that was not rethrown.
            return 0;
        }
        /// <summary>
        /// Nonzero means true. Because GetInteger returns the id while no runtime exists, any
        /// nonzero id then reads as true. A swallowed error reads as false.
        /// </summary>
        public bool GetBool(int iConfigId) {
            return GetInteger(iConfigId) != 0;
        }
        /// <summary>
        /// Enters the float writer with bRek false, so a whole-number value for an integer id can
        /// still reach the integer writer.
        /// </summary>
        public void SetFloat(int iConfigId, float value) {
            _SetConfig("SetFloat", iConfigId, value, false);
        }
        /// <summary>
        /// Applies a float setting with the same threading, null-runtime and error handling as the
        /// integer writer. Its fallback runs the other way: a whole-number value for an unknown id
        /// goes to the integer overload, and a fractional one is rejected at once.
        /// </summary>
        private void _SetConfig(string scrFct, int iConfigId, float value, bool bRek) {
            bool bThrow = false;
            try {
                if (_runtime != null) {
                    if (this.InvokeRequired) {
                        this.Invoke(new MethodInvoker(() => { _SetConfig(scrFct, iConfigId, value, bRek); }));
                        return;
                    }
                    switch (iConfigId) {
                        case 10010:
                            // Degrees are clamped to 1..120 and stored as radians. For example, 60
                            // becomes about 1.0472, and 200 becomes 120, about 2.0944. GetFloat
                            // converts back to degrees, so a read returns the clamped value.
                            value = Math.Max(1, Math.Min(value, 120));
                            _runtime.Camera.FieldOfView = Convert.ToSingle(value * Math.PI / 180);
                            _runtime.Render();
                            break;
                        case 10020:
                            // The far plane and the scale factors below are stored without range
                            // checks.
                            _runtime.Camera.Farplane = value;
                            _runtime.Render();
                            break;
                        case 20020:
                            _runtime.Hud.CompassScaleFactor = value;
                            _runtime.Render();
                            break;
                        case 20060:
                            _runtime.Hud.LegendScaleFactor = value;
                            _runtime.Render();
                            break;
                        case 30030:
                            _runtime.EnvironmentManager.CurrentEnvironment.CloudCover = value;
                            _runtime.Render();
                            break;
                        case 40070:
                            _runtime.Camera.PedestrianHeight = value;
                            _runtime.Render();
                            break;
                        case 50020:
                            // Clamped to 0..3500, so -1 becomes 0 and 5000 becomes 3500. This
                            // branch does not call Render.
                            value = Math.Max(0, value);
                            value = Math.Min(value, 3500);
                            _runtime.MaxCollisionDistance = value;
                            break;
                        case 60030:
                        case 60050:
                            if (_shadowSimulation == null)
                                _shadowSimulation = new MelnoNo.WebViewer.UI.Tools.ShadowSimulation.ShadowSimulation(this);
                            _shadowSimulation.SetConfig(iConfigId, value);
                            break;
                        case 70020:
                        case 70030:
                            if (_Stereo == null)
                                _Stereo = new MelnoNo.WebViewer.UI.Tools.Stereo.Stereo(this);
                            _Stereo.SetConfig(iConfigId, value);
                            break;


                        default:
                            // The subtraction tests for a whole number. For example,
                            // SetFloat(1010, 2f) reaches the integer writer as 2 and sets the
                            // camera mode, while 2.5f throws. The forwarded call carries bRek
                            // true, so the integer writer cannot send it back. When bRek is
                            // already true here, the unknown id is reported directly.
                            if (!bRek && value - Math.Floor(value) == 0)
                                _SetConfig(scrFct, iConfigId, (int)value, true);
                            else {
                                bThrow = true;
                                throw new BasicRuntime.Exceptions.RuntimeException("Unknown config identifier in " + scrFct + ": " + iConfigId + Environment.NewLine + "See log file for all available config identifier");
                            }
                            break;
                    }
                }
            }
            catch (Exception ex) {
                // The value is formatted with the invariant culture, so the log shows a dot as
                // decimal separator regardless of system locale.
                log4net.LogManager.GetLogger(this.GetType()).Error("Error in " + scrFct + " (" + iConfigId + "=" + value.ToString(System.Globalization.CultureInfo.InvariantCulture) + ") " + ex.Message, ex);
                if (bThrow) {
                    log4net.LogManager.GetLogger(this.GetType()).Info("Unknown config identifier in " + scrFct + ": " + iConfigId + Environment.NewLine + "Available config identifier: " + Environment.NewLine + global::WebViewer.CONFIG_SETTING.GetConstants());
                }
                if (_bCS_THROW_ERROR_ON_UNKNOWN_CONSTANT) {
                    throw;
                }
            }
        }
        public float GetFloat(int iConfigId) {
            return GetFloat(iConfigId, true);
        }
        /// <summary>
        /// Reads a float setting, with the field of view returned in degrees. Ids not listed here
        /// are tried as integers, and the integer result is returned as a float unless it equals
        /// the id, the unknown marker.
        /// </summary>
        public float GetFloat(int iConfigId, bool bThrow) {
            bool bThrow_ = false;
            try {
                if (_runtime != null) {
                    switch (iConfigId) {
                        case 10010:
                            // Inverse of the setter's conversion to radians, so a stored 1.0472
                            // radians reads as about 60.
                            return Convert.ToSingle(_runtime.Camera.FieldOfView * 180 / Math.PI);
                        case 10020:
                            return _runtime.Camera.Farplane;
                        case 20020:
                            return _runtime.Hud.CompassScaleFactor;
                        case 20060:
                            return _runtime.Hud.LegendScaleFactor;
                        case 30030:
                            return _runtime.EnvironmentManager.CurrentEnvironment.CloudCover;
                        case 40070:
                            return _runtime.Camera.PedestrianHeight;
                        case 50020:
                            return _runtime.MaxCollisionDistance;

                        case 60030:
                        case 60050:
                            if (_shadowSimulation == null)
                                _shadowSimulation = new MelnoNo.WebViewer.UI.Tools.ShadowSimulation.ShadowSimulation(this);
                            return _shadowSimulation.GetFloat(iConfigId);
                        case 70020:
                        case 70030:
                            if (_Stereo == null)
                                _Stereo = new MelnoNo.WebViewer.UI.Tools.Stereo.Stereo(this);
                            return _Stereo.GetFloat(iConfigId);



                        default:
                            // bThrow false keeps GetInteger from raising its own unknown-id error,
                            // so this method can raise the float-specific one instead.
                            int result = GetInteger(iConfigId, false);
                            if (result != iConfigId)
                                return result;
                            else {
                                if (bThrow) {
                                    bThrow_ = true;
                                    throw new BasicRuntime.Exceptions.RuntimeException("Unknown float config identifier: " + iConfigId + Environment.NewLine + "See log file for all available config identifier");
                                }
                            }

                            break;
                    }
                }
                // Returned both for an unknown id with bThrow false and when no runtime exists, so
                // GetString can recognise it.
                return iConfigId;
            }
            catch (Exception ex) {
                log4net.LogManager.GetLogger(this.GetType()).Error("Error in GetFloat (" + iConfigId + ") " + ex.Message, ex);
                if (bThrow_) {
                    log4net.LogManager.GetLogger(this.GetType()).Info("Unknown config identifier: " + iConfigId + Environment.NewLine + "Available config identifier: " + Environment.NewLine + global::WebViewer.CONFIG_SETTING.GetConstants());
                }
                if (_bCS_THROW_ERROR_ON_UNKNOWN_CONSTANT) {
                    throw;
                }
            }
            return 0;
        }
        /// <summary>
        /// Enters with bRek false, so the text can pass on to the float writer and from there to
        /// the integer writer.
        /// </summary>
        public void SetString(int iConfigId, string value) {
            _SetConfig("SetString", iConfigId, value, false);
        }
        /// <summary>
        /// Applies a setting given as text. Model name, description and bounds are read-only and
        /// throw. Any other id is tried first as a date, written as Unix time through SetInteger,
        /// and then as an invariant-culture float.
        /// </summary>
        private void _SetConfig(string scrFct, int iConfigId, string value, bool bRek) {
            bool bThrow = false;
            try {
                if (_runtime != null) {
                    if (this.InvokeRequired) {
                        this.Invoke(new MethodInvoker(() => { _SetConfig(scrFct, iConfigId, value, bRek); }));
                        return;
                    }

                    switch (iConfigId) {
                        case 2030:
                            throw new Exception("CS_MODEL_NAME can not be set");
                        case 2040:
                            throw new Exception("CS_MODEL_DESCRIPTION can not be set");
                        case 2050:
                            throw new Exception("CS_MODEL_BOUNDS can not be set");
                        default:
                            DateTime specificDate;
                            // Dates are checked before numbers, so any text the helper accepts as
                            // a date is written as a Unix time even if it would also parse as a
                            // number.
                            if (Shared.Classes.Tools.TryDateTimeFromString(value, out specificDate, false)) {
                                SetInteger(iConfigId, Shared.Classes.Tools.UnixTimeFromDateTime(specificDate));
                                return;
                            }
                            else {
                                float new_value;
                                // NumberStyles.Any with the invariant culture reads "0.5" as 0.5
                                // whatever the system locale, while a comma counts as a thousands
                                // separator, so "1,5" becomes 15. The parsed value goes to the
                                // float writer with the same bRek.
                                if (!bRek && float.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out new_value))
                                    _SetConfig(scrFct, iConfigId, new_value, bRek);
                                else {
                                    // Text that is neither a date nor a number ends here as an
                                    // unknown-id error.
                                    bThrow = true;
                                    throw new BasicRuntime.Exceptions.RuntimeException("Unknown config identifier in " + scrFct + ": " + iConfigId + Environment.NewLine + "See log file for all available config identifier");
                                }
                            }


                            break;
                    }
                }
            }
            catch (Exception ex) {
                log4net.LogManager.GetLogger(this.GetType()).Error("Error in " + scrFct + " (" + iConfigId + "=" + value + ") " + ex.Message, ex);
                if (bThrow) {
                    log4net.LogManager.GetLogger(this.GetType()).Info("Unknown config identifier in" + scrFct + ": " + iConfigId + Environment.NewLine + "Available config identifier: " + Environment.NewLine + global::WebViewer.CONFIG_SETTING.GetConstants());
                }
                if (_bCS_THROW_ERROR_ON_UNKNOWN_CONSTANT) {
                    throw;
                }
            }
        }
        public string GetString(int iConfigId) {
            return GetString(iConfigId, true);
        }
        /// <summary>
        /// Returns a setting as a string. The model name, description and bounds are handled here
        /// directly. Any other id is read as an integer, then as a float. The id's own text is
        /// returned when neither handles it and bThrow is false.
        /// </summary>
        public string GetString(int iConfigId, bool bThrow) {
            bool bThrow_ = false;
            try {
                if (_runtime != null) {
                    switch (iConfigId) {
                        case 2030:
                            // Name and description need a loaded model. Without one, the error is
                            // caught below and the caller gets an empty string unless 1001 is on.
                            if (_runtime.IsModelLoaded)
                                return _runtime.Model.ModelName;
                            else
                                throw new Exception("No model loaded");
                        case 2040:
                            if (_runtime.IsModelLoaded)
                                return _runtime.Model.ModelDescription;
                            else
                                throw new Exception("No model loaded");
                        case 2050:
                            if (_runtime.IsModelLoaded) {
                                Shared.Classes.Location min = _runtime.Model.BoundingBox.LeftLowerFront;
                                Shared.Classes.Location max = _runtime.Model.BoundingBox.RightUpperBack;
                                // The bounds are four integers truncated toward zero, each
                                // followed by a space, in the order max X, min Y, min X, max Y.
                                // For example, corners (100.9, 40.2) and (120.7, 60.5) give "120
                                // 40 100 60 ".
                                return ((int)max.Geo.X) + " " + ((int)min.Geo.Y) + " " + ((int)min.Geo.X) + " " + ((int)max.Geo.Y) + " ";
                            }
                            else
                                throw new Exception("No model loaded");

                        default:
                            int result;
                            result = GetInteger(iConfigId, false);
                            // Integer ids are read first so their values keep full precision. A
                            // value that differs from the id means the id is known.
                            if (result != iConfigId) {
                                return result.ToString();
                            }
                            else {
                                float result2;
                                // Reached only when the integer probe found nothing. GetFloat
                                // probes GetInteger again for ids it does not list, and returns
                                // the id when both miss.
                                result2 = GetFloat(iConfigId, false);
                                if (result2 != iConfigId) {
                                    // The invariant culture keeps a dot as decimal separator,
                                    // matching what the string writer parses.
                                    return result2.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                }
                                else {
                                    if (bThrow) {
                                        bThrow_ = true;
                                        throw new BasicRuntime.Exceptions.RuntimeException("Unknown string config identifier: " + iConfigId + Environment.NewLine + "See log file for all available config identifier");
                                    }
                                }
                            }

                            break;
                    }
                }
                // Also returned when no runtime exists.
                return iConfigId.ToString();
            }
            catch (Exception ex) {
                log4net.LogManager.GetLogger(this.GetType()).Error("Error in GetString (" + iConfigId + ") " + ex.Message, ex);
                if (bThrow_) {
                    log4net.LogManager.GetLogger(this.GetType()).Info("Unknown config identifier: " + iConfigId + Environment.NewLine + "Available config identifier: " + Environment.NewLine + global::WebViewer.CONFIG_SETTING.GetConstants());
                }
                if (_bCS_THROW_ERROR_ON_UNKNOWN_CONSTANT) {
                    throw;
                }
            }
            // An empty string is returned only after a caught error that was swallowed.
            return "";
        }
        /// <summary>
        /// Sets a colour setting from 0..255 channels. It shares the UI-thread marshalling and
        /// null-runtime no-op of the other writers but has no catch block. An unknown id is logged
        /// here and thrown directly when 1001 is on.
        /// </summary>
        public void SetColor(int iConfigId, int iRed, int iGreen, int iBlue, int iAlpha) {
            if (_runtime != null) {
                if (this.InvokeRequired) {
                    this.Invoke(new MethodInvoker(() => { SetColor(iConfigId, iRed, iGreen, iBlue, iAlpha); }));
                    return;
                }
                // Each channel is clamped to 0..255 before the byte casts, so red 300 and green
                // -20 become 255 and 0.
                iRed = Math.Max(0, iRed);
                iRed = Math.Min(255, iRed);
                iGreen = Math.Max(0, iGreen);
                iGreen = Math.Min(255, iGreen);
                iBlue = Math.Max(0, iBlue);
                iBlue = Math.Min(255, iBlue);
                iAlpha = Math.Max(0, iAlpha);
                iAlpha = Math.Min(255, iAlpha);

                switch (iConfigId) {
                    case 10040:
                        // Id 10040, the colour used for untextured surfaces, is the only id
                        // handled.
                        _runtime.UntexturedSurfaceColor = new Microsoft.Xna.Framework.Graphics.Color((byte)iRed, (byte)iGreen, (byte)iBlue);
                        break;
                    default:
                        var ex = new BasicRuntime.Exceptions.RuntimeException("Unknown config identifier: " + iConfigId);
                        log4net.LogManager.GetLogger(this.GetType()).Error(ex.Message, ex);
                        if (_bCS_THROW_ERROR_ON_UNKNOWN_CONSTANT) {
                            throw ex;
                        }
                        break;
                }

                // Render runs after the switch, so it also runs after an unknown id that was
                // logged but not thrown.
                _runtime.Render();
            }
        }
        /// <summary>
        /// Each channel getter calls GetColor on its own. Reading all four channels therefore
        /// queries four times and, for an unknown id, logs four times.
        /// </summary>
        public int GetColorRed(int iConfigId) {
            return GetColor(iConfigId)[0];
        }
        public int GetColorGreen(int iConfigId) {
            return GetColor(iConfigId)[1];
        }
        public int GetColorBlue(int iConfigId) {
            return GetColor(iConfigId)[2];
        }
        public int GetColorAlpha(int iConfigId) {
            return GetColor(iConfigId)[3];
        }
        /// <summary>
        /// Returns a new four-element array in R, G, B, A order. It stays all zeros when no runtime
        /// exists, or when the id is unknown and 1001 is off.
        /// </summary>
        public int[] GetColor(int iConfigId) {
            int[] color = new int[4]; // 0=R,1=G,2=B,3=A
            if (_runtime != null) {
                switch (iConfigId) {
                    case 10040:
                        color[0] = _runtime.UntexturedSurfaceColor.R;
                        color[1] = _runtime.UntexturedSurfaceColor.G;
                        color[2] = _runtime.UntexturedSurfaceColor.B;
                        color[3] = _runtime.UntexturedSurfaceColor.A;
                        break;
                    default:
                        // Unlike SetColor, an unknown id here also logs the full list of
                        // constants.
                        var ex = new BasicRuntime.Exceptions.RuntimeException("Unknown RGB color config identifier: " + iConfigId + Environment.NewLine + "See log file for all available config identifier");
                        log4net.LogManager.GetLogger(this.GetType()).Error("Error in GetColor (" + iConfigId + ") " + ex.Message, ex);
                        log4net.LogManager.GetLogger(this.GetType()).Info("Unknown config identifier: " + iConfigId + Environment.NewLine + "Available config identifier: " + Environment.NewLine + global::WebViewer.CONFIG_SETTING.GetConstants());
                        if (_bCS_THROW_ERROR_ON_UNKNOWN_CONSTANT) {
                            throw ex;
                        }
                        break;
                }
            }
            return color;
        }
        public void Open(int iOpenId) {
            _Open(iOpenId, false);
        }
        public int IsOpen(int iOpenId) {
            return _IsOpen(iOpenId, false);
        }
    }
}
