/*
 * Shows a city and street line for the camera's position, plus a collapsible grid of every address
 * detail returned by the service. Setting AddressService creates a WinForms timer that fires every
 * 5 seconds. On each tick, the camera's model position is compared with the last queried position
 * and time. If both thresholds are exceeded, or an update was forced, the position is reprojected
 * from the projection set by Initialize into WGS84 and the service is asked for address info. The
 * service's AddressInfoReady event then refills the grid and text boxes. No query runs until a
 * service, a positive SRID and a camera are all set and the panel is visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Services;
using DotSpatial.Projections;
using log4net;
using Shared.Classes;

namespace MelnoNo.DesktopViewer.UI.General
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class AddressInfoPanel : UserControl
    {
        /// <summary>
        /// Unless an update is forced, the camera must have moved more than this many model units
        /// and more than this many milliseconds of Environment.TickCount must have passed since the
        /// last query. For example, 500 units of movement only 1500 ms after the last query does
        /// not trigger one.
        /// </summary>
        private const float DistanceUpdateThreshold = 100.0f;
        private const int TimeUpdateThreshold = 2000;

        private Camera _camera;
        private OsmAddressInfoService _svcInfo;
        private Timer _timerUpdate;
        private int _iLastUpdate;
        private Location _locLastUpdatePosition;
        private ProjectionInfo _piModel;
        /// <summary>
        /// Set by ForceUpdate and ForceNextUpdate to bypass both thresholds; it is cleared only
        /// after a query has been issued successfully.
        /// </summary>
        private bool _bForceUpdate;

        /// <summary>
        /// Write-only. The previous service's handler and timer are detached before the new ones
        /// are attached, so handlers never stack up. Assigning null stops polling and disables the
        /// control.
        /// </summary>
        public OsmAddressInfoService AddressService
        {
            set
            {
                if (_svcInfo != null)
                    _svcInfo.AddressInfoReady -= OnAddressInfoReady;
                if (_timerUpdate != null)
                {
                    _timerUpdate.Tick -= OnUpdateTimerTick;
                    _timerUpdate.Stop();
                    _timerUpdate = null;
                }
                if (value != null)
                {
                    value.AddressInfoReady += OnAddressInfoReady;
                    _timerUpdate = new Timer();
                    _timerUpdate.Interval = 5000;
                    _timerUpdate.Tick += OnUpdateTimerTick;
                    _timerUpdate.Start();
                }
                Enabled = (value != null);
                _svcInfo = value;
            }
        }

        public AddressInfoPanel()
        {
            InitializeComponent();
            // The panel starts hidden and collapsed. Its height ends at the address table, which
            // clips the details grid below it.
            _gvDetails.Visible = Visible = false;
            Height = _tloAddress.Bottom;
            // Marks the control as not selectable.
            SetStyle(ControlStyles.Selectable, false);
            Enabled = false;
        }

        /// <summary>
        /// A non-positive SRID leaves _piModel unchanged, so no queries run while it is still null.
        /// An SRID that cannot be resolved is swallowed and only breaks into an attached debugger.
        /// </summary>
        public void Initialize(int iSrid)
        {
            try
            {
                if (iSrid > 0)
                    _piModel = ProjectionInfo.FromEpsgCode(iSrid);
            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
            }
        }

        /// <summary>
        /// Runs the tick logic at once. If a guard in OnUpdateTimerTick returns early (for example,
        /// the panel is hidden), the force flag stays set and the next eligible tick performs the
        /// query.
        /// </summary>
        public void ForceUpdate(Camera camera)
        {
            _camera = camera;
            _bForceUpdate = true;
            OnUpdateTimerTick(this, EventArgs.Empty);
        }

        /// <summary>
        /// Same as ForceUpdate, but the query waits for the next timer tick.
        /// </summary>
        public void ForceNextUpdate(Camera camera)
        {
            _camera = camera;
            _bForceUpdate = true;
        }

        private void OnUpdateTimerTick(object sender, EventArgs e)
        {
            try
            {
                if (_timerUpdate == null || !_timerUpdate.Enabled || _svcInfo == null || !Visible || _camera == null || _piModel == null)
                    return;

                // With no previous query the distance is float.MaxValue, so only the time check
                // can hold back the first query.
                var fDistance = float.MaxValue;
                var iTimeDiff = Environment.TickCount - _iLastUpdate;

                if (_locLastUpdatePosition != null)
                    fDistance = (_camera.Position.Model - _locLastUpdatePosition.Model).Length;

                if (_bForceUpdate || (fDistance > DistanceUpdateThreshold && iTimeDiff > TimeUpdateThreshold))
                {
                    _iLastUpdate = Environment.TickCount;
                    _locLastUpdatePosition = _camera.Position;
                    var adbPos = new[] { Convert.ToDouble(_camera.Position.Geo.X), Convert.ToDouble(_camera.Position.Geo.Y) };
                    // In UTM mode, an X value above 32000000 has that amount subtracted before
                    // reprojection, so 32500000 becomes 500000.
                    if (Shared.Classes.Location.IsUTM && adbPos[0] > 32000000)
                        adbPos[0] -= 32000000;
                    // Reprojects in place one point starting at index 0, from the model projection
                    // to WGS84. adbPos then holds geographic X and Y.
                    Reproject.ReprojectPoints(adbPos, null, _piModel, KnownCoordinateSystems.Geographic.World.WGS1984, 0, 1);
                    // The result comes back through AddressInfoReady, which OnAddressInfoReady
                    // handles.
                    _svcInfo.GetAddressInfo(adbPos[0], adbPos[1]);
                    // If anything above throws, this line is skipped, so a forced update is
                    // retried on the next tick.
                    _bForceUpdate = false;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings and the timer keeps running.
                LogManager.GetLogger(GetType()).Warn(ex.Message, ex);
            }
        }

        private void OnAddressInfoReady(object sender, OsmAddressInfoService.AddressInfoArgs e)
        {
            // A failed lookup leaves the previous address on screen.
            if (e.Exception != null)
                return;

            // The service may raise the event off the UI thread. BeginInvoke re-posts it to the UI
            // thread without blocking the caller.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<OsmAddressInfoService.AddressInfoArgs>(OnAddressInfoReady), sender, e);
                return;
            }

            try
            {
                // Each result fully replaces the previous one.
                _gvDetails.Rows.Clear();
                _textCity.Text = "";
                _textStreet.Text = "";

                var detail = new Dictionary<string, string>();
                foreach (var pair in e.Info)
                {
                    // Pairs with an empty key or an empty value are skipped entirely.
                    if (!string.IsNullOrEmpty(pair.value1) && !string.IsNullOrEmpty(pair.value2))
                    {
                        // The lower-cased key is mapped to a German label for display. Unknown
                        // keys are shown lower-cased, and "path" and "footway" get the same label.
                        var strKey = pair.value1.ToLower();
                        switch (strKey)
                        {
                            case "house_number":
                                {
                                    strKey = "Hausnummer";
                                    break;
                                }
                            case "road":
                                {
                                    strKey = "Straße";
                                    break;
                                }
                            case "neighbourhood":
                                {
                                    strKey = "Ortsteil";
                                    break;
                                }
                            case "suburb":
                                {
                                    strKey = "Stadtteil";
                                    break;
                                }
                            case "city":
                                {
                                    strKey = "Stadt";
                                    break;
                                }
                            case "county":
                                {
                                    strKey = "Landkreis";
                                    break;
                                }
                            case "state_district":
                                {
                                    strKey = "Regierungsbezirk";
                                    break;
                                }
                            case "state":
                                {
                                    strKey = "Bundesland";
                                    break;
                                }
                            case "postcode":
                                {
                                    strKey = "PLZ";
                                    break;
                                }
                            case "country":
                                {
                                    strKey = "Land";
                                    break;
                                }
                            case "country_code":
                                {
                                    strKey = "Ländercode";
                                    break;
                                }
                            case "bus_stop":
                                {
                                    strKey = "Haltestelle";
                                    break;
                                }
                            case "park":
                                {
                                    strKey = "Grünanlage";
                                    break;
                                }
                            case "path":
                                {
                                    strKey = "Gehweg";
                                    break;
                                }
                            case "footway":
                                {
                                    strKey = "Gehweg";
                                    break;
                                }
                            case "house":
                                {
                                    strKey = "Gebäude";
                                    break;
                                }
                            case "parking":
                                {
                                    strKey = "Parkplatz";
                                    break;
                                }
                            case "continent":
                                {
                                    strKey = "Kontinent";
                                    break;
                                }
                        }

                        // The dictionary is keyed by the key exactly as received, not lower-cased.
                        // A repeated key makes Add throw; filling stops there, rows already added
                        // stay, and the exception is logged below.
                        detail.Add(pair.value1, pair.value2);
                        var row = new DataGridViewRow();
                        DataGridViewCell cell = new DataGridViewTextBoxCell();
                        cell.Value = strKey;
                        row.Cells.Add(cell);
                        cell = new DataGridViewTextBoxCell();
                        cell.Value = pair.value2;
                        row.Cells.Add(cell);
                        _gvDetails.Rows.Add(row);
                    }
                }

                // Orders the rows alphabetically by their displayed label.
                _gvDetails.Sort(_gvDetails.Columns["Column1"], ListSortDirection.Ascending);

                // Picks the city from the first key present among town, city and county. For
                // example, a result with only county "X" shows X as the city. These lookups are
                // case-sensitive.
                if (detail.ContainsKey("town"))
                    _textCity.Text = detail["town"];
                else if (detail.ContainsKey("city"))
                    _textCity.Text = detail["city"];
                else if (detail.ContainsKey("county"))
                    _textCity.Text = detail["county"];

                // Picks the street from the first key present among road, cycleway, pedestrian and
                // footway.
                if (detail.ContainsKey("road"))
                    _textStreet.Text = detail["road"];
                else if (detail.ContainsKey("cycleway"))
                    _textStreet.Text = detail["cycleway"];
                else if (detail.ContainsKey("pedestrian"))
                    _textStreet.Text = detail["pedestrian"];
                else if (detail.ContainsKey("footway"))
                    _textStreet.Text = detail["footway"];
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn(ex.Message, ex);
            }
        }

        /// <summary>
        /// Only stores the camera. A query happens on a later tick once the thresholds are passed.
        /// </summary>
        public void Update(Camera camera)
        {
            _camera = camera;
        }

        /// <summary>
        /// The last position and time are kept, so a camera that has not moved triggers no new
        /// query until it moves or an update is forced.
        /// </summary>
        public void Clear()
        {
            _textCity.Text = _textStreet.Text = "";
            _gvDetails.Rows.Clear();
        }

        /// <summary>
        /// Toggles the details grid and resizes the panel to end at the grid or at the address
        /// table. The arrow image flips to match.
        /// </summary>
        private void OnExpandBtnClick(object sender, EventArgs e)
        {
            _gvDetails.Visible = !_gvDetails.Visible;
            if (_gvDetails.Visible)
            {
                Height = _gvDetails.Bottom;
                _btnExpand.Image = Properties.Resources.imgNavigateUp16;
            }
            else
            {
                Height = _tloAddress.Bottom;
                _btnExpand.Image = Properties.Resources.imgNavigateDown16;
            }
        }
    }
}
