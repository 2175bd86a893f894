/*
 * Lets the user edit the display and height settings of one feature layer while the scene shows
 * each change at once. OnFormLoad reads the current state from the feature service into the
 * controls. Each event handler then pushes its change to the service, copies the same value into
 * the layer wrapper, sets the dirty flag and usually calls Render. A guard flag keeps the height
 * handlers from writing values back while the load is filling the controls. On closing, the dirty
 * flag becomes the dialog result, so the caller can tell whether anything was changed.
 */
using MelnoNo.BasicRuntime;
using MelnoNo.DesktopRuntime.Services.Feature;
using MelnoNo.DesktopViewer.Properties;
using CityViewer.XML.Tools;
using log4net;
using Shared.Classes;
using Shared.ProxyClient.XML;
using Shared.UI.Controls.ColorChooser;
using Shared.UI.Forms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using static CityViewer.XML.Tools.VectorDataSettings;

namespace MelnoNo.DesktopViewer.UI.Tools.VectorData
{
    public partial class LayerPropertiesForm : TemplateDialogForm
    {
        /// <summary>
        /// Position of the layer in the feature service; every service call in this form is
        /// addressed by this index.
        /// </summary>
        private readonly int _iLayerIndex;
        /// <summary>
        /// Layer description that mirrors every setting applied to the service, so the caller can
        /// keep or store the edited values.
        /// </summary>
        private readonly LayerWrapper _wrapper;
        /// <summary>
        /// Palette handed to the colour chooser dialog.
        /// </summary>
        private readonly List<Color> _listColors;
        private readonly FeatureService _svcFeature;
        private readonly BasicRuntime.BasicRuntime _runtime;
        /// <summary>
        /// Directory where chosen symbols are written as files; it is created on demand when the
        /// first symbol is saved.
        /// </summary>
        private readonly string _strProjectSymbolPath;
        /// <summary>
        /// Its column names become the choices of the relative-height attribute combo box.
        /// </summary>
        private readonly DataTable _dataTable;

        /// <summary>
        /// True only while OnFormLoad fills the controls. Setting Checked, SelectedItem or Value
        /// from code raises the CheckedChanged, SelectedIndexChanged and ValueChanged events of the
        /// height controls, and this flag makes those handlers return early.
        /// </summary>
        private bool _bUpdatingValues;
        /// <summary>
        /// Set by any handler that applied a change; OnFormClosing turns it into OK or Cancel.
        /// </summary>
        private bool _bDirty;

        public LayerPropertiesForm(BasicRuntime.BasicRuntime runtime, FeatureService svcFeature, string strProjectSymbolPath, int iLayerIndex, LayerWrapper wrapper, DataTable dt, List<Color> listColors)
        {
            InitializeComponent();

            _dataTable = dt;
            _svcFeature = svcFeature;
            _iLayerIndex = iLayerIndex;
            _wrapper = wrapper;
            _listColors = listColors;
            _runtime = runtime;
            _strProjectSymbolPath = strProjectSymbolPath;

            // With visual styles the tab page paints its own background, so the height group and
            // its check group boxes are set to white to match it.
            if (_tabDisplay.UseVisualStyleBackColor && Application.RenderWithVisualStyles && _ctrlTabs.Appearance == TabAppearance.Normal)
            { 
                _grpHeight.BackColor = _checkRelHeight.BackColor = _checkAbsHeight.BackColor = _checkLayerOffset.BackColor = Color.White;
            }

            // The trackbar holds the scale times 40, which gives steps of 0.025. For example, a
            // wrapper scale of 1.25 becomes position 50, and the designer maximum of 200 stands
            // for a scale of 5.
            _trackScale.SetValueSafe((int)(_wrapper.Scale * 40));

            // Appends the captions of the three height check boxes, joined by " + ", to the group
            // title. For example, captions "Absolute", "Relative" and "Offset" add "Absolute +
            // Relative + Offset".
            _grpHeight.Text += _checkAbsHeight.CheckBoxText + @" + " + _checkRelHeight.CheckBoxText + @" + " + _checkLayerOffset.CheckBoxText;
        }

        /// <summary>
        /// Loads the image at strPath into the symbol picture box. File URIs are read from disk,
        /// and other URIs are fetched through the shared proxy settings. Any exception is logged
        /// and clears the picture instead of being shown to the user.
        /// </summary>
        private void SetSymbolImage(string strPath)
        {
            Stream stream = null;
            try
            {
                if (!string.IsNullOrEmpty(strPath))
                {
                    // The Uri constructor needs an absolute path or URI; a relative path throws
                    // here and ends in the catch block.
                    Uri sUri = new Uri(strPath);
                    if (sUri.IsFile)
                    {
                        if (File.Exists(strPath))
                        {
                            stream = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                        }
                    }
                    else
                    {
                        stream = ProxySettings.GetInstance().GetWebRequest(strPath).GetResponse().GetResponseStream();
                    }
                    // The image is copied into a new Bitmap so that the picture box no longer
                    // depends on the stream, which is closed in the finally block.
                    using (Image img = Image.FromStream(stream))
                    {
                        _pbSymbol.Image = new Bitmap(img);
                    }
                }
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                _pbSymbol.Image = null;
            }
            finally
            {
                // Closing is wrapped in its own try so that an error while closing is only logged
                // and does not replace an earlier result.
                try
                {
                    if (stream != null)
                    {
                        stream.Close();
                        stream.Dispose();
                    }
                }
                catch (Exception exc)
                {
                    LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                }
            }
        }

        #region " Event-Handler "

        private void OnSelectableCheckClick(object sender, EventArgs e)
        {
            try
            {
                // Applies the flag to the service first and then to the wrapper; if the service
                // throws, the wrapper keeps its old value.
                _svcFeature.SetFeatureLayerSelectable(_iLayerIndex, _checkSelectable.Checked);
                _wrapper.Selectable = _checkSelectable.Checked;
                _bDirty = true;
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exc, true);
            }
        }

        private void OnTooltipVisibleCheckClick(object sender, EventArgs e)
        {
            try
            {
                // Same pattern as the other visibility check boxes: service, wrapper and dirty
                // flag, then a redraw so the change shows at once.
                _svcFeature.SetFeatureLayerToolTipVisible(_iLayerIndex, _checkTooltipVisible.Checked);
                _wrapper.TooltipVisible = _checkTooltipVisible.Checked;
                _bDirty = true;

                _runtime.Render();
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exc, true);
            }
        }

        private void OnScaleTrackScroll(object sender, EventArgs e)
        {
            try
            {
                // Shows the new scale in metres as the tooltip title. For example, position 60
                // shows "1.5 m"; the invariant culture keeps the decimal point a dot in every
                // locale.
                _ttControls.ToolTipTitle = (_trackScale.Value / 40.0f).ToString(CultureInfo.InvariantCulture) + @" m";
                // Divides by 40.0f, the inverse of the factor used in the constructor and in
                // OnFormLoad.
                _svcFeature.SetFeatureLayerScale(_iLayerIndex, _trackScale.Value / 40.0f);
                _wrapper.Scale = _trackScale.Value / 40.0f;
                _bDirty = true;

                _runtime.Render();
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exc, true);
            }
        }

        private void OnLabelsVisibleCheckClick(object sender, EventArgs e)
        {
            try
            {
                // A Click handler rather than CheckedChanged, so setting Checked during the load
                // does not trigger it.
                _svcFeature.SetFeatureLayerLabelsVisible(_iLayerIndex, _checkLabelsVisible.Checked);
                _wrapper.LabelsVisible = _checkLabelsVisible.Checked;
                _bDirty = true;

                _runtime.Render();
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exc, true);
            }
        }

        private void OnGeometryVisibleCheck(object sender, EventArgs e)
        {
            try
            {
                // Pushes the geometry visibility to the service and then mirrors it into the
                // wrapper.
                _svcFeature.SetFeatureLayerGeometryVisible(_iLayerIndex, _checkGeometryVisible.Checked);
                _wrapper.GeometryVisible = _checkGeometryVisible.Checked;
                _bDirty = true;

                _runtime.Render();
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exc, true);
            }
        }

        private void OnMeasureVisibleCheckClick(object sender, EventArgs e)
        {
            try
            {
                // Pushes the measure visibility to the service and then mirrors it into the
                // wrapper.
                _svcFeature.SetFeatureLayerMeasureVisible(_iLayerIndex, _checkMeasureVisible.Checked);
                _wrapper.MeasureVisible = _checkMeasureVisible.Checked;
                _bDirty = true;

                _runtime.Render();
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exc, true);
            }
        }

        /// <summary>
        /// Shared Click handler for every style radio button. It reads all three groups each time,
        /// so the service always receives a complete point, line and polygon combination, whichever
        /// button was clicked.
        /// </summary>
        private void OnStyleRadioClick(object sender, EventArgs e)
        {
            try
            {
                // Fallback styles that are kept when no radio button in a group is checked, for
                // example when the load matched none of the style codes.
                POINT_REPRESENTATION_STYLE ePoint = POINT_REPRESENTATION_STYLE.Sphere;
                LINE_REPRESENTATION_STYLE eLine = LINE_REPRESENTATION_STYLE.SimpleQuad;
                POLYGON_REPRESENTATION_STYLE ePolygon = POLYGON_REPRESENTATION_STYLE.Simple;
                if (_radioPointCircle.Checked)
                {
                    ePoint = POINT_REPRESENTATION_STYLE.Circle;
                }
                else if (_radioPointSphere.Checked)
                {
                    ePoint = POINT_REPRESENTATION_STYLE.Sphere;
                }
                else if (_radioPointSymbol.Checked)
                {
                    ePoint = POINT_REPRESENTATION_STYLE.Symbol;
                }
                if (_radioLineSimpleQuad.Checked)
                {
                    eLine = LINE_REPRESENTATION_STYLE.SimpleQuad;
                }
                else if (_radioLineSegmentedQuad.Checked)
                {
                    eLine = LINE_REPRESENTATION_STYLE.SegmentedQuad;
                }
                else if (_radioLineSimplePlane.Checked)
                {
                    eLine = LINE_REPRESENTATION_STYLE.SimplePlane;
                }
                else if (_radioLineSegmentedPlane.Checked)
                {
                    eLine = LINE_REPRESENTATION_STYLE.SegmentedPlane;
                }
                else if (_radioLineSimpleLine.Checked)
                {
                    eLine = LINE_REPRESENTATION_STYLE.SimpleLine;
                }
                else if (_radioLineSegmentedLine.Checked)
                {
                    eLine = LINE_REPRESENTATION_STYLE.SegmentedLine;
                }
                if (_radioPolygonSimple.Checked)
                {
                    ePolygon = POLYGON_REPRESENTATION_STYLE.Simple;
                }
                else if (_radioPolygonBordered.Checked)
                {
                    ePolygon = POLYGON_REPRESENTATION_STYLE.Bordered;
                }

                // All three styles are applied in one call before the wrapper is updated.
                _svcFeature.SetFeatureLayerStyle(_iLayerIndex, ePoint, eLine, ePolygon);

                _wrapper.PointStyle = ePoint;
                _wrapper.LineStyle = eLine;
                _wrapper.PolygonStyle = ePolygon;

                _bDirty = true;

                _runtime.Render();
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exc, true);
            }
        }

        /// <summary>
        /// Wired to the check group box and to the original-height radio button. Selecting the
        /// terrain radio unchecks the original one, so its CheckedChanged also reaches this
        /// handler.
        /// </summary>
        private void OnAbsHeightChanged(object sender, EventArgs e)
        {
            try
            {
                // Skips the events raised while OnFormLoad sets the height controls.
                if (_bUpdatingValues)
                {
                    return;
                }
                _wrapper.UseAbsoluteHeightMode = _checkAbsHeight.Checked;
                // Only two modes exist here: AsIs when the original-height radio is checked, OnTop
                // otherwise.
                _wrapper.AbsoluteHeightMode = _radioAbsHeightOriginal.Checked ? AbsoluteHeightMode.AsIs : AbsoluteHeightMode.OnTop;
                _svcFeature.SetFeatureLayerAbsoluteHeightMode(_iLayerIndex, _wrapper.UseAbsoluteHeightMode, _wrapper.AbsoluteHeightMode);
                _bDirty = true;

                _runtime.Render();
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exc, true);
            }
        }

        /// <summary>
        /// Wired to the check group box, the attribute combo box and the add radio button.
        /// Selecting subtract unchecks add, so that change arrives here as well.
        /// </summary>
        private void OnRelHeightChanged(object sender, EventArgs e)
        {
            try
            {
                if (_bUpdatingValues)
                {
                    return;
                }
                // Stays null when the combo box has no selection, for example when the data table
                // has no columns; null is then both stored in the wrapper and sent to the service.
                string strAttributeName = null;
                if (_comboRelHeight.SelectedItem != null)
                {
                    strAttributeName = _comboRelHeight.SelectedItem.ToString();
                }
                _wrapper.RelativeHeightModeAttribute = strAttributeName;
                _wrapper.UseRelativeHeightMode = _checkRelHeight.Checked;
                // Add when the add radio is checked, Subtract in every other case.
                _wrapper.RelativeHeightMode = _radioRelHeightAdd.Checked ? RelativeHeightMode.Add : RelativeHeightMode.Subtract;
                _svcFeature.SetFeatureLayerRelativeHeightMode(_iLayerIndex, _wrapper.UseRelativeHeightMode, strAttributeName, _wrapper.RelativeHeightMode);
                _bDirty = true;

                _runtime.Render();
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exc, true);
            }
        }

        /// <summary>
        /// Fires both when the offset check box toggles and when the numeric value changes, and
        /// always sends the pair of enabled flag and value.
        /// </summary>
        private void OnLayerOffsetChanged(object sender, EventArgs e)
        {
            try
            {
                if (_bUpdatingValues)
                {
                    return;
                }
                // The up-down control works in decimal, and the service and wrapper take a double.
                double dOffset = Convert.ToDouble(_udLayerOffset.Value);
                _wrapper.UseHeightOffset = _checkLayerOffset.Checked;
                _wrapper.HeightOffset = dOffset;
                _svcFeature.SetFeatureLayerHeightOffset(_iLayerIndex, _wrapper.UseHeightOffset, dOffset);
                _bDirty = true;

                _runtime.Render();
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exc, true);
            }
        }

        /// <summary>
        /// Opens the colour chooser with a live preview. Each ColorChanged event sends the colour
        /// to the service, but the wrapper is only updated when the dialog ends with OK.
        /// </summary>
        private void OnColorBtnClick(object sender, EventArgs e)
        {
            try
            {
                ColorChooser dlg = new ColorChooser(true, _listColors);
                dlg.ColorChanged += delegate
                {
                    _svcFeature.SetFeatureLayerColor(_iLayerIndex, dlg.Color);
                };
                // Starts the chooser from the wrapper colour, alpha included.
                dlg.Color = Color.FromArgb(_wrapper.ColorAlpha, _wrapper.ColorRed, _wrapper.ColorGreen, _wrapper.ColorBlue);
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    _svcFeature.SetFeatureLayerColor(_iLayerIndex, dlg.Color);

                    _wrapper.ColorAlpha = dlg.Color.A;
                    _wrapper.ColorRed = dlg.Color.R;
                    _wrapper.ColorGreen = dlg.Color.G;
                    _wrapper.ColorBlue = dlg.Color.B;

                    // The button always shows the colour fully opaque, whatever alpha the layer
                    // uses.
                    _btnColor.BackColor = Color.FromArgb(255, dlg.Color.R, dlg.Color.G, dlg.Color.B);
                    _bDirty = true;

                    _runtime.Render();
                }
                else
                {
                    // On cancel, restores the wrapper colour in the service, undoing any preview
                    // colours sent by the ColorChanged handler.
                    _svcFeature.SetFeatureLayerColor(_iLayerIndex, Color.FromArgb(_wrapper.ColorAlpha, _wrapper.ColorRed, _wrapper.ColorGreen, _wrapper.ColorBlue));
                    _runtime.Render();
                }
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exc, true);
            }
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Overwrites whatever result the dialog had: OK when at least one change was applied,
            // Cancel otherwise.
            DialogResult = _bDirty ? DialogResult.OK : DialogResult.Cancel;
        }

        /// <summary>
        /// Fills every control from the feature service and the wrapper. Nothing is filled unless a
        /// model is loaded and the index is below the layer count; the controls then keep their
        /// designer values. Errors are logged and shown, and the update flag is always reset.
        /// </summary>
        private void OnFormLoad(object sender, EventArgs e)
        {
            _bUpdatingValues = true;
            try
            {
                if (_runtime.IsModelLoaded && _svcFeature.GetFeatureLayerCount() > _iLayerIndex)
                {
                    _textCaption.Text = _wrapper.Title;
                    _checkGeometryVisible.Checked = _svcFeature.IsFeatureLayerGeometryVisible(_iLayerIndex);
                    _checkLabelsVisible.Checked = _svcFeature.AreFeatureLayerLabelsVisible(_iLayerIndex);
                    _checkMeasureVisible.Checked = _svcFeature.IsFeatureLayerMeasureVisible(_iLayerIndex);
                    _checkTooltipVisible.Checked = _svcFeature.IsFeatureLayerToolTipVisible(_iLayerIndex);
                    _checkSelectable.Checked = _svcFeature.IsFeatureLayerSelectable(_iLayerIndex);

                    _checkAbsHeight.Checked = _svcFeature.IsFeatureLayerAbsoluteHeightModeEnabled(_iLayerIndex);

                    // Any mode other than AsIs is shown as the terrain option.
                    if (_svcFeature.GetFeatureLayerAbsoluteHeightMode(_iLayerIndex) == AbsoluteHeightMode.AsIs)
                    {
                        _radioAbsHeightOriginal.Checked = true;
                    }
                    else
                    {
                        _radioAbsHeightTerrain.Checked = true;
                    }

                    _checkRelHeight.Checked = _svcFeature.IsFeatureLayerRelativeHeightModeEnabled(_iLayerIndex);

                    if (_svcFeature.GetFeatureLayerRelativeHeightMode(_iLayerIndex) == RelativeHeightMode.Add)
                    {
                        _radioRelHeightAdd.Checked = true;
                    }
                    else
                    {
                        _radioRelHeightSubtract.Checked = true;
                    }
                    // The combo box is rebuilt from the data table columns each time the form
                    // loads. The layer's height attribute is selected when a column has the same
                    // name; otherwise the first column is selected.
                    _comboRelHeight.Items.Clear();
                    string strName = _svcFeature.GetFeatureLayerHeightAttributeName(_iLayerIndex);
                    object oSelectedItem = null;
                    // Column objects are compared and added by their string form.
                    foreach (object o in _dataTable.Columns)
                    {
                        if (o.ToString() == strName)
                        {
                            oSelectedItem = strName;
                        }
                        _comboRelHeight.Items.Add(o.ToString());
                    }
                    if (oSelectedItem != null)
                    {
                        _comboRelHeight.SelectedItem = oSelectedItem;
                    }
                    else if (_comboRelHeight.Items.Count > 0)
                    {
                        _comboRelHeight.SelectedIndex = 0;
                    }


                    _checkLayerOffset.Checked = _svcFeature.IsFeatureLayerHeightOffsetEnabled(_iLayerIndex);
                    // The service returns the offset as a floating value, which is cast to decimal
                    // for the up-down control.
                    _udLayerOffset.SetValueSafe((decimal)_svcFeature.GetFeatureLayerHeightOffset(_iLayerIndex));

                    // Alpha is forced to 255, as in the colour handler, so the button shows the
                    // colour opaque.
                    _btnColor.BackColor = Color.FromArgb(255, _wrapper.ColorRed, _wrapper.ColorGreen, _wrapper.ColorBlue);

                    // Converted to trackbar units with the same factor of 40. A value outside the
                    // trackbar range leaves the position set by the constructor.
                    float fScale = _svcFeature.GetFeatureLayerScale(_iLayerIndex) * 40;
                    if (fScale >= _trackScale.Minimum && fScale <= _trackScale.Maximum)
                    {
                        _trackScale.SetValueSafe(Convert.ToInt32(fScale));
                    }

                    // Style codes map to buttons as follows: point 0 sphere, 1 circle, 2 symbol. A
                    // code with no matching button leaves all of that group unchecked.
                    _radioPointCircle.Checked = _svcFeature.GetFeatureLayerStyle(_iLayerIndex, FEATURE_REPRESENTATION_TYPE.Point) == 1;
                    _radioPointSphere.Checked = _svcFeature.GetFeatureLayerStyle(_iLayerIndex, FEATURE_REPRESENTATION_TYPE.Point) == 0;
                    _radioPointSymbol.Checked = _svcFeature.GetFeatureLayerStyle(_iLayerIndex, FEATURE_REPRESENTATION_TYPE.Point) == 2;

                    // The picture is loaded only when the layer has a symbol; otherwise it keeps
                    // the designer image.
                    string strSymbol = _svcFeature.GetFeatureLayerSymbol(_iLayerIndex);
                    if (!string.IsNullOrEmpty(strSymbol))
                    {
                        SetSymbolImage(strSymbol);
                    }

                    // Line codes 0 to 5 map in order to simple quad, segmented quad, simple plane,
                    // segmented plane, simple line and segmented line.
                    _radioLineSimpleQuad.Checked = _svcFeature.GetFeatureLayerStyle(_iLayerIndex, FEATURE_REPRESENTATION_TYPE.Line) == 0;
                    _radioLineSegmentedQuad.Checked = _svcFeature.GetFeatureLayerStyle(_iLayerIndex, FEATURE_REPRESENTATION_TYPE.Line) == 1;
                    _radioLineSimplePlane.Checked = _svcFeature.GetFeatureLayerStyle(_iLayerIndex, FEATURE_REPRESENTATION_TYPE.Line) == 2;
                    _radioLineSegmentedPlane.Checked = _svcFeature.GetFeatureLayerStyle(_iLayerIndex, FEATURE_REPRESENTATION_TYPE.Line) == 3;
                    _radioLineSimpleLine.Checked = _svcFeature.GetFeatureLayerStyle(_iLayerIndex, FEATURE_REPRESENTATION_TYPE.Line) == 4;
                    _radioLineSegmentedLine.Checked = _svcFeature.GetFeatureLayerStyle(_iLayerIndex, FEATURE_REPRESENTATION_TYPE.Line) == 5;

                    // Polygon code 0 is simple and 1 is bordered.
                    _radioPolygonSimple.Checked = _svcFeature.GetFeatureLayerStyle(_iLayerIndex, FEATURE_REPRESENTATION_TYPE.Polygon) == 0;
                    _radioPolygonBordered.Checked = _svcFeature.GetFeatureLayerStyle(_iLayerIndex, FEATURE_REPRESENTATION_TYPE.Polygon) == 1;
                    // Only database and web feature service sources get a type text; any other
                    // source type leaves the text box as it was.
                    switch (_wrapper.Type)
                    {
                        case FEATURE_SOURCE_TYPE.DATABASE:
                            _textType.Text = Resources.strDatabase;
                            break;
                        case FEATURE_SOURCE_TYPE.WEB_FEATURE_SERVICE:
                            _textType.Text = Resources.strWfs;
                            break;
                    }
                    _textUri.Text = _wrapper.Source;

                    _textIdAttribute.Text = _svcFeature.GetFeatureLayerIdAttributeName(_iLayerIndex);
                    _textLabelAttribute.Text = _svcFeature.GetFeatureLayerLabelAttributeName(_iLayerIndex);
                    // Shows the same height attribute name that was used to preselect the
                    // relative-height combo box.
                    _textHeightAttribute.Text = _svcFeature.GetFeatureLayerHeightAttributeName(_iLayerIndex);
                    _textScaleAttribute.Text = _svcFeature.GetFeatureLayerScaleAttributeName(_iLayerIndex);
                    _textColorAttribute.Text = _svcFeature.GetFeatureLayerColorAttributeName(_iLayerIndex);
                    _textSymbolAttribute.Text = _svcFeature.GetFeatureLayerSymbolAttributeName(_iLayerIndex);
                    _textActionAttribute.Text = _svcFeature.GetFeatureLayerActionAttributeName(_iLayerIndex);
                }
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                TemplateMessageBox.ShowDialog(this, Resources.strError, exc, true);
            }
            finally
            {
                _bUpdatingValues = false;
            }
        }

        /// <summary>
        /// Lets the user pick a symbol and saves it under the project symbol directory, naming the
        /// file after the MD5 hash of its content, so identical symbols end up in the same file.
        /// The service gets the full path, and the wrapper only the file name.
        /// </summary>
        private void OnSymbolImageClick(object sender, EventArgs e)
        {
            SymbolChooserForm dlg = new SymbolChooserForm();
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    using (Stream streamSymbol = dlg.Symbol)
                    {
                        string strPathName = Shared.Classes.Tools.MD5Hash.ComputeHash(streamSymbol);
                        // Computing the hash reads the stream, so it is rewound before the same
                        // bytes are copied to the file.
                        streamSymbol.Position = 0;
                        if (!Directory.Exists(_strProjectSymbolPath))
                        {
                            Directory.CreateDirectory(_strProjectSymbolPath);
                        }
                        string strFilePath = Path.Combine(_strProjectSymbolPath, strPathName);
                        // FileMode.Create replaces an existing file of the same hash name.
                        using (Stream streamFile = new FileStream(strFilePath, FileMode.Create, FileAccess.Write))
                        {
                            Shared.Classes.Tools.CopyStream(streamSymbol, streamFile);
                        }
                        _svcFeature.SetFeatureLayerSymbol(_iLayerIndex, strFilePath);
                        SetSymbolImage(strFilePath);

                        // Stores only the file name, so the symbol is found again relative to the
                        // project symbol directory.
                        _wrapper.Symbol = Path.GetFileName(strFilePath);
                        _bDirty = true;
                    }
                }
                catch (Exception exc)
                {
                    LogManager.GetLogger(GetType()).Error(exc.Message, exc);
                    TemplateMessageBox.ShowDialog(this, Resources.strError, exc, true);
                }
            }
        }

        #endregion
    }
}
