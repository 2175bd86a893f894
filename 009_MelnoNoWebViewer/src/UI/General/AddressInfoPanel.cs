/*
 * Polls a reverse address lookup for the camera's position and shows the result in a small
 * WinForms panel. Assigning the address service starts a five-second timer whose tick decides
 * whether to query. It queries when an update is forced, or when the camera has moved far enough
 * and enough time has passed, after transforming the position from the configured SRID to EPSG
 * 4326. The service's ready event fills a caption/value grid and picks one city line and one
 * street line. No query runs until Initialize has set an SRID, a camera has been supplied, the
 * panel is visible and a service is assigned.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.WebViewer.Properties;
using MelnoNo.WebViewer.Utils;
using log4net;
using NetTopologySuite.Geometries;
using Location = Shared.Classes.Location;
using Shared.Classes;

namespace MelnoNo.WebViewer.UI.General
{
    [ComVisible(false)]
    public class AddressInfoPanel : UserControl
    {
        /// <summary>
        /// Distance is measured in the units of Location.Model. Without a forced update, both this
        /// limit and the time limit must be exceeded.
        /// </summary>
        private const float DistanceUpdateThreshold = 100.0f;
        private const int TimeUpdateThreshold = 2000; //ms

        /// <summary>
        /// Set by ForceUpdate and ForceNextUpdate. It lets the next eligible tick skip both
        /// thresholds, and is cleared once that lookup starts.
        /// </summary>
        private bool _bForceUpdate;
        private Camera _camera;
        /// <summary>
        /// Environment.TickCount value at the last lookup. It starts at 0.
        /// </summary>
        private int _iLastUpdate;
        /// <summary>
        /// -1 means Initialize has not been called. The tick handler returns early while it is -1.
        /// </summary>
        private int _iSrid = -1;
        /// <summary>
        /// Null until the first lookup. The distance then stays float.MaxValue, so only the time
        /// test applies.
        /// </summary>
        private Location _locLastUpdatePosition;
        private OsmAddressInfoService _svcInfo;
        private Timer _timerUpdate;

        private IContainer components;
        private Label _lblCity;
        private Label _lblStreet;
        private TableLayoutPanel _tloAddress;
        private Button _btnExpand;
        private DataGridView _gvDetails;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column2;
        private TextBox _textCity;
        private TextBox _textStreet;

        public OsmAddressInfoService AddressService
        {
            // Detaches the previous service and timer before attaching the new ones. Passing null
            // leaves no timer and disables the panel.
            set
            {
                // Unsubscribing first keeps a replaced service from still writing into this panel.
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

                Enabled = value != null;
                _svcInfo = value;
            }
        }

        /// <summary>
        /// Starts hidden, collapsed to the address table, not selectable and disabled. The tick
        /// handler does nothing until something makes the panel visible.
        /// </summary>
        public AddressInfoPanel()
        {
            InitializeComponent();
            _gvDetails.Visible = Visible = false;
            Height = _tloAddress.Bottom;
            SetStyle(ControlStyles.Selectable, false);

            Enabled = false;
        }

        public void Initialize(int iSrid)
        {
            try
            {
                _iSrid = iSrid;
            }
            catch (Exception)
            {
                if (Debugger.IsAttached) Debugger.Break();
            }
        }

        /// <summary>
        /// Runs the tick logic at once, but its guards still apply. If they stop the query, the
        /// flag stays set, so the next eligible tick queries.
        /// </summary>
        public void ForceUpdate(Camera camera)
        {
            _camera = camera;
            _bForceUpdate = true;
            OnUpdateTimerTick(this, EventArgs.Empty);
        }

        /// <summary>
        /// Unlike ForceUpdate, the forced lookup waits for the next timer tick.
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
                // Any of these missing conditions skips the lookup without changing state.
                if (_timerUpdate == null || !_timerUpdate.Enabled ||
                    _svcInfo == null || !Visible || _camera == null || _iSrid == -1)
                    return;

                var fDistance = float.MaxValue;
                // In the default unchecked int arithmetic, this difference stays correct across a
                // TickCount wraparound for short intervals.
                var iTime = Environment.TickCount - _iLastUpdate;
                if (_locLastUpdatePosition != null)
                    fDistance = (_camera.Position.Model - _locLastUpdatePosition.Model).Length;

                // && binds tighter than ||, so a force alone is enough. For example, a 150-unit
                // move after 3000 ms queries, while a 50-unit move never does.
                if (_bForceUpdate || fDistance > DistanceUpdateThreshold && iTime > TimeUpdateThreshold)
                {
                    _bForceUpdate = false;
                    // The position and time are recorded before the request, so the next
                    // comparison starts from here even if the lookup fails.
                    _iLastUpdate = Environment.TickCount;
                    _locLastUpdatePosition = _camera.Position;

                    var geoOrigin = new[] { Convert.ToDouble(_camera.Position.Geo.X), Convert.ToDouble(_camera.Position.Geo.Y) };
                    // With UTM in use, an X above 32,000,000 has that amount removed, so
                    // 32,512,000 becomes 512,000 before the transform.
                    if (Shared.Classes.Location.IsUTM && geoOrigin[0] > 32000000)
                        geoOrigin[0] -= 32000000;

                    // If the transform does not yield an IPoint, no request is sent.
                    var pt = CoordinateTransformationWrapper.TransformGeometry(new NetTopologySuite.Geometries.Point(geoOrigin[0], geoOrigin[1]), _iSrid, 4326) as IPoint;
                    if (pt != null)
                        _svcInfo.GetAddressInfo(pt.X, pt.Y);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged as warnings and the timer keeps running.
                LogManager.GetLogger(GetType()).Warn(ex.Message, ex);
            }
        }

        private void OnAddressInfoReady(object sender, OsmAddressInfoService.AddressInfoArgs e)
        {
            // A failed lookup leaves the previous address on screen.
            if (e.Exception != null) return;

            // The event may arrive off the UI thread. The handler re-posts itself to the control's
            // thread and returns.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<OsmAddressInfoService.AddressInfoArgs>(OnAddressInfoReady), sender, e);
                return;
            }

            try
            {
                // Clearing first stops entries from an earlier result from mixing with this one.
                _gvDetails.Rows.Clear();
                _textCity.Text = "";
                _textStreet.Text = "";

                var dictDetails = new System.Collections.Generic.Dictionary<string, string>();
                foreach (var addressInfo in e.Info)
                {
                    // Entries with an empty key or an empty value are skipped entirely.
                    if (!string.IsNullOrEmpty(addressInfo.value1) && !string.IsNullOrEmpty(addressInfo.value2))
                    {
                        // Known keys get a German caption, and path and footway share one caption.
                        // Unknown keys are shown as their lower-cased key.
                        var strCaption = addressInfo.value1.ToLower();
                        switch (strCaption)
                        {
                            case "house_number":
                                strCaption = "Hausnummer";
                                break;

                            case "road":
                                strCaption = "Straße";
                                break;

                            case "neighbourhood":
                                strCaption = "Ortsteil";
                                break;

                            case "suburb":
                                strCaption = "Stadtteil";
                                break;

                            case "city":
                                strCaption = "Stadt";
                                break;

                            case "county":
                                strCaption = "Landkreis";
                                break;

                            case "state_district":
                                strCaption = "Regierungsbezirk";
                                break;

                            case "state":
                                strCaption = "Bundesland";
                                break;

                            case "postcode":
                                strCaption = "PLZ";
                                break;

                            case "country":
                                strCaption = "Land";
                                break;

                            case "country_code":
                                strCaption = "Ländercode";
                                break;

                            case "bus_stop":
                                strCaption = "Haltestelle";
                                break;

                            case "park":
                                strCaption = "Grünanlage";
                                break;

                            case "path":
                                strCaption = "Gehweg";
                                break;

                            case "footway":
                                strCaption = "Gehweg";
                                break;

                            case "house":
                                strCaption = "Gebäude";
                                break;

                            case "parking":
                                strCaption = "Parkplatz";
                                break;

                            case "continent":
                                strCaption = "Kontinent";
                                break;
                        }

                        // The dictionary uses the key as received, not lower-cased. A repeated key
                        // makes Add throw, which the catch below logs, leaving the grid partly
                        // filled and city and street empty.
                        dictDetails.Add(addressInfo.value1, addressInfo.value2);

                        var row = new DataGridViewRow();
                        DataGridViewCell cell = new DataGridViewTextBoxCell();
                        cell.Value = strCaption;
                        row.Cells.Add(cell);

                        cell = new DataGridViewTextBoxCell();
                        cell.Value = addressInfo.value2;
                        row.Cells.Add(cell);

                        _gvDetails.Rows.Add(row);
                    }
                }

                // Rows are ordered alphabetically by their displayed caption.
                _gvDetails.Sort(_gvDetails.Columns["Column1"], ListSortDirection.Ascending);

                // The city falls back from town to city to county. If none is present, it stays
                // empty.
                if (dictDetails.ContainsKey("town"))
                    _textCity.Text = dictDetails["town"];
                else if (dictDetails.ContainsKey("city"))
                    _textCity.Text = dictDetails["city"];
                else if (dictDetails.ContainsKey("county"))
                    _textCity.Text = dictDetails["county"];

                // The street falls back from road to cycleway to pedestrian to footway.
                if (dictDetails.ContainsKey("road"))
                    _textStreet.Text = dictDetails["road"];
                else if (dictDetails.ContainsKey("cycleway"))
                    _textStreet.Text = dictDetails["cycleway"];
                else if (dictDetails.ContainsKey("pedestrian"))
                    _textStreet.Text = dictDetails["pedestrian"];
                else if (dictDetails.ContainsKey("footway"))
                    _textStreet.Text = dictDetails["footway"];
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn(ex.Message, ex);
            }
        }

        /// <summary>
        /// Only stores the camera. The next timer tick decides whether a lookup is due.
        /// </summary>
        public void Update(Camera camera)
        {
            _camera = camera;
        }

        /// <summary>
        /// The last position and time are kept, so a later tick may skip refilling until the camera
        /// moves far enough.
        /// </summary>
        public void Clear()
        {
            _textCity.Text = _textStreet.Text = "";
            _gvDetails.Rows.Clear();
        }

        /// <summary>
        /// The panel height follows the bottom of whichever part is now the lowest visible one, and
        /// the arrow image matches the state.
        /// </summary>
        private void OnExpandBtnClick(object sender, EventArgs e)
        {
            _gvDetails.Visible = !_gvDetails.Visible;
            if (_gvDetails.Visible)
            {
                Height = _gvDetails.Bottom;
                _btnExpand.Image = Resources.imgNavigateUp16;
            }
            else
            {
                Height = _tloAddress.Bottom;
                _btnExpand.Image = Resources.imgNavigateDown16;
            }
        }

        /// <summary>
        /// Disposes the designer's components container, if one was created, along with the
        /// control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. City and street labels sit in column 0, their read-only text boxes in
        /// column 1 and the expand button in column 2 of the second row, with the detail grid
        /// below.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(AddressInfoPanel));
            _lblCity = new Label();
            _lblStreet = new Label();
            _tloAddress = new TableLayoutPanel();
            _btnExpand = new Button();
            _textCity = new TextBox();
            _textStreet = new TextBox();
            _gvDetails = new DataGridView();
            Column1 = new DataGridViewTextBoxColumn();
            Column2 = new DataGridViewTextBoxColumn();
            _tloAddress.SuspendLayout();
            ((ISupportInitialize)_gvDetails).BeginInit();
            SuspendLayout();
            // 
            // _lblCity
            // 
            resources.ApplyResources(_lblCity, "_lblCity");
            _lblCity.BackColor = SystemColors.Window;
            _lblCity.Name = "_lblCity";
            // 
            // _lblStreet
            // 
            resources.ApplyResources(_lblStreet, "_lblStreet");
            _lblStreet.BackColor = SystemColors.Window;
            _lblStreet.Name = "_lblStreet";
            // 
            // _tloAddress
            // 
            resources.ApplyResources(_tloAddress, "_tloAddress");
            _tloAddress.BackColor = SystemColors.Window;
            _tloAddress.Controls.Add(_lblCity, 0, 0);
            _tloAddress.Controls.Add(_lblStreet, 0, 1);
            _tloAddress.Controls.Add(_btnExpand, 2, 1);
            _tloAddress.Controls.Add(_textCity, 1, 0);
            _tloAddress.Controls.Add(_textStreet, 1, 1);
            _tloAddress.Name = "_tloAddress";
            // 
            // _btnExpand
            // 
            resources.ApplyResources(_btnExpand, "_btnExpand");
            _btnExpand.FlatAppearance.BorderSize = 0;
            _btnExpand.Image = Resources.imgNavigateDown16;
            _btnExpand.Name = "_btnExpand";
            _btnExpand.TabStop = false;
            _btnExpand.UseVisualStyleBackColor = true;
            _btnExpand.Click += OnExpandBtnClick;
            // 
            // _textCity
            // 
            resources.ApplyResources(_textCity, "_textCity");
            _textCity.BackColor = SystemColors.Window;
            _textCity.BorderStyle = BorderStyle.None;
            _textCity.Name = "_textCity";
            _textCity.ReadOnly = true;
            // 
            // _textStreet
            // 
            resources.ApplyResources(_textStreet, "_textStreet");
            _textStreet.BackColor = SystemColors.Window;
            _textStreet.BorderStyle = BorderStyle.None;
            _textStreet.Name = "_textStreet";
            _textStreet.ReadOnly = true;
            // 
            // _gvDetails
            // 
            _gvDetails.AllowUserToAddRows = false;
            _gvDetails.AllowUserToDeleteRows = false;
            _gvDetails.AllowUserToResizeRows = false;
            resources.ApplyResources(_gvDetails, "_gvDetails");
            _gvDetails.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _gvDetails.ColumnHeadersVisible = false;
            _gvDetails.Columns.AddRange(new DataGridViewColumn[] { Column1, Column2 });
            _gvDetails.MultiSelect = false;
            _gvDetails.Name = "_gvDetails";
            _gvDetails.ReadOnly = true;
            _gvDetails.RowHeadersVisible = false;
            _gvDetails.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _gvDetails.ShowCellErrors = false;
            _gvDetails.ShowCellToolTips = false;
            _gvDetails.ShowEditingIcon = false;
            _gvDetails.ShowRowErrors = false;
            // 
            // Column1
            // 
            Column1.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(Column1, "Column1");
            Column1.Name = "Column1";
            Column1.ReadOnly = true;
            // 
            // Column2
            // 
            Column2.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(Column2, "Column2");
            Column2.Name = "Column2";
            Column2.ReadOnly = true;
            // 
            // AddressInfoPanel
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(_gvDetails);
            Controls.Add(_tloAddress);
            Name = "AddressInfoPanel";
            _tloAddress.ResumeLayout(false);
            _tloAddress.PerformLayout();
            ((ISupportInitialize)_gvDetails).EndInit();
            ResumeLayout(false);
        }
    }
}
