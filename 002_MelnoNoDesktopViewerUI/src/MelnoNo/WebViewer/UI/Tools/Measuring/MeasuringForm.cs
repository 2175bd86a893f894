/*
 * Shows the measurements held by a measuring service in a grid, lets the user draw new ones by
 * clicking in the 3D view, edit their color, width, visibility and name, move the camera to them,
 * and export the selected ones as shapefile, DXF, SKP or WKT. When a model loads, OnModelLoaded
 * activates the measuring and flight services and replays the measurements stored in the tool
 * settings. InitializeUi then subscribes to the service events and adds a row per existing
 * measurement. Mouse input reaches the service through the IToolMouseListener methods, and service
 * events update the grid, the value boxes and the notification bar. Each grid row's Tag holds its
 * Measurement object, which every handler reads back. The Settings getter writes the measurements
 * back into the settings as hex-encoded WKB multipoints.
 */
#region Using directives
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.DesktopViewer.UI.Tools;
using MelnoNo.DesktopViewer.UI.Tools.Measuring;
using MelnoNo.WebViewer.Properties;
using CityViewer.XML.Constants;
using CityViewer.XML.Tools;
using log4net;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.Triangulate;
using netDxf;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;
using Shared.Classes;
using Location = Shared.Classes.Location;
using Shared.Interfaces;
using Shared.UI.Controls.ColorChooser;
using Shared.UI.Forms;
using SlimMath;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Geometry;
using Form = System.Windows.Forms.Form;
using Vector = SlimMath.Vector3;
#endregion

namespace MelnoNo.WebViewer.UI.Tools.Measuring
{
    /// <summary>
    /// ComVisible(false) keeps this form out of the COM type library even if the assembly itself is
    /// COM-visible.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class MeasuringForm : TemplateToolWindow, IToolMouseListener
    {
        /// <summary>
        /// Status strip label built in Initialize and inserted by the constructor; InitializeUi and
        /// ResetUi switch its image between the lock and unlock icons depending on whether the
        /// measuring service is available.
        /// </summary>
        private ToolStripLabel _tslMeasuring;
        private ICityViewerControl _ctrlViewerInterface;
        /// <summary>
        /// The measurement currently drawn highlighted. OnSelectedMeasurementChanged clears its
        /// highlight before switching to the new selection, and OnModelClosed drops it.
        /// </summary>
        private MelnoNo.BasicRuntime.Services.MeasuringService.Measurement _selectedMeasurement;
        /// <summary>
        /// Persisted tool state: line color as a string, line width, catch flags, always-on-top
        /// flag and the stored measurements. It is replaced wholesale through the Settings setter.
        /// </summary>
        private MeasuringToolSettings _settings;
        /// <summary>
        /// Optional. When it is null, JumpToMeasurement moves the camera directly instead of
        /// navigating through this service.
        /// </summary>
        private MelnoNo.BasicRuntime.Services.FlightService _svcFlight;
        /// <summary>
        /// Null when the model offers no measuring service or after the model was closed, so most
        /// handlers test it before use.
        /// </summary>
        internal MelnoNo.BasicRuntime.Services.MeasuringService _svcMeasuring;
        /// <summary>
        /// Container for designer components such as the context menu; Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;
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
        private Shared.UI.Controls.TreeGridView.TreeGridView _gvMeasurements;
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
        /// Besides the line width, its value also serves as the rounding precision in
        /// DisplayValues.
        /// </summary>
        private NumericUpDown _udLineWidth;
        private Label _lblLineWidth;
        private Label _lblLineColor;
        private Panel _pnlLineColor;
        private Label _lblAlwaysOnTop;
        private CheckBox _cbAlwaysOnTop;
        /// <summary>
        /// Both catch buttons are passed straight to AddSegment and UpdateMeasure on every click
        /// and mouse move.
        /// </summary>
        private ToolStripButton _tsbCatchPoint;
        private ToolStripButton _tsbCatchEdge;
        /// <summary>
        /// Created in the constructor with the form's icon; the viewer shows it while a measurement
        /// is being drawn and hides it when one finishes or is canceled.
        /// </summary>
        private readonly MelnoNo.DesktopViewer.UI.Tools.Measuring.MeasurementNotificationBar _notificationBar;

        #region Class methods

        #region Initialization

        /// <summary>
        /// Called once from the constructor, before the notification bar exists. If a model is
        /// already loaded at that point, its load event has already passed, so OnModelLoaded is
        /// called directly to activate the services and replay stored measurements.
        /// </summary>
        private void Initialize(ICityViewerControl ctrlViewer)
        {
            // Must run first, because the following lines use the grid and the resources it
            // creates.
            InitializeComponent();
            _ctrlViewerInterface = ctrlViewer;

            // The settings object is keyed by the full type name, which gives this tool its own
            // persisted settings.
            _settings = new MeasuringToolSettings(GetType().FullName);
            _tslMeasuring = new ToolStripLabel(MelnoNo.WebViewer.Properties.Resources.strLabelMeasuring, Resources.imgLock16);

            _gvMeasurements.DefaultCellStyle.SelectionForeColor = Color.Black;
            // Selected rows get black text on the active bounding-box color at half luminance, so
            // the selection stays readable.
            _gvMeasurements.DefaultCellStyle.SelectionBackColor = Shared.Classes.Tools.ColorMultiplyLuminance(ViewerConstants.BoundingBoxActiveColor, 0.5f);

            // Runtime may be null while no viewer runtime exists yet; in that case nothing is
            // replayed here.
            if (_ctrlViewerInterface.Runtime != null && _ctrlViewerInterface.Runtime.IsModelLoaded)
            {
                OnModelLoaded(this, new EventArgs<MelnoNo.BasicRuntime.CCF.CityModel>(_ctrlViewerInterface.Runtime.Model));
            }
        }

        #endregion

        #region User interface methods

        /// <summary>
        /// Undoes the lock that OnStartNewMeasurement sets: the add button and the grid become
        /// usable again and the form stops receiving render control mouse events.
        /// </summary>
        private void ResetUiState()
        {
            _tsbtnAdd.Enabled = true;
            _gvMeasurements.Enabled = true;
            _ctrlViewerInterface.UnregisterToolListener(this);
        }

        #endregion

        #region Event handling methods

        #region Service event handling methods

        /// <summary>
        /// Subscribes or unsubscribes the five service events as one set. C# events keep duplicate
        /// subscriptions, so two calls with true and no call with false in between would make every
        /// handler run twice. InitializeUi subscribes and OnModelClosed unsubscribes.
        /// </summary>
        private void RegisterServiceListeners(bool bRegister)
        {
            if (_svcMeasuring != null)
            {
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
        }

        #endregion

        #region User interface event handling methods

        /// <summary>
        /// Disposes the measurement behind every row and then empties the grid. Each Tag is cleared
        /// before Dispose, so if disposing raises MeasurementDeleted, OnMeasurementDeleted finds no
        /// matching row and does not change the collection that this foreach is walking.
        /// </summary>
        private void ClearMeasurements()
        {
            try
            {
                foreach (DataGridViewRow row in _gvMeasurements.Rows)
                {
                    var m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)row.Tag;
                    if (m != null)
                    {
                        row.Tag = null;
                        m.Dispose();
                    }
                }
                _gvMeasurements.Rows.Clear();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// The color dialog starts from the saved line color, or from the selected measurement's
        /// color if a row is selected. While the dialog is open, DlgOnColorChanged previews each
        /// change live. After it closes, the panel, the settings and the measurement take the final
        /// color.
        /// </summary>
        private void OnLineColorPanelClick(object sender, EventArgs e)
        {
            try
            {
                var currentColor = Converter.StringToColor(_settings.LineColor);
                MelnoNo.BasicRuntime.Services.MeasuringService.Measurement m = null;
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)_gvMeasurements.SelectedRows[0].Tag;
                    currentColor = m.Color;
                }

                var dlg = new Shared.UI.Controls.ColorChooser.ColorChooser(true, GetColorPalette());
                dlg.Color = currentColor;
                dlg.ColorChanged += DlgOnColorChanged;
                dlg.ShowDialog(this);
                // The panel is rebuilt from R, G and B only, so it is always shown opaque even if
                // the chosen color has alpha.
                _pnlLineColor.BackColor = Color.FromArgb(dlg.Color.R, dlg.Color.G, dlg.Color.B);
                _settings.LineColor = Converter.ColorToString(dlg.Color);

                // With no selection, only the default color for the next measurement changes,
                // because OnStartNewMeasurement reads it from _settings.LineColor.
                if (m != null)
                {
                    m.Color = dlg.Color;
                    _ctrlViewerInterface.Runtime.Render();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Live preview: each color change in the open dialog is applied at once to the selected
        /// measurement and redrawn.
        /// </summary>
        private void DlgOnColorChanged(object sender, EventArgs eventArgs)
        {
            var dlg = (Shared.UI.Controls.ColorChooser.ColorChooser)sender;
            if (_gvMeasurements.SelectedRows.Count > 0)
            {
                var m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)_gvMeasurements.SelectedRows[0].Tag;
                m.Color = dlg.Color;
                _ctrlViewerInterface.Runtime.Render();
            }
        }

        /// <summary>
        /// With a selected row, the new width is applied to that measurement and saved. The values
        /// are then shown again, because DisplayValues uses this same value as its rounding
        /// precision. Without a selection, the width only takes effect when the next measurement
        /// starts.
        /// </summary>
        private void OnLineWidthValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (_svcMeasuring != null && _gvMeasurements.SelectedRows.Count > 0)
                {
                    var m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)_gvMeasurements.SelectedRows[0].Tag;
                    m.Width = Convert.ToSingle(_udLineWidth.Value);
                    _settings.LineWidth = Convert.ToSingle(_udLineWidth.Value);
                    DisplayValues(m);
                    _ctrlViewerInterface.Runtime.Render();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Only the selected measurement is changed; a new measurement reads the check box when it
        /// starts.
        /// </summary>
        private void OnAlwaysOnTopCheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (_svcMeasuring != null && _gvMeasurements.SelectedRows.Count > 0)
                {
                    var m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)_gvMeasurements.SelectedRows[0].Tag;
                    m.AlwaysOnTop = _cbAlwaysOnTop.Checked;
                    _ctrlViewerInterface.Runtime.Render();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Fits the camera to the axis-aligned bounding box of all nodes of the measurement.
        /// Nothing happens for a null measurement or one without nodes.
        /// </summary>
        private void JumpToMeasurement(MelnoNo.BasicRuntime.Services.MeasuringService.Measurement m)
        {
            try
            {
                if (m == null || m.Nodes == null || m.Nodes.Count == 0)
                    return;

                BoundingBox3D bbox = BoundingBox3D.Empty;
                foreach (var c in m.Nodes)
                {
                    bbox.Union(c);
                }

                // The flight service moves the camera to the box itself. Without it, the camera
                // asks for a position and view direction that frame the box, applies them, and
                // triggers a render.
                if (_svcFlight != null)
                {
                    _svcFlight.NavigateTo(bbox);
                }
                else
                {
                    Vector viewDir;
                    Location loc;
                    _ctrlViewerInterface.Runtime.Camera.GetFocusBoxValues(bbox, out loc, out viewDir);
                    _ctrlViewerInterface.Runtime.Camera.Direction = viewDir;
                    _ctrlViewerInterface.Runtime.Camera.Position = loc;
                    _ctrlViewerInterface.Runtime.Render();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Maps the clicked add menu item to a measuring mode; any other sender throws
        /// NotImplementedException, which the catch below turns into an error dialog. The add
        /// button and the grid stay locked until ResetUiState runs after the measurement finishes
        /// or is canceled.
        /// </summary>
        private void OnStartNewMeasurement(object sender, EventArgs e)
        {
            try
            {
                _ctrlViewer.CheckCollisionHint(this);
                MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode mode;
                if (sender == _itemReferencePoints)
                {
                    mode = MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.ReferencePoints;
                }
                else if (sender == _itemLineOfSight)
                {
                    mode = MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.LineOfSight;
                }
                else if (sender == _itemDistance)
                {
                    mode = MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Distance;
                }
                else if (sender == _itemHeight)
                {
                    mode = MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Height;
                }
                else if (sender == _itemPath)
                {
                    mode = MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Path;
                }
                else if (sender == _itemArea)
                {
                    mode = MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Area;
                }
                else if (sender == _itemTrianglePatch)
                {
                    mode = MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Triangle;
                }
                else if (sender == _itemWall)
                {
                    mode = MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Wall;
                }
                else
                {
                    throw new NotImplementedException(sender.ToString());
                }

                // Empties the value boxes, since no measurement is shown while a new one is drawn.
                DisplayValues(null);

                _tsbtnAdd.Enabled = false;
                _gvMeasurements.Enabled = false;

                // From here on, mouse events on the render control go to the OnRenderControl
                // methods, with a cross cursor.
                _ctrlViewerInterface.RegisterToolListener(this, Cursors.Cross);

                // The new measurement takes the current width control value, the saved color
                // string and the always-on-top check box. Focus then moves to the render control
                // so clicks go to the 3D view at once.
                _svcMeasuring.Begin(mode, Convert.ToSingle(_udLineWidth.Value), Converter.StringToColor(_settings.LineColor), _cbAlwaysOnTop.Checked);
                _ctrlViewer.RenderControl.Focus();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Forwards to the notification helper, which shows the measuring notification bar.
        /// </summary>
        private void OnMeasurementStarted(object sender, EventArgs<MelnoNo.BasicRuntime.Services.MeasuringService.Measurement> args)
        {
            OnMeasurementStartedTool(sender, args);
        }

        /// <summary>
        /// Removes a deleted measurement from the grid
        /// </summary>
        private void OnMeasurementDeleted(object sender, EventArgs<MelnoNo.BasicRuntime.Services.MeasuringService.Measurement> args)
        {
            // Compares the Tag by reference with the deleted measurement and removes only the
            // first matching row; breaking out right after Remove also keeps the foreach from
            // going on over a changed collection.
            foreach (DataGridViewRow row in _gvMeasurements.Rows)
            {
                if ((MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)row.Tag == args.Value)
                {
                    _gvMeasurements.Rows.Remove(row);
                    break;
                }
            }
        }

        /// <summary>
        /// Rounds a float to n fractional digits and converts it the string using the invariant culture.
        /// </summary>
        /// <param name="f"></param>
        /// <param name="decimals"></param>
        /// <param name="precision"></param>
        private static string RoundString(float f, int decimals, decimal precision, bool bWithPrecisionAppendix)
        {
            // NaN is shown as plain "0" with no precision suffix.
            if (Single.IsNaN(f))
                return "0";

            // Half the precision is shown as the ± tolerance. Example: precision 0.1 gives 0.05,
            // which is below 1, so the suffix is " (+- 5cm)"; precision 2 gives 1 and the suffix "
            // (+- 1m)".
            precision /= 2m;

            string zusatz = null;
            // Zero values get no suffix, so an empty measurement shows just "0".
            if (bWithPrecisionAppendix)
            {
                if (bWithPrecisionAppendix && f != 0f)
                {
                    if (precision < 1m)
                    {
                        // G29 drops trailing zeros from the decimal, so 0.05 × 100 = 5.00 prints
                        // as "5".
                        zusatz = "\t (+- " + ((precision * 100m).ToString("G29")) + "cm)";
                    }
                    else
                    {
                        zusatz = "\t (+- " + (precision).ToString("G29") + "m)";
                    }
                }
            }

            // The float is widened to double and rounded to even on ties, then printed with the
            // invariant culture so the decimal separator is always a point. Example: 12.3456 with
            // 2 decimals and precision 0.1 gives "12.35\t (+- 5cm)".
            return Math.Round(f, decimals).ToString(CultureInfo.InvariantCulture) + zusatz;
        }

        /// <summary>
        /// Rounds a decimal to n fractional digits and converts it the string using the invariant culture.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="decimals"></param>
        /// <param name="precision"></param>
        private static string RoundString(decimal d, int decimals, decimal precision, bool bWithPrecisionAppendix)
        {
            // Same tolerance rule as the float version; decimals have no NaN, so there is no
            // special case here.
            precision /= 2m;

            string zusatz = null;
            if (bWithPrecisionAppendix)
            {
                if (bWithPrecisionAppendix && d != 0)
                {
                    if (precision < 1m)
                    {
                        zusatz = "\t (+- " + ((precision * 100m).ToString("G29")) + "cm)";
                    }
                    else
                    {
                        zusatz = "\t (+- " + (precision).ToString("G29") + "m)";
                    }
                }
            }

            // Math.Round on decimal also rounds half to even: 2.345 with 2 decimals gives 2.34.
            return Math.Round(d, decimals).ToString(CultureInfo.InvariantCulture) + zusatz;
        }

        /// <summary>
        /// Rounds a decimal to the given GPS precision.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="precision"></param>
        /// <returns></returns>
        private static decimal Round(decimal d, decimal precision)
        {
            // Rounds d to the nearest multiple of half the precision, using integer arithmetic on
            // scaled values. Any overflow in the conversions below lands in the catch, which
            // returns d unchanged.
            try
            {
                decimal d2 = d;
                decimal p = precision / 2m;
                int exp = 1;

                // Scales the half precision and the value by 10 until the half precision is at
                // least 10, keeping the factor in exp. Example: d = 123.456 and precision 0.1 give
                // p = 0.05; after three steps p = 50, d2 = 123456 and exp = 1000. A half precision
                // already at 10 or more leaves everything unscaled.
                while (p < 10)
                {
                    exp *= 10;
                    p *= 10;
                    d2 *= 10;
                }

                // Moves the thousands of the scaled value into dDiff so the remainder fits an int.
                // In the example, 123456 splits into dDiff = 123000 and d2 = 456. Values of 1000
                // or less keep dDiff at 0.
                ulong dDiff = d2 > 1000 ? (ulong)(d2 - d2 % 1000) : 0;
                d2 -= dDiff;

                int pInt = (int)p;
                int d2Int = (int)d2;

                // aLow is the next multiple of pInt above d2Int and aHigh the multiple at or below
                // it. In the example, pInt = 50 and d2Int = 456 give aLow = 500 and aHigh = 450.
                int aLow = d2Int + pInt - (d2Int + pInt) % pInt;
                int aHigh = d2Int - (d2Int - pInt) % pInt;

                int diffLow = aLow - d2Int;

                decimal dResult;
                // The closer multiple wins, and a tie goes to aLow. In the example, 456 − 450 = 6
                // is less than 500 − 456 = 44, so the result is (123000 + 450) / 1000 = 123.45.
                if (d2Int - aHigh < diffLow)
                {
                    dResult = ((decimal)dDiff + aHigh) / (decimal)exp;
                }
                else
                {
                    dResult = ((decimal)dDiff + aLow) / (decimal)exp;
                }


                return dResult;
            }
            catch (Exception)
            {
                return d;
            }
        }

        private void DisplayValues(MelnoNo.BasicRuntime.Services.MeasuringService.Measurement m)
        {
            try
            {
                // The line width control doubles as the precision for both coordinate rounding and
                // the ± suffix.
                decimal precision = _udLineWidth.Value;
                if (m != null)
                {
                    // Values are shown only once the measurement has both a start and an end; a
                    // measurement that has only a start leaves the boxes unchanged.
                    if (m.Start != null && m.End != null)
                    {
                        GeoVector3 start = new GeoVector3(Round(m.Start.Geo.X, precision), Round(m.Start.Geo.Y, precision), Round(m.Start.Geo.Z, precision));
                        GeoVector3 end = new GeoVector3(Round(m.End.Geo.X, precision), Round(m.End.Geo.Y, precision), Round(m.End.Geo.Z, precision));
                        // Decimal places follow the precision: 1 or more gives 1 place, 0.1 up to
                        // below 1 gives 2, and anything finer gives 3. Example: precision 0.5
                        // gives 2 places.
                        int dezi = 3;
                        if (precision >= 1)
                        {
                            dezi = 1;
                        }
                        else if (precision >= (1m / 10m))
                        {
                            dezi = 2;
                        }
                        _textLength.Text = RoundString(m.Length, dezi, precision, true);
                        _textArea.Text = RoundString(m.Area, dezi, precision, true);
                        _textStart.Text = start.ToString();
                        _textEnd.Text = end.ToString();
                        // Pitch always shows one decimal and never has a tolerance suffix.
                        _textPitch.Text = RoundString(m.Pitch, 1, precision, false);
                        _textHeight.Text = RoundString(m.Height, dezi, precision, true);
                    }
                }
                else
                {
                    // A null measurement clears all six value boxes.
                    _textLength.Text = _textHeight.Text = _textPitch.Text = _textStart.Text = _textEnd.Text = _textArea.Text = null;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Raised by the service while a measurement changes, so the boxes follow the cursor as the
        /// user draws.
        /// </summary>
        private void OnMeasurementUpdated(object sender, EventArgs<MelnoNo.BasicRuntime.Services.MeasuringService.Measurement> args)
        {
            DisplayValues(args.Value);
        }

        /// <summary>
        /// The notification bar is hidden first. Then the add button and grid are unlocked, the
        /// mouse listener is removed, and the view is redrawn.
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
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Raised by the service when a user measurement finishes, and also called by InitializeUi
        /// with this as sender for each measurement that already exists. The new row is filled,
        /// selected, and linked to its measurement through the Tag.
        /// </summary>
        private void OnMeasurementFinished(object sender, EventArgs<MelnoNo.BasicRuntime.Services.MeasuringService.Measurement> args)
        {
            OnMeasurementFinishedTool(sender, args);

            try
            {
                string modeString = null;
                // Uses the add menu item's text as the type label. A mode with no case breaks into
                // an attached debugger and shows "unknown".
                switch (args.Value.Mode)
                {
                    case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.ReferencePoints:
                        modeString = _itemReferencePoints.Text;
                        break;
                    case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Area:
                        modeString = _itemArea.Text;
                        break;
                    case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Path:
                        modeString = _itemPath.Text;
                        break;
                    case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.LineOfSight:
                        modeString = _itemLineOfSight.Text;
                        break;
                    case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Distance:
                        modeString = _itemDistance.Text;
                        break;
                    case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Height:
                        modeString = _itemHeight.Text;
                        break;
                    case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Wall:
                        modeString = _itemWall.Text;
                        break;
                    case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Triangle:
                        modeString = _itemTrianglePatch.Text;
                        break;
                    default:
                        if (System.Diagnostics.Debugger.IsAttached)
                            System.Diagnostics.Debugger.Break();
                        modeString = "unknown";
                        break;
                }

                // Removes the '&' mnemonic markers from the menu text, so "&Distance" becomes
                // "Distance".
                modeString = modeString.Replace("&", "");
                var m = args.Value;
                var newRow = new DataGridViewRow();
                // The Tag is set before the row is added, so handlers that fire as the row is
                // added or filled can already reach its measurement.
                newRow.Tag = args.Value;
                var index = _gvMeasurements.Rows.Add(newRow);
                // The column order is visibility, type, name. CollectShapeMetadata, the exports
                // and OnMeasurementGridCellValueChanged rely on the type at index 1 and the name
                // at index 2.
                _gvMeasurements.Rows[index].SetValues(new object[] { m.Visible, modeString, m.Name });
                _gvMeasurements.ClearSelection();
                // Selecting the row raises SelectionChanged, so OnSelectedMeasurementChanged
                // highlights the new measurement and loads its color, width and flag into the
                // controls.
                _gvMeasurements.Rows[index].Selected = true;
                // Rows added by InitializeUi come from this form itself, so no drawing session is
                // running and the UI does not need to be unlocked.
                if (sender != this)
                {
                    DisplayValues(m);
                    ResetUiState();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// The measurement that was highlighted before loses its highlight, and its color becomes
        /// the saved default. The new selection then fills the value boxes and the line controls
        /// and becomes the highlighted measurement. Without a selection, the boxes are emptied. The
        /// view is redrawn in both cases.
        /// </summary>
        private void OnSelectedMeasurementChanged(object sender, EventArgs e)
        {
            try
            {
                if (_selectedMeasurement != null)
                {
                    _selectedMeasurement.Highlighted = false;
                    _pnlLineColor.BackColor = Color.FromArgb(_selectedMeasurement.Color.R, _selectedMeasurement.Color.G, _selectedMeasurement.Color.B);
                    _settings.LineColor = Converter.ColorToString(_selectedMeasurement.Color);
                    _selectedMeasurement = null;
                }

                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    var m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)_gvMeasurements.SelectedRows[0].Tag;
                    DisplayValues(m);
                    _pnlLineColor.BackColor = Color.FromArgb(m.Color.R, m.Color.G, m.Color.B);
                    _settings.LineColor = Converter.ColorToString(m.Color);
                    _udLineWidth.SetValueSafe(Convert.ToDecimal(m.Width));
                    _settings.LineWidth = Convert.ToSingle(_udLineWidth.Value);
                    // Setting the check box may raise CheckedChanged; its handler then writes the
                    // same value back to this measurement, which is the selected row.
                    _cbAlwaysOnTop.Checked = m.AlwaysOnTop;

                    // Kept so the next selection change can clear this highlight and save this
                    // color.
                    _selectedMeasurement = m;
                    _selectedMeasurement.Highlighted = true;
                }
                else
                {
                    _textEnd.Text = _textStart.Text = _textLength.Text = _textPitch.Text = _textHeight.Text = _textArea.Text ="";
                }

                _ctrlViewerInterface.Runtime.Render();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Check box cells normally commit only when the cell loses focus. Committing here, when
        /// the cell becomes dirty, makes visibility switch on the click itself. Other columns are
        /// ignored.
        /// </summary>
        private void OnCurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            try
            {
                if (((DataGridView)sender).CurrentCell.OwningColumn is DataGridViewCheckBoxColumn)
                {
                    // The measurement is read from the row before the commit, and the committed
                    // cell value is then copied to its Visible flag.
                    MelnoNo.BasicRuntime.Services.MeasuringService.Measurement m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)((DataGridView)sender).CurrentCell.OwningRow.Tag;

                    ((DataGridView)sender).CommitEdit(DataGridViewDataErrorContexts.Commit);
                    m.Visible = Convert.ToBoolean(((DataGridView)sender).CurrentCell.Value);
                    _ctrlViewerInterface.Runtime.Render();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// A right click on a data row, not the header, opens the context menu at the cursor with
        /// that row's measurement stored in the menu's Tag. Only the jump item reads this Tag;
        /// remove, WKT and all exports act on the grid's selected rows.
        /// </summary>
        private void OnMeasurementGridCellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right && e.RowIndex >= 0)
                {
                    var row = _gvMeasurements.Rows[e.RowIndex];
                    _cmSelection.Tag = row.Tag;
                    _cmSelection.Show(Cursor.Position);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// The Delete key does the same as the Remove context menu item.
        /// </summary>
        private void OnMeasurementsGridKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                OnRemoveItemClick(this, e);
            }
        }
        #endregion

        #region Render control event handling methods

        /// <summary>
        /// Holding Shift passes the click on to the viewer unchanged; every other click is
        /// consumed. Ctrl+left click ends the active measurement: line of sight, distance and
        /// height are canceled, and the other modes are stopped. With no active measurement, the
        /// same click only releases the UI lock. A plain left click adds a point at the clicked
        /// pixel.
        /// </summary>
        public void OnRenderControlMouseDown(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
            if ((ModifierKeys & Keys.Shift) != 0)
            {
                return;
            }

            bCancelEvent = true;

            try
            {
                if (_svcMeasuring != null)
                {
                    if (args.Button == MouseButtons.Left)
                    {
                        // The test is for Control alone. Ctrl together with Alt falls through to
                        // the branch that adds a segment, and Shift never gets this far.
                        if (ModifierKeys == Keys.Control)
                        {
                            if (_svcMeasuring.Active)
                            {
                                var mode = _svcMeasuring.CurrentMeasurement.Mode;
                                if (mode == MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.LineOfSight ||
                                    mode == MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Distance ||
                                    mode == MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Height)
                                {
                                    _svcMeasuring.Cancel();
                                }
                                else
                                {
                                    _svcMeasuring.Stop();       
                                }
                                
                            }
                            else
                            {
                                _tsbtnAdd.Enabled = true;
                                _gvMeasurements.Enabled = true;
                                _ctrlViewerInterface.UnregisterToolListener(this);
                            }
                        }
                        else
                        {
                            if (_svcMeasuring.Active)
                            {
                                _svcMeasuring.AddSegment(args.X, args.Y, _tsbCatchPoint.Checked, _tsbCatchEdge.Checked);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Unless Shift is held, each move updates the active measurement to the cursor pixel with
        /// the current catch settings and redraws, so the open segment follows the mouse.
        /// </summary>
        public void OnRenderControlMouseMove(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
            if ((ModifierKeys & Keys.Shift) != 0)
            {
                return;
            }
            bCancelEvent = true;

            try
            {
                if (_svcMeasuring != null)
                {
                    if (_svcMeasuring.Active)
                    {
                        _svcMeasuring.UpdateMeasure(args.X, args.Y, _tsbCatchPoint.Checked, _tsbCatchEdge.Checked);
                        _ctrlViewerInterface.Runtime.Render();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }

        }

        /// <summary>
        /// Consumes the button release unless Shift is held, to match the mouse-down handling.
        /// </summary>
        public void OnRenderControlMouseUp(MouseEventArgs args, Boolean bMouseMovedAfterDown, out bool bCancelEvent)
        {
            bCancelEvent = false;
            if ((ModifierKeys & Keys.Shift) != 0)
            {
                return;
            }
            bCancelEvent = true;
        }

        /// <summary>
        /// Intermittent moves, wheel and double clicks are always passed on, so the view can still
        /// be zoomed while measuring.
        /// </summary>
        public void OnRenderControlMouseMoveIntermittent(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        public void OnRenderControlMouseWheel(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        public void OnRenderControlMouseDoubleClick(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        /// <summary>
        /// When the viewer removes this listener, any running measurement is stopped.
        /// </summary>
        public void OnMouseListenerUnregistered()
        {
            try
            {
                if (_svcMeasuring != null)
                {
                    _svcMeasuring.Stop();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        #endregion

        #region Context menu event handling methods
        
        /// <summary>
        /// Only disposes the selected measurement. Removing its grid row is left to
        /// OnMeasurementDeleted, which runs if the service raises MeasurementDeleted for it.
        /// </summary>
        private void OnRemoveItemClick(object sender, EventArgs e)
        {
            try
            {
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    var m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)_gvMeasurements.SelectedRows[0].Tag;
                    m.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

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
        /// Double-clicking a header cell gives a row index of −1 and is ignored; any data row moves
        /// the camera to its measurement.
        /// </summary>
        private void OnMeasurementGridCellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (e.RowIndex < 0)
                    return;

                var m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)_gvMeasurements.Rows[e.RowIndex].Tag;
                JumpToMeasurement(m);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        private void OnMeasurementGridCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // Column 2 is the name column; a cleared cell becomes an empty name. This also
                // runs when OnMeasurementFinished fills a new row, and then writes the
                // measurement's own name back to it.
                if (e.ColumnIndex == 2 && e.RowIndex >= 0 && e.RowIndex < _gvMeasurements.Rows.Count)
                {
                    var row = _gvMeasurements.Rows[e.RowIndex];
                    ((MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)row.Tag).Name = row.Cells[e.ColumnIndex].Value != null ? row.Cells[e.ColumnIndex].Value.ToString() : "";
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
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
        /// Shows the node list of the first selected measurement as WKT in a modal dialog, with the
        /// mode passed along.
        /// </summary>
        private void OnWktItemClick(object sender, EventArgs e)
        {
            try
            {
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    var m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)_gvMeasurements.SelectedRows[0].Tag;
                    var f = new MelnoNo.DesktopViewer.UI.Tools.Measuring.WktDisplayForm(m.Nodes, m.Mode);
                    f.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Uses the measurement that OnMeasurementGridCellMouseDown stored in the menu Tag, not the
        /// current selection.
        /// </summary>
        private void OnJumpToMarkerItemClick(object sender, EventArgs e)
        {
            try
            {
                var m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)_cmSelection.Tag;
                JumpToMeasurement(m);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Shared by the shapefile, DXF and SKP submenus; sender tells which submenu is opening.
        /// The modes of the selected rows are sorted into point, line, polygon and triangle groups,
        /// and each export item is enabled by group. With no selection, the items keep their
        /// previous state.
        /// </summary>
        private void OnExportMenuOpening(object sender, EventArgs e)
        {
            try
            {
                if (_gvMeasurements.SelectedRows.Count == 0)
                    return;

                bool bHasPointML = false;
                bool bHasLineML = false;
                bool bHasPolyML = false;
                bool bHasTriangles = false;

                foreach (DataGridViewRow row in _gvMeasurements.SelectedRows)
                {
                    MelnoNo.BasicRuntime.Services.MeasuringService.Measurement m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)row.Tag;
                    // Line of sight has no case and adds to no group, so a selection made only of
                    // such measurements disables every export item.
                    switch (m.Mode)
                    {
                        case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.ReferencePoints:
                        case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Triangle:
                            bHasPointML = true;
                            bHasTriangles = true;
                            break;

                        case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Distance:
                        case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Height:
                        case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Path:
                            bHasLineML = true;
                            break;

                        case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Wall:
                            bHasPolyML = true;
                            break;

                        case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Area:
                            bHasPolyML = true;
                            bHasTriangles = true;
                            break;
                    }
                }

                if (sender == _itemShapeExport)
                {
                    // Example: one selected Area measurement sets the polygon and triangle groups,
                    // so points, polylines, polygons and triangles are all enabled; one Distance
                    // measurement enables points and polylines but not polygons or triangles.
                    _item2DPointsShape.Enabled = _item3DPointsShape.Enabled = bHasPointML || bHasLineML || bHasPolyML;
                    _item2DPolyLineShape.Enabled = _item3DPolyLineShape.Enabled = bHasLineML || bHasPolyML;
                    _item2DPolygonShape.Enabled = _item3DPolygonShape.Enabled = bHasPolyML;
                    _item3DTrianglesShape.Enabled = bHasTriangles;
                }
                else if (sender == _itemDxfExport)
                {
                    _item2DPointsDxf.Enabled = _item3DPointsDxf.Enabled = bHasPointML || bHasLineML || bHasPolyML;
                    _item2DPolyLineDxf.Enabled = _item3DPolyLineDxf.Enabled = _item3DPolyLineDxfPlanar.Enabled = bHasLineML || bHasPolyML;
                    _item3DTrianglesDxf.Enabled = bHasTriangles;
                }
                else if (sender == _itemSkpExport)
                {
                    _item3DPolyLineSkp.Enabled = _item3DPolyLineSkpPlanar.Enabled = bHasLineML || bHasPolyML;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Builds one polygon per selected row from the measurement's nodes and writes them with
        /// type, name and height range attributes. The grid has MultiSelect turned off, so the
        /// loops over SelectedRows in this form see at most one row.
        /// </summary>
        private void ExportAsPolygonShape(Boolean bUseZ)
        {
            try
            {
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    SaveFileDialog frm = new SaveFileDialog();
                    frm.Filter = MelnoNo.WebViewer.Properties.Resources.strShapeFileFilter;
                    frm.DefaultExt = ".shp";
                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        IList<IPolygon> geometries = new List<IPolygon>();
                        List<Pair<double>> minMaxHeights = new List<Pair<double>>();
                        foreach (DataGridViewRow row in _gvMeasurements.SelectedRows)
                        {
                            List<Location> poly = new List<Location>(((MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)row.Tag).Nodes);
                            List<Coordinate> coords = new List<Coordinate>();
                            // The height range is recorded for both variants and passed to
                            // CollectShapeMetadata as the Min_Z and Max_Z attributes.
                            Double minHeight = Double.MaxValue;
                            Double maxHeight = Double.MinValue;

                            foreach (Location loc in poly)
                            {
                                minHeight = Math.Min(minHeight, (double)loc.Geo.Z);
                                maxHeight = Math.Max(maxHeight, (double)loc.Geo.Z);
                            }

                            if (bUseZ)
                            {
                                foreach (Location loc in poly)
                                {
                                    coords.Add(new CoordinateZ(Convert.ToDouble(loc.Geo.X), Convert.ToDouble(loc.Geo.Y), Convert.ToDouble(loc.Geo.Z)));
                                }
                            }
                            else
                            {
                                // The 2D variant gives every vertex the height midway between the
                                // lowest and the highest node: heights 10 and 14 give 12.
                                double height = minHeight + ((maxHeight - minHeight) / 2);
                                foreach (Location loc in poly)
                                {
                                    coords.Add(new CoordinateZ(Convert.ToDouble(loc.Geo.X), Convert.ToDouble(loc.Geo.Y), height));
                                }
                            }

                            // NetTopologySuite rejects a ring that is not closed or has fewer than
                            // four coordinates; such an exception ends up in the catch below and
                            // shows the error dialog.
                            ILinearRing ring = NetTopologySuite.Geometries.GeometryFactory.Default.CreateLinearRing(coords.ToArray());
                            IPolygon polygon = NetTopologySuite.Geometries.GeometryFactory.Default.CreatePolygon(ring, null);
                            geometries.Add(polygon);
                            minMaxHeights.Add(new Pair<double>(minHeight, maxHeight));
                        }

                        // The writer is passed true in both variants, so the 2D export differs
                        // from the 3D one only in the flattened heights.
                        MelnoNo.BasicRuntime.Overlays.ShapeFile.WritePolygonShape(frm.FileName, geometries, true, CollectShapeMetadata(minMaxHeights));
                        TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strSuccess, MelnoNo.WebViewer.Properties.Resources.strSelectedRecordsSaved, SystemIcons.Information, MessageBoxButtons.OK, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Writes one point per node of each selected measurement. Every point of a row shares the
        /// same attribute list, which holds that row's name cell under its column header.
        /// </summary>
        private void ExportAsPointShape(Boolean bUseZ)
        {
            try
            {
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    SaveFileDialog frm = new SaveFileDialog();
                    frm.Filter = MelnoNo.WebViewer.Properties.Resources.strShapeFileFilter;
                    frm.DefaultExt = ".shp";
                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        List<IPoint> points = new List<IPoint>();
                        List<IList<Triple<Type, String, Object>>> metadata = new List<IList<Triple<Type, string, object>>>();

                        String[] columnNames = new String[_gvMeasurements.Columns.Count];
                        Int32 i = 0;
                        foreach (DataGridViewColumn col in _gvMeasurements.Columns)
                        {
                            // Headers are cut to 10 characters, the field name limit of the dBase
                            // table that belongs to a shapefile; "Measurement" becomes
                            // "Measuremen".
                            columnNames[i++] = col.HeaderText.Substring(0, Math.Min(col.HeaderText.Length, 10));
                        }

                        foreach (DataGridViewRow row in _gvMeasurements.SelectedRows)
                        {
                            IList<Triple<Type, String, Object>> rowData = new List<Triple<Type, String, Object>>();
                            i = 0;
                            foreach (DataGridViewCell cell in row.Cells)
                            {
                                // The ++i skips the first two cells, the visibility checkbox and
                                // the type, and keeps the name column. Each cell's name comes
                                // from columnNames at index i - 1.
                                if (++i >= 3)
                                {
                                    rowData.Add(new Triple<Type, String, Object>(typeof(String), columnNames[i - 1], cell.Value.ToString()));
                                }
                            }

                            foreach (Location loc in new List<Location>(((MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)row.Tag).Nodes))
                            {
                                Coordinate coord = new CoordinateZ(Convert.ToDouble(loc.Geo.X), Convert.ToDouble(loc.Geo.Y), Convert.ToDouble(loc.Geo.Z));
                                points.Add(NetTopologySuite.Geometries.GeometryFactory.Default.CreatePoint(coord));
                                metadata.Add(rowData);
                            }
                        }

                        // bUseZ decides whether the writer keeps the Z values; the coordinates
                        // themselves are always built with Z.
                        MelnoNo.BasicRuntime.Overlays.ShapeFile.WritePointShape(frm.FileName, points, bUseZ, metadata);
                        TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strSuccess, MelnoNo.WebViewer.Properties.Resources.strSelectedRecordsSaved, SystemIcons.Information, MessageBoxButtons.OK, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Builds one line string per selected measurement through its nodes in order, always with
        /// Z, and records each measurement's height range for the attributes. bUseZ only tells the
        /// writer whether to keep Z.
        /// </summary>
        private void ExportAsLineShape(Boolean bUseZ)
        {
            try
            {
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    SaveFileDialog frm = new SaveFileDialog();
                    frm.Filter = MelnoNo.WebViewer.Properties.Resources.strShapeFileFilter;
                    frm.DefaultExt = ".shp";
                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        List<Pair<double>> minMaxHeights = new List<Pair<double>>();
                        IList<ILineString> lines = new List<ILineString>();

                        foreach (DataGridViewRow row in _gvMeasurements.SelectedRows)
                        {
                            List<Location> line = new List<Location>(((MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)row.Tag).Nodes);
                            List<Coordinate> coords = new List<Coordinate>();
                            Double minHeight = Double.MaxValue;
                            Double maxHeight = Double.MinValue;

                            foreach (Location loc in line)
                            {
                                minHeight = Math.Min(minHeight, (double)loc.Geo.Z);
                                maxHeight = Math.Max(maxHeight, (double)loc.Geo.Z);
                                Coordinate coord = new CoordinateZ(Convert.ToDouble(loc.Geo.X), Convert.ToDouble(loc.Geo.Y), Convert.ToDouble(loc.Geo.Z));
                                coords.Add(coord);
                            }
                            
                            ILineString liString = NetTopologySuite.Geometries.GeometryFactory.Default.CreateLineString(coords.ToArray());
                            lines.Add(liString);

                            minMaxHeights.Add(new Pair<double>(minHeight, maxHeight));
                        }

                        MelnoNo.BasicRuntime.Overlays.ShapeFile.WriteLineShape(frm.FileName, lines, bUseZ, CollectShapeMetadata(minMaxHeights));

                        TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strSuccess, MelnoNo.WebViewer.Properties.Resources.strSelectedRecordsSaved, SystemIcons.Information, MessageBoxButtons.OK, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Builds one attribute list per selected row: type and name taken from grid columns 1 and
        /// 2, plus Min_Z and Max_Z. The counter i matches heights to rows by position, so the
        /// caller must have filled listMinMaxHeights in the same SelectedRows order.
        /// </summary>
        private IList<IList<Triple<Type, String, Object>>> CollectShapeMetadata(List<Pair<Double>> listMinMaxHeights)
        {
            IList<IList<Triple<Type, String, Object>>> metadata = new List<IList<Triple<Type, string, object>>>();
            Int32 i = 0;
            foreach (DataGridViewRow row in _gvMeasurements.SelectedRows)
            {
                IList<Triple<Type, String, Object>> rowData = new List<Triple<Type, String, Object>>();

                rowData.Add(new Triple<Type, String, Object>(typeof(String), _gvMeasurements.Columns[1].HeaderText, row.Cells[1].Value)); //Type.
                rowData.Add(new Triple<Type, String, Object>(typeof(String), _gvMeasurements.Columns[2].HeaderText, row.Cells[2].Value)); //Name.

                Pair<Double> minMaxHeight = listMinMaxHeights[i++];
                rowData.Add(new Triple<Type, String, Object>(typeof(Double), "Min_Z", minMaxHeight.value1));
                rowData.Add(new Triple<Type, String, Object>(typeof(Double), "Max_Z", minMaxHeight.value2));

                metadata.Add(rowData);
            }
            return metadata;
        }

        #endregion

        #endregion

        #region Process methods

        /// <summary>
        /// Releases the designer components, such as the context menu, before the base form is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated methods

        /// <summary>
        /// Creates and lays out the controls and wires their events. All eight add items share
        /// OnStartNewMeasurement, and the three export submenus share OnExportMenuOpening. The grid
        /// allows one full-row selection at a time, and the line width control has two decimal
        /// places and a maximum of 10.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MeasuringForm));
            this._tscMeasuring = new System.Windows.Forms.ToolStripContainer();
            this._gvMeasurements = new Shared.UI.Controls.TreeGridView.TreeGridView();
            this._colVisibility = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this._colType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._tsMeasurements = new System.Windows.Forms.ToolStrip();
            this._tsbCatchPoint = new System.Windows.Forms.ToolStripButton();
            this._tsbCatchEdge = new System.Windows.Forms.ToolStripButton();
            this._tsbtnAdd = new System.Windows.Forms.ToolStripDropDownButton();
            this._itemReferencePoints = new System.Windows.Forms.ToolStripMenuItem();
            this._itemLineOfSight = new System.Windows.Forms.ToolStripMenuItem();
            this._itemDistance = new System.Windows.Forms.ToolStripMenuItem();
            this._itemHeight = new System.Windows.Forms.ToolStripMenuItem();
            this._itemPath = new System.Windows.Forms.ToolStripMenuItem();
            this._itemArea = new System.Windows.Forms.ToolStripMenuItem();
            this._itemTrianglePatch = new System.Windows.Forms.ToolStripMenuItem();
            this._itemWall = new System.Windows.Forms.ToolStripMenuItem();
            this._cmSelection = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._itemJumpToMarker = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this._itemRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this._itemShapeExport = new System.Windows.Forms.ToolStripMenuItem();
            this._item2DPointsShape = new System.Windows.Forms.ToolStripMenuItem();
            this._item3DPointsShape = new System.Windows.Forms.ToolStripMenuItem();
            this._item2DPolyLineShape = new System.Windows.Forms.ToolStripMenuItem();
            this._item3DPolyLineShape = new System.Windows.Forms.ToolStripMenuItem();
            this._item2DPolygonShape = new System.Windows.Forms.ToolStripMenuItem();
            this._item3DPolygonShape = new System.Windows.Forms.ToolStripMenuItem();
            this._item3DTrianglesShape = new System.Windows.Forms.ToolStripMenuItem();
            this._itemDxfExport = new System.Windows.Forms.ToolStripMenuItem();
            this._item2DPointsDxf = new System.Windows.Forms.ToolStripMenuItem();
            this._item3DPointsDxf = new System.Windows.Forms.ToolStripMenuItem();
            this._item2DPolyLineDxf = new System.Windows.Forms.ToolStripMenuItem();
            this._item3DPolyLineDxf = new System.Windows.Forms.ToolStripMenuItem();
            this._item3DPolyLineDxfPlanar = new System.Windows.Forms.ToolStripMenuItem();
            this._item3DTrianglesDxf = new System.Windows.Forms.ToolStripMenuItem();
            this._itemSkpExport = new System.Windows.Forms.ToolStripMenuItem();
            this._item3DPolyLineSkp = new System.Windows.Forms.ToolStripMenuItem();
            this._item3DPolyLineSkpPlanar = new System.Windows.Forms.ToolStripMenuItem();
            this.showAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._itemWkt = new System.Windows.Forms.ToolStripMenuItem();
            this._grpMeasurement = new System.Windows.Forms.GroupBox();
            this._tloLine = new System.Windows.Forms.TableLayoutPanel();
            this._textArea = new System.Windows.Forms.TextBox();
            this._textLength = new System.Windows.Forms.TextBox();
            this._lblStart = new System.Windows.Forms.Label();
            this._lblEnd = new System.Windows.Forms.Label();
            this._lblLength = new System.Windows.Forms.Label();
            this._textStart = new System.Windows.Forms.TextBox();
            this._textEnd = new System.Windows.Forms.TextBox();
            this._lblPitch = new System.Windows.Forms.Label();
            this._textPitch = new System.Windows.Forms.TextBox();
            this._lblHeight = new System.Windows.Forms.Label();
            this._textHeight = new System.Windows.Forms.TextBox();
            this._lblArea = new System.Windows.Forms.Label();
            this._grpLine = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this._udLineWidth = new System.Windows.Forms.NumericUpDown();
            this._lblLineWidth = new System.Windows.Forms.Label();
            this._lblLineColor = new System.Windows.Forms.Label();
            this._pnlLineColor = new System.Windows.Forms.Panel();
            this._lblAlwaysOnTop = new System.Windows.Forms.Label();
            this._cbAlwaysOnTop = new System.Windows.Forms.CheckBox();
            this._pnlContent.SuspendLayout();
            this._tscMeasuring.ContentPanel.SuspendLayout();
            this._tscMeasuring.TopToolStripPanel.SuspendLayout();
            this._tscMeasuring.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._gvMeasurements)).BeginInit();
            this._tsMeasurements.SuspendLayout();
            this._cmSelection.SuspendLayout();
            this._grpMeasurement.SuspendLayout();
            this._tloLine.SuspendLayout();
            this._grpLine.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udLineWidth)).BeginInit();
            this.SuspendLayout();
            // 
            // _lblDescription
            // 
            resources.ApplyResources(this._lblDescription, "_lblDescription");
            this._hlpProvider.SetHelpKeyword(this._lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblDescription, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDescription.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblDescription, resources.GetString("_lblDescription.HelpString"));
            this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblDescription, resources.GetString("_lblDescription.ToolTip"));
            // 
            // _lblTitle
            // 
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            this._hlpProvider.SetHelpKeyword(this._lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblTitle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblTitle.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblTitle, resources.GetString("_lblTitle.HelpString"));
            this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblTitle, resources.GetString("_lblTitle.ToolTip"));
            // 
            // _hlpProvider
            // 
            resources.ApplyResources(this._hlpProvider, "_hlpProvider");
            // 
            // _pnlContent
            // 
            resources.ApplyResources(this._pnlContent, "_pnlContent");
            this._pnlContent.Controls.Add(this._tscMeasuring);
            this._pnlContent.Controls.Add(this._grpMeasurement);
            this._pnlContent.Controls.Add(this._grpLine);
            this._hlpProvider.SetHelpKeyword(this._pnlContent, resources.GetString("_pnlContent.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._pnlContent, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlContent.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._pnlContent, resources.GetString("_pnlContent.HelpString"));
            this._hlpProvider.SetShowHelp(this._pnlContent, ((bool)(resources.GetObject("_pnlContent.ShowHelp"))));
            this._ttControls.SetToolTip(this._pnlContent, resources.GetString("_pnlContent.ToolTip"));
            // 
            // _tscMeasuring
            // 
            resources.ApplyResources(this._tscMeasuring, "_tscMeasuring");
            // 
            // _tscMeasuring.BottomToolStripPanel
            // 
            resources.ApplyResources(this._tscMeasuring.BottomToolStripPanel, "_tscMeasuring.BottomToolStripPanel");
            this._hlpProvider.SetHelpKeyword(this._tscMeasuring.BottomToolStripPanel, resources.GetString("_tscMeasuring.BottomToolStripPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscMeasuring.BottomToolStripPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscMeasuring.BottomToolStripPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscMeasuring.BottomToolStripPanel, resources.GetString("_tscMeasuring.BottomToolStripPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscMeasuring.BottomToolStripPanel, ((bool)(resources.GetObject("_tscMeasuring.BottomToolStripPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscMeasuring.BottomToolStripPanel, resources.GetString("_tscMeasuring.BottomToolStripPanel.ToolTip"));
            // 
            // _tscMeasuring.ContentPanel
            // 
            resources.ApplyResources(this._tscMeasuring.ContentPanel, "_tscMeasuring.ContentPanel");
            this._tscMeasuring.ContentPanel.Controls.Add(this._gvMeasurements);
            this._hlpProvider.SetHelpKeyword(this._tscMeasuring.ContentPanel, resources.GetString("_tscMeasuring.ContentPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscMeasuring.ContentPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscMeasuring.ContentPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscMeasuring.ContentPanel, resources.GetString("_tscMeasuring.ContentPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscMeasuring.ContentPanel, ((bool)(resources.GetObject("_tscMeasuring.ContentPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscMeasuring.ContentPanel, resources.GetString("_tscMeasuring.ContentPanel.ToolTip"));
            this._hlpProvider.SetHelpKeyword(this._tscMeasuring, resources.GetString("_tscMeasuring.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscMeasuring, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscMeasuring.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscMeasuring, resources.GetString("_tscMeasuring.HelpString"));
            // 
            // _tscMeasuring.LeftToolStripPanel
            // 
            resources.ApplyResources(this._tscMeasuring.LeftToolStripPanel, "_tscMeasuring.LeftToolStripPanel");
            this._hlpProvider.SetHelpKeyword(this._tscMeasuring.LeftToolStripPanel, resources.GetString("_tscMeasuring.LeftToolStripPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscMeasuring.LeftToolStripPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscMeasuring.LeftToolStripPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscMeasuring.LeftToolStripPanel, resources.GetString("_tscMeasuring.LeftToolStripPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscMeasuring.LeftToolStripPanel, ((bool)(resources.GetObject("_tscMeasuring.LeftToolStripPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscMeasuring.LeftToolStripPanel, resources.GetString("_tscMeasuring.LeftToolStripPanel.ToolTip"));
            this._tscMeasuring.Name = "_tscMeasuring";
            // 
            // _tscMeasuring.RightToolStripPanel
            // 
            resources.ApplyResources(this._tscMeasuring.RightToolStripPanel, "_tscMeasuring.RightToolStripPanel");
            this._hlpProvider.SetHelpKeyword(this._tscMeasuring.RightToolStripPanel, resources.GetString("_tscMeasuring.RightToolStripPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscMeasuring.RightToolStripPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscMeasuring.RightToolStripPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscMeasuring.RightToolStripPanel, resources.GetString("_tscMeasuring.RightToolStripPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscMeasuring.RightToolStripPanel, ((bool)(resources.GetObject("_tscMeasuring.RightToolStripPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscMeasuring.RightToolStripPanel, resources.GetString("_tscMeasuring.RightToolStripPanel.ToolTip"));
            this._hlpProvider.SetShowHelp(this._tscMeasuring, ((bool)(resources.GetObject("_tscMeasuring.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscMeasuring, resources.GetString("_tscMeasuring.ToolTip"));
            // 
            // _tscMeasuring.TopToolStripPanel
            // 
            resources.ApplyResources(this._tscMeasuring.TopToolStripPanel, "_tscMeasuring.TopToolStripPanel");
            this._tscMeasuring.TopToolStripPanel.Controls.Add(this._tsMeasurements);
            this._hlpProvider.SetHelpKeyword(this._tscMeasuring.TopToolStripPanel, resources.GetString("_tscMeasuring.TopToolStripPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscMeasuring.TopToolStripPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscMeasuring.TopToolStripPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscMeasuring.TopToolStripPanel, resources.GetString("_tscMeasuring.TopToolStripPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscMeasuring.TopToolStripPanel, ((bool)(resources.GetObject("_tscMeasuring.TopToolStripPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscMeasuring.TopToolStripPanel, resources.GetString("_tscMeasuring.TopToolStripPanel.ToolTip"));
            // 
            // _gvMeasurements
            // 
            this._gvMeasurements.AllowUserToAddRows = false;
            this._gvMeasurements.AllowUserToDeleteRows = false;
            this._gvMeasurements.AllowUserToResizeRows = false;
            resources.ApplyResources(this._gvMeasurements, "_gvMeasurements");
            this._gvMeasurements.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._gvMeasurements.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._colVisibility,
            this._colType,
            this._colName});
            this._hlpProvider.SetHelpKeyword(this._gvMeasurements, resources.GetString("_gvMeasurements.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._gvMeasurements, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_gvMeasurements.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._gvMeasurements, resources.GetString("_gvMeasurements.HelpString"));
            this._gvMeasurements.ImageList = null;
            this._gvMeasurements.Name = "_gvMeasurements";
            this._gvMeasurements.MultiSelect = false;
            this._gvMeasurements.RowHeadersVisible = false;
            this._gvMeasurements.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._gvMeasurements.ShowEditingIcon = false;
            this._hlpProvider.SetShowHelp(this._gvMeasurements, ((bool)(resources.GetObject("_gvMeasurements.ShowHelp"))));
            this._gvMeasurements.ShowRowErrors = false;
            this._ttControls.SetToolTip(this._gvMeasurements, resources.GetString("_gvMeasurements.ToolTip"));
            this._gvMeasurements.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnMeasurementGridCellDoubleClick);
            this._gvMeasurements.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.OnMeasurementGridCellMouseDown);
            this._gvMeasurements.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnMeasurementGridCellValueChanged);
            this._gvMeasurements.CurrentCellDirtyStateChanged += new System.EventHandler(this.OnCurrentCellDirtyStateChanged);
            this._gvMeasurements.SelectionChanged += new System.EventHandler(this.OnSelectedMeasurementChanged);
            this._gvMeasurements.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnMeasurementsGridKeyDown);
            // 
            // _colVisibility
            // 
            resources.ApplyResources(this._colVisibility, "_colVisibility");
            this._colVisibility.Name = "_colVisibility";
            // 
            // _colType
            // 
            resources.ApplyResources(this._colType, "_colType");
            this._colType.Name = "_colType";
            this._colType.ReadOnly = true;
            this._colType.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // _colName
            // 
            this._colName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this._colName, "_colName");
            this._colName.Name = "_colName";
            this._colName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // _tsMeasurements
            // 
            resources.ApplyResources(this._tsMeasurements, "_tsMeasurements");
            this._tsMeasurements.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this._hlpProvider.SetHelpKeyword(this._tsMeasurements, resources.GetString("_tsMeasurements.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tsMeasurements, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tsMeasurements.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tsMeasurements, resources.GetString("_tsMeasurements.HelpString"));
            this._tsMeasurements.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._tsbCatchPoint,
            this._tsbCatchEdge,
            this._tsbtnAdd});
            this._tsMeasurements.Name = "_tsMeasurements";
            this._tsMeasurements.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this._hlpProvider.SetShowHelp(this._tsMeasurements, ((bool)(resources.GetObject("_tsMeasurements.ShowHelp"))));
            this._tsMeasurements.Stretch = true;
            this._ttControls.SetToolTip(this._tsMeasurements, resources.GetString("_tsMeasurements.ToolTip"));
            // 
            // _tsbCatchPoint
            // 
            resources.ApplyResources(this._tsbCatchPoint, "_tsbCatchPoint");
            this._tsbCatchPoint.Checked = true;
            this._tsbCatchPoint.CheckOnClick = true;
            this._tsbCatchPoint.CheckState = System.Windows.Forms.CheckState.Checked;
            this._tsbCatchPoint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsbCatchPoint.Image = global::MelnoNo.WebViewer.Properties.Resources.measure_catchpoint_16;
            this._tsbCatchPoint.Name = "_tsbCatchPoint";
            // 
            // _tsbCatchEdge
            // 
            resources.ApplyResources(this._tsbCatchEdge, "_tsbCatchEdge");
            this._tsbCatchEdge.Checked = true;
            this._tsbCatchEdge.CheckOnClick = true;
            this._tsbCatchEdge.CheckState = System.Windows.Forms.CheckState.Checked;
            this._tsbCatchEdge.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsbCatchEdge.Image = global::MelnoNo.WebViewer.Properties.Resources.measure_catchline_16;
            this._tsbCatchEdge.Name = "_tsbCatchEdge";
            // 
            // _tsbtnAdd
            // 
            resources.ApplyResources(this._tsbtnAdd, "_tsbtnAdd");
            this._tsbtnAdd.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._itemReferencePoints,
            this._itemLineOfSight,
            this._itemDistance,
            this._itemHeight,
            this._itemPath,
            this._itemArea,
            this._itemTrianglePatch,
            this._itemWall});
            this._tsbtnAdd.Name = "_tsbtnAdd";
            // 
            // _itemReferencePoints
            // 
            resources.ApplyResources(this._itemReferencePoints, "_itemReferencePoints");
            this._itemReferencePoints.Name = "_itemReferencePoints";
            this._itemReferencePoints.Click += new System.EventHandler(this.OnStartNewMeasurement);
            // 
            // _itemLineOfSight
            // 
            resources.ApplyResources(this._itemLineOfSight, "_itemLineOfSight");
            this._itemLineOfSight.Name = "_itemLineOfSight";
            this._itemLineOfSight.Click += new System.EventHandler(this.OnStartNewMeasurement);
            // 
            // _itemDistance
            // 
            resources.ApplyResources(this._itemDistance, "_itemDistance");
            this._itemDistance.Name = "_itemDistance";
            this._itemDistance.Click += new System.EventHandler(this.OnStartNewMeasurement);
            // 
            // _itemHeight
            // 
            resources.ApplyResources(this._itemHeight, "_itemHeight");
            this._itemHeight.Name = "_itemHeight";
            this._itemHeight.Click += new System.EventHandler(this.OnStartNewMeasurement);
            // 
            // _itemPath
            // 
            resources.ApplyResources(this._itemPath, "_itemPath");
            this._itemPath.Name = "_itemPath";
            this._itemPath.Click += new System.EventHandler(this.OnStartNewMeasurement);
            // 
            // _itemArea
            // 
            resources.ApplyResources(this._itemArea, "_itemArea");
            this._itemArea.Name = "_itemArea";
            this._itemArea.Click += new System.EventHandler(this.OnStartNewMeasurement);
            // 
            // _itemTrianglePatch
            // 
            resources.ApplyResources(this._itemTrianglePatch, "_itemTrianglePatch");
            this._itemTrianglePatch.Name = "_itemTrianglePatch";
            this._itemTrianglePatch.Click += new System.EventHandler(this.OnStartNewMeasurement);
            // 
            // _itemWall
            // 
            resources.ApplyResources(this._itemWall, "_itemWall");
            this._itemWall.Name = "_itemWall";
            this._itemWall.Click += new System.EventHandler(this.OnStartNewMeasurement);
            // 
            // _cmSelection
            // 
            resources.ApplyResources(this._cmSelection, "_cmSelection");
            this._hlpProvider.SetHelpKeyword(this._cmSelection, resources.GetString("_cmSelection.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._cmSelection, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cmSelection.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._cmSelection, resources.GetString("_cmSelection.HelpString"));
            this._cmSelection.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._itemJumpToMarker,
            this.toolStripMenuItem2,
            this._itemRemove,
            this.toolStripMenuItem1,
            this._itemShapeExport,
            this._itemDxfExport,
            this._itemSkpExport,
            this.showAsToolStripMenuItem});
            this._cmSelection.Name = "_cmSelection";
            this._hlpProvider.SetShowHelp(this._cmSelection, ((bool)(resources.GetObject("_cmSelection.ShowHelp"))));
            this._ttControls.SetToolTip(this._cmSelection, resources.GetString("_cmSelection.ToolTip"));
            // 
            // _itemJumpToMarker
            // 
            resources.ApplyResources(this._itemJumpToMarker, "_itemJumpToMarker");
            this._itemJumpToMarker.Name = "_itemJumpToMarker";
            this._itemJumpToMarker.Click += new System.EventHandler(this.OnJumpToMarkerItemClick);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            // 
            // _itemRemove
            // 
            resources.ApplyResources(this._itemRemove, "_itemRemove");
            this._itemRemove.Name = "_itemRemove";
            this._itemRemove.Click += new System.EventHandler(this.OnRemoveItemClick);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // _itemShapeExport
            // 
            resources.ApplyResources(this._itemShapeExport, "_itemShapeExport");
            this._itemShapeExport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._item2DPointsShape,
            this._item3DPointsShape,
            this._item2DPolyLineShape,
            this._item3DPolyLineShape,
            this._item2DPolygonShape,
            this._item3DPolygonShape,
            this._item3DTrianglesShape});
            this._itemShapeExport.Name = "_itemShapeExport";
            this._itemShapeExport.DropDownOpening += new System.EventHandler(this.OnExportMenuOpening);
            // 
            // _item2DPointsShape
            // 
            resources.ApplyResources(this._item2DPointsShape, "_item2DPointsShape");
            this._item2DPointsShape.Name = "_item2DPointsShape";
            this._item2DPointsShape.Click += new System.EventHandler(this.OnExport2DPointsShapeItemClick);
            // 
            // _item3DPointsShape
            // 
            resources.ApplyResources(this._item3DPointsShape, "_item3DPointsShape");
            this._item3DPointsShape.Name = "_item3DPointsShape";
            this._item3DPointsShape.Click += new System.EventHandler(this.OnExport3DPointsShapeItemClick);
            // 
            // _item2DPolyLineShape
            // 
            resources.ApplyResources(this._item2DPolyLineShape, "_item2DPolyLineShape");
            this._item2DPolyLineShape.Name = "_item2DPolyLineShape";
            this._item2DPolyLineShape.Click += new System.EventHandler(this.OnExport2DPolyLineShapeItemClick);
            // 
            // _item3DPolyLineShape
            // 
            resources.ApplyResources(this._item3DPolyLineShape, "_item3DPolyLineShape");
            this._item3DPolyLineShape.Name = "_item3DPolyLineShape";
            this._item3DPolyLineShape.Click += new System.EventHandler(this.OnExport3DPolyLineShapeItemClick);
            // 
            // _item2DPolygonShape
            // 
            resources.ApplyResources(this._item2DPolygonShape, "_item2DPolygonShape");
            this._item2DPolygonShape.Name = "_item2DPolygonShape";
            this._item2DPolygonShape.Click += new System.EventHandler(this.OnExport2DPolygonShapeItemClick);
            // 
            // _item3DPolygonShape
            // 
            resources.ApplyResources(this._item3DPolygonShape, "_item3DPolygonShape");
            this._item3DPolygonShape.Name = "_item3DPolygonShape";
            this._item3DPolygonShape.Click += new System.EventHandler(this.OnExport3DPolygonShapeItemClick);
            // 
            // _item3DTrianglesShape
            // 
            resources.ApplyResources(this._item3DTrianglesShape, "_item3DTrianglesShape");
            this._item3DTrianglesShape.Name = "_item3DTrianglesShape";
            this._item3DTrianglesShape.Click += new System.EventHandler(this.OnExport3DTrianglesShapeItemClick);
            // 
            // _itemDxfExport
            // 
            resources.ApplyResources(this._itemDxfExport, "_itemDxfExport");
            this._itemDxfExport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._item2DPointsDxf,
            this._item3DPointsDxf,
            this._item2DPolyLineDxf,
            this._item3DPolyLineDxf,
            this._item3DPolyLineDxfPlanar,
            this._item3DTrianglesDxf});
            this._itemDxfExport.Name = "_itemDxfExport";
            this._itemDxfExport.DropDownOpening += new System.EventHandler(this.OnExportMenuOpening);
            // 
            // _item2DPointsDxf
            // 
            resources.ApplyResources(this._item2DPointsDxf, "_item2DPointsDxf");
            this._item2DPointsDxf.Name = "_item2DPointsDxf";
            this._item2DPointsDxf.Click += new System.EventHandler(this.OnExport2DPointsDxfItemClick);
            // 
            // _item3DPointsDxf
            // 
            resources.ApplyResources(this._item3DPointsDxf, "_item3DPointsDxf");
            this._item3DPointsDxf.Name = "_item3DPointsDxf";
            this._item3DPointsDxf.Click += new System.EventHandler(this.OnExport3DPointsDxfItemClick);
            // 
            // _item2DPolyLineDxf
            // 
            resources.ApplyResources(this._item2DPolyLineDxf, "_item2DPolyLineDxf");
            this._item2DPolyLineDxf.Name = "_item2DPolyLineDxf";
            this._item2DPolyLineDxf.Click += new System.EventHandler(this.OnExport2DPolyLineDxfItemClick);
            // 
            // _item3DPolyLineDxf
            // 
            resources.ApplyResources(this._item3DPolyLineDxf, "_item3DPolyLineDxf");
            this._item3DPolyLineDxf.Name = "_item3DPolyLineDxf";
            this._item3DPolyLineDxf.Click += new System.EventHandler(this.OnExport3DPolyLineDxfItemClick);
            // 
            // _item3DPolyLineDxfPlanar
            // 
            resources.ApplyResources(this._item3DPolyLineDxfPlanar, "_item3DPolyLineDxfPlanar");
            this._item3DPolyLineDxfPlanar.Name = "_item3DPolyLineDxfPlanar";
            this._item3DPolyLineDxfPlanar.Click += new System.EventHandler(this.OnExport3DPolyLineDxfPlanarItemClick);
            // 
            // _item3DTrianglesDxf
            // 
            resources.ApplyResources(this._item3DTrianglesDxf, "_item3DTrianglesDxf");
            this._item3DTrianglesDxf.Name = "_item3DTrianglesDxf";
            this._item3DTrianglesDxf.Click += new System.EventHandler(this.OnExport3DTrianglesDxfPlanarItemClick);
            // 
            // _itemSkpExport
            // 
            resources.ApplyResources(this._itemSkpExport, "_itemSkpExport");
            this._itemSkpExport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._item3DPolyLineSkp,
            this._item3DPolyLineSkpPlanar});
            this._itemSkpExport.Name = "_itemSkpExport";
            this._itemSkpExport.DropDownOpening += new System.EventHandler(this.OnExportMenuOpening);
            // 
            // _item3DPolyLineSkp
            // 
            resources.ApplyResources(this._item3DPolyLineSkp, "_item3DPolyLineSkp");
            this._item3DPolyLineSkp.Name = "_item3DPolyLineSkp";
            this._item3DPolyLineSkp.Click += new System.EventHandler(this.OnExport3DPolyLineSkpItemClick);
            // 
            // _item3DPolyLineSkpPlanar
            // 
            resources.ApplyResources(this._item3DPolyLineSkpPlanar, "_item3DPolyLineSkpPlanar");
            this._item3DPolyLineSkpPlanar.Name = "_item3DPolyLineSkpPlanar";
            this._item3DPolyLineSkpPlanar.Click += new System.EventHandler(this.OnExport3DPolyLineSkpPlanarItemClick);
            // 
            // showAsToolStripMenuItem
            // 
            resources.ApplyResources(this.showAsToolStripMenuItem, "showAsToolStripMenuItem");
            this.showAsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._itemWkt});
            this.showAsToolStripMenuItem.Name = "showAsToolStripMenuItem";
            // 
            // _itemWkt
            // 
            resources.ApplyResources(this._itemWkt, "_itemWkt");
            this._itemWkt.Name = "_itemWkt";
            this._itemWkt.Click += new System.EventHandler(this.OnWktItemClick);
            // 
            // _grpMeasurement
            // 
            resources.ApplyResources(this._grpMeasurement, "_grpMeasurement");
            this._grpMeasurement.Controls.Add(this._tloLine);
            this._hlpProvider.SetHelpKeyword(this._grpMeasurement, resources.GetString("_grpMeasurement.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpMeasurement, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpMeasurement.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpMeasurement, resources.GetString("_grpMeasurement.HelpString"));
            this._grpMeasurement.Name = "_grpMeasurement";
            this._hlpProvider.SetShowHelp(this._grpMeasurement, ((bool)(resources.GetObject("_grpMeasurement.ShowHelp"))));
            this._grpMeasurement.TabStop = false;
            this._ttControls.SetToolTip(this._grpMeasurement, resources.GetString("_grpMeasurement.ToolTip"));
            // 
            // _tloLine
            // 
            resources.ApplyResources(this._tloLine, "_tloLine");
            this._tloLine.Controls.Add(this._textArea, 1, 1);
            this._tloLine.Controls.Add(this._textLength, 1, 0);
            this._tloLine.Controls.Add(this._lblStart, 0, 3);
            this._tloLine.Controls.Add(this._lblEnd, 0, 4);
            this._tloLine.Controls.Add(this._lblLength, 0, 0);
            this._tloLine.Controls.Add(this._textStart, 1, 3);
            this._tloLine.Controls.Add(this._textEnd, 1, 4);
            this._tloLine.Controls.Add(this._lblPitch, 0, 5);
            this._tloLine.Controls.Add(this._textPitch, 1, 5);
            this._tloLine.Controls.Add(this._lblHeight, 0, 2);
            this._tloLine.Controls.Add(this._textHeight, 1, 2);
            this._tloLine.Controls.Add(this._lblArea, 0, 1);
            this._hlpProvider.SetHelpKeyword(this._tloLine, resources.GetString("_tloLine.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tloLine, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tloLine.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tloLine, resources.GetString("_tloLine.HelpString"));
            this._tloLine.Name = "_tloLine";
            this._hlpProvider.SetShowHelp(this._tloLine, ((bool)(resources.GetObject("_tloLine.ShowHelp"))));
            this._ttControls.SetToolTip(this._tloLine, resources.GetString("_tloLine.ToolTip"));
            // 
            // _textArea
            // 
            this._textArea.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this._textArea, "_textArea");
            this._hlpProvider.SetHelpKeyword(this._textArea, resources.GetString("_textArea.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textArea, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textArea.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textArea, resources.GetString("_textArea.HelpString"));
            this._textArea.Name = "_textArea";
            this._textArea.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textArea, ((bool)(resources.GetObject("_textArea.ShowHelp"))));
            this._ttControls.SetToolTip(this._textArea, resources.GetString("_textArea.ToolTip"));
            // 
            // _textLength
            // 
            this._textLength.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this._textLength, "_textLength");
            this._hlpProvider.SetHelpKeyword(this._textLength, resources.GetString("_textLength.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textLength, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textLength.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textLength, resources.GetString("_textLength.HelpString"));
            this._textLength.Name = "_textLength";
            this._textLength.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textLength, ((bool)(resources.GetObject("_textLength.ShowHelp"))));
            this._ttControls.SetToolTip(this._textLength, resources.GetString("_textLength.ToolTip"));
            // 
            // _lblStart
            // 
            resources.ApplyResources(this._lblStart, "_lblStart");
            this._hlpProvider.SetHelpKeyword(this._lblStart, resources.GetString("_lblStart.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblStart, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblStart.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblStart, resources.GetString("_lblStart.HelpString"));
            this._lblStart.Name = "_lblStart";
            this._hlpProvider.SetShowHelp(this._lblStart, ((bool)(resources.GetObject("_lblStart.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblStart, resources.GetString("_lblStart.ToolTip"));
            // 
            // _lblEnd
            // 
            resources.ApplyResources(this._lblEnd, "_lblEnd");
            this._hlpProvider.SetHelpKeyword(this._lblEnd, resources.GetString("_lblEnd.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblEnd, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblEnd.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblEnd, resources.GetString("_lblEnd.HelpString"));
            this._lblEnd.Name = "_lblEnd";
            this._hlpProvider.SetShowHelp(this._lblEnd, ((bool)(resources.GetObject("_lblEnd.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblEnd, resources.GetString("_lblEnd.ToolTip"));
            // 
            // _lblLength
            // 
            resources.ApplyResources(this._lblLength, "_lblLength");
            this._hlpProvider.SetHelpKeyword(this._lblLength, resources.GetString("_lblLength.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblLength, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblLength.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblLength, resources.GetString("_lblLength.HelpString"));
            this._lblLength.Name = "_lblLength";
            this._hlpProvider.SetShowHelp(this._lblLength, ((bool)(resources.GetObject("_lblLength.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblLength, resources.GetString("_lblLength.ToolTip"));
            // 
            // _textStart
            // 
            this._textStart.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this._textStart, "_textStart");
            this._hlpProvider.SetHelpKeyword(this._textStart, resources.GetString("_textStart.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textStart, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textStart.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textStart, resources.GetString("_textStart.HelpString"));
            this._textStart.Name = "_textStart";
            this._textStart.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textStart, ((bool)(resources.GetObject("_textStart.ShowHelp"))));
            this._ttControls.SetToolTip(this._textStart, resources.GetString("_textStart.ToolTip"));
            // 
            // _textEnd
            // 
            this._textEnd.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this._textEnd, "_textEnd");
            this._hlpProvider.SetHelpKeyword(this._textEnd, resources.GetString("_textEnd.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textEnd, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textEnd.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textEnd, resources.GetString("_textEnd.HelpString"));
            this._textEnd.Name = "_textEnd";
            this._textEnd.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textEnd, ((bool)(resources.GetObject("_textEnd.ShowHelp"))));
            this._ttControls.SetToolTip(this._textEnd, resources.GetString("_textEnd.ToolTip"));
            // 
            // _lblPitch
            // 
            resources.ApplyResources(this._lblPitch, "_lblPitch");
            this._hlpProvider.SetHelpKeyword(this._lblPitch, resources.GetString("_lblPitch.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblPitch, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblPitch.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblPitch, resources.GetString("_lblPitch.HelpString"));
            this._lblPitch.Name = "_lblPitch";
            this._hlpProvider.SetShowHelp(this._lblPitch, ((bool)(resources.GetObject("_lblPitch.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblPitch, resources.GetString("_lblPitch.ToolTip"));
            // 
            // _textPitch
            // 
            this._textPitch.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this._textPitch, "_textPitch");
            this._hlpProvider.SetHelpKeyword(this._textPitch, resources.GetString("_textPitch.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textPitch, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textPitch.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textPitch, resources.GetString("_textPitch.HelpString"));
            this._textPitch.Name = "_textPitch";
            this._textPitch.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textPitch, ((bool)(resources.GetObject("_textPitch.ShowHelp"))));
            this._ttControls.SetToolTip(this._textPitch, resources.GetString("_textPitch.ToolTip"));
            // 
            // _lblHeight
            // 
            resources.ApplyResources(this._lblHeight, "_lblHeight");
            this._hlpProvider.SetHelpKeyword(this._lblHeight, resources.GetString("_lblHeight.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblHeight.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblHeight, resources.GetString("_lblHeight.HelpString"));
            this._lblHeight.Name = "_lblHeight";
            this._hlpProvider.SetShowHelp(this._lblHeight, ((bool)(resources.GetObject("_lblHeight.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblHeight, resources.GetString("_lblHeight.ToolTip"));
            // 
            // _textHeight
            // 
            this._textHeight.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this._textHeight, "_textHeight");
            this._hlpProvider.SetHelpKeyword(this._textHeight, resources.GetString("_textHeight.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._textHeight, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_textHeight.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._textHeight, resources.GetString("_textHeight.HelpString"));
            this._textHeight.Name = "_textHeight";
            this._textHeight.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textHeight, ((bool)(resources.GetObject("_textHeight.ShowHelp"))));
            this._ttControls.SetToolTip(this._textHeight, resources.GetString("_textHeight.ToolTip"));
            // 
            // _lblArea
            // 
            resources.ApplyResources(this._lblArea, "_lblArea");
            this._hlpProvider.SetHelpKeyword(this._lblArea, resources.GetString("_lblArea.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblArea, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblArea.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblArea, resources.GetString("_lblArea.HelpString"));
            this._lblArea.Name = "_lblArea";
            this._hlpProvider.SetShowHelp(this._lblArea, ((bool)(resources.GetObject("_lblArea.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblArea, resources.GetString("_lblArea.ToolTip"));
            // 
            // _grpLine
            // 
            resources.ApplyResources(this._grpLine, "_grpLine");
            this._grpLine.Controls.Add(this.tableLayoutPanel1);
            this._hlpProvider.SetHelpKeyword(this._grpLine, resources.GetString("_grpLine.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._grpLine, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_grpLine.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._grpLine, resources.GetString("_grpLine.HelpString"));
            this._grpLine.Name = "_grpLine";
            this._hlpProvider.SetShowHelp(this._grpLine, ((bool)(resources.GetObject("_grpLine.ShowHelp"))));
            this._grpLine.TabStop = false;
            this._ttControls.SetToolTip(this._grpLine, resources.GetString("_grpLine.ToolTip"));
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this._udLineWidth, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this._lblLineWidth, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this._lblLineColor, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this._pnlLineColor, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this._lblAlwaysOnTop, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this._cbAlwaysOnTop, 1, 2);
            this._hlpProvider.SetHelpKeyword(this.tableLayoutPanel1, resources.GetString("tableLayoutPanel1.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.tableLayoutPanel1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tableLayoutPanel1.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.tableLayoutPanel1, resources.GetString("tableLayoutPanel1.HelpString"));
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this._hlpProvider.SetShowHelp(this.tableLayoutPanel1, ((bool)(resources.GetObject("tableLayoutPanel1.ShowHelp"))));
            this._ttControls.SetToolTip(this.tableLayoutPanel1, resources.GetString("tableLayoutPanel1.ToolTip"));
            // 
            // _udLineWidth
            // 
            resources.ApplyResources(this._udLineWidth, "_udLineWidth");
            this._udLineWidth.DecimalPlaces = 2;
            this._hlpProvider.SetHelpKeyword(this._udLineWidth, resources.GetString("_udLineWidth.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._udLineWidth, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_udLineWidth.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._udLineWidth, resources.GetString("_udLineWidth.HelpString"));
            this._udLineWidth.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this._udLineWidth.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this._udLineWidth.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this._udLineWidth.Name = "_udLineWidth";
            this._udLineWidth.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._udLineWidth, ((bool)(resources.GetObject("_udLineWidth.ShowHelp"))));
            this._ttControls.SetToolTip(this._udLineWidth, resources.GetString("_udLineWidth.ToolTip"));
            this._udLineWidth.Value = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this._udLineWidth.ValueChanged += new System.EventHandler(this.OnLineWidthValueChanged);
            // 
            // _lblLineWidth
            // 
            resources.ApplyResources(this._lblLineWidth, "_lblLineWidth");
            this._hlpProvider.SetHelpKeyword(this._lblLineWidth, resources.GetString("_lblLineWidth.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblLineWidth, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblLineWidth.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblLineWidth, resources.GetString("_lblLineWidth.HelpString"));
            this._lblLineWidth.Name = "_lblLineWidth";
            this._hlpProvider.SetShowHelp(this._lblLineWidth, ((bool)(resources.GetObject("_lblLineWidth.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblLineWidth, resources.GetString("_lblLineWidth.ToolTip"));
            // 
            // _lblLineColor
            // 
            resources.ApplyResources(this._lblLineColor, "_lblLineColor");
            this._hlpProvider.SetHelpKeyword(this._lblLineColor, resources.GetString("_lblLineColor.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblLineColor, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblLineColor.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblLineColor, resources.GetString("_lblLineColor.HelpString"));
            this._lblLineColor.Name = "_lblLineColor";
            this._hlpProvider.SetShowHelp(this._lblLineColor, ((bool)(resources.GetObject("_lblLineColor.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblLineColor, resources.GetString("_lblLineColor.ToolTip"));
            // 
            // _pnlLineColor
            // 
            this._pnlLineColor.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            this._pnlLineColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this._pnlLineColor, "_pnlLineColor");
            this._pnlLineColor.Cursor = System.Windows.Forms.Cursors.Hand;
            this._hlpProvider.SetHelpKeyword(this._pnlLineColor, resources.GetString("_pnlLineColor.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._pnlLineColor, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlLineColor.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._pnlLineColor, resources.GetString("_pnlLineColor.HelpString"));
            this._pnlLineColor.Name = "_pnlLineColor";
            this._hlpProvider.SetShowHelp(this._pnlLineColor, ((bool)(resources.GetObject("_pnlLineColor.ShowHelp"))));
            this._ttControls.SetToolTip(this._pnlLineColor, resources.GetString("_pnlLineColor.ToolTip"));
            this._pnlLineColor.Click += new System.EventHandler(this.OnLineColorPanelClick);
            // 
            // _lblAlwaysOnTop
            // 
            resources.ApplyResources(this._lblAlwaysOnTop, "_lblAlwaysOnTop");
            this._hlpProvider.SetHelpKeyword(this._lblAlwaysOnTop, resources.GetString("_lblAlwaysOnTop.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblAlwaysOnTop, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblAlwaysOnTop.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblAlwaysOnTop, resources.GetString("_lblAlwaysOnTop.HelpString"));
            this._lblAlwaysOnTop.Name = "_lblAlwaysOnTop";
            this._hlpProvider.SetShowHelp(this._lblAlwaysOnTop, ((bool)(resources.GetObject("_lblAlwaysOnTop.ShowHelp"))));
            this._ttControls.SetToolTip(this._lblAlwaysOnTop, resources.GetString("_lblAlwaysOnTop.ToolTip"));
            // 
            // _cbAlwaysOnTop
            // 
            resources.ApplyResources(this._cbAlwaysOnTop, "_cbAlwaysOnTop");
            this._hlpProvider.SetHelpKeyword(this._cbAlwaysOnTop, resources.GetString("_cbAlwaysOnTop.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._cbAlwaysOnTop, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cbAlwaysOnTop.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._cbAlwaysOnTop, resources.GetString("_cbAlwaysOnTop.HelpString"));
            this._cbAlwaysOnTop.Name = "_cbAlwaysOnTop";
            this._hlpProvider.SetShowHelp(this._cbAlwaysOnTop, ((bool)(resources.GetObject("_cbAlwaysOnTop.ShowHelp"))));
            this._ttControls.SetToolTip(this._cbAlwaysOnTop, resources.GetString("_cbAlwaysOnTop.ToolTip"));
            this._cbAlwaysOnTop.UseVisualStyleBackColor = true;
            this._cbAlwaysOnTop.CheckedChanged += new System.EventHandler(this.OnAlwaysOnTopCheckedChanged);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.Description = "Mess- und Markierwerkzeug";
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "MeasuringForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this._ttControls.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.Controls.SetChildIndex(this._pnlContent, 0);
            this._pnlContent.ResumeLayout(false);
            this._tscMeasuring.ContentPanel.ResumeLayout(false);
            this._tscMeasuring.TopToolStripPanel.ResumeLayout(false);
            this._tscMeasuring.TopToolStripPanel.PerformLayout();
            this._tscMeasuring.ResumeLayout(false);
            this._tscMeasuring.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._gvMeasurements)).EndInit();
            this._tsMeasurements.ResumeLayout(false);
            this._tsMeasurements.PerformLayout();
            this._cmSelection.ResumeLayout(false);
            this._grpMeasurement.ResumeLayout(false);
            this._tloLine.ResumeLayout(false);
            this._tloLine.PerformLayout();
            this._grpLine.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._udLineWidth)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion

        #region Interface ITool

        protected internal override CityViewer.XML.Tools.ToolSettings Settings
        {
            get
            {
                // The controls are read only once the window handle exists; before that, the
                // getter returns the settings as they were last stored.
                if (IsHandleCreated)
                {
                    _settings.LineWidth = Convert.ToSingle(_udLineWidth.Value);
                    _settings.CatchLines = _tsbCatchEdge.Checked;
                    _settings.CatchPoints = _tsbCatchPoint.Checked;
                    _settings.AlwaysOnTop = _cbAlwaysOnTop.Checked;

                    // Cleared first so that repeated reads do not pile up duplicates. With the
                    // default project or without the service, the list stays empty.
                    _settings.Measurements.Clear();

                    if (_svcMeasuring != null && !Project.IsDefault)
                    {
                        foreach (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement m in _svcMeasuring.Measurements)
                        {
                            MeasuringToolSettings.Measurement measurement = new MeasuringToolSettings.Measurement();
                            measurement.AlwaysOnTop = m.AlwaysOnTop;
                            measurement.Color = Converter.ColorToString(m.Color);
                            // The mode is stored as its integer value, and OnModelLoaded casts it
                            // back.
                            measurement.MeasuringMode = (int)m.Mode;
                            measurement.Width = m.Width;

                            // The nodes are kept in order in an XYZ multipoint, so OnModelLoaded
                            // can replay them in the same order.
                            List<IPoint> points = new List<IPoint>();
                            foreach (Location loc in m.Nodes)
                            {
                                points.Add(new NetTopologySuite.Geometries.Point((double)loc.Geo.X, (double)loc.Geo.Y, (double)loc.Geo.Z));
                            }

                            IMultiPoint mp = new MultiPoint(points.ToArray());
                            WKBWriter writer = new WKBWriter();
                            writer.HandleOrdinates = Ordinates.XYZ;
                            // The WKB bytes are stored as hex text; OnModelLoaded reverses this
                            // with HEXStringToByteArray and a WKBReader set to XYZ.
                            measurement.WKB = Shared.Classes.Tools.ByteArrayToHEXString(writer.Write(mp));
                            measurement.Name = m.Name;
                            _settings.Measurements.Add(measurement);
                        }
                    }
                }
                return _settings;
            }
            set
            {
                // `as` gives null for settings of any other type.
                _settings = value as MeasuringToolSettings;
                SetCheckDirtyingSettings(_settings);
            }
        }

        #endregion

        #region Interface TemplateToolWindow

        /// <summary>
        /// Initialize runs first, because it builds the controls and creates _tslMeasuring, and it
        /// may already replay stored measurements. The notification bar and the status label are
        /// added afterwards.
        /// </summary>
        internal MeasuringForm(MelnoNo.DesktopViewer.UI.General.CityViewerControl ctrlViewer)
            : base(ctrlViewer, ToolCategory.AnalysisSimulation, null, null)
        {
            Initialize(ctrlViewer);

            _notificationBar = new MeasurementNotificationBar(this, this.Icon.ToBitmap());
            // Index 0 puts the measuring lock label first in the status strip.
            _stripStatus.Items.Insert(0, _tslMeasuring);
        }

        /// <summary>
        /// Gets the currently loaded color palette from the project. This is either the default project 
        /// or the project in memory.
        /// </summary>
        /// <returns>The currently loaded project color palette or <c>null</c> if no project is loaded.</returns>
        protected List<Color> GetColorPalette()
        {
            // With no project, the color chooser gets a null palette.
            if (Project == null)
            {
                return null;
            }

            return Project.ColorPalette;
        }

        /// <summary>
        /// Applies the saved width, color, on-top flag and catch flags to the controls. If a model
        /// is loaded, it also unlocks the controls when the measuring service exists, subscribes to
        /// the service events and adds a grid row for every existing measurement.
        /// </summary>
        protected override void InitializeUi()
        {
            base.InitializeUi();

            try
            {
                // A width of zero or less counts as not saved and leaves the control's default.
                if (_settings.LineWidth > 0)
                {
                    _udLineWidth.SetValueSafe(Convert.ToDecimal(_settings.LineWidth));
                }
                if (!string.IsNullOrEmpty(_settings.LineColor))
                {
                    Color clr = Converter.StringToColor(_settings.LineColor);
                    _pnlLineColor.BackColor = Color.FromArgb(clr.R, clr.G, clr.B);
                }

                _cbAlwaysOnTop.Checked = _settings.AlwaysOnTop;
                _tsbCatchEdge.Checked = _settings.CatchLines;
                _tsbCatchPoint.Checked = _settings.CatchPoints;

                if (_ctrlViewer.Runtime.IsModelLoaded)
                {
                    // The grid, the line and value groups and the status label are all enabled
                    // exactly when the measuring service exists.
                    _grpLine.Enabled = _tslMeasuring.Enabled = _grpMeasurement.Enabled = _gvMeasurements.Enabled = _svcMeasuring != null;
                    _tslMeasuring.Image = _svcMeasuring != null ? Resources.imgLockOpen16 : Resources.imgLock16;
                    _tslMeasuring.ToolTipText = (_svcMeasuring != null) ? MelnoNo.WebViewer.Properties.Resources.strFeatureUnlocked : MelnoNo.WebViewer.Properties.Resources.strFeatureLocked;

                    RegisterServiceListeners(true);

                    if (_svcMeasuring != null)
                    {
                        foreach (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement m in _svcMeasuring.Measurements)
                        {
                            // Passing this as sender adds the row without showing values or
                            // unlocking the UI, since no drawing session is running.
                            OnMeasurementFinished(this, new EventArgs<MelnoNo.BasicRuntime.Services.MeasuringService.Measurement>(m));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Disposes the measurements behind all rows, empties the grid and locks the controls
        /// again. base.ResetUi runs in finally, so it runs even if clearing fails.
        /// </summary>
        protected override void ResetUi()
        {
            try
            {
                ClearMeasurements();

                _grpLine.Enabled = _tslMeasuring.Enabled = _grpMeasurement.Enabled = _gvMeasurements.Enabled = false;
                _tslMeasuring.Image = Resources.imgLock16;
                _tslMeasuring.ToolTipText = null;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
            finally
            {
                base.ResetUi();
            }
        }

        /// <summary>
        /// The base handler runs first. The form then unsubscribes from the service, forgets it and
        /// drops the selected measurement. Errors here are only logged, with a break into an
        /// attached debugger, and no dialog is shown.
        /// </summary>
        protected override void OnModelClosed(object sender, EventArgs e)
        {
			base.OnModelClosed(sender, e);

            try
            {
                if (_svcMeasuring != null)
                {
                    RegisterServiceListeners(false);
                    _svcMeasuring = null;
                }

                _selectedMeasurement = null;
            }
            catch (Exception ex)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }

        protected override void OnModelLoaded(object sender, EventArgs<MelnoNo.BasicRuntime.CCF.CityModel> e)
        {
            try
            {
                // get any running services from this world
                _svcMeasuring = e.Value.ServiceManager.TryActivateService<MelnoNo.BasicRuntime.Services.MeasuringService>();

                // The stored measurements are only restored when the measuring service is
                // available; otherwise they are skipped and the flight service is still looked up.
                if (_svcMeasuring != null)
                foreach (MeasuringToolSettings.Measurement measurement in _settings.Measurements)
                {
                    // Each stored measurement is decoded from hex WKB with XYZ ordinates, and its
                    // integer mode is cast back to the enum.
                    WKBReader reader = new WKBReader();
                    reader.HandleOrdinates = Ordinates.XYZ;
                    IGeometry geo = reader.Read(Shared.Classes.Tools.HEXStringToByteArray(measurement.WKB));
                    MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode mode = (MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode) measurement.MeasuringMode;
                    // An empty geometry skips the measurement.
                    if (!geo.IsEmpty)
                    {
                        // For a line of sight, the camera is moved to the first stored point while
                        // the measurement is rebuilt; the saved position is restored once the
                        // second point has been added.
                        Location camPos = _ctrlViewer.Runtime.Camera.Position;
                        Location point = new Location(geo.Coordinates[0].X, geo.Coordinates[0].Y, geo.Coordinates[0].Z);
                        if (mode == MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.LineOfSight)
                        {
                            _ctrlViewer.Runtime.Camera.Position = point;
                        }
                        // Starts a measurement with the stored width, color and on-top flag, gives
                        // it the first stored point through UpdateMeasure and restores its name;
                        // the switch then adds the points for its mode.
                        _svcMeasuring.Begin((MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode)measurement.MeasuringMode, measurement.Width, Converter.StringToColor(measurement.Color), measurement.AlwaysOnTop);
                        _svcMeasuring.UpdateMeasure(point);
                        _svcMeasuring.CurrentMeasurement.Name = measurement.Name;

                        switch (mode)
                        {
                            case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.LineOfSight:
                                if (geo.Coordinates.Length >= 1)
                                {
                                    Coordinate c = geo.Coordinates[1];
                                    _svcMeasuring.AddSegment(new Location(c.X, c.Y, c.Z));
                                    _ctrlViewer.Runtime.Camera.Position = camPos;
                                }
                                break;
                            case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Distance:
                            case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Height:
                            case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.BoundingBox:
                                // Only the first and the last coordinate are used; a geometry with
                                // fewer than two coordinates gets no segment before Stop.
                                if (geo.Coordinates.Length >= 2)
                                {
                                    Coordinate c = geo.Coordinates[geo.Coordinates.Length - 1];
                                    Location p2 = new Location(c.X, c.Y, c.Z);
                                    // A clone of the first point becomes the first segment, then
                                    // the last coordinate becomes the end point.
                                    _svcMeasuring.AddSegment(point.Clone());
                                    _svcMeasuring.UpdateMeasure(p2);
                                    _svcMeasuring.UpdateMeasure(p2); //On purpose! A problem with triangulation is fixed this way :(
                                    _svcMeasuring.AddSegment(p2);
                                }
                                break;
                            case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.ReferencePoints:
                            case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Triangle:
                                // Every coordinate is first set as the current point and then
                                // added as a segment.
                                foreach (Coordinate c in geo.Coordinates)
                                {
                                    Location p2 = new Location(c.X, c.Y, c.Z);
                                    _svcMeasuring.UpdateMeasure(p2);
                                    _svcMeasuring.AddSegment(p2);
                                }
                                break;
                            case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Path:
                            case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Area:
                            case MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Wall:
                                int cPoints = 0;
                                foreach (Coordinate c in geo.Coordinates)
                                {
                                    // Area and wall geometries were stored with their closing
                                    // point, which is skipped: a square stored as 5 coordinates
                                    // stops when the counter reaches 5, after 4 points. Because of
                                    // the short-circuit, the counter is not incremented for Path,
                                    // so every path point is added.
                                    if (mode != MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Path && ++cPoints == geo.Coordinates.Length)
                                        break; //do not re-add the first point if we are supposed to close it!
                                    Location p2 = new Location(c.X, c.Y, c.Z);
                                    _svcMeasuring.UpdateMeasure(p2);
                                    _svcMeasuring.AddSegment(p2);
                                }
                                break;
                            default:
                                if (System.Diagnostics.Debugger.IsAttached)
                                    System.Diagnostics.Debugger.Break();
                                break;
                        }
                        // Stop ends each replayed measurement, whatever its mode.
                        _svcMeasuring.Stop();
                    }
                }

                // The flight service is looked up for every load, even when there is no measuring
                // service.
                _svcFlight = e.Value.ServiceManager.TryActivateService<MelnoNo.BasicRuntime.Services.FlightService>();
            }
            catch (Exception ex)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            }
            finally
            {
                // The base handler runs in finally, so it runs whether or not the replay failed.
                base.OnModelLoaded(sender, e);
            }
        }

        private void OnExport2DPointsDxfItemClick(object sender, EventArgs e)
        {
            ExportAsPointDxf(false);
        }

        private void OnExport3DPointsDxfItemClick(object sender, EventArgs e)
        {
            ExportAsPointDxf(true);
        }

        /// <summary>
        /// The 2D polyline export always writes Z as 0.
        /// </summary>
        private void OnExport2DPolyLineDxfItemClick(object sender, EventArgs e)
        {
            ExportAsPolyLine2DDxf();
        }

        private void OnExport3DPolyLineDxfItemClick(object sender, EventArgs e)
        {
            ExportAsPolyLine3DDxf(false);
        }

        /// <summary>
        /// The planar variant flattens every line to a single height; see ExportAsPolyLine3DDxf.
        /// </summary>
        private void OnExport3DPolyLineDxfPlanarItemClick(object sender, EventArgs e)
        {
            ExportAsPolyLine3DDxf(true);
        }

        /// <summary>
        /// Writes every node of the selected measurements as a white DXF point on a layer per row,
        /// with Z set to 0 in the 2D variant. The coordinates are written as they are; the minimum
        /// X, Y and Z are only reported in the success message as the coordinate offset.
        /// </summary>
        private void ExportAsPointDxf(Boolean bUseZ)
        {
            try
            {
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    SaveFileDialog frm = new SaveFileDialog();
                    frm.Filter = MelnoNo.DesktopViewer.Properties.Resources.strDxfFileFilter;
                    frm.DefaultExt = ".dxf";
                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        DxfDocument doc = new DxfDocument(DxfVersion.AutoCad2013);
                        AciColor color = new AciColor(Color.White);
                        List<netDxf.Entities.Point> points = new List<netDxf.Entities.Point>();
                        decimal minX, minY;
                        decimal minZ = Decimal.MaxValue;
                        // Chained assignment: the minima of X, Y and Z all start at
                        // Decimal.MaxValue.
                        minX = minY = minZ;
                        decimal maxX, maxY, maxZ;
                        maxX = maxY = maxZ = Decimal.MinValue;
                        int j = 0;
                        foreach (DataGridViewRow row in _gvMeasurements.SelectedRows)
                        {
                            MelnoNo.BasicRuntime.Services.MeasuringService.Measurement m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)row.Tag;
                            String name = (String)row.Cells[2].Value;

                            // The layer is named after the row's name cell, or "Points_" plus the
                            // row counter j, so the first unnamed row gets "Points_0".
                            Layer layer = new Layer(!String.IsNullOrEmpty(name) ? name : "Points_" + j);

                            foreach (Location l in m.Nodes)
                            {
                                netDxf.Entities.Point point = new netDxf.Entities.Point(new netDxf.Vector3(Convert.ToSingle(l.Geo.X), Convert.ToSingle(l.Geo.Y), bUseZ ? Convert.ToSingle(l.Geo.Z) : 0))
                                {
                                    Layer = layer,
                                    Color = color
                                };
                                minX = Math.Min(minX, l.Geo.X);
                                minY = Math.Min(minY, l.Geo.Y);
                                minZ = Math.Min(minZ, l.Geo.Z);
                                maxX = Math.Max(maxX, l.Geo.X);
                                maxY = Math.Max(maxY, l.Geo.Y);
                                maxZ = Math.Max(maxZ, l.Geo.Z);
                                points.Add(point);
                            }
                            j++;
                        }
                        foreach (netDxf.Entities.Point point in points)
                        {
                            doc.AddEntity(point);
                        }

                        // false asks netDxf for a text DXF file, not a binary one.
                        doc.Save(frm.FileName, false);

                        string offset = "X: " + minX.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
                        offset += "Y: " + minY.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
                        // The 2D variant reports a Z offset of 0, since all points were written at
                        // that height.
                        offset += "Z: " + (bUseZ ? minZ.ToString(CultureInfo.InvariantCulture) : Convert.ToString(0));

                        TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strSuccess, MelnoNo.WebViewer.Properties.Resources.strSelectedRecordsSaved + Environment.NewLine + Environment.NewLine + MelnoNo.DesktopViewer.Properties.Resources.strCoordinateOffset + Environment.NewLine + offset, SystemIcons.Information, MessageBoxButtons.OK, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Writes each selected measurement as an open white polyline at Z 0 on its own layer, and
        /// reports the smallest X and Y as the offset with Z 0.
        /// </summary>
        private void ExportAsPolyLine2DDxf()
        {
            try
            {
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    SaveFileDialog frm = new SaveFileDialog();
                    frm.Filter = MelnoNo.DesktopViewer.Properties.Resources.strDxfFileFilter;
                    frm.DefaultExt = ".dxf";
                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        DxfDocument doc = new DxfDocument(DxfVersion.AutoCad2013);
                        AciColor color = new AciColor(Color.White);
                        List<Polyline> polyLines = new List<Polyline>();
                        decimal minX, minY;
                        minX = minY = Decimal.MaxValue;
                        decimal maxX, maxY;
                        maxX = maxY = Decimal.MinValue;
                        int j = 0;
                        foreach (DataGridViewRow row in _gvMeasurements.SelectedRows)
                        {
                            MelnoNo.BasicRuntime.Services.MeasuringService.Measurement m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)row.Tag;
                            String name = (String)row.Cells[2].Value;

                            Layer layer = new Layer(!String.IsNullOrEmpty(name) ? name : "Line_" + j);

                            List<PolylineVertex> vertexes = new List<PolylineVertex>();
                            foreach (Location l in m.Nodes)
                            {
                                vertexes.Add(new PolylineVertex(Convert.ToDouble(l.Geo.X), Convert.ToDouble(l.Geo.Y), 0));
                                minX = Math.Min(minX, l.Geo.X);
                                minY = Math.Min(minY, l.Geo.Y);
                                maxX = Math.Max(maxX, l.Geo.X);
                                maxY = Math.Max(maxY, l.Geo.Y);
                            }
                            Polyline polyLine = new Polyline(vertexes, false) { Color = color, Layer = layer };
                            polyLines.Add(polyLine);
                            j++;
                        }
                        foreach (Polyline polyLine in polyLines)
                        {
                            doc.AddEntity(polyLine);
                        }

                        doc.Save(frm.FileName, false);

                        string offset = "X: " + minX.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
                        offset += "Y: " + minY.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
                        offset += "Z: " + 0;

                        TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strSuccess, MelnoNo.WebViewer.Properties.Resources.strSelectedRecordsSaved + Environment.NewLine + Environment.NewLine + MelnoNo.DesktopViewer.Properties.Resources.strCoordinateOffset + Environment.NewLine + offset, SystemIcons.Information, MessageBoxButtons.OK, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Writes each selected measurement as a white polyline, either with the real node heights
        /// or, in the planar variant, with every vertex at one height. After writing, it reports
        /// the smallest X, Y and Z of the written vertices as the offset.
        /// </summary>
        private void ExportAsPolyLine3DDxf(Boolean bWritePlanarLine)
        {
            try
            {
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    var frm = new SaveFileDialog();
                    frm.Filter = MelnoNo.DesktopViewer.Properties.Resources.strDxfFileFilter;
                    frm.DefaultExt = ".dxf";
                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        var doc = new DxfDocument(DxfVersion.AutoCad2013);
                        var color = new AciColor(Color.White);

                        var polyLines = new List<Polyline>();

                        // These extremes are declared before the row loop, so the planar height of
                        // a row comes from the heights of that row and of every row before it.
                        decimal minZ = Decimal.MaxValue;
                        decimal maxZ = Decimal.MinValue;

                        int j = 0;
                        foreach (DataGridViewRow row in _gvMeasurements.SelectedRows)
                        {
                            MelnoNo.BasicRuntime.Services.MeasuringService.Measurement m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)row.Tag;
                            String name = (String)row.Cells[2].Value;

                            Layer layer = new Layer(!String.IsNullOrEmpty(name) ? name : "Line_" + j);
                            List<PolylineVertex> vertexes = new List<PolylineVertex>();
                            //write vertices
                            foreach (Location l in m.Nodes)
                            {
                                if (!bWritePlanarLine)
                                {
                                    vertexes.Add(new PolylineVertex(Convert.ToSingle(l.Geo.X), Convert.ToSingle(l.Geo.Y), Convert.ToSingle(l.Geo.Z)));
                                }
                                minZ = Math.Min(minZ, l.Geo.Z);
                                maxZ = Math.Max(maxZ, l.Geo.Z);
                            }
                            if (bWritePlanarLine)
                            {
                                // The planar height lies midway between the extremes: heights 10
                                // and 14 give 12.
                                decimal planarHeight = (maxZ + minZ) / 2;
                                foreach (Location l in m.Nodes)
                                {
                                    vertexes.Add(new PolylineVertex(Convert.ToSingle(l.Geo.X), Convert.ToSingle(l.Geo.Y), Convert.ToSingle(planarHeight)));
                                }
                            }
                            // Polylines for area and wall measurements are closed; all other modes
                            // stay open.
                            Polyline polyLine = new Polyline(vertexes, m.Mode == MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Area || m.Mode == MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Wall) { Color = color, Layer = layer };
                            polyLines.Add(polyLine);
                            j++;
                        }

                        // A second pass over the written vertices finds the reported offset, so in
                        // the planar variant the Z offset is the flattened height.
                        double minX, minY, minZ1;
                        double maxX, maxY, maxZ1;
                        minX = minY = minZ1 = float.MaxValue;
                        maxX = maxY = maxZ1 = float.MinValue;

                        foreach (Polyline polyLine in polyLines)
                        {
                            foreach (PolylineVertex vertex in polyLine.Vertexes)
                            {
                                minX = Math.Min(minX, vertex.Location.X);
                                minY = Math.Min(minY, vertex.Location.Y);
                                minZ1 = Math.Min(minZ1, vertex.Location.Z);

                                maxX = Math.Max(maxX, vertex.Location.X);
                                maxY = Math.Max(maxY, vertex.Location.Y);
                                maxZ1 = Math.Max(maxZ1, vertex.Location.Z);

                            }

                            doc.AddEntity(polyLine);
                        }

                        doc.Save(frm.FileName, false);

                        string offset = "X: " + Converter.ToExactString(minX) + Environment.NewLine;
                        offset += "Y: " + Converter.ToExactString(minY) + Environment.NewLine;
                        offset += "Z: " + Converter.ToExactString(minZ1);

                        TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strSuccess, MelnoNo.WebViewer.Properties.Resources.strSelectedRecordsSaved + Environment.NewLine + Environment.NewLine + MelnoNo.DesktopViewer.Properties.Resources.strCoordinateOffset + Environment.NewLine + offset, SystemIcons.Information, MessageBoxButtons.OK, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        private void OnExport3DPolyLineSkpItemClick(object sender, EventArgs e)
        {
            ExportAsPolyLine3DSkp(false);
        }

        private void OnExport3DPolyLineSkpPlanarItemClick(object sender, EventArgs e)
        {
            ExportAsPolyLine3DSkp(true);
        }

        /// <summary>
        /// Collects one named coordinate list per selected measurement and hands all of them to
        /// SkpExporter, with the real node heights or, in the planar variant, the midpoint height.
        /// The smallest X, Y and Z are reported as the offset.
        /// </summary>
        private void ExportAsPolyLine3DSkp(Boolean bWritePlanarLine)
        {
            try
            {
                SaveFileDialog frm = new SaveFileDialog();
                frm.Filter = MelnoNo.DesktopViewer.Properties.Resources.strSkpFileFilter;
                frm.DefaultExt = ".skp";
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    IList<Pair<String, IList<Coordinate>>> metadata = new List<Pair<String, IList<Coordinate>>>();

                    decimal minX, minY;
                    decimal minZ = Decimal.MaxValue;
                    // Chained assignment: the minima of X, Y and Z all start at Decimal.MaxValue.
                    // The extremes are kept across rows, as in the DXF variant.
                    minX = minY = minZ;
                    decimal maxZ = Decimal.MinValue;

                    foreach (DataGridViewRow row in _gvMeasurements.SelectedRows)
                    {
                        IList<Coordinate> lineString = new List<Coordinate>();
                        Pair<string, IList<Coordinate>> metaFeature = new Pair<string, IList<Coordinate>>(((MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)row.Tag).Name, lineString);
                        foreach (Location l in new List<Location>(((MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)row.Tag).Nodes))
                        {
                            if (!bWritePlanarLine)
                            {
                                lineString.Add(new CoordinateZ(Convert.ToDouble(l.Geo.X), Convert.ToDouble(l.Geo.Y), Convert.ToDouble(l.Geo.Z)));
                            }
                            minX = Math.Min(minX, l.Geo.X);
                            minY = Math.Min(minY, l.Geo.Y);
                            minZ = Math.Min(minZ, l.Geo.Z);
                            maxZ = Math.Max(maxZ, l.Geo.Z);
                        }
                        if (bWritePlanarLine)
                        {
                            decimal planarHeight = (maxZ + minZ) / 2;
                            foreach (Location l in ((MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)row.Tag).Nodes)
                            {
                                lineString.Add(new CoordinateZ(Convert.ToDouble(l.Geo.X), Convert.ToDouble(l.Geo.Y), Convert.ToDouble(planarHeight)));
                            }
                        }
                        metadata.Add(metaFeature);
                    }

                    MelnoNo.DesktopViewer.Utils.SkpExporter.ExportPolylines(frm.FileName, metadata);

                    string offset = "X: " + minX.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
                    offset += "Y: " + minY.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
                    offset += "Z: " + minZ.ToString(CultureInfo.InvariantCulture);

                    TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strSuccess, MelnoNo.WebViewer.Properties.Resources.strSelectedRecordsSaved + Environment.NewLine + Environment.NewLine + MelnoNo.DesktopViewer.Properties.Resources.strCoordinateOffset + Environment.NewLine + offset, SystemIcons.Information, MessageBoxButtons.OK, null);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        private void OnExport3DTrianglesDxfPlanarItemClick(object sender, EventArgs e)
        {
            ExportAsTrianglesDxf();
        }

        private void OnExport3DTrianglesShapeItemClick(object sender, EventArgs e)
        {
            ExportAsTrianglesShp(true);
        }

        /// <summary>
        /// Writes triangles as DXF 3D faces in the measurement's own color. Area and triangle
        /// measurements use the measurement's triangles. Reference points are first triangulated
        /// with a conforming Delaunay triangulation of their nodes. Other modes are skipped and do
        /// not advance the layer counter.
        /// </summary>
        private void ExportAsTrianglesDxf()
        {
            try
            {
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    SaveFileDialog frm = new SaveFileDialog();
                    frm.Filter = MelnoNo.DesktopViewer.Properties.Resources.strDxfFileFilter;
                    frm.DefaultExt = ".dxf";
                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        DxfDocument doc = new DxfDocument(DxfVersion.AutoCad2013);

                        double minX, minY;
                        double minZ = float.MaxValue;
                        // Chained assignment: the minima start at float.MaxValue and the maxima at
                        // float.MinValue, held in doubles.
                        minX = minY = minZ;
                        double maxX, maxY;
                        double maxZ = float.MinValue;
                        maxX = maxY = maxZ;

                        int j = 0;
                        foreach (DataGridViewRow row in _gvMeasurements.SelectedRows)
                        {
                            MelnoNo.BasicRuntime.Services.MeasuringService.Measurement m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)row.Tag;
                            String name = (String)row.Cells[2].Value;

                            Layer layer = new Layer(!String.IsNullOrEmpty(name) ? name : "Triangle_" + j);

                            AciColor color = new AciColor(((MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)row.Tag).Color);

                            if (m.Mode == MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Area || m.Mode == MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Triangle)
                            {
                                foreach (ITriangle triangle in ((MelnoNo.BasicRuntime.Services.MeasuringService.Measurement)row.Tag).Triangles)
                                {
                                    var v1 = new netDxf.Vector3(Convert.ToDouble(triangle.v1.X), Convert.ToDouble(triangle.v1.Y), Convert.ToDouble(triangle.v1.Z));
                                    var v2 = new netDxf.Vector3(Convert.ToDouble(triangle.v2.X), Convert.ToDouble(triangle.v2.Y), Convert.ToDouble(triangle.v2.Z));
                                    var v3 = new netDxf.Vector3(Convert.ToDouble(triangle.v3.X), Convert.ToDouble(triangle.v3.Y), Convert.ToDouble(triangle.v3.Z));
                                    // A 3D face has four corners; repeating the first vertex as
                                    // the fourth makes a triangle.
                                    netDxf.Entities.Face3d tri = new netDxf.Entities.Face3d(v1, v2, v3, v1);

                                    minZ = Math.Min(minZ, v1.Z);
                                    maxZ = Math.Max(maxZ, v1.Z);
                                    minZ = Math.Min(minZ, v2.Z);
                                    maxZ = Math.Max(maxZ, v2.Z);
                                    minZ = Math.Min(minZ, v3.Z);
                                    maxZ = Math.Max(maxZ, v3.Z);
                                    minX = Math.Min(minX, v1.X);
                                    maxX = Math.Max(maxX, v1.X);
                                    minX = Math.Min(minX, v2.X);
                                    maxX = Math.Max(maxX, v2.X);
                                    minX = Math.Min(minX, v3.X);
                                    maxX = Math.Max(maxX, v3.X);
                                    minY = Math.Min(minY, v1.Y);
                                    maxY = Math.Max(maxY, v1.Y);
                                    minY = Math.Min(minY, v2.Y);
                                    maxY = Math.Max(maxY, v2.Y);
                                    minY = Math.Min(minY, v3.Y);
                                    maxY = Math.Max(maxY, v3.Y);

                                    tri.Color = color;
                                    tri.Layer = layer;
                                    doc.AddEntity(tri);
                                }
                            }
                            else if (m.Mode == MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.ReferencePoints)
                            {
                                // calculate tri mesh
                                double innerMinZ = Double.MaxValue;
                                double innerMaxZ = Double.MinValue;

                                ConformingDelaunayTriangulationBuilder bld = new ConformingDelaunayTriangulationBuilder();
                                List<IPoint> sites = new List<IPoint>();

                                foreach (Location node in  m.Nodes)
                                {
                                    innerMinZ = Math.Min(innerMinZ, (double)node.Geo.Z);
                                    innerMaxZ = Math.Max(innerMaxZ, (double)node.Geo.Z);
                                    sites.Add(new NetTopologySuite.Geometries.Point((double)node.Geo.X, (double)node.Geo.Y, (double)node.Geo.Z));
                                }

                                // The nodes become the triangulation sites with their Z values, so
                                // the resulting triangles keep the measured heights.
                                bld.SetSites(new MultiPoint(sites.ToArray()));
                                IGeometryCollection polys = bld.GetTriangles(NetTopologySuite.Geometries.GeometryFactory.Default);

                                if (polys.Count > 0)
                                {
                                    foreach (IGeometry geo in polys.Geometries)
                                    {
                                        if (geo is IPolygon)
                                        {
                                            Coordinate[] coords = ((IPolygon)geo).Coordinates;
                                            // A closed triangle ring has four coordinates, with
                                            // the last equal to the first, so only such polygons
                                            // become faces.
                                            if (coords.Length == 4)
                                            {
                                                var v1 = new netDxf.Vector3(coords[0].X, coords[0].Y, coords[0].Z);
                                                var v2 = new netDxf.Vector3(coords[1].X, coords[1].Y, coords[1].Z);
                                                var v3 = new netDxf.Vector3(coords[2].X, coords[2].Y, coords[2].Z);
                                                netDxf.Entities.Face3d tri = new netDxf.Entities.Face3d(v1, v2, v3, v1);

                                                minZ = Math.Min(minZ, v1.Z);
                                                maxZ = Math.Max(maxZ, v1.Z);
                                                minZ = Math.Min(minZ, v2.Z);
                                                maxZ = Math.Max(maxZ, v2.Z);
                                                minZ = Math.Min(minZ, v3.Z);
                                                maxZ = Math.Max(maxZ, v3.Z);
                                                minX = Math.Min(minX, v1.X);
                                                maxX = Math.Max(maxX, v1.X);
                                                minX = Math.Min(minX, v2.X);
                                                maxX = Math.Max(maxX, v2.X);
                                                minX = Math.Min(minX, v3.X);
                                                maxX = Math.Max(maxX, v3.X);
                                                minY = Math.Min(minY, v1.Y);
                                                maxY = Math.Max(maxY, v1.Y);
                                                minY = Math.Min(minY, v2.Y);
                                                maxY = Math.Max(maxY, v2.Y);
                                                minY = Math.Min(minY, v3.Y);
                                                maxY = Math.Max(maxY, v3.Y);

                                                tri.Color = color;
                                                tri.Layer = layer;
                                                doc.AddEntity(tri);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Rows with any other mode are skipped and do not advance j, so
                                // default layer names stay consecutive among the rows that are
                                // written.
                                continue;
                            }

                            j++;
                        }

                        doc.Save(frm.FileName, false);

                        // The offset reports the smallest X, Y and Z over all written face
                        // corners.
                        string offset = "X: " + Converter.ToExactString(minX) + Environment.NewLine;
                        offset += "Y: " + Converter.ToExactString(minY) + Environment.NewLine;
                        offset += "Z: " + Converter.ToExactString(minZ);

                        TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strSuccess, MelnoNo.WebViewer.Properties.Resources.strSelectedRecordsSaved + Environment.NewLine + Environment.NewLine + MelnoNo.DesktopViewer.Properties.Resources.strCoordinateOffset + Environment.NewLine + offset, SystemIcons.Information, MessageBoxButtons.OK, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.WebViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Writes triangles as shapefile polygons. Area and triangle measurements use their own
        /// triangles, closed as v1, v2, v3, v1; reference points are triangulated by conforming
        /// Delaunay first. The writer gets no attribute table.
        /// </summary>
        private void ExportAsTrianglesShp(Boolean bUseZ)
        {
            try
            {
                if (_gvMeasurements.SelectedRows.Count > 0)
                {
                    SaveFileDialog frm = new SaveFileDialog();
                    frm.Filter = MelnoNo.DesktopViewer.Properties.Resources.strShapeFileFilter;
                    frm.DefaultExt = ".shp";
                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        IList<IPolygon> geometries = new List<IPolygon>();
                        List<Pair<double>> minMaxHeights = new List<Pair<double>>();

                        foreach (DataGridViewRow row in _gvMeasurements.SelectedRows)
                        {
                            MelnoNo.BasicRuntime.Services.MeasuringService.Measurement m = (MelnoNo.BasicRuntime.Services.MeasuringService.Measurement) row.Tag;

                            if (m.Mode == MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Area ||
                                m.Mode == MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.Triangle)
                            {
                                foreach (ITriangle triangle in m.Triangles)
                                {
                                    // Repeating v1 closes the ring, which gives the four
                                    // coordinates a linear ring needs.
                                    var coordinates = new IVertex[] { triangle.v1, triangle.v2, triangle.v3, triangle.v1 };
                                    List<Coordinate> coords = new List<Coordinate>(4);
                                    Double minHeight = Double.MaxValue;
                                    Double maxHeight = Double.MinValue;

                                    foreach (var coordinate in coordinates)
                                    {
                                        minHeight = Math.Min(minHeight, (double)coordinate.Z);
                                        maxHeight = Math.Max(maxHeight, (double)coordinate.Z);
                                    }

                                    if (bUseZ)
                                    {
                                        foreach (var coordinate in coordinates)
                                        {
                                            coords.Add(new CoordinateZ(Convert.ToDouble(coordinate.X),
                                                Convert.ToDouble(coordinate.Y), Convert.ToDouble(coordinate.Z)));
                                        }
                                    }
                                    else
                                    {
                                        foreach (Location loc in coordinates)
                                        {
                                            coords.Add(new Coordinate(Convert.ToDouble(loc.Geo.X), Convert.ToDouble(loc.Geo.Y)));
                                        }
                                    }

                                    ILinearRing ring = NetTopologySuite.Geometries.GeometryFactory.Default.CreateLinearRing(coords.ToArray());
                                    IPolygon polygon = NetTopologySuite.Geometries.GeometryFactory.Default.CreatePolygon(ring, null);
                                    geometries.Add(polygon);
                                    minMaxHeights.Add(new Pair<double>(minHeight, maxHeight));
                                }
                            }
                            else if (m.Mode == MelnoNo.BasicRuntime.Services.MeasuringService.MeasuringMode.ReferencePoints)
                            {
                                double innerMinZ = Double.MaxValue;
                                double innerMaxZ = Double.MinValue;

                                ConformingDelaunayTriangulationBuilder bld = new ConformingDelaunayTriangulationBuilder();
                                List<IPoint> sites = new List<IPoint>();

                                foreach (Location node in m.Nodes)
                                {
                                    innerMinZ = Math.Min(innerMinZ, (double)node.Geo.Z);
                                    innerMaxZ = Math.Max(innerMaxZ, (double)node.Geo.Z);
                                    sites.Add(new NetTopologySuite.Geometries.Point((double)node.Geo.X, (double)node.Geo.Y, (double)node.Geo.Z));
                                }

                                bld.SetSites(new MultiPoint(sites.ToArray()));
                                IGeometryCollection polys = bld.GetTriangles(NetTopologySuite.Geometries.GeometryFactory.Default);
                                
                                // The Delaunay polygons are added as they are, and a single height
                                // range is recorded for the whole set of triangles of that
                                // measurement.
                                if (polys.Count > 0)
                                {
                                    foreach (IGeometry geo in polys)
                                    {
                                        if (geo is IPolygon)
                                        {
                                            geometries.Add((IPolygon) geo);
                                        }
                                    }
                                    minMaxHeights.Add(new Pair<double>(innerMinZ, innerMaxZ));
                                }
                            }
                        }

                        MelnoNo.BasicRuntime.Overlays.ShapeFile.WritePolygonShape(frm.FileName, geometries, bUseZ, null);
                        TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strSuccess, MelnoNo.DesktopViewer.Properties.Resources.strSelectedRecordsSaved, SystemIcons.Information, MessageBoxButtons.OK, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            }
        }

        #endregion

        #region Event handling methods

        #region Notification

        /// <summary>
        /// Sets the started text on the notification bar and hands the bar to the viewer to
        /// display.
        /// </summary>
        protected void OnMeasurementStartedTool(object sender, EventArgs<MelnoNo.BasicRuntime.Services.MeasuringService.Measurement> args)
        {
            this._notificationBar.Text = MelnoNo.DesktopViewer.Properties.Resources.strNotificationMeasuringStarted;
            _ctrlViewer.NotificationBar = this._notificationBar;
        }

        /// <summary>
        /// Removing the viewer's bar ends the notification once the measurement finishes.
        /// </summary>
        protected void OnMeasurementFinishedTool(object sender, EventArgs<MelnoNo.BasicRuntime.Services.MeasuringService.Measurement> args)
        {
            this._ctrlViewer.NotificationBar = null;
        }

        /// <summary>
        /// Canceling removes the notification bar in the same way as finishing.
        /// </summary>
        protected void OnMeasurementCanceledTool(object sender, EventArgs args)
        {
            this._ctrlViewer.NotificationBar = null;
        }

        #endregion

        #endregion

        #endregion
    }
}
