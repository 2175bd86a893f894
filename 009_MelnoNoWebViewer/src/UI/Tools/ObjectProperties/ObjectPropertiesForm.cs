/*
 * Shows the bounding box, semantic properties and links of a selected model object in a dialog.
 * SetSelection receives an object id, a list of metadata/value pairs and a highlight marker. It
 * first clears the previous display, which disposes the old marker. It then fills the coordinate
 * and size boxes from the marker's box, writes "name: value" lines and collects named links into
 * the combo box. The constructor subscribes to the runtime's model-loaded and model-closed events,
 * which enable the groups or clear the form and disable them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.BasicRuntime.Services;
using static MelnoNo.BasicRuntime.Services.HighlightingService;
using MelnoNo.WebViewer.Utils;
using MelnoNo.WebViewer.Properties;
using Shared.Classes;
using Shared.CCF3;
using Shared.Semantic;
using Shared.UI.Forms;

namespace MelnoNo.WebViewer.UI.Tools.ObjectProperties
{
  /// <summary>
  /// Summary description for ObjectPropertiesForm.
  /// </summary>
  [ComVisible(false)]
  public class ObjectPropertiesForm : TemplateDialogForm, ISetSelectionForm
  {
    /// <summary>
    /// Pairs a display name with a link target; ToString returns the name, so the combo box lists
    /// names while the button uses Link.
    /// </summary>
    protected class NamedLink : Pair<string>
    {
      internal string Name { get { return value1; } }
      internal string Link { get { return value2; } }

      internal NamedLink(string strName, string strLink)
      {
        value1 = strName;
        value2 = strLink;
      }

      public override string ToString()
      {
        return Name;
      }
    }    // internal class NamedLink

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Highlight owned by the form: taken from the selection triple and disposed in ClearSelection
    /// before the next selection replaces it.
    /// </summary>
    private Highlight _hoMarker              = null;
    private GroupBox _grpLinks;
    private Button _btnOpenLink;
    private ComboBox _comboLinks;
    private GroupBox _grpProperties;
    private TextBox _textProperties;
    private GroupBox _grpDimensions;
    private TextBox _textHeight;
    private Label _lblHeight;
    private Label label6;
    private TextBox _textDepth;
    private Label _lblDepth;
    private Label label4;
    private TextBox _textWidth;
    private Label _lblWidth;
    private Label label1;
    private TextBox _textMaxZ;
    private Label _lblMaxZ;
    private TextBox _textMinZ;
    private Label _lblMinZ;
    private TextBox _textMaxY;
    private Label _lblMaxY;
    private TextBox _textMinY;
    private Label _lblMinY;
    private TextBox _textMaxX;
    private Label _lblMaxX;
    private TextBox _textMinX;
    private Label _lblMinX;
    /// <summary>
    /// Supplies the runtime whose model, events and service manager every handler reads.
    /// </summary>
    private readonly ICityViewerControl   _ctrlViewer;

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="ctrl"></param>
    public ObjectPropertiesForm(ICityViewerControl ctrl)
    {
      // Assigned before the event subscriptions below, because the handlers read it.
      _ctrlViewer               = ctrl;
      InitializeComponent();
      _ctrlViewer.Runtime.ModelLoaded   += InitializeUi;
      _ctrlViewer.Runtime.ModelClosed   += ResetUi;
    }  // public ObjectPropertiesForm(...

    #region ISetSelection Members

    /// <summary>
    /// The triple carries the object id, its semantic pairs and its highlight; a null triple leaves
    /// the form cleared and only the links state is refreshed.
    /// </summary>
    public void SetSelection(Triple<IObjectId, IList<Pair<SemanticMetadata, object>>, Highlight> triple, bool bBringToFront)
    {
      // Exit if form is not visibile
      if (!IsHandleCreated)
        return;

      log4net.ILog      logger          = LogManager.GetLogger(GetType());
      try
      {
        // Clear selection
        ClearSelection();
        // Clearing runs first, so old text, links and marker are gone even when the new triple is
        // null or an exception follows.
        if (bBringToFront)
          Show();

        StringBuilder   bld     = new StringBuilder();
        // Skip if no selection
        if (triple != null)
        {
          // 5. Selected geometry and basic properties
          _hoMarker               = triple.value3;
          // 5.1. Geometry
          BoundingBox3D           bBox    = (_hoMarker == null) ? null : (BoundingBox3D)_hoMarker.Geometry;
          // The cast on the line above throws if the marker's geometry is not a BoundingBox3D; the
          // catch block then logs and reports it, and the boxes stay empty.
          if (bBox != null)
          {
            // Min and Max are taken per axis because the two corners need not be ordered; for
            // example X values 12.5 and 3.25 give minX 3.25 and maxX 12.5.
            decimal minX          = Math.Min(bBox.LeftLowerFront.Geo.X, bBox.RightUpperBack.Geo.X);
            decimal maxX          = Math.Max(bBox.LeftLowerFront.Geo.X, bBox.RightUpperBack.Geo.X);
            decimal minY          = Math.Min(bBox.LeftLowerFront.Geo.Y, bBox.RightUpperBack.Geo.Y);
            decimal maxY          = Math.Max(bBox.LeftLowerFront.Geo.Y, bBox.RightUpperBack.Geo.Y);
            decimal minZ          = Math.Min(bBox.LeftLowerFront.Geo.Z, bBox.RightUpperBack.Geo.Z);
            decimal maxZ          = Math.Max(bBox.LeftLowerFront.Geo.Z, bBox.RightUpperBack.Geo.Z);
            // Rounded to three places with the invariant culture, so the separator is always a
            // period; decimal Math.Round rounds midpoints to even, e.g. 1.2345 becomes "1.234".
            _textMinX.Text        = Math.Round(minX, 3).ToString(CultureInfo.InvariantCulture);
            _textMaxX.Text        = Math.Round(maxX, 3).ToString(CultureInfo.InvariantCulture);
            _textMinY.Text        = Math.Round(minY, 3).ToString(CultureInfo.InvariantCulture);
            _textMaxY.Text        = Math.Round(maxY, 3).ToString(CultureInfo.InvariantCulture);
            _textMinZ.Text        = Math.Round(minZ, 3).ToString(CultureInfo.InvariantCulture);
            _textMaxZ.Text        = Math.Round(maxZ, 3).ToString(CultureInfo.InvariantCulture);

            // Sizes are converted to double before rounding, so they follow double arithmetic
            // rather than the decimal path used for the corners.
            _textWidth.Text       = Math.Round((double)bBox.Width,  3).ToString(CultureInfo.InvariantCulture);
            _textDepth.Text       = Math.Round((double)bBox.Depth,  3).ToString(CultureInfo.InvariantCulture);
            _textHeight.Text      = Math.Round((double)bBox.Height, 3).ToString(CultureInfo.InvariantCulture);
          }  // if (bBox != null)
          // 5.2. Object properties
          if (_ctrlViewer.Runtime.Model.IsDistributedCCF && triple.value1.Url != null && triple.value1.Url != ModelUrl.MainURL)
            bld.AppendLine(Properties.Resources.strModel + ": " + triple.value1.Url.Name);
          // 5.2. Object properties
          if (triple.value2 != null && triple.value2.Count > 0)
          {
            // Named links go only to the combo box and are skipped in the text; other values
            // appear only if they are non-empty strings, since "as string" turns any other type
            // into null.
            foreach (Pair<SemanticMetadata, object> pair in triple.value2)
            {
              // Handle urls
              string  strValue   = "";
              if (pair.value1.ValueType == SemanticValueType.NamedLink)
              {
                // The value is parsed into name/link pairs; a non-string value reaches the parser
                // as null.
                foreach (Pair<string> namedLink in Converter.NamedLinksToList(pair.value2 as string))
                {
                  NamedLink   nLink   = new NamedLink(namedLink.value1, namedLink.value2);
                  // Contains compares with Equals, so whether a repeated name/link pair is skipped
                  // depends on the equality of the Pair base type.
                  if (!_comboLinks.Items.Contains(nLink))
                    _comboLinks.Items.Add(nLink);
                }
                // foreach (Pair<string> namedLink in Converter.NamedLinksToList(pair.value2 as string))
                continue;
              }
              else
                strValue      = pair.value2 as string;
              // Append only if own value
              if (!string.IsNullOrEmpty(strValue))
              {
                // Metadata with the ID function is labelled "ID" whatever its column name.
                string    strName     = (pair.value1.Function == SemanticFunction.ID) ? "ID" : pair.value1.ColumnName;
                bld.AppendLine(strName + ": " + strValue);
              }  // if (!string.IsNullOrEmpty(strValue))
            }  // foreach (Pair<SemanticMetadata, object> pair in triple.value2)
          }
          else
          {
            // No semantics
            if (triple.value1 != null)
            {
              // Without semantics, GML and attribute ids get their ID text from
              // ObjectPropertyService, and overlays show their own name.
              if (triple.value1.Type == ObjectIdType.GML || triple.value1.Type == ObjectIdType.Attribute)
              {
                // When the service cannot be activated, or returns no ID string, no ID line is
                // written.
                ObjectPropertyService   serv  = _ctrlViewer.Runtime.Model.ServiceManager.TryActivateService<ObjectPropertyService>();
                if (serv != null)
                {
                  string    strID   = serv.GetObjectIdString(triple.value1);
                  if (strID != null)
                    bld.AppendLine("ID: " + strID);
                }  // if (serv != null)
              }
              else if (triple.value1.Type == ObjectIdType.Overlay)
                bld.AppendLine("ID: " + ((Overlay)triple.value1).Name);
            }  // if (triple.value1 != null)
          }  // else if (triple.value2 != null && triple.value2.Count > 0)
        }  // if (triple != null)
        // Button and combo box are enabled together only when links were collected, and the first
        // one is preselected so Open has a target.
        _textProperties.Text                = bld.ToString();
        _btnOpenLink.Enabled = _comboLinks.Enabled  = (_comboLinks.Items.Count > 0);
        if (_comboLinks.Items.Count > 0)
          _comboLinks.SelectedIndex         = 0;
        // Places the caret at the start with nothing selected, so the text box shows its first
        // lines.
        _textProperties.Select(0, 0);
      }  // try
      catch (Exception e)
      {
        // Errors are logged and shown, and the form keeps whatever was filled before the failure.
        logger.Error(e.Message, e);
        TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, e, true);
      }  // catch (Exception e)
    }
    #endregion

    /// <summary>
    /// Disposes the marker, empties every field and clears the links; the combo box's Enabled flag
    /// is not reset here, and SetSelection recomputes it after refilling.
    /// </summary>
    internal void ClearSelection()
    {
      // Exit if form is not visibile
      if (!IsHandleCreated)
        return;

      log4net.ILog      logger          = LogManager.GetLogger(GetType());
      try
      {
        if (_hoMarker != null)
        {
          _hoMarker.Dispose();
          _hoMarker         = null;
        }
        _textMinX.Text      = "";
        _textMaxX.Text      = "";
        _textMinY.Text      = "";
        _textMaxY.Text      = "";
        _textMinZ.Text      = "";
        _textMaxZ.Text      = "";

        _textWidth.Text     = "";
        _textDepth.Text     = "";
        _textHeight.Text    = "";
        _textProperties.Text= "";

        _btnOpenLink.Enabled= false;
        _comboLinks.Items.Clear();
      }  // try
      catch (Exception e)
      {
        logger.Error(e.Message, e);
        TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, e, true);
      }  // catch (Exception e)
    }
    /// <summary>
    /// Initialization of UI
    /// </summary>
    protected void InitializeUi(object sender, Shared.Classes.EventArgs<bool> eventArgs)
    {
      log4net.ILog      logger          = LogManager.GetLogger(GetType());
      try
      {
        // Enables the form and its groups only when the runtime reports a loaded model; the event
        // argument is not read.
        if (_ctrlViewer.Runtime != null && _ctrlViewer.Runtime.IsModelLoaded)
        {
          Enabled                       = true;
          _grpLinks.Enabled = _grpProperties.Enabled = _grpDimensions.Enabled = true;
        }
      }  // try
      catch (Exception e)
      {
        logger.Error(e.Message, e);
        TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, e, true);
      }  // catch (Exception e)
    }

    /// <summary>
    /// Reset UI
    /// </summary>
    protected void ResetUi(object sender, System.EventArgs eventArgs)
    {
      log4net.ILog      logger          = LogManager.GetLogger(GetType());
      try
      {
        // ClearSelection returns early when no handle exists, but the groups are disabled in
        // either case.
        ClearSelection();
        _grpLinks.Enabled = _grpProperties.Enabled = _grpDimensions.Enabled = false;
      }  // try
      catch (Exception e)
      {
        logger.Error(e.Message, e);
        TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, e, true);
      }  // catch (Exception e)
    }

    // Open links
    private void OnOpenLinkBtnClick(object sender, EventArgs e)
    {
      log4net.ILog      logger          = LogManager.GetLogger(GetType());
      try
      {
        // Nothing is opened without a selected entry; only NamedLink items are ever added, so the
        // cast holds.
        if (_comboLinks.SelectedIndex >= 0)
        {
          // The link is passed to the helper together with the model's URL.
          MelnoNo.WebViewer.Utils.Tools.OpenLink(((NamedLink)_comboLinks.SelectedItem).Link, _ctrlViewer.Runtime.Model.Url);
        }  // if (_comboLinks.SelectedIndex >= 0)
      }  // try
      catch (Exception ex)
      {
        logger.Error(ex.Message, ex);
        TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
      }  // catch (Exception ex)
    }  // private void OnOpenLinkBtnClick(object sender, EventArgs e)

    #region Windows Form Designer generated code
    /// <summary>
    /// Releases all resources used by this form.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      // Only managed components are released here; the base form disposes the rest.
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }  // if (disposing)
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this._grpLinks             = new System.Windows.Forms.GroupBox();
      this._btnOpenLink          = new System.Windows.Forms.Button();
      this._comboLinks           = new System.Windows.Forms.ComboBox();
      this._grpProperties        = new System.Windows.Forms.GroupBox();
      this._textProperties       = new System.Windows.Forms.TextBox();
      this._grpDimensions        = new System.Windows.Forms.GroupBox();
      this._textHeight           = new System.Windows.Forms.TextBox();
      this._lblHeight            = new System.Windows.Forms.Label();
      this.label6                = new System.Windows.Forms.Label();
      this._textDepth            = new System.Windows.Forms.TextBox();
      this._lblDepth             = new System.Windows.Forms.Label();
      this.label4                = new System.Windows.Forms.Label();
      this._textWidth            = new System.Windows.Forms.TextBox();
      this._lblWidth             = new System.Windows.Forms.Label();
      this.label1                = new System.Windows.Forms.Label();
      this._textMaxZ             = new System.Windows.Forms.TextBox();
      this._lblMaxZ              = new System.Windows.Forms.Label();
      this._textMinZ             = new System.Windows.Forms.TextBox();
      this._lblMinZ              = new System.Windows.Forms.Label();
      this._textMaxY             = new System.Windows.Forms.TextBox();
      this._lblMaxY              = new System.Windows.Forms.Label();
      this._textMinY             = new System.Windows.Forms.TextBox();
      this._lblMinY              = new System.Windows.Forms.Label();
      this._textMaxX             = new System.Windows.Forms.TextBox();
      this._lblMaxX              = new System.Windows.Forms.Label();
      this._textMinX             = new System.Windows.Forms.TextBox();
      this._lblMinX              = new System.Windows.Forms.Label();
      this._grpLinks.SuspendLayout();
      this._grpProperties.SuspendLayout();
      this._grpDimensions.SuspendLayout();
      this.SuspendLayout();

      this._lblDescription.Size  = new System.Drawing.Size(337, 23);
      this._lblTitle.Size        = new System.Drawing.Size(337, 21);

      // _grpLinks
      this._grpLinks.Anchor      = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this._grpLinks.Controls.Add(this._btnOpenLink);
      this._grpLinks.Controls.Add(this._comboLinks);
      this._grpLinks.Location    = new System.Drawing.Point(3, 435);
      this._grpLinks.Name        = "_grpLinks";
      this._hlpProvider.SetShowHelp(this._grpLinks, true);
      this._grpLinks.Size        = new System.Drawing.Size(387, 49);
      this._grpLinks.TabIndex    = 8;
      this._grpLinks.TabStop     = false;
      this._grpLinks.Text        = "Links";
      // _btnOpenLink
      this._btnOpenLink.Anchor   = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this._btnOpenLink.Enabled  = false;
      this._btnOpenLink.ImeMode  = System.Windows.Forms.ImeMode.NoControl;
      this._btnOpenLink.Location = new System.Drawing.Point(308, 17);
      this._btnOpenLink.Name     = "_btnOpenLink";
      this._hlpProvider.SetShowHelp(this._btnOpenLink, true);
      this._btnOpenLink.Size     = new System.Drawing.Size(73, 23);
      this._btnOpenLink.TabIndex = 1;
      this._btnOpenLink.Text     = "Open";
      this._btnOpenLink.UseVisualStyleBackColor = true;
      this._btnOpenLink.Click   += new System.EventHandler(OnOpenLinkBtnClick);

      // _comboLinks
      this._comboLinks.Anchor    = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this._comboLinks.DropDownStyle = ComboBoxStyle.DropDownList;
      this._comboLinks.Enabled   = false;
      this._comboLinks.FormattingEnabled = true;
      this._comboLinks.Location  = new System.Drawing.Point(6, 19);
      this._comboLinks.Name      = "_comboLinks";
      this._hlpProvider.SetShowHelp(this._comboLinks, true);
      this._comboLinks.Size      = new System.Drawing.Size(296, 21);
      this._comboLinks.TabIndex  = 0;

      // _grpProperties
      this._grpProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this._grpProperties.Controls.Add(this._textProperties);
      this._grpProperties.Location = new System.Drawing.Point(3, 56);
      this._grpProperties.Name = "_grpProperties";
      this._hlpProvider.SetShowHelp(this._grpProperties, true);
      this._grpProperties.Size = new System.Drawing.Size(387, 168);
      this._grpProperties.TabIndex = 9;
      this._grpProperties.TabStop = false;
      this._grpProperties.Text = "Properties";
      // _textProperties
      this._textProperties.Anchor= ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this._textProperties.Location = new System.Drawing.Point(6, 19);
      this._textProperties.Multiline = true;
      this._textProperties.Name  = "_textProperties";
      this._textProperties.ReadOnly = true;
      this._textProperties.ScrollBars = System.Windows.Forms.ScrollBars.Both;
      this._hlpProvider.SetShowHelp(this._textProperties, true);
      this._textProperties.Size  = new System.Drawing.Size(375, 143);
      this._textProperties.TabIndex = 1;

      // _grpDimensions
      this._grpDimensions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this._grpDimensions.Controls.Add(this._textHeight);
      this._grpDimensions.Controls.Add(this._lblHeight);
      this._grpDimensions.Controls.Add(this.label6);
      this._grpDimensions.Controls.Add(this._textDepth);
      this._grpDimensions.Controls.Add(this._lblDepth);
      this._grpDimensions.Controls.Add(this.label4);
      this._grpDimensions.Controls.Add(this._textWidth);
      this._grpDimensions.Controls.Add(this._lblWidth);
      this._grpDimensions.Controls.Add(this.label1);
      this._grpDimensions.Controls.Add(this._textMaxZ);
      this._grpDimensions.Controls.Add(this._lblMaxZ);
      this._grpDimensions.Controls.Add(this._textMinZ);
      this._grpDimensions.Controls.Add(this._lblMinZ);
      this._grpDimensions.Controls.Add(this._textMaxY);
      this._grpDimensions.Controls.Add(this._lblMaxY);
      this._grpDimensions.Controls.Add(this._textMinY);
      this._grpDimensions.Controls.Add(this._lblMinY);
      this._grpDimensions.Controls.Add(this._textMaxX);
      this._grpDimensions.Controls.Add(this._lblMaxX);
      this._grpDimensions.Controls.Add(this._textMinX);
      this._grpDimensions.Controls.Add(this._lblMinX);
      this._grpDimensions.Location = new System.Drawing.Point(3, 230);
      this._grpDimensions.Name = "_grpDimensions";
      this._hlpProvider.SetShowHelp(this._grpDimensions, true);
      this._grpDimensions.Size = new System.Drawing.Size(387, 199);
      this._grpDimensions.TabIndex = 10;
      this._grpDimensions.TabStop = false;
      this._grpDimensions.Text = "Dimensions (Bounding box)";
      // _textHeight
      this._textHeight.Anchor    = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this._textHeight.Location  = new System.Drawing.Point(221, 156);
      this._textHeight.Name      = "_textHeight";
      this._textHeight.ReadOnly  = true;
      this._hlpProvider.SetShowHelp(this._textHeight, true);
      this._textHeight.Size      = new System.Drawing.Size(160, 20);
      this._textHeight.TabIndex  = 20;
      // _lblHeight
      this._lblHeight.AutoSize   = true;
      this._lblHeight.ImeMode    = System.Windows.Forms.ImeMode.NoControl;
      this._lblHeight.Location   = new System.Drawing.Point(180, 160);
      this._lblHeight.Name       = "_lblHeight";
      this._hlpProvider.SetShowHelp(this._lblHeight, true);
      this._lblHeight.Size       = new System.Drawing.Size(38, 13);
      this._lblHeight.TabIndex   = 19;
      this._lblHeight.Text       = "Height";
      // label6
      this.label6.AutoSize       = true;
      this.label6.Font           = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label6.ImeMode        = System.Windows.Forms.ImeMode.NoControl;
      this.label6.Location       = new System.Drawing.Point(164, 152);
      this.label6.Name           = "label6";
      this._hlpProvider.SetShowHelp(this.label6, true);
      this.label6.Size           = new System.Drawing.Size(16, 24);
      this.label6.TabIndex       = 18;
      this.label6.Text           = "}";
      // _textDepth
      this._textDepth.Anchor     = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this._textDepth.Location   = new System.Drawing.Point(221, 95);
      this._textDepth.Name       = "_textDepth";
      this._textDepth.ReadOnly   = true;
      this._hlpProvider.SetShowHelp(this._textDepth, true);
      this._textDepth.Size       = new System.Drawing.Size(160, 20);
      this._textDepth.TabIndex   = 17;
      // _lblDepth
      this._lblDepth.AutoSize    = true;
      this._lblDepth.ImeMode     = System.Windows.Forms.ImeMode.NoControl;
      this._lblDepth.Location    = new System.Drawing.Point(180, 99);
      this._lblDepth.Name        = "_lblDepth";
      this._hlpProvider.SetShowHelp(this._lblDepth, true);
      this._lblDepth.Size        = new System.Drawing.Size(36, 13);
      this._lblDepth.TabIndex    = 16;
      this._lblDepth.Text        = "Depth";
      // label4
      this.label4.AutoSize       = true;
      this.label4.Font           = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label4.ImeMode        = System.Windows.Forms.ImeMode.NoControl;
      this.label4.Location       = new System.Drawing.Point(164, 91);
      this.label4.Name           = "label4";
      this._hlpProvider.SetShowHelp(this.label4, true);
      this.label4.Size           = new System.Drawing.Size(16, 24);
      this.label4.TabIndex       = 15;
      this.label4.Text           = "}";
      // _textWidth
      this._textWidth.Anchor     = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this._textWidth.Location   = new System.Drawing.Point(221, 32);
      this._textWidth.Name       = "_textWidth";
      this._textWidth.ReadOnly   = true;
      this._hlpProvider.SetShowHelp(this._textWidth, true);
      this._textWidth.Size       = new System.Drawing.Size(160, 20);
      this._textWidth.TabIndex   = 14;
      // _lblWidth
      this._lblWidth.AutoSize    = true;
      this._lblWidth.ImeMode     = System.Windows.Forms.ImeMode.NoControl;
      this._lblWidth.Location    = new System.Drawing.Point(180, 36);
      this._lblWidth.Name        = "_lblWidth";
      this._hlpProvider.SetShowHelp(this._lblWidth, true);
      this._lblWidth.Size        = new System.Drawing.Size(35, 13);
      this._lblWidth.TabIndex    = 13;
      this._lblWidth.Text        = "Width";
      // label1
      this.label1.AutoSize       = true;
      this.label1.Font           = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label1.ImeMode        = System.Windows.Forms.ImeMode.NoControl;
      this.label1.Location       = new System.Drawing.Point(164, 28);
      this.label1.Name           = "label1";
      this._hlpProvider.SetShowHelp(this.label1, true);
      this.label1.Size           = new System.Drawing.Size(16, 24);
      this.label1.TabIndex       = 12;
      this.label1.Text           = "}";
      // _textMaxZ
      this._textMaxZ.Location    = new System.Drawing.Point(43, 169);
      this._textMaxZ.Name        = "_textMaxZ";
      this._textMaxZ.ReadOnly    = true;
      this._hlpProvider.SetShowHelp(this._textMaxZ, true);
      this._textMaxZ.Size        = new System.Drawing.Size(115, 20);
      this._textMaxZ.TabIndex    = 11;
      // _lblMaxZ
      this._lblMaxZ.AutoSize     = true;
      this._lblMaxZ.ImeMode      = System.Windows.Forms.ImeMode.NoControl;
      this._lblMaxZ.Location     = new System.Drawing.Point(6, 172);
      this._lblMaxZ.Name         = "_lblMaxZ";
      this._hlpProvider.SetShowHelp(this._lblMaxZ, true);
      this._lblMaxZ.Size         = new System.Drawing.Size(34, 13);
      this._lblMaxZ.TabIndex     = 10;
      this._lblMaxZ.Text         = "MaxZ";
      // _textMinZ
      this._textMinZ.Location    = new System.Drawing.Point(43, 143);
      this._textMinZ.Name        = "_textMinZ";
      this._textMinZ.ReadOnly    = true;
      this._hlpProvider.SetShowHelp(this._textMinZ, true);
      this._textMinZ.Size        = new System.Drawing.Size(115, 20);
      this._textMinZ.TabIndex    = 9;
      // _lblMinZ
      this._lblMinZ.AutoSize     = true;
      this._lblMinZ.ImeMode      = System.Windows.Forms.ImeMode.NoControl;
      this._lblMinZ.Location     = new System.Drawing.Point(6, 146);
      this._lblMinZ.Name         = "_lblMinZ";
      this._hlpProvider.SetShowHelp(this._lblMinZ, true);
      this._lblMinZ.Size         = new System.Drawing.Size(31, 13);
      this._lblMinZ.TabIndex     = 8;
      this._lblMinZ.Text         = "MinZ";
      // _textMaxY
      this._textMaxY.Location    = new System.Drawing.Point(43, 107);
      this._textMaxY.Name        = "_textMaxY";
      this._textMaxY.ReadOnly    = true;
      this._hlpProvider.SetShowHelp(this._textMaxY, true);
      this._textMaxY.Size        = new System.Drawing.Size(115, 20);
      this._textMaxY.TabIndex    = 7;
      // _lblMaxY
      this._lblMaxY.AutoSize     = true;
      this._lblMaxY.ImeMode      = System.Windows.Forms.ImeMode.NoControl;
      this._lblMaxY.Location     = new System.Drawing.Point(6, 110);
      this._lblMaxY.Name         = "_lblMaxY";
      this._hlpProvider.SetShowHelp(this._lblMaxY, true);
      this._lblMaxY.Size         = new System.Drawing.Size(34, 13);
      this._lblMaxY.TabIndex     = 6;
      this._lblMaxY.Text         = "MaxY";
      // _textMinY
      this._textMinY.Location    = new System.Drawing.Point(43, 81);
      this._textMinY.Name        = "_textMinY";
      this._textMinY.ReadOnly    = true;
      this._hlpProvider.SetShowHelp(this._textMinY, true);
      this._textMinY.Size        = new System.Drawing.Size(115, 20);
      this._textMinY.TabIndex    = 5;
      // _lblMinY
      this._lblMinY.AutoSize     = true;
      this._lblMinY.ImeMode      = System.Windows.Forms.ImeMode.NoControl;
      this._lblMinY.Location     = new System.Drawing.Point(6, 84);
      this._lblMinY.Name         = "_lblMinY";
      this._hlpProvider.SetShowHelp(this._lblMinY, true);
      this._lblMinY.Size         = new System.Drawing.Size(31, 13);
      this._lblMinY.TabIndex     = 4;
      this._lblMinY.Text         = "MinY";
      // _textMaxX
      this._textMaxX.Location    = new System.Drawing.Point(43, 45);
      this._textMaxX.Name        = "_textMaxX";
      this._textMaxX.ReadOnly    = true;
      this._hlpProvider.SetShowHelp(this._textMaxX, true);
      this._textMaxX.Size        = new System.Drawing.Size(115, 20);
      this._textMaxX.TabIndex    = 3;
      // _lblMaxX
      this._lblMaxX.AutoSize     = true;
      this._lblMaxX.ImeMode      = System.Windows.Forms.ImeMode.NoControl;
      this._lblMaxX.Location     = new System.Drawing.Point(6, 48);
      this._lblMaxX.Name         = "_lblMaxX";
      this._hlpProvider.SetShowHelp(this._lblMaxX, true);
      this._lblMaxX.Size         = new System.Drawing.Size(34, 13);
      this._lblMaxX.TabIndex     = 2;
      this._lblMaxX.Text         = "MaxX";
      // _textMinX
      this._textMinX.Location    = new System.Drawing.Point(43, 19);
      this._textMinX.Name        = "_textMinX";
      this._textMinX.ReadOnly    = true;
      this._hlpProvider.SetShowHelp(this._textMinX, true);
      this._textMinX.Size        = new System.Drawing.Size(115, 20);
      this._textMinX.TabIndex    = 1;
      // _lblMinX
      this._lblMinX.AutoSize     = true;
      this._lblMinX.ImeMode      = System.Windows.Forms.ImeMode.NoControl;
      this._lblMinX.Location     = new System.Drawing.Point(6, 22);
      this._lblMinX.Name         = "_lblMinX";
      this._hlpProvider.SetShowHelp(this._lblMinX, true);
      this._lblMinX.Size         = new System.Drawing.Size(31, 13);
      this._lblMinX.TabIndex     = 0;
      this._lblMinX.Text         = "MinX";

      // ObjectPropertiesForm
      this.AutoScaleDimensions   = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode         = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize            = new System.Drawing.Size(393, 496);
      this.Controls.Add(this._grpLinks);
      this.Controls.Add(this._grpProperties);
      this.Controls.Add(this._grpDimensions);
      this.Name                  = "ObjectPropertiesForm";
      this.Text                  = "Object properties";
      this.Controls.SetChildIndex(this._grpDimensions, 0);
      this.Controls.SetChildIndex(this._grpProperties, 0);
      this.Controls.SetChildIndex(this._grpLinks, 0);
      this._grpLinks.ResumeLayout(false);
      this._grpProperties.ResumeLayout(false);
      this._grpProperties.PerformLayout();
      this._grpDimensions.ResumeLayout(false);
      this._grpDimensions.PerformLayout();
      this.ResumeLayout(false);
    }

    #endregion
  }  // public class ObjectPropertiesForm : TemplateDialogForm
}
