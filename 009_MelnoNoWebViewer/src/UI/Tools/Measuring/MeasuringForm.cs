/*
 * Hosts a dialog that lists 3D measurements from the viewer's measuring service in a grid. It
 * shows the selected measurement's length, area, height, pitch and end points, and lets the user
 * start, restyle, hide, rename, remove, jump to and export measurements as shapefiles. Loading a
 * model activates the measuring and flight services, subscribes to the measuring events and
 * replays existing measurements into the grid. Closing the model saves the line settings, stops
 * the service and clears the grid. While a measurement is drawn, the form is the viewer's mouse
 * listener: clicks add segments, moves update it, and Ctrl+click ends it. Each grid row carries
 * its measurement in Tag, and the line width value also sets the rounding precision of the shown
 * values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using Shared.UI.Forms;
using System.IO;
using Shared.UI.Controls.ColorChooser;
using Shared.UI.Controls.TreeGridView;
using System.Drawing;
using Shared.Classes;
using ProjNet.CoordinateSystems;
using MelnoNo.BasicRuntime.Overlays;
using log4net;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Geometry;
using SlimMath;
using CityViewer.XML.Tools;
using MelnoNo.WebViewer.Properties;
using MelnoNo.BasicRuntime.Services;
using Measurement = MelnoNo.BasicRuntime.Services.MeasuringService.Measurement;

namespace MelnoNo.WebViewer.UI.Tools.Measuring
{
    /// <summary>
    /// Dialog form that also acts as the viewer's tool mouse listener while a measurement is being
    /// drawn, so render-control mouse events reach the methods in the IToolMouseListener region.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class MeasuringForm : TemplateDialogForm, IToolMouseListener
    {
        /// <summary>
        /// Status label built in Initialize; it shows a closed lock until a model with an active
        /// measuring service is loaded, then an open lock and tooltip.
        /// </summary>
        private ToolStripLabel _tslMeasuring;
        /// <summary>
        /// Holds the same viewer as _ctrlViewer; most calls go through this field, while
        /// CheckCollisionHint and RenderControl go through _ctrlViewer.
        /// </summary>
        private ICityViewerControl _ctrlViewerInterface;

        /// <summary>
        /// The measurement currently highlighted in the viewer; OnSelectedMeasurementChanged clears
        /// its highlight before it moves the highlight to the newly selected row.
        /// </summary>
        private Measurement _selectedMeasurement;
        /// <summary>
        /// Default line color, width and always-on-top flag used when a new measurement begins;
        /// kept in step with the line controls and written back on model close.
        /// </summary>
        private MeasuringToolSettings _settings;
        /// <summary>
        /// Optional; when null, JumpToMeasurement moves the camera directly instead of navigating.
        /// </summary>
        private FlightService _svcFlight;
        /// <summary>
        /// Null until a model is loaded and the service can be activated; most handlers check for
        /// null before use, and the UI groups are enabled only when this is set.
        /// </summary>
        internal MeasuringService _svcMeasuring;

        private IContainer components;
        private ContextMenuStrip _cmSelection;
        private ToolStripMenuItem _itemRemove;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem _itemShapeExport;
        private ToolStripMenuItem _item2DPolyLineShape;
        private ToolStripMenuItem showAsToolStripMenuItem;
        private ToolStripMenuItem _itemWkt;
        private ToolStripMenuItem _item3DPolyLineShape;
        private ToolStripMenuItem _item2DPointsShape;
        private ToolStripMenuItem _item3DPointsShape;
        private ToolStripMenuItem _item2DPolygonShape;
        private ToolStripMenuItem _itemJumpToMarker;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem _item3DPolygonShape;
        private ToolStripMenuItem _itemDxfExport;
        private ToolStripMenuItem _item2DPointsDxf;
        private ToolStripMenuItem _item3DPointsDxf;
        private ToolStripMenuItem _item2DPolyLineDxf;
        private ToolStripMenuItem _item3DPolyLineDxf;
        private ToolStripMenuItem _item3DPolyLineDxfPlanar;
        private ToolStripMenuItem _itemSkpExport;
        private ToolStripMenuItem _item3DPolyLineSkp;
        private ToolStripMenuItem _item3DPolyLineSkpPlanar;
        private ToolStripMenuItem _item3DTrianglesShape;
        private ToolStripMenuItem _item3DTrianglesDxf;
        private DataGridViewCheckBoxColumn _colVisibility;
        private DataGridViewTextBoxColumn _colType;
        private DataGridViewTextBoxColumn _colName;
        private ToolStripContainer _tscMeasuring;
        /// <summary>
        /// Each row's Tag holds its Measurement; the columns are visibility, type text and name, in
        /// that order, which SetValues in OnMeasurementFinished relies on.
        /// </summary>
        private TreeGridView _gvMeasurements;
        private ToolStrip _tsMeasurements;
        private ToolStripDropDownButton _tsbtnAdd;
        private ToolStripMenuItem _itemReferencePoints;
        private ToolStripMenuItem _itemLineOfSight;
        private ToolStripMenuItem _itemDistance;
        private ToolStripMenuItem _itemHeight;
        private ToolStripMenuItem _itemPath;
        private ToolStripMenuItem _itemArea;
        private ToolStripMenuItem _itemTrianglePatch;
        private ToolStripMenuItem _itemWall;
        private GroupBox _grpMeasurement;
        private TableLayoutPanel _tloLine;
        private TextBox _textArea;
        private TextBox _textLength;
        private Label _lblStart;
        private Label _lblEnd;
        private Label _lblLength;
        private TextBox _textStart;
        private TextBox _textEnd;
        private Label _lblPitch;
        private TextBox _textPitch;
        private Label _lblHeight;
        private TextBox _textHeight;
        private Label _lblArea;
        private GroupBox _grpLine;
        private TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// Besides setting the line width, its value is the precision that DisplayValues rounds
        /// coordinates and lengths to.
        /// </summary>
        private NumericUpDown _udLineWidth;
        private Label _lblLineWidth;
        private Label _lblLineColor;
        private Panel _pnlLineColor;
        private Label _lblAlwaysOnTop;
        private CheckBox _cbAlwaysOnTop;
        /// <summary>
        /// Checked states of the two catch buttons are passed as the snap flags to AddSegment and
        /// UpdateMeasure.
        /// </summary>
        private ToolStripButton _tsbCatchPoint;
        private ToolStripButton _tsbCatchEdge;
        private Panel _pnlContent;
        private ToolTip _ttControls;

        /// <summary>
        /// Viewer given to the constructor; readonly so it is the same instance for the form's
        /// lifetime.
        /// </summary>
        protected readonly ICityViewerControl _ctrlViewer;

        /// <summary>
        /// The panel and tooltip component are created before Initialize because
        /// InitializeComponent lays out controls into _pnlContent and ApplyHelpResources sets
        /// tooltips through _ttControls.
        /// </summary>
        internal MeasuringForm(ICityViewerControl ctrlViewer)
        {
            _ctrlViewer = ctrlViewer;
            _pnlContent = new Panel();
            _ttControls = new ToolTip();

            // Builds the controls and, if a model is already loaded, fills the grid at once.
            Initialize(ctrlViewer);

            // The DXF and SKP export submenus are hidden after the designer code runs, so only the
            // Shape export and the WKT view remain in the context menu.
            _itemDxfExport.Visible = false;
            _itemSkpExport.Visible = false;
        }

        /// <summary>
        /// Exposes the tool settings as the base ToolSettings type; the setter pushes stored values
        /// into the line controls.
        /// </summary>
        protected internal ToolSettings Settings
        {
            get { return _settings; }
            set
            {
                // The "as" cast stores null for any other settings type, and then no control is
                // touched.
                _settings = value as MeasuringToolSettings;

                if (_settings != null)
                {
                    // A width of zero or less leaves the width control at its current value; the
                    // same goes for an empty color string below.
                    if (_settings.LineWidth > 0f)
                        _udLineWidth.SetValueSafe(Convert.ToDecimal(_settings.LineWidth));

                    if (!string.IsNullOrEmpty(_settings.LineColor))
                        _pnlLineColor.BackColor = Converter.StringToColor(_settings.LineColor);

                    _cbAlwaysOnTop.Checked = _settings.AlwaysOnTop;
                }
            }
        }

        /// <summary>
        /// Must run once from the constructor: InitializeComponent first, because every later line
        /// touches controls it creates.
        /// </summary>
        private void Initialize(ICityViewerControl ctrlViewer)
        {
            InitializeComponent();
            _ctrlViewerInterface = ctrlViewer;

            // Fresh default settings keyed by the form's full type name; the Settings setter can
            // replace them later.
            _settings = new MeasuringToolSettings(GetType().FullName);

            _tslMeasuring = new ToolStripLabel(Resources.strLabelMeasuring, Resources.imgLock16);

            _gvMeasurements.DefaultCellStyle.SelectionForeColor = Color.Black;
            // Selected rows use half the luminance of the viewer's active bounding-box color, with
            // black text so it stays readable.
            _gvMeasurements.DefaultCellStyle.SelectionBackColor = Shared.Classes.Tools.ColorMultiplyLuminance(CityViewer.XML.Constants.ViewerConstants.BoundingBoxActiveColor, 0.5f);

            // When the form is created after a model has already loaded, the load event was
            // missed, so the handler is invoked directly to activate services and list existing
            // measurements.
            if (_ctrlViewerInterface.Runtime != null && _ctrlViewerInterface.Runtime.IsModelLoaded)
                OnModelLoaded(this,
                              new EventArgs<CityModel>(_ctrlViewerInterface.Runtime.Model));
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
        }

        /// <summary>
        /// Detaches the service events before closing; _svcMeasuring itself is left set.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            RegisterServiceListeners(false);
            base.OnClosing(e);
        }

        /// <summary>
        /// Supplies the palette for the color chooser; here it always yields null.
        /// </summary>
        protected List<Color> GetColorPalette()
        {
            return null;
        }

        /// <summary>
        /// Empty hook called first by OnMeasurementStarted; the two below play the same role for
        /// finished and canceled measurements.
        /// </summary>
        protected void OnMeasurementStartedTool(object sender, EventArgs<Measurement> args)
        {
        }

        protected void OnMeasurementFinishedTool(object sender, EventArgs<Measurement> args)
        {
        }

        protected void OnMeasurementCanceledTool(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Runs on model close: saves the line settings, stops and detaches the measuring service,
        /// disposes all listed measurements and disables the UI.
        /// </summary>
        protected void OnModelClosed(object sender, EventArgs e)
        {
            // Without a window handle BeginInvoke cannot marshal the call, so the form does
            // nothing when it was never shown.
            if (!IsHandleCreated)
                return;

            // Re-posts itself to the UI thread when raised from another thread, then returns so
            // the body runs only once, on the UI thread.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler(OnModelClosed), sender, e);
                return;
            }

            try
            {
                // The line controls are read into the settings before anything is torn down, so
                // the user's last color, width and flag survive into the next load.
                _settings.LineColor = Converter.ColorToString(_pnlLineColor.BackColor);
                _settings.LineWidth = Convert.ToSingle(_udLineWidth.Value);
                _settings.AlwaysOnTop = _cbAlwaysOnTop.Checked;

                if (_svcMeasuring != null)
                {
                    // Stop first, then detach the events, so nothing the service raises during the
                    // teardown lands in a half-cleared grid after the field is nulled.
                    _svcMeasuring.Stop();
                    RegisterServiceListeners(false);
                    _svcMeasuring = null;
                }

                ClearMeasurements();
                _selectedMeasurement = null;

                // Chained assignment disables all four areas with one value.
                _grpLine.Enabled =
                _tscMeasuring.Enabled =
                _grpMeasurement.Enabled =
                _gvMeasurements.Enabled = false;

                _tslMeasuring.Image = Resources.imgLock16;
                _tslMeasuring.ToolTipText = null;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              Resources.strError,
                                              ex,
                                              true);
            }

            // Runs even after an exception, so the form is always disabled once the model is gone.
            Enabled = false;
        }

        /// <summary>
        /// Runs on model load: activates the services, subscribes to measuring events, sets the UI
        /// to match service availability and replays any measurements the service already holds.
        /// </summary>
        protected void OnModelLoaded(object sender, EventArgs<CityModel> e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs<CityModel>>(OnModelLoaded), sender, e);
                return;
            }

            // Enabled first so the form is usable even if service activation below throws.
            Enabled = true;

            try
            {
                // TryActivateService may give null; every dependent step below branches on that
                // instead of failing.
                _svcMeasuring = e.Value.ServiceManager.TryActivateService<MeasuringService>();
                _svcFlight = e.Value.ServiceManager.TryActivateService<FlightService>();

                // Does nothing when the measuring service is null.
                RegisterServiceListeners(true);

                _grpLine.Enabled =
                _tscMeasuring.Enabled =
                _grpMeasurement.Enabled =
                _gvMeasurements.Enabled = _svcMeasuring != null;

                _tslMeasuring.Image = _svcMeasuring != null ? Resources.imgLockOpen16 : Resources.imgLock16;
                _tslMeasuring.ToolTipText = _svcMeasuring != null ? Resources.strFeatureUnlocked : Resources.strFeatureLocked;

                // Each stored measurement is replayed through the finish handler with this form as
                // sender, which adds a row but skips the per-row value display and UI reset; those
                // run once afterwards for the last one. Example: three stored measurements give
                // three rows, and only the third is displayed.
                if (_svcMeasuring != null && _svcMeasuring.Measurements.Count > 0)
                {
                    Measurement last = null;

                    foreach (Measurement m in _svcMeasuring.Measurements)
                    {
                        last = m;
                        OnMeasurementFinished(this, new EventArgs<Measurement>(m));
                    }

                    DisplayValues(last);
                    ResetUiState();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Returns the form to idle after a measurement ends: add button and grid usable again, and
        /// mouse events no longer routed here.
        /// </summary>
        private void ResetUiState()
        {
            _tsbtnAdd.Enabled = true;
            _gvMeasurements.Enabled = true;
            // OnMouseListenerUnregistered in this class calls Stop on the service.
            _ctrlViewerInterface.UnregisterToolListener(this);
        }

        /// <summary>
        /// Subscribes or unsubscribes the same five service events; calling it twice with true
        /// would attach each handler twice, so each registration must be paired with one removal.
        /// </summary>
        private void RegisterServiceListeners(bool bRegister)
        {
            // Without a service there is nothing to attach, so a model without measuring support
            // is a no-op.
            if (_svcMeasuring == null)
                return;

            if (bRegister)
            {
                _svcMeasuring.MeasurementFinished += OnMeasurementFinished;
                _svcMeasuring.MeasurementStarted += OnMeasurementStarted;
                _svcMeasuring.MeasurementDeleted += OnMeasurementDeleted;
                _svcMeasuring.MeasurementUpdated += OnMeasurementUpdated;
                _svcMeasuring.MeasurementCanceled += OnMeasurementCanceled;
            }
            else
            {
                _svcMeasuring.MeasurementFinished -= OnMeasurementFinished;
                _svcMeasuring.MeasurementStarted -= OnMeasurementStarted;
                _svcMeasuring.MeasurementDeleted -= OnMeasurementDeleted;
                _svcMeasuring.MeasurementUpdated -= OnMeasurementUpdated;
                _svcMeasuring.MeasurementCanceled -= OnMeasurementCanceled;
            }
        }

        /// <summary>
        /// Disposes every listed measurement and empties the grid; called on model close.
        /// </summary>
        private void ClearMeasurements()
        {
            try
            {
                // The row collection enumerates as object, hence the casts to DataGridViewRow
                // inside.
                foreach (var row in _gvMeasurements.Rows)
                {
                    var m = (row as DataGridViewRow).Tag as Measurement;

                    // Rows with no measurement in Tag are skipped; for the rest the Tag is cleared
                    // before Dispose so the row no longer refers to the disposed object.
                    if (m != null)
                    {
                        (row as DataGridViewRow).Tag = null;
                        m.Dispose();
                    }
                }

                // Rows are removed in one step after the loop, so the collection is not modified
                // while it is enumerated.
                _gvMeasurements.Rows.Clear();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Opens the color chooser for the selected measurement, or for the default line color when
        /// nothing is selected, and stores the chosen color in the panel, the settings and the
        /// measurement.
        /// </summary>
        private void OnLineColorPanelClick(object sender, EventArgs e)
        {
            try
            {
                Color currColor = (Converter.StringToColor(_settings.LineColor));
                Measurement currMeasurement = null;

                // With a selection, the measurement's own color is the starting color rather than
                // the default from settings.
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    currMeasurement = _gvMeasurements.SelectedRows[0].Tag as Measurement;
                    currColor = currMeasurement.Color;
                }

                ColorChooser dlg = new ColorChooser(true, GetColorPalette());
                dlg.Color = (currColor);
                // ColorChanged updates the selected measurement while the dialog is still open, so
                // the viewer previews each pick.
                dlg.ColorChanged += DlgOnColorChanged;

                // The dialog result is not inspected; whatever color the chooser holds when it
                // closes is applied below.
                dlg.ShowDialog(this);

                // The panel gets the color without its alpha, while the settings and measurement
                // keep the full color including alpha.
                _pnlLineColor.BackColor = Color.FromArgb(dlg.Color.R,
                                                         dlg.Color.G,
                                                         dlg.Color.B);
                _settings.LineColor = Converter.ColorToString(dlg.Color);

                if (currMeasurement != null)
                {
                    currMeasurement.Color = dlg.Color;
                    _ctrlViewerInterface.Runtime.Render();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Live preview handler for the chooser: recolors the selected measurement and re-renders
        /// on each change.
        /// </summary>
        private void DlgOnColorChanged(object sender, EventArgs eventArgs)
        {
            ColorChooser dlg = (ColorChooser)sender;
            if (_gvMeasurements.SelectedRows.Count > 0)
            {
                (_gvMeasurements.SelectedRows[0].Tag as Measurement).Color = dlg.Color;
                _ctrlViewerInterface.Runtime.Render();
            }
        }

        /// <summary>
        /// Applies a new width to the selected measurement and re-displays its values, because the
        /// width is also the rounding precision.
        /// </summary>
        private void OnLineWidthValueChanged(object sender, EventArgs e)
        {
            try
            {
                // With nothing selected, the new width is neither stored in settings nor applied;
                // it is still read from the control when the next measurement begins.
                if (_svcMeasuring != null &&
                    _gvMeasurements.SelectedRows.Count > 0)
                {
                    var m = _gvMeasurements.SelectedRows[0].Tag as Measurement;
                    m.Width = Convert.ToSingle(_udLineWidth.Value);
                    _settings.LineWidth = Convert.ToSingle(_udLineWidth.Value);

                    DisplayValues(m);

                    _ctrlViewerInterface.Runtime.Render();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Copies the checkbox to the selected measurement; like the width, it does nothing without
        /// a selection or service.
        /// </summary>
        private void OnAlwaysOnTopCheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (_svcMeasuring != null &&
                    _gvMeasurements.SelectedRows.Count > 0)
                {
                    var m = _gvMeasurements.SelectedRows[0].Tag as Measurement;
                    m.AlwaysOnTop = _cbAlwaysOnTop.Checked;

                    _ctrlViewerInterface.Runtime.Render();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Moves the view so the measurement's nodes are in frame: a bounding box is grown over all
        /// nodes, then the flight service navigates to it, or the camera is placed directly when no
        /// flight service is active.
        /// </summary>
        private void JumpToMeasurement(Measurement m)
        {
            try
            {
                // A measurement without nodes has no extent, so there is nothing to frame.
                if (m == null ||
                    m.Nodes == null ||
                    m.Nodes.Count == 0)
                    return;

                BoundingBox3D bbox = BoundingBox3D.Empty;

                foreach (Location node in m.Nodes)
                    bbox.Union(node);

                if (_svcFlight != null)
                {
                    _svcFlight.NavigateTo(bbox);
                }
                else
                {
                    Location pos;
                    Vector3 dir;

                    // The camera computes a position and direction that frame the box; both are
                    // applied and one frame is rendered.
                    _ctrlViewerInterface.Runtime.Camera.GetFocusBoxValues(bbox, out pos, out dir);

                    _ctrlViewerInterface.Runtime.Camera.Direction = dir;
                    _ctrlViewerInterface.Runtime.Camera.Position = pos;

                    _ctrlViewerInterface.Runtime.Render();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Click handler shared by all eight "add" menu items: the sender picks the measuring mode,
        /// then the form locks its UI and hands mouse input from the viewer to this class until the
        /// measurement ends.
        /// </summary>
        private void OnStartNewMeasurement(object sender, EventArgs e)
        {
            try
            {
                _ctrlViewer.CheckCollisionHint(this);

                MeasuringService.MeasuringMode mode;

                // Items are compared by reference; a sender not in the list throws, and the catch
                // below logs it and shows an error.
                if (sender == _itemReferencePoints)
                    mode = MeasuringService.MeasuringMode.ReferencePoints;
                else if (sender == _itemLineOfSight)
                    mode = MeasuringService.MeasuringMode.LineOfSight;
                else if (sender == _itemDistance)
                    mode = MeasuringService.MeasuringMode.Distance;
                else if (sender == _itemHeight)
                    mode = MeasuringService.MeasuringMode.Height;
                else if (sender == _itemPath)
                    mode = MeasuringService.MeasuringMode.Path;
                else if (sender == _itemArea)
                    mode = MeasuringService.MeasuringMode.Area;
                else if (sender == _itemTrianglePatch)
                    mode = MeasuringService.MeasuringMode.TrianglePatch;
                else if (sender == _itemWall)
                    mode = MeasuringService.MeasuringMode.Wall;
                else
                    throw new NotImplementedException(sender.ToString());

                // Clears the value boxes so old figures are not shown during the new measurement.
                DisplayValues(null);

                // Add button and grid stay disabled until ResetUiState, so no new measurement or
                // selection change can start while drawing.
                _tsbtnAdd.Enabled = false;
                _gvMeasurements.Enabled = false;
                _ctrlViewerInterface.RegisterToolListener(this, Cursors.Cross);
                // Width comes from the control and color from the settings string, which the color
                // handlers keep in step with the panel.
                _svcMeasuring.Begin(mode, Convert.ToSingle(_udLineWidth.Value), Converter.StringToColor(_settings.LineColor), _cbAlwaysOnTop.Checked);

                // Moves keyboard focus to the render control, where the clicks for the measurement
                // will happen.
                _ctrlViewer.RenderControl.Focus();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              Resources.strError,
                                              ex,
                                              true);
            }
        }

        private void OnMeasurementStarted(object sender, EventArgs<Measurement> args)
        {
            OnMeasurementStartedTool(sender, args);
            // currently nothing to do here, as data is added in MeasurementFinished
        }

        /// <summary>
        /// Removes the row whose Tag is the same instance as the deleted measurement; only the
        /// first match is removed and the loop ends there, since removing while enumerating is not
        /// allowed to continue.
        /// </summary>
        private void OnMeasurementDeleted(object sender, EventArgs<Measurement> args)
        {
            foreach (DataGridViewRow row in _gvMeasurements.Rows)
            {
                if ((Measurement)row.Tag == args.Value)
                {
                    _gvMeasurements.Rows.Remove(row);
                    return;
                }
            }
        }

        /// <summary>
        /// Formats a value rounded to the given decimals with invariant culture, plus a "+-" note
        /// of half the precision. Example: f = 12.345, decimals 2, precision 0.5 gives "12.35" and,
        /// halved to 0.25 (below 1), the note "(+- 25cm)"; precision 4 gives "(+- 2m)".
        /// </summary>
        private static string RoundString(float f, int decimals, decimal precision, bool bWithPrecisionAppendix)
        {
            // NaN is shown as plain "0", with no tolerance note.
            if (Single.IsNaN(f))
                return "0";

            precision /= 2;
            string appendix = null;

            // A value of exactly zero gets no tolerance note, so empty figures such as a zero area
            // stay bare.
            if (bWithPrecisionAppendix &&
                bWithPrecisionAppendix &&
                f != 0.0f)
            {
                if (precision < 1)
                    appendix = "\t (+- " + (precision * 100).ToString("G29") + "cm)";
                else
                    appendix = "\t (+- " + precision.ToString("G29") + "m)";
            }

            return Math.Round(f, decimals).ToString(CultureInfo.InvariantCulture) + appendix;
        }

        /// <summary>
        /// Decimal overload with the same output rules, minus the NaN case, which decimal cannot
        /// hold.
        /// </summary>
        private static string RoundString(decimal d, int decimals, decimal precision, bool bWithPrecisionAppendix)
        {
            precision /= 2;
            string appendix = null;

            if (bWithPrecisionAppendix &&
                bWithPrecisionAppendix &&
                d != 0.0M)
            {
                if (precision < 1)
                    appendix = "\t (+- " + (precision * 100).ToString("G29") + "cm)";
                else
                    appendix = "\t (+- " + precision.ToString("G29") + "m)";
            }

            return Math.Round(d, decimals).ToString(CultureInfo.InvariantCulture) + appendix;
        }

        /// <summary>
        /// Rounds d to the nearest multiple of half the precision using integer steps. Example: d =
        /// 12.34, precision 0.1: prec starts at 0.05 and is scaled by 10 until at least 10, giving
        /// scale 1000, prec 50, i 12340. The thousands 12000 are split off, leaving 340; the lower
        /// multiple is 300 and the upper 350, and 350 is closer, so (12000 + 350) / 1000 = 12.35.
        /// </summary>
        private static decimal Round(decimal d, decimal precision)
        {
            try
            {
                decimal i = d;
                decimal prec = precision / 2;
                int scale = 1;

                // Scales value and step together until the step is a whole number of at least 10,
                // so integer arithmetic can be used.
                while (prec < 10)
                {
                    scale *= 10;
                    prec *= 10;
                    i *= 10;
                }

                // The thousands part is set aside so the remainder fits the int casts below;
                // values of 1000 or less keep all their digits in i.
                ulong num4 = (i > 1000) ? (ulong)(i - (i % 1000)) : 0L;
                i -= num4;
                int num = (int)prec;
                int integral = (int)i;
                // num3 is the next multiple of num at or above integral, num5 the one at or below
                // it; the nearer one wins, and a tie goes to num3.
                int num3 = (integral + num) - ((integral + num) % num);
                int num5 = integral - ((integral - num) % num);
                int num6 = num3 - integral;
                decimal result;

                if ((integral - num5) < num6)
                    result = ((decimal)num4 + num5) / scale;
                else
                    result = ((decimal)num4 + num3) / scale;

                return result;
            }
            catch (Exception)
            {
                return d;
            }
        }

        /// <summary>
        /// Fills the value boxes for a measurement, or clears them for null; the width control's
        /// value is the precision for both the coordinate rounding and the tolerance notes.
        /// </summary>
        private void DisplayValues(Measurement m)
        {
            try
            {
                decimal precision = _udLineWidth.Value;

                if (m != null)
                {
                    // Without both a start and an end the boxes keep whatever they showed before.
                    if (m.Start != null && m.End != null)
                    {
                        GeoVector3 gstart = new GeoVector3(Round(m.Start.Geo.X, precision),
                                              Round(m.Start.Geo.Y, precision),
                                              Round(m.Start.Geo.Z, precision));
                        GeoVector3 gend = new GeoVector3(Round(m.End.Geo.X, precision),
                                            Round(m.End.Geo.Y, precision),
                                            Round(m.End.Geo.Z, precision));

                        // Decimal places follow the precision: 1 or more gives 1 place, 0.1 to
                        // below 1 gives 2, and finer gives 3. Example: width 0.5 shows lengths
                        // with 2 decimals and "(+- 25cm)".
                        int decimalOutput = 3;

                        if (precision >= 1)
                            decimalOutput = 1;
                        else if (precision >= 0.1M)
                            decimalOutput = 2;

                        _textLength.Text = RoundString(m.Length, decimalOutput, precision, true);
                        _textArea.Text = RoundString(m.Area, decimalOutput, precision, true);
                        _textStart.Text = gstart.ToString();
                        _textEnd.Text = gend.ToString();
                        // Pitch is always one decimal and never gets the tolerance note.
                        _textPitch.Text = RoundString(m.Pitch, 1, precision, false);
                        _textHeight.Text = RoundString(m.Height, decimalOutput, precision, true);
                    }
                }
                else
                {
                    _textLength.Text =
                    _textHeight.Text =
                    _textPitch.Text =
                    _textStart.Text =
                    _textEnd.Text =
                    _textArea.Text = "";
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              Resources.strError,
                                              ex,
                                              true);
            }
        }


        /// <summary>
        /// Keeps the value boxes live while the service updates the measurement being drawn.
        /// </summary>
        private void OnMeasurementUpdated(object sender, EventArgs<Measurement> args)
        {
            DisplayValues(args.Value);
        }

        /// <summary>
        /// Returns the UI to idle and redraws once the service reports the measurement as canceled.
        /// </summary>
        private void OnMeasurementCanceled(object sender, EventArgs args)
        {
            OnMeasurementCanceledTool(sender, args);

            try
            {
                ResetUiState();
                _ctrlViewerInterface.Runtime.Render();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);

                TemplateMessageBox.ShowDialog(this,
                                              MelnoNo.WebViewer.Properties.Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Adds a row for a finished measurement, labeled with the text of the menu item for its
        /// mode, and selects it; also used by OnModelLoaded to replay existing measurements.
        /// </summary>
        private void OnMeasurementFinished(object sender, EventArgs<Measurement> args)
        {
            OnMeasurementFinishedTool(sender, args);

            try
            {
                string modeText = null;

                switch (args.Value.Mode)
                {
                    case MeasuringService.MeasuringMode.ReferencePoints:
                        modeText = _itemReferencePoints.Text;
                        break;
                    case MeasuringService.MeasuringMode.Area:
                        modeText = _itemArea.Text;
                        break;
                    case MeasuringService.MeasuringMode.Path:
                        modeText = _itemPath.Text;
                        break;
                    case MeasuringService.MeasuringMode.LineOfSight:
                        modeText = _itemLineOfSight.Text;
                        break;
                    case MeasuringService.MeasuringMode.Distance:
                        modeText = _itemDistance.Text;
                        break;
                    case MeasuringService.MeasuringMode.Height:
                        modeText = _itemHeight.Text;
                        break;
                    case MeasuringService.MeasuringMode.Wall:
                        modeText = _itemWall.Text;
                        break;
                    case MeasuringService.MeasuringMode.TrianglePatch:
                        modeText = _itemTrianglePatch.Text;
                        break;
                    default:
                        // An unknown mode halts in an attached debugger and is otherwise listed as
                        // "unknown".
                        if (Debugger.IsAttached)
                            Debugger.Break();
                        modeText = "unknown";
                        break;
                }

                // Strips mnemonic ampersands from the menu text. Example: "&Distance" becomes
                // "Distance".
                modeText = modeText.Replace("&", "");

                var m = args.Value;
                DataGridViewRow row = new DataGridViewRow();
                // The Tag link from row to measurement is what every other grid handler reads
                // back.
                row.Tag = args.Value;

                int idx = _gvMeasurements.Rows.Add(row);
                _gvMeasurements.Rows[idx].SetValues(
                    m.Visible,
                    modeText,
                    m.Name);

                // Setting the selection raises SelectionChanged, so OnSelectedMeasurementChanged
                // loads the new measurement's style into the controls and highlights it.
                _gvMeasurements.ClearSelection();
                _gvMeasurements.Rows[idx].Selected = true;

                // Only finishes reported by the service show the values and end tool mode; replays
                // from OnModelLoaded pass this form as sender and skip both.
                if (sender != this)
                {
                    DisplayValues(m);
                    ResetUiState();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                
                TemplateMessageBox.ShowDialog(this,
                                              Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Moves the highlight from the previous measurement to the selected one and copies its
        /// color, width and always-on-top flag into the line controls and settings.
        /// </summary>
        private void OnSelectedMeasurementChanged(object sender, EventArgs e)
        {
            try
            {
                if (_selectedMeasurement != null)
                {
                    _selectedMeasurement.Highlighted = false;

                    // The previous measurement's color is written first so the panel and settings
                    // keep it if nothing is selected now; a new selection overwrites it below.
                    _pnlLineColor.BackColor = Color.FromArgb(_selectedMeasurement.Color.R,
                                                             _selectedMeasurement.Color.G,
                                                             _selectedMeasurement.Color.B);
                    _settings.LineColor = Converter.ColorToString(_selectedMeasurement.Color);
                    _selectedMeasurement = null;
                }

                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    var m = _gvMeasurements.SelectedRows[0].Tag as Measurement;
                    DisplayValues(m);

                    _pnlLineColor.BackColor = Color.FromArgb(m.Color.R,
                                                             m.Color.G,
                                                             m.Color.B);
                    _settings.LineColor = Converter.ColorToString(m.Color);
                    _udLineWidth.SetValueSafe(Convert.ToDecimal(m.Width));
                    _settings.LineWidth = Convert.ToSingle(_udLineWidth.Value);
                    // Setting the checkbox raises its change handler, which writes the same flag
                    // back to m, because m is already the selected row.
                    _cbAlwaysOnTop.Checked = m.AlwaysOnTop;

                    _selectedMeasurement = m;
                    _selectedMeasurement.Highlighted = true;
                }
                else
                {
                    _textHeight.Text =
                        _textArea.Text =
                            _textPitch.Text =
                                _textStart.Text =
                                    _textEnd.Text =
                                        _textLength.Text = "";

                }
                // Renders once at the end so the highlight change shows.
                _ctrlViewerInterface.Runtime.Render();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              MelnoNo.WebViewer.Properties.Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Applies a visibility checkbox click at once: the edit is committed so the cell's Value
        /// already holds the new state, otherwise it stays uncommitted until the cell loses focus.
        /// </summary>
        private void OnCurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            try
            {
                if (((DataGridView)sender).CurrentCell.OwningColumn is DataGridViewCheckBoxColumn)
                {
                    Measurement m = (Measurement)((DataGridView)sender).CurrentCell.OwningRow.Tag;

                    ((DataGridView)sender).CommitEdit(DataGridViewDataErrorContexts.Commit);

                    m.Visible = Convert.ToBoolean(((DataGridView)sender).CurrentCell.Value);

                    _ctrlViewerInterface.Runtime.Render();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              MelnoNo.WebViewer.Properties.Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// A right-click on a data row opens the context menu, with that row's measurement stored
        /// in the menu's Tag; header cells have RowIndex -1 and are skipped.
        /// </summary>
        private void OnMeasurementGridCellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right &&
                    e.RowIndex >= 0)
                {
                    DataGridViewRow row = _gvMeasurements.Rows[e.RowIndex];

                    // Only "jump to" reads this Tag; remove, export and WKT act on the selected
                    // rows, and a right-click does not change the selection.
                    _cmSelection.Tag = row.Tag;
                    _cmSelection.Show(Cursor.Position);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              MelnoNo.WebViewer.Properties.Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Delete goes through the same path as the Remove menu item.
        /// </summary>
        private void OnMeasurementsGridKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
                OnRemoveItemClick(this, e);
        }
        #region IToolMouseListener Members

        /// <summary>
        /// While the form is the viewer's mouse listener: Shift passes the event on to the viewer;
        /// otherwise it is consumed, a left click adds a segment, and Ctrl+left ends the
        /// measurement.
        /// </summary>
        public void OnRenderControlMouseDown(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;

            // With Shift held the event is left uncanceled, so the viewer handles it itself.
            if ((Control.ModifierKeys & Keys.Shift) != 0)
                return;

            bCancelEvent = true;

            try
            {
                if (_svcMeasuring != null &&
                    args.Button == MouseButtons.Left)
                {
                    // Exact comparison: only Ctrl alone ends the measurement; Ctrl with other
                    // modifiers falls through to adding a segment.
                    if (Control.ModifierKeys == Keys.Control)
                    {
                        if (_svcMeasuring.Active)
                        {
                            MeasuringService.MeasuringMode mode = _svcMeasuring.CurrentMeasurement.Mode;

                            // Line of sight, distance and height are canceled rather than stopped;
                            // every other mode is stopped.
                            switch (mode)
                            {
                                case MeasuringService.MeasuringMode.LineOfSight:
                                case MeasuringService.MeasuringMode.Distance:
                                case MeasuringService.MeasuringMode.Height:
                                    _svcMeasuring.Cancel();
                                    break;
                                default:
                                    _svcMeasuring.Stop();
                                    break;
                            }
                        }
                        else
                        {
                            // No measurement is active, so the tool state is reset here directly,
                            // the same steps as ResetUiState.
                            _tsbtnAdd.Enabled = true;
                            _gvMeasurements.Enabled = true;
                            _ctrlViewerInterface.UnregisterToolListener(this);
                        }
                    }
                    else
                    {
                        if (_svcMeasuring.Active)
                            _svcMeasuring.AddSegment(args.X, args.Y, _tsbCatchPoint.Checked, _tsbCatchEdge.Checked);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              MelnoNo.WebViewer.Properties.Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Updates the measurement under the cursor on every move and renders, with the same Shift
        /// pass-through as mouse down.
        /// </summary>
        public void OnRenderControlMouseMove(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;

            if ((Control.ModifierKeys & Keys.Shift) != 0)
                return;

            bCancelEvent = true;

            try
            {
                if (_svcMeasuring != null &&
                    _svcMeasuring.Active)
                {
                    _svcMeasuring.UpdateMeasure(args.X, args.Y, _tsbCatchPoint.Checked, _tsbCatchEdge.Checked);
                    _ctrlViewerInterface.Runtime.Render();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              MelnoNo.WebViewer.Properties.Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Swallows mouse up unless Shift is held, keeping the viewer from reacting to the release
        /// of a measuring click.
        /// </summary>
        public void OnRenderControlMouseUp(MouseEventArgs args, bool bMouseMovedAfterDown, out bool bCancelEvent)
        {
            bCancelEvent = false;

            if ((ModifierKeys & Keys.Shift) != 0)
                return;

            bCancelEvent = true;
        }

        /// <summary>
        /// This and the wheel and double-click handlers never cancel, so those events always reach
        /// the viewer.
        /// </summary>
        public void OnRenderControlMouseMoveIntermittent(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        public void OnRenderControlMouseWheel(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
            return;
        }

        public void OnRenderControlMouseDoubleClick(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }
        /// <summary>
        /// Called when this form stops being the mouse listener; stops the service so no
        /// measurement stays open.
        /// </summary>
        public void OnMouseListenerUnregistered()
        {
            try
            {
                if(_svcMeasuring != null)
                    _svcMeasuring.Stop();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              MelnoNo.WebViewer.Properties.Resources.strError,
                                              ex,
                                              true);
            }
        }

        #endregion

        /// <summary>
        /// Disposes the selected measurement only; its row goes away when the service's deleted
        /// event reaches OnMeasurementDeleted.
        /// </summary>
        private void OnRemoveItemClick(object sender, EventArgs e)
        {
            try
            {
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    var m = _gvMeasurements.SelectedRows[0].Tag as Measurement;
                    m.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              MelnoNo.WebViewer.Properties.Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// The four handlers below pick 2D or 3D output for the line and point exports.
        /// </summary>
        private void OnExport2DPolyLineShapeItemClick(object sender, EventArgs e)
        {
            ExportAsLineShape(false);
        }

        private void OnExport3DPolyLineShapeItemClick(object sender, EventArgs e)
        {
            ExportAsLineShape(true);
        }

        private void OnExport2DPointsShapeItemClick(object sender, EventArgs e)
        {
            ExportAsPointShape(false);
        }

        private void OnExport3DPointsShapeItemClick(object sender, EventArgs e)
        {
            ExportAsPointShape(true);
        }

        /// <summary>
        /// Empty; its parent DXF menu is hidden by the constructor, as is the SKP menu of the
        /// handlers further down.
        /// </summary>
        private void OnExport2DPointsDxfItemClick(object sender, EventArgs e)
        {
        }

        private void OnExport3DPointsDxfItemClick(object sender, EventArgs e)
        {
        }

        private void OnExport2DPolyLineDxfItemClick(object sender, EventArgs e)
        {
        }

        private void OnExport3DPolyLineDxfItemClick(object sender, EventArgs e)
        {
        }

        private void OnExport3DPolyLineDxfPlanarItemClick(object sender, EventArgs e)
        {
        }

        private void OnExport3DPolyLineSkpItemClick(object sender, EventArgs e)
        {
        }

        private void OnExport3DPolyLineSkpPlanarItemClick(object sender, EventArgs e)
        {
        }

        private void OnExport3DTrianglesDxfPlanarItemClick(object sender, EventArgs e)
        {
        }

        private void OnExport3DTrianglesShapeItemClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Double-clicking a row frames its measurement in the view.
        /// </summary>
        private void OnMeasurementGridCellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                var m = _gvMeasurements.Rows[e.RowIndex].Tag as Measurement;

                JumpToMeasurement(m);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              MelnoNo.WebViewer.Properties.Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Copies an edited name back to the measurement; edits in other columns are ignored here,
        /// and a cleared cell becomes an empty name.
        /// </summary>
        private void OnMeasurementGridCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // The row bounds check keeps out header and stale indexes; SetValues in
                // OnMeasurementFinished also raises this event, writing the same name back.
                if (e.ColumnIndex == _colName.Index &&
                    e.RowIndex >= 0 && e.RowIndex < _gvMeasurements.Rows.Count)
                {
                    var row = _gvMeasurements.Rows[e.RowIndex];
                    // currently only name can be changed in gridview
                    (row.Tag as Measurement).Name = row.Cells[e.ColumnIndex].Value != null ? row.Cells[e.ColumnIndex].Value.ToString() : "";
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              MelnoNo.WebViewer.Properties.Resources.strError,
                                              ex,
                                              true);
            }
        }

        private void OnExport2DPolygonShapeItemClick(object sender, EventArgs e)
        {
            ExportAsPolygonShape(false);
        }

        private void OnExport3DPolygonShapeItemClick(object sender, EventArgs e)
        {
            ExportAsPolygonShape(true);
        }


        /// <summary>
        /// Shows the selected measurement's nodes and mode as WKT in a modal dialog.
        /// </summary>
        private void OnWktItemClick(object sender, EventArgs e)
        {
            try
            {
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    var m = _gvMeasurements.SelectedRows[0].Tag as Measurement;
                    WktDisplayForm dlg = new WktDisplayForm(m.Nodes, m.Mode);
                    dlg.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              MelnoNo.WebViewer.Properties.Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Uses the measurement stored by the right-click, not the grid selection.
        /// </summary>
        private void OnJumpToMarkerItemClick(object sender, EventArgs e)
        {
            try
            {
                Measurement m = (Measurement)_cmSelection.Tag;

                JumpToMeasurement(m);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              MelnoNo.WebViewer.Properties.Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Enables each export item by whether the selected measurements' modes can produce that
        /// geometry. Example: a Path row sets only the line flag, enabling point and line exports
        /// but not polygon or triangle ones; a LineOfSight row sets no flag, disabling all.
        /// </summary>
        private void OnExportMenuOpening(object sender, EventArgs e)
        {
            try
            {
                // With nothing selected, the items keep the states of the previous opening.
                if (_gvMeasurements.SelectedRows.Count == 0)
                    return;

                bool
                    bPoints,
                    bPolyLines,
                    bPolygons,
                    bTriangles;

                bPoints =
                bPolyLines =
                bPolygons =
                bTriangles =
                    false;

                foreach (DataGridViewRow row in _gvMeasurements.SelectedRows)
                {
                    switch (((Measurement)row.Tag).Mode)
                    {
                        case MeasuringService.MeasuringMode.ReferencePoints:
                            bPoints = true;
                            bTriangles = true;
                            break;
                        case MeasuringService.MeasuringMode.Distance:
                        case MeasuringService.MeasuringMode.Height:
                        case MeasuringService.MeasuringMode.Path:
                            bPolyLines = true;
                            break;
                        case MeasuringService.MeasuringMode.Wall:
                            bPolygons = true;
                            break;
                        case MeasuringService.MeasuringMode.Area:
                            bPolygons =
                            bTriangles = true;
                            break;
                        case MeasuringService.MeasuringMode.TrianglePatch:
                            bPoints = 
                            bTriangles = true;
                            break;
                    }
                }

                // The same handler serves three submenus, so the sender decides which items are
                // updated.
                if (sender == _itemShapeExport)
                {
                    _item2DPointsShape.Enabled =
                    _item3DPointsShape.Enabled =
                        (bPoints || bPolyLines || bPolygons);

                    _item2DPolyLineShape.Enabled =
                    _item3DPolyLineShape.Enabled =
                        (bPolyLines || bPolygons);

                    _item2DPolygonShape.Enabled =
                    _item3DPolygonShape.Enabled =
                        bPolygons;

                    _item3DTrianglesShape.Enabled = bTriangles;
                }
                else if(sender == _itemDxfExport)
                {
                    _item2DPointsDxf.Enabled =
                    _item3DPointsDxf.Enabled =
                        (bPoints || bPolyLines || bPolygons);

                    _item2DPolyLineDxf.Enabled =
                    _item3DPolyLineDxf.Enabled =
                    _item3DPolyLineDxfPlanar.Enabled =
                        (bPolyLines || bPolygons);

                    _item3DTrianglesDxf.Enabled = bTriangles;
                }
                else if (sender == _itemSkpExport)
                {
                    _item3DPolyLineSkp.Enabled =
                    _item3DPolyLineSkpPlanar.Enabled =
                        (bPolyLines || bPolygons);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              MelnoNo.WebViewer.Properties.Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Writes the selected measurements as polygons to a chosen shapefile, with type, name and
        /// min/max height attributes per polygon.
        /// </summary>
        private void ExportAsPolygonShape(bool bUseZ)
        {
            try
            {
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    SaveFileDialog sfd = new SaveFileDialog();

                    sfd.Filter = Resources.strShapeFileFilter;
                    sfd.DefaultExt = ".shp";

                    if (sfd.ShowDialog(this) == DialogResult.OK)
                    {
                        IList<IPolygon> listPolygons = new List<IPolygon>();
                        List<Pair<double>> listMinMaxHeights = new List<Pair<double>>();

                        foreach (DataGridViewRow row in _gvMeasurements.SelectedRows)
                        {
                            var m = row.Tag as Measurement;
                            List<Location> listNodes = new List<Location>(m.Nodes);
                            List<Coordinate> listCoords = new List<Coordinate>();
                            double 
                                dMin = double.MaxValue,
                                dMax = double.MinValue;

                            // Min and max height are collected per measurement both for the 2D
                            // flattening and for the Min_Z/Max_Z attributes.
                            foreach (Location node in listNodes)
                            {
                                dMin = Math.Min(dMin, (double)node.Geo.Z);
                                dMax = Math.Max(dMax, (double)node.Geo.Z);
                            }

                            // The 2D variant puts every node at the midpoint height. Example: node
                            // heights 10 and 14 all become 12.
                            if (!bUseZ)
                            {
                                var zDist = dMin + (dMax - dMin) / 2;

                                foreach (Location node in listNodes)
                                    listCoords.Add(new NetTopologySuite.Geometries.CoordinateZ(Convert.ToDouble(node.Geo.X),
                                                                                    Convert.ToDouble(node.Geo.Y),
                                                                                    zDist));
                            }
                            else
                            {
                                foreach (Location node in listNodes)
                                    listCoords.Add(new NetTopologySuite.Geometries.CoordinateZ(Convert.ToDouble(node.Geo.X),
                                                                                    Convert.ToDouble(node.Geo.Y),
                                                                                    Convert.ToDouble(node.Geo.Z)));
                            }


                            // The ring is built straight from the nodes, so they must form a
                            // closed sequence; if NetTopologySuite rejects the ring, the catch
                            // below reports the error.
                            ILinearRing lr = NetTopologySuite.Geometries.GeometryFactory.Default.CreateLinearRing(listCoords.ToArray());
                            IPolygon poly = NetTopologySuite.Geometries.GeometryFactory.Default.CreatePolygon(lr, null);

                            listPolygons.Add(poly);
                            // One height pair per row, in SelectedRows order; CollectShapeMetadata
                            // walks SelectedRows again and relies on this same order.
                            listMinMaxHeights.Add(new Pair<double>(dMin, dMax));
                        }

                        ShapeFile.WritePolygonShape(
                            sfd.FileName,
                            listPolygons,
                            true,
                            CollectShapeMetadata(listMinMaxHeights));

                        TemplateMessageBox.ShowDialog(this,
                                                      Resources.strSuccess,
                                                      Resources.strSelectedRecordsSaved,
                                                      SystemIcons.Information,
                                                      MessageBoxButtons.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              MelnoNo.WebViewer.Properties.Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Writes every node of the selected measurements as a point to a chosen shapefile; each
        /// point carries the text of its row's cells as attributes.
        /// </summary>
        private void ExportAsPointShape(bool bUseZ)
        {
            try
            {
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    SaveFileDialog sfd = new SaveFileDialog();

                    sfd.Filter = Resources.strShapeFileFilter;
                    sfd.DefaultExt = ".shp";

                    if (sfd.ShowDialog(this) == DialogResult.OK)
                    {
                        List<IPoint> listPoints = new List<IPoint>();
                        List<IList<Triple<Type, string, Object>>> listMetadata = new List<IList<Triple<Type, string, object>>>();

                        string[] meta = new string[_gvMeasurements.Columns.Count];
                        int i = 0;

                        foreach (DataGridViewColumn c in _gvMeasurements.Columns)
                        {
                            // Column headers are cut to at most 10 characters, the dBase
                            // field-name limit of shapefile attributes.
                            meta[i++] = c.HeaderText.Substring(0, Math.Min(c.HeaderText.Length, 10));
                        }

                        foreach (DataGridViewRow row in _gvMeasurements.SelectedRows)
                        {
                            IList<Triple<Type, string, Object>> listRowMetadata = new List<Triple<Type, string, object>>();
                            i = 0;

                            foreach (DataGridViewCell c in row.Cells)
                            {
                                i++;
                                // Cells before the third are skipped, so with the current columns
                                // only the name is exported, not visibility or type.
                                if (i >= 3)
                                    listRowMetadata.Add(new Triple<Type, string, object>(typeof(String),
                                                                                         meta[i - 1],
                                                                                         c.Value.ToString()));
                            }

                            List<Location> listNodes = new List<Location>((row.Tag as Measurement).Nodes);

                            foreach (Location l in listNodes)
                            {
                                Coordinate coord;

                                // Points are always built with Z; whether Z is written is left to
                                // bUseZ in the writer call.
                                coord = new NetTopologySuite.Geometries.CoordinateZ(Convert.ToDouble(l.Geo.X), Convert.ToDouble(l.Geo.Y), Convert.ToDouble(l.Geo.Z));
                                listPoints.Add(NetTopologySuite.Geometries.GeometryFactory.Default.CreatePoint(coord));

                                // Each point of a measurement shares the same attribute list, so
                                // listMetadata has one entry per point, matching listPoints.
                                listMetadata.Add(listRowMetadata);
                            }
                        }

                        ShapeFile.WritePointShape(sfd.FileName,
                                                    listPoints,
                                                    bUseZ,
                                                    listMetadata);

                        TemplateMessageBox.ShowDialog(this,
                                                      Resources.strSuccess,
                                                      Resources.strSelectedRecordsSaved,
                                                      SystemIcons.Information,
                                                      MessageBoxButtons.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              MelnoNo.WebViewer.Properties.Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Writes the selected measurements as polylines to a chosen shapefile; coordinates always
        /// include Z and bUseZ tells the writer whether to keep it.
        /// </summary>
        private void ExportAsLineShape(bool bUseZ)
        {
            try
            {
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    SaveFileDialog sfd = new SaveFileDialog();

                    sfd.Filter = Resources.strShapeFileFilter;
                    sfd.DefaultExt = ".shp";

                    if (sfd.ShowDialog(this) == DialogResult.OK)
                    {
                        List<Pair<double>> listMinMaxHeights = new List<Pair<double>>();
                        IList<ILineString> listLines = new List<ILineString>();

                        foreach (DataGridViewRow row in _gvMeasurements.SelectedRows)
                        {
                            var m = row.Tag as Measurement;
                            List<Location> listNodes = new List<Location>(m.Nodes);

                            List<Coordinate> listCoords = new List<Coordinate>();
                            double
                                dMin = double.MaxValue,
                                dMax = double.MinValue;
                            ILineString poly;

                            foreach (Location node in listNodes)
                            {
                                dMin = Math.Min(dMin, (double)node.Geo.Z);
                                dMax = Math.Max(dMax, (double)node.Geo.Z);

                                Coordinate coord = new NetTopologySuite.Geometries.CoordinateZ(Convert.ToDouble(node.Geo.X),
                                                                        Convert.ToDouble(node.Geo.Y),
                                                                        Convert.ToDouble(node.Geo.Z));
                                listCoords.Add(coord);
                            }
                            poly = NetTopologySuite.Geometries.GeometryFactory.Default.CreateLineString(listCoords.ToArray());

                            listLines.Add(poly);
                            listMinMaxHeights.Add(new Pair<double>(dMin, dMax));
                        }

                        ShapeFile.WriteLineShape(
                            sfd.FileName,
                            listLines,
                            bUseZ,
                            CollectShapeMetadata(listMinMaxHeights));

                        TemplateMessageBox.ShowDialog(this,
                                                      Resources.strSuccess,
                                                      Resources.strSelectedRecordsSaved,
                                                      SystemIcons.Information,
                                                      MessageBoxButtons.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this,
                                              MelnoNo.WebViewer.Properties.Resources.strError,
                                              ex,
                                              true);
            }
        }

        /// <summary>
        /// Builds one attribute row per selected measurement: type and name from the grid cells
        /// under their column headers, then Min_Z and Max_Z from the height list, which must hold
        /// one pair per selected row in the same order.
        /// </summary>
        private IList<IList<Triple<Type, string, Object>>> CollectShapeMetadata(
            List<Pair<double>> listMinMaxHeights)
        {
            IList<IList<Triple<Type, string, Object>>> output = new List<IList<Triple<Type, string, object>>>();
            int idxMM = 0;

            foreach (DataGridViewRow row in _gvMeasurements.SelectedRows)
            {
                var metaRow = new List<Triple<Type, string, Object>>();
                Triple<Type, string, Object> metaCol;

                metaCol = new Triple<Type, string, object>();
                metaCol.value1 = typeof(String);
                metaCol.value2 = _gvMeasurements.Columns[_colType.Index].HeaderText;
                metaCol.value3 = row.Cells[_colType.Index].Value;
                metaRow.Add(metaCol);

                metaCol = new Triple<Type, string, object>();
                metaCol.value1 = typeof(String);
                metaCol.value2 = _gvMeasurements.Columns[_colName.Index].HeaderText;
                metaCol.value3 = row.Cells[_colName.Index].Value;
                metaRow.Add(metaCol);

                var mm = listMinMaxHeights[idxMM++];

                metaCol = new Triple<Type, string, object>();
                metaCol.value1 = typeof(double);
                metaCol.value2 = "Min_Z";
                metaCol.value3 = mm.value1;
                metaRow.Add(metaCol);

                metaCol = new Triple<Type, string, object>();
                metaCol.value1 = typeof(double);
                metaCol.value2 = "Max_Z";
                metaCol.value3 = mm.value2;
                metaRow.Add(metaCol);

                output.Add(metaRow);
            }

            return output;
        }

        /// <summary>
        /// Disposes the designer's component container, which owns the context menu, before the
        /// base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Copies a control's help keyword, navigator, text, show-help flag and tooltip from the
        /// resources under "name.*"; the HelpNavigator and bool entries must exist, because
        /// unboxing a missing entry throws.
        /// </summary>
        private void ApplyHelpResources(ComponentResourceManager resources, Control control, string name)
        {
            _hlpProvider.SetHelpKeyword(control, resources.GetString(name + ".HelpKeyword"));
            _hlpProvider.SetHelpNavigator(control, (HelpNavigator)resources.GetObject(name + ".HelpNavigator"));
            _hlpProvider.SetHelpString(control, resources.GetString(name + ".HelpString"));
            _hlpProvider.SetShowHelp(control, (bool)resources.GetObject(name + ".ShowHelp"));
            _ttControls.SetToolTip(control, resources.GetString(name + ".ToolTip"));
        }

        /// <summary>
        /// Designer code: creates all controls, applies localized resources and help entries,
        /// builds the toolbar, add and context menus, and wires the grid, menu, width, color and
        /// checkbox events to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MeasuringForm));
            _tscMeasuring = new ToolStripContainer();
            _gvMeasurements = new TreeGridView();
            _colVisibility = new DataGridViewCheckBoxColumn();
            _colType = new DataGridViewTextBoxColumn();
            _colName = new DataGridViewTextBoxColumn();
            _tsMeasurements = new ToolStrip();
            _tsbCatchPoint = new ToolStripButton();
            _tsbCatchEdge = new ToolStripButton();
            _tsbtnAdd = new ToolStripDropDownButton();
            _itemReferencePoints = new ToolStripMenuItem();
            _itemLineOfSight = new ToolStripMenuItem();
            _itemDistance = new ToolStripMenuItem();
            _itemHeight = new ToolStripMenuItem();
            _itemPath = new ToolStripMenuItem();
            _itemArea = new ToolStripMenuItem();
            _itemTrianglePatch = new ToolStripMenuItem();
            _itemWall = new ToolStripMenuItem();
            _cmSelection = new ContextMenuStrip(components);
            _itemJumpToMarker = new ToolStripMenuItem();
            toolStripMenuItem2 = new ToolStripSeparator();
            _itemRemove = new ToolStripMenuItem();
            toolStripMenuItem1 = new ToolStripSeparator();
            _itemShapeExport = new ToolStripMenuItem();
            _item2DPointsShape = new ToolStripMenuItem();
            _item3DPointsShape = new ToolStripMenuItem();
            _item2DPolyLineShape = new ToolStripMenuItem();
            _item3DPolyLineShape = new ToolStripMenuItem();
            _item2DPolygonShape = new ToolStripMenuItem();
            _item3DPolygonShape = new ToolStripMenuItem();
            _item3DTrianglesShape = new ToolStripMenuItem();
            _itemDxfExport = new ToolStripMenuItem();
            _item2DPointsDxf = new ToolStripMenuItem();
            _item3DPointsDxf = new ToolStripMenuItem();
            _item2DPolyLineDxf = new ToolStripMenuItem();
            _item3DPolyLineDxf = new ToolStripMenuItem();
            _item3DPolyLineDxfPlanar = new ToolStripMenuItem();
            _item3DTrianglesDxf = new ToolStripMenuItem();
            _itemSkpExport = new ToolStripMenuItem();
            _item3DPolyLineSkp = new ToolStripMenuItem();
            _item3DPolyLineSkpPlanar = new ToolStripMenuItem();
            showAsToolStripMenuItem = new ToolStripMenuItem();
            _itemWkt = new ToolStripMenuItem();
            _grpMeasurement = new GroupBox();
            _tloLine = new TableLayoutPanel();
            _textArea = new TextBox();
            _textLength = new TextBox();
            _lblStart = new Label();
            _lblEnd = new Label();
            _lblLength = new Label();
            _textStart = new TextBox();
            _textEnd = new TextBox();
            _lblPitch = new Label();
            _textPitch = new TextBox();
            _lblHeight = new Label();
            _textHeight = new TextBox();
            _lblArea = new Label();
            _grpLine = new GroupBox();
            tableLayoutPanel1 = new TableLayoutPanel();
            _udLineWidth = new NumericUpDown();
            _lblLineWidth = new Label();
            _lblLineColor = new Label();
            _pnlLineColor = new Panel();
            _lblAlwaysOnTop = new Label();
            _cbAlwaysOnTop = new CheckBox();
            _pnlContent.SuspendLayout();
            _tscMeasuring.ContentPanel.SuspendLayout();
            _tscMeasuring.TopToolStripPanel.SuspendLayout();
            _tscMeasuring.SuspendLayout();
            ((ISupportInitialize)_gvMeasurements).BeginInit();
            _tsMeasurements.SuspendLayout();
            _cmSelection.SuspendLayout();
            _grpMeasurement.SuspendLayout();
            _tloLine.SuspendLayout();
            _grpLine.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)_udLineWidth).BeginInit();
            SuspendLayout();
            //
            // _lblDescription
            //
            resources.ApplyResources(_lblDescription, "_lblDescription");
            ApplyHelpResources(resources, _lblDescription, "_lblDescription");
            //
            // _lblTitle
            //
            resources.ApplyResources(_lblTitle, "_lblTitle");
            ApplyHelpResources(resources, _lblTitle, "_lblTitle");
            //
            // _hlpProvider
            //
            resources.ApplyResources(_hlpProvider, "_hlpProvider");
            //
            // _pnlContent
            //
            resources.ApplyResources(_pnlContent, "_pnlContent");
            _pnlContent.Controls.Add(_tscMeasuring);
            _pnlContent.Controls.Add(_grpMeasurement);
            _pnlContent.Controls.Add(_grpLine);
            ApplyHelpResources(resources, _pnlContent, "_pnlContent");
            //
            // _tscMeasuring
            //
            resources.ApplyResources(_tscMeasuring, "_tscMeasuring");
            resources.ApplyResources(_tscMeasuring.BottomToolStripPanel, "_tscMeasuring.BottomToolStripPanel");
            ApplyHelpResources(resources, _tscMeasuring.BottomToolStripPanel, "_tscMeasuring.BottomToolStripPanel");
            resources.ApplyResources(_tscMeasuring.ContentPanel, "_tscMeasuring.ContentPanel");
            _tscMeasuring.ContentPanel.Controls.Add(_gvMeasurements);
            ApplyHelpResources(resources, _tscMeasuring.ContentPanel, "_tscMeasuring.ContentPanel");
            resources.ApplyResources(_tscMeasuring.LeftToolStripPanel, "_tscMeasuring.LeftToolStripPanel");
            ApplyHelpResources(resources, _tscMeasuring.LeftToolStripPanel, "_tscMeasuring.LeftToolStripPanel");
            _tscMeasuring.Name = "_tscMeasuring";
            resources.ApplyResources(_tscMeasuring.RightToolStripPanel, "_tscMeasuring.RightToolStripPanel");
            ApplyHelpResources(resources, _tscMeasuring.RightToolStripPanel, "_tscMeasuring.RightToolStripPanel");
            ApplyHelpResources(resources, _tscMeasuring, "_tscMeasuring");
            resources.ApplyResources(_tscMeasuring.TopToolStripPanel, "_tscMeasuring.TopToolStripPanel");
            _tscMeasuring.TopToolStripPanel.Controls.Add(_tsMeasurements);
            ApplyHelpResources(resources, _tscMeasuring.TopToolStripPanel, "_tscMeasuring.TopToolStripPanel");
            //
            // _gvMeasurements
            //
            resources.ApplyResources(_gvMeasurements, "_gvMeasurements");
            _gvMeasurements.AllowUserToAddRows = false;
            _gvMeasurements.AllowUserToDeleteRows = false;
            _gvMeasurements.AllowUserToResizeRows = false;
            _gvMeasurements.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _gvMeasurements.Columns.AddRange(new DataGridViewColumn[] {
                _colVisibility,
                _colType,
                _colName});
            _gvMeasurements.ImageList = null;
            _gvMeasurements.Name = "_gvMeasurements";
            _gvMeasurements.MultiSelect = false;
            _gvMeasurements.RowHeadersVisible = false;
            _gvMeasurements.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _gvMeasurements.ShowEditingIcon = false;
            _gvMeasurements.ShowRowErrors = false;
            ApplyHelpResources(resources, _gvMeasurements, "_gvMeasurements");
            _gvMeasurements.CellDoubleClick += OnMeasurementGridCellDoubleClick;
            _gvMeasurements.CellMouseDown += OnMeasurementGridCellMouseDown;
            _gvMeasurements.CellValueChanged += OnMeasurementGridCellValueChanged;
            _gvMeasurements.CurrentCellDirtyStateChanged += OnCurrentCellDirtyStateChanged;
            _gvMeasurements.SelectionChanged += OnSelectedMeasurementChanged;
            _gvMeasurements.KeyDown += OnMeasurementsGridKeyDown;
            //
            // _colVisibility
            //
            resources.ApplyResources(_colVisibility, "_colVisibility");
            _colVisibility.Name = "_colVisibility";
            //
            // _colType
            //
            resources.ApplyResources(_colType, "_colType");
            _colType.Name = "_colType";
            _colType.ReadOnly = true;
            _colType.SortMode = DataGridViewColumnSortMode.NotSortable;
            //
            // _colName
            //
            _colName.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(_colName, "_colName");
            _colName.Name = "_colName";
            _colName.SortMode = DataGridViewColumnSortMode.NotSortable;
            //
            // _tsMeasurements
            //
            resources.ApplyResources(_tsMeasurements, "_tsMeasurements");
            _tsMeasurements.GripStyle = ToolStripGripStyle.Hidden;
            _tsMeasurements.Items.AddRange(new ToolStripItem[] {
                _tsbCatchPoint,
                _tsbCatchEdge,
                _tsbtnAdd});
            _tsMeasurements.Name = "_tsMeasurements";
            _tsMeasurements.RenderMode = ToolStripRenderMode.System;
            _tsMeasurements.Stretch = true;
            ApplyHelpResources(resources, _tsMeasurements, "_tsMeasurements");
            //
            // _tsbCatchPoint
            //
            resources.ApplyResources(_tsbCatchPoint, "_tsbCatchPoint");
            _tsbCatchPoint.Checked = true;
            _tsbCatchPoint.CheckOnClick = true;
            _tsbCatchPoint.CheckState = CheckState.Checked;
            _tsbCatchPoint.DisplayStyle = ToolStripItemDisplayStyle.Image;
            _tsbCatchPoint.Image = Resources.measure_catchpoint_16;
            _tsbCatchPoint.Name = "_tsbCatchPoint";
            //
            // _tsbCatchEdge
            //
            resources.ApplyResources(_tsbCatchEdge, "_tsbCatchEdge");
            _tsbCatchEdge.Checked = true;
            _tsbCatchEdge.CheckOnClick = true;
            _tsbCatchEdge.CheckState = CheckState.Checked;
            _tsbCatchEdge.DisplayStyle = ToolStripItemDisplayStyle.Image;
            _tsbCatchEdge.Image = Resources.measure_catchline_16;
            _tsbCatchEdge.Name = "_tsbCatchEdge";
            //
            // _tsbtnAdd
            //
            resources.ApplyResources(_tsbtnAdd, "_tsbtnAdd");
            _tsbtnAdd.DropDownItems.AddRange(new ToolStripItem[] {
                _itemReferencePoints,
                _itemLineOfSight,
                _itemDistance,
                _itemHeight,
                _itemPath,
                _itemArea,
                _itemTrianglePatch,
                _itemWall});
            _tsbtnAdd.Name = "_tsbtnAdd";
            //
            // _itemReferencePoints
            //
            resources.ApplyResources(_itemReferencePoints, "_itemReferencePoints");
            _itemReferencePoints.Name = "_itemReferencePoints";
            _itemReferencePoints.Click += OnStartNewMeasurement;
            //
            // _itemLineOfSight
            //
            resources.ApplyResources(_itemLineOfSight, "_itemLineOfSight");
            _itemLineOfSight.Name = "_itemLineOfSight";
            _itemLineOfSight.Click += OnStartNewMeasurement;
            //
            // _itemDistance
            //
            resources.ApplyResources(_itemDistance, "_itemDistance");
            _itemDistance.Name = "_itemDistance";
            _itemDistance.Click += OnStartNewMeasurement;
            //
            // _itemHeight
            //
            resources.ApplyResources(_itemHeight, "_itemHeight");
            _itemHeight.Name = "_itemHeight";
            _itemHeight.Click += OnStartNewMeasurement;
            //
            // _itemPath
            //
            resources.ApplyResources(_itemPath, "_itemPath");
            _itemPath.Name = "_itemPath";
            _itemPath.Click += OnStartNewMeasurement;
            //
            // _itemArea
            //
            resources.ApplyResources(_itemArea, "_itemArea");
            _itemArea.Name = "_itemArea";
            _itemArea.Click += OnStartNewMeasurement;
            //
            // _itemTrianglePatch
            //
            resources.ApplyResources(_itemTrianglePatch, "_itemTrianglePatch");
            _itemTrianglePatch.Name = "_itemTrianglePatch";
            _itemTrianglePatch.Click += OnStartNewMeasurement;
            //
            // _itemWall
            //
            resources.ApplyResources(_itemWall, "_itemWall");
            _itemWall.Name = "_itemWall";
            _itemWall.Click += OnStartNewMeasurement;
            //
            // _cmSelection
            //
            resources.ApplyResources(_cmSelection, "_cmSelection");
            _cmSelection.Items.AddRange(new ToolStripItem[] {
                _itemJumpToMarker,
                toolStripMenuItem2,
                _itemRemove,
                toolStripMenuItem1,
                _itemShapeExport,
                _itemDxfExport,
                _itemSkpExport,
                showAsToolStripMenuItem});
            _cmSelection.Name = "_cmSelection";
            ApplyHelpResources(resources, _cmSelection, "_cmSelection");
            //
            // _itemJumpToMarker
            //
            resources.ApplyResources(_itemJumpToMarker, "_itemJumpToMarker");
            _itemJumpToMarker.Name = "_itemJumpToMarker";
            _itemJumpToMarker.Click += OnJumpToMarkerItemClick;
            //
            // toolStripMenuItem2
            //
            resources.ApplyResources(toolStripMenuItem2, "toolStripMenuItem2");
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            //
            // _itemRemove
            //
            resources.ApplyResources(_itemRemove, "_itemRemove");
            _itemRemove.Name = "_itemRemove";
            _itemRemove.Click += OnRemoveItemClick;
            //
            // toolStripMenuItem1
            //
            resources.ApplyResources(toolStripMenuItem1, "toolStripMenuItem1");
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            //
            // _itemShapeExport
            //
            resources.ApplyResources(_itemShapeExport, "_itemShapeExport");
            _itemShapeExport.DropDownItems.AddRange(new ToolStripItem[] {
                _item2DPointsShape,
                _item3DPointsShape,
                _item2DPolyLineShape,
                _item3DPolyLineShape,
                _item2DPolygonShape,
                _item3DPolygonShape,
                _item3DTrianglesShape});
            _itemShapeExport.Name = "_itemShapeExport";
            _itemShapeExport.DropDownOpening += OnExportMenuOpening;
            //
            // _item2DPointsShape
            //
            resources.ApplyResources(_item2DPointsShape, "_item2DPointsShape");
            _item2DPointsShape.Name = "_item2DPointsShape";
            _item2DPointsShape.Click += OnExport2DPointsShapeItemClick;
            //
            // _item3DPointsShape
            //
            resources.ApplyResources(_item3DPointsShape, "_item3DPointsShape");
            _item3DPointsShape.Name = "_item3DPointsShape";
            _item3DPointsShape.Click += OnExport3DPointsShapeItemClick;
            //
            // _item2DPolyLineShape
            //
            resources.ApplyResources(_item2DPolyLineShape, "_item2DPolyLineShape");
            _item2DPolyLineShape.Name = "_item2DPolyLineShape";
            _item2DPolyLineShape.Click += OnExport2DPolyLineShapeItemClick;
            //
            // _item3DPolyLineShape
            //
            resources.ApplyResources(_item3DPolyLineShape, "_item3DPolyLineShape");
            _item3DPolyLineShape.Name = "_item3DPolyLineShape";
            _item3DPolyLineShape.Click += OnExport3DPolyLineShapeItemClick;
            //
            // _item2DPolygonShape
            //
            resources.ApplyResources(_item2DPolygonShape, "_item2DPolygonShape");
            _item2DPolygonShape.Name = "_item2DPolygonShape";
            _item2DPolygonShape.Click += OnExport2DPolygonShapeItemClick;
            //
            // _item3DPolygonShape
            //
            resources.ApplyResources(_item3DPolygonShape, "_item3DPolygonShape");
            _item3DPolygonShape.Name = "_item3DPolygonShape";
            _item3DPolygonShape.Click += OnExport3DPolygonShapeItemClick;
            //
            // _item3DTrianglesShape
            //
            resources.ApplyResources(_item3DTrianglesShape, "_item3DTrianglesShape");
            _item3DTrianglesShape.Name = "_item3DTrianglesShape";
            _item3DTrianglesShape.Click += OnExport3DTrianglesShapeItemClick;
            //
            // _itemDxfExport
            //
            resources.ApplyResources(_itemDxfExport, "_itemDxfExport");
            _itemDxfExport.DropDownItems.AddRange(new ToolStripItem[] {
                _item2DPointsDxf,
                _item3DPointsDxf,
                _item2DPolyLineDxf,
                _item3DPolyLineDxf,
                _item3DPolyLineDxfPlanar,
                _item3DTrianglesDxf});
            _itemDxfExport.Name = "_itemDxfExport";
            _itemDxfExport.DropDownOpening += OnExportMenuOpening;
            //
            // _item2DPointsDxf
            //
            resources.ApplyResources(_item2DPointsDxf, "_item2DPointsDxf");
            _item2DPointsDxf.Name = "_item2DPointsDxf";
            _item2DPointsDxf.Click += OnExport2DPointsDxfItemClick;
            //
            // _item3DPointsDxf
            //
            resources.ApplyResources(_item3DPointsDxf, "_item3DPointsDxf");
            _item3DPointsDxf.Name = "_item3DPointsDxf";
            _item3DPointsDxf.Click += OnExport3DPointsDxfItemClick;
            //
            // _item2DPolyLineDxf
            //
            resources.ApplyResources(_item2DPolyLineDxf, "_item2DPolyLineDxf");
            _item2DPolyLineDxf.Name = "_item2DPolyLineDxf";
            _item2DPolyLineDxf.Click += OnExport2DPolyLineDxfItemClick;
            //
            // _item3DPolyLineDxf
            //
            resources.ApplyResources(_item3DPolyLineDxf, "_item3DPolyLineDxf");
            _item3DPolyLineDxf.Name = "_item3DPolyLineDxf";
            _item3DPolyLineDxf.Click += OnExport3DPolyLineDxfItemClick;
            //
            // _item3DPolyLineDxfPlanar
            //
            resources.ApplyResources(_item3DPolyLineDxfPlanar, "_item3DPolyLineDxfPlanar");
            _item3DPolyLineDxfPlanar.Name = "_item3DPolyLineDxfPlanar";
            _item3DPolyLineDxfPlanar.Click += OnExport3DPolyLineDxfPlanarItemClick;
            //
            // _item3DTrianglesDxf
            //
            resources.ApplyResources(_item3DTrianglesDxf, "_item3DTrianglesDxf");
            _item3DTrianglesDxf.Name = "_item3DTrianglesDxf";
            _item3DTrianglesDxf.Click += OnExport3DTrianglesDxfPlanarItemClick;
            //
            // _itemSkpExport
            //
            resources.ApplyResources(_itemSkpExport, "_itemSkpExport");
            _itemSkpExport.DropDownItems.AddRange(new ToolStripItem[] {
                _item3DPolyLineSkp,
                _item3DPolyLineSkpPlanar});
            _itemSkpExport.Name = "_itemSkpExport";
            _itemSkpExport.DropDownOpening += OnExportMenuOpening;
            //
            // _item3DPolyLineSkp
            //
            resources.ApplyResources(_item3DPolyLineSkp, "_item3DPolyLineSkp");
            _item3DPolyLineSkp.Name = "_item3DPolyLineSkp";
            _item3DPolyLineSkp.Click += OnExport3DPolyLineSkpItemClick;
            //
            // _item3DPolyLineSkpPlanar
            //
            resources.ApplyResources(_item3DPolyLineSkpPlanar, "_item3DPolyLineSkpPlanar");
            _item3DPolyLineSkpPlanar.Name = "_item3DPolyLineSkpPlanar";
            _item3DPolyLineSkpPlanar.Click += OnExport3DPolyLineSkpPlanarItemClick;
            //
            // showAsToolStripMenuItem
            //
            resources.ApplyResources(showAsToolStripMenuItem, "showAsToolStripMenuItem");
            showAsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                _itemWkt});
            showAsToolStripMenuItem.Name = "showAsToolStripMenuItem";
            //
            // _itemWkt
            //
            resources.ApplyResources(_itemWkt, "_itemWkt");
            _itemWkt.Name = "_itemWkt";
            _itemWkt.Click += OnWktItemClick;
            //
            // _grpMeasurement
            //
            resources.ApplyResources(_grpMeasurement, "_grpMeasurement");
            _grpMeasurement.Controls.Add(_tloLine);
            _grpMeasurement.Name = "_grpMeasurement";
            _grpMeasurement.TabStop = false;
            ApplyHelpResources(resources, _grpMeasurement, "_grpMeasurement");
            //
            // _tloLine
            //
            resources.ApplyResources(_tloLine, "_tloLine");
            _tloLine.Controls.Add(_textArea, 1, 1);
            _tloLine.Controls.Add(_textLength, 1, 0);
            _tloLine.Controls.Add(_lblStart, 0, 3);
            _tloLine.Controls.Add(_lblEnd, 0, 4);
            _tloLine.Controls.Add(_lblLength, 0, 0);
            _tloLine.Controls.Add(_textStart, 1, 3);
            _tloLine.Controls.Add(_textEnd, 1, 4);
            _tloLine.Controls.Add(_lblPitch, 0, 5);
            _tloLine.Controls.Add(_textPitch, 1, 5);
            _tloLine.Controls.Add(_lblHeight, 0, 2);
            _tloLine.Controls.Add(_textHeight, 1, 2);
            _tloLine.Controls.Add(_lblArea, 0, 1);
            _tloLine.Name = "_tloLine";
            ApplyHelpResources(resources, _tloLine, "_tloLine");
            //
            // _textArea
            //
            resources.ApplyResources(_textArea, "_textArea");
            _textArea.BorderStyle = BorderStyle.None;
            _textArea.Name = "_textArea";
            _textArea.ReadOnly = true;
            ApplyHelpResources(resources, _textArea, "_textArea");
            //
            // _textLength
            //
            resources.ApplyResources(_textLength, "_textLength");
            _textLength.BorderStyle = BorderStyle.None;
            _textLength.Name = "_textLength";
            _textLength.ReadOnly = true;
            ApplyHelpResources(resources, _textLength, "_textLength");
            //
            // _lblStart
            //
            resources.ApplyResources(_lblStart, "_lblStart");
            _lblStart.Name = "_lblStart";
            ApplyHelpResources(resources, _lblStart, "_lblStart");
            //
            // _lblEnd
            //
            resources.ApplyResources(_lblEnd, "_lblEnd");
            _lblEnd.Name = "_lblEnd";
            ApplyHelpResources(resources, _lblEnd, "_lblEnd");
            //
            // _lblLength
            //
            resources.ApplyResources(_lblLength, "_lblLength");
            _lblLength.Name = "_lblLength";
            ApplyHelpResources(resources, _lblLength, "_lblLength");
            //
            // _textStart
            //
            resources.ApplyResources(_textStart, "_textStart");
            _textStart.BorderStyle = BorderStyle.None;
            _textStart.Name = "_textStart";
            _textStart.ReadOnly = true;
            ApplyHelpResources(resources, _textStart, "_textStart");
            //
            // _textEnd
            //
            resources.ApplyResources(_textEnd, "_textEnd");
            _textEnd.BorderStyle = BorderStyle.None;
            _textEnd.Name = "_textEnd";
            _textEnd.ReadOnly = true;
            ApplyHelpResources(resources, _textEnd, "_textEnd");
            //
            // _lblPitch
            //
            resources.ApplyResources(_lblPitch, "_lblPitch");
            _lblPitch.Name = "_lblPitch";
            ApplyHelpResources(resources, _lblPitch, "_lblPitch");
            //
            // _textPitch
            //
            resources.ApplyResources(_textPitch, "_textPitch");
            _textPitch.BorderStyle = BorderStyle.None;
            _textPitch.Name = "_textPitch";
            _textPitch.ReadOnly = true;
            ApplyHelpResources(resources, _textPitch, "_textPitch");
            //
            // _lblHeight
            //
            resources.ApplyResources(_lblHeight, "_lblHeight");
            _lblHeight.Name = "_lblHeight";
            ApplyHelpResources(resources, _lblHeight, "_lblHeight");
            //
            // _textHeight
            //
            resources.ApplyResources(_textHeight, "_textHeight");
            _textHeight.BorderStyle = BorderStyle.None;
            _textHeight.Name = "_textHeight";
            _textHeight.ReadOnly = true;
            ApplyHelpResources(resources, _textHeight, "_textHeight");
            //
            // _lblArea
            //
            resources.ApplyResources(_lblArea, "_lblArea");
            _lblArea.Name = "_lblArea";
            ApplyHelpResources(resources, _lblArea, "_lblArea");
            //
            // _grpLine
            //
            resources.ApplyResources(_grpLine, "_grpLine");
            _grpLine.Controls.Add(tableLayoutPanel1);
            _grpLine.Name = "_grpLine";
            _grpLine.TabStop = false;
            ApplyHelpResources(resources, _grpLine, "_grpLine");
            //
            // tableLayoutPanel1
            //
            resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
            tableLayoutPanel1.Controls.Add(_udLineWidth, 1, 0);
            tableLayoutPanel1.Controls.Add(_lblLineWidth, 0, 0);
            tableLayoutPanel1.Controls.Add(_lblLineColor, 0, 1);
            tableLayoutPanel1.Controls.Add(_pnlLineColor, 1, 1);
            tableLayoutPanel1.Controls.Add(_lblAlwaysOnTop, 0, 2);
            tableLayoutPanel1.Controls.Add(_cbAlwaysOnTop, 1, 2);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            ApplyHelpResources(resources, tableLayoutPanel1, "tableLayoutPanel1");
            //
            // _udLineWidth
            //
            resources.ApplyResources(_udLineWidth, "_udLineWidth");
            _udLineWidth.DecimalPlaces = 2;
            _udLineWidth.Increment = new decimal(new int[] { 1, 0, 0, 131072 });
            _udLineWidth.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
            _udLineWidth.Minimum = new decimal(new int[] { 1, 0, 0, 131072 });
            _udLineWidth.Name = "_udLineWidth";
            _udLineWidth.ReadOnly = true;
            ApplyHelpResources(resources, _udLineWidth, "_udLineWidth");
            _udLineWidth.Value = new decimal(new int[] { 1, 0, 0, 65536 });
            _udLineWidth.ValueChanged += OnLineWidthValueChanged;
            //
            // _lblLineWidth
            //
            resources.ApplyResources(_lblLineWidth, "_lblLineWidth");
            _lblLineWidth.Name = "_lblLineWidth";
            ApplyHelpResources(resources, _lblLineWidth, "_lblLineWidth");
            //
            // _lblLineColor
            //
            resources.ApplyResources(_lblLineColor, "_lblLineColor");
            _lblLineColor.Name = "_lblLineColor";
            ApplyHelpResources(resources, _lblLineColor, "_lblLineColor");
            //
            // _pnlLineColor
            //
            resources.ApplyResources(_pnlLineColor, "_pnlLineColor");
            _pnlLineColor.BackColor = Color.FromArgb(255, 128, 0);
            _pnlLineColor.BorderStyle = BorderStyle.FixedSingle;
            _pnlLineColor.Cursor = Cursors.Hand;
            _pnlLineColor.Name = "_pnlLineColor";
            ApplyHelpResources(resources, _pnlLineColor, "_pnlLineColor");
            _pnlLineColor.Click += OnLineColorPanelClick;
            //
            // _lblAlwaysOnTop
            //
            resources.ApplyResources(_lblAlwaysOnTop, "_lblAlwaysOnTop");
            _lblAlwaysOnTop.Name = "_lblAlwaysOnTop";
            ApplyHelpResources(resources, _lblAlwaysOnTop, "_lblAlwaysOnTop");
            //
            // _cbAlwaysOnTop
            //
            resources.ApplyResources(_cbAlwaysOnTop, "_cbAlwaysOnTop");
            _cbAlwaysOnTop.Name = "_cbAlwaysOnTop";
            ApplyHelpResources(resources, _cbAlwaysOnTop, "_cbAlwaysOnTop");
            _cbAlwaysOnTop.UseVisualStyleBackColor = true;
            _cbAlwaysOnTop.CheckedChanged += OnAlwaysOnTopCheckedChanged;
            //
            // MeasuringForm
            //
            resources.ApplyResources(this, "$this");
            Controls.Add(_pnlContent);
            Description = "Mess- und Markierwerkzeug";
            Name = "MeasuringForm";
            ApplyHelpResources(resources, this, "$this");
            Controls.SetChildIndex(_pnlContent, 0);
            _pnlContent.ResumeLayout(false);
            _tscMeasuring.ContentPanel.ResumeLayout(false);
            _tscMeasuring.TopToolStripPanel.ResumeLayout(false);
            _tscMeasuring.TopToolStripPanel.PerformLayout();
            _tscMeasuring.ResumeLayout(false);
            _tscMeasuring.PerformLayout();
            ((ISupportInitialize)_gvMeasurements).EndInit();
            _tsMeasurements.ResumeLayout(false);
            _tsMeasurements.PerformLayout();
            _cmSelection.ResumeLayout(false);
            _grpMeasurement.ResumeLayout(false);
            _tloLine.ResumeLayout(false);
            _tloLine.PerformLayout();
            _grpLine.ResumeLayout(false);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ((ISupportInitialize)_udLineWidth).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
