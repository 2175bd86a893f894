/*
 * Shows details of the selected object in a tool window: its bounding box extents and sizes, a
 * text list of its semantic values or feature attributes, and a combo of links that the button
 * opens. SetSelection first calls ClearSelection and then fills the read-only boxes and the combo
 * from the triple. The Highlight from the triple is kept in _hoMarker, and the next clear disposes
 * it. ResetUi clears the form and disables the groups, and InitializeUi enables them again once a
 * model is loaded. Each handler logs any exception and shows an error dialog instead of rethrowing
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using log4net;
using WeifenLuo.WinFormsUI.Docking;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.WebViewer;
using MelnoNo.WebViewer.UI.Tools.ObjectProperties;
using MelnoNo.WebViewer.Utils;
using Shared.UI.Forms;
using Shared.Classes;
using MelnoNo.BasicRuntime.Domain;
using static MelnoNo.BasicRuntime.Services.HighlightingService;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.DesktopRuntime.Services.Feature;
using System.Text;

namespace MelnoNo.DesktopViewer.UI.Tools.ObjectProperties
{
  [System.Runtime.InteropServices.ComVisible(false)]
  internal partial class ObjectPropertiesForm : TemplateToolWindow, ISetSelectionForm
  {
    /// <summary>
    /// The invariant culture makes numbers always use '.' as the decimal separator, whatever the
    /// user's locale.
    /// </summary>
    private readonly static CultureInfo CULTURE = CultureInfo.InvariantCulture;

    public ObjectPropertiesForm(CityViewerControl ctrlViewer)
      : base(ctrlViewer, ToolCategory.Hidden, null, null)
    {
      InitializeComponent();
    }
    #region ISetSelectionForm Members

    /// <summary>
    /// The highlight taken from the last selection. ClearSelection disposes it, so the form holds
    /// at most one marker at a time.
    /// </summary>
    Highlight _hoMarker;
    public void SetSelection(Triple<IObjectId, IList<Pair<SemanticMetadata, object>>, Highlight> triple, bool bBringToFront)
    {
      // Before the window handle exists the call returns at once, and the passed highlight is
      // neither stored nor disposed.
      if (!IsHandleCreated)
        return;

      try
      {
        // Clearing first drops the old marker, values and links, so links from earlier selections
        // don't pile up in the combo.
        ClearSelection();

        if (bBringToFront)
        {
          // A window that was never docked has DockState.Unknown and must be shown into the dock
          // panel with its hint. Otherwise a plain Show brings it forward.
          if (DockState == DockState.Unknown)
            Show(DockPanel, base.ShowHint);
          else
            Show();
        }
        StringBuilder sbContent = new StringBuilder();
        if (triple != null)
        {
          _hoMarker = triple.value3;

          // This is a direct cast, so a non-box geometry throws InvalidCastException, which the
          // catch below handles.
          var bbox = _hoMarker != null ? (BoundingBox3D)_hoMarker.Geometry : null;
          if (bbox != null)
          {
            // The two corners may come in either order, so each axis takes min and max. For
            // example, X values 12.5 and 3.25 give min 3.25 and max 12.5.
            Decimal minX = Math.Min(bbox.LeftLowerFront.Geo.X, bbox.RightUpperBack.Geo.X);
            Decimal maxX = Math.Max(bbox.LeftLowerFront.Geo.X, bbox.RightUpperBack.Geo.X);
            Decimal minY = Math.Min(bbox.LeftLowerFront.Geo.Y, bbox.RightUpperBack.Geo.Y);
            Decimal maxY = Math.Max(bbox.LeftLowerFront.Geo.Y, bbox.RightUpperBack.Geo.Y);
            Decimal minZ = Math.Min(bbox.LeftLowerFront.Geo.Z, bbox.RightUpperBack.Geo.Z);
            Decimal maxZ = Math.Max(bbox.LeftLowerFront.Geo.Z, bbox.RightUpperBack.Geo.Z);

            // Rounds to three decimals, so 3.14159 shows as "3.142". Math.Round's default rounds
            // midpoints to even.
            _textMinX.Text = Math.Round(minX, 3).ToString(CULTURE);
            _textMaxX.Text = Math.Round(maxX, 3).ToString(CULTURE);
            _textMinY.Text = Math.Round(minY, 3).ToString(CULTURE);
            _textMaxY.Text = Math.Round(maxY, 3).ToString(CULTURE);
            _textMinZ.Text = Math.Round(minZ, 3).ToString(CULTURE);
            _textMaxZ.Text = Math.Round(maxZ, 3).ToString(CULTURE);

            // The sizes are converted to double before rounding, unlike the decimal extents above.
            _textWidth.Text = Math.Round((double)bbox.Width, 3).ToString(CULTURE);
            _textDepth.Text = Math.Round((double)bbox.Depth, 3).ToString(CULTURE);
            _textHeight.Text = Math.Round((double)bbox.Height, 3).ToString(CULTURE);
          }

          // The model line appears only for distributed models, and only for ids whose URL is not
          // the main one.
          if (_ctrlViewer.Runtime.Model.IsDistributedCCF)
          {
            if (triple.value1 != null && triple.value1.Url != null && triple.value1.Url != Shared.CCF3.ModelUrl.MainURL)
              sbContent.AppendLine(Resources.strModel + ": " + triple.value1.Url.Name);
          }

          if (triple.value2 != null && triple.value2.Count > 0)
          {

            // Null values and values whose string form is empty are left out. Adding the same
            // metadata twice throws, and the outer catch reports it.
            Dictionary<SemanticMetadata, object> d = new Dictionary<SemanticMetadata, object>(triple.value2.Count);

            foreach (Pair<SemanticMetadata, object> p in triple.value2)
            {
              if (p.value2 != null && !String.IsNullOrEmpty(p.value2.ToString()))
                d.Add(p.value1, p.value2);
            }

            // CombineMetas groups the metadata. Each group is printed under its own name, or under
            // member column names when the group has several members.
            var combinedMetas = SameMetadataList.CombineMetas(d.Keys);
            foreach (SameMetadataList s in combinedMetas)
            {
              String szValue = "";
              foreach (var m in s.List)
              {
                object oValue = d[m];
                // NamedLinkList values go into the link combo instead of the text. Contains
                // compares items by the NamedLink type's Equals.
                Boolean bSkip = m.ValueType == Shared.Semantic.SemanticValueType.NamedLinkList;
                if (bSkip)
                {
                  foreach (var p in Converter.NamedLinksToList(Convert.ToString(oValue)))
                  {
                    var namedLink = new ObjectPropertyTool.NamedLink(p.value1, p.value2);
                    if (!_comboLinks.Items.Contains(namedLink))
                      _comboLinks.Items.Add(namedLink);
                  }
                }
                else
                  szValue = oValue != null ? oValue.ToString() : null;
                if (!String.IsNullOrEmpty(szValue))
                {
                  // A GUID metadata is labelled "ID". For example, a two-member group labels each
                  // line with the member's ColumnName, while a one-member group uses the group's
                  // Name.
                  String sbLine = m.Function == Shared.Semantic.SemanticFunction.GUID ?
                    "ID" :
                    s.List.Count > 1 ? m.ColumnName : s.Name;
                  sbContent.AppendLine(sbLine + ": " + szValue);
                }
              }
            }
          }
          else if (triple.value1 != null)
          {
            // Without metadata, LOD objects get only an id string, and only when
            // ObjectPropertyService can be activated and returns a non-null id.
            if (triple.value1.Type == ObjectIdType.InstancedLodX || triple.value1.Type == ObjectIdType.LodX)
            {
              var propertyServ = _ctrlViewer.Runtime.Model.ServiceManager.TryActivateService<ObjectPropertyService>();
              if (propertyServ != null)
              {
                var objId = propertyServ.GetObjectIdString(triple.value1);
                if (objId != null)
                  sbContent.AppendLine("ID: " + objId);
              }
            }
            else if (triple.value1.Type == ObjectIdType.Overlay)
            {
              // An overlay tagged with a Feature lists its non-null attributes and offers its
              // action as a link. Any other overlay shows just its Name as the ID.
              Overlay oid = triple.value1 as Overlay;
              if (oid != null && oid.Tag is Feature)
              {
                Feature oFeature = (Feature)oid.Tag;
                foreach (Pair<String, object> kvp in oFeature.GetAttributes())
                {
                  if (kvp.value2 != null)
                    sbContent.AppendLine(kvp.value1 + ": " + kvp.value2);
                }
                if (!String.IsNullOrEmpty(oFeature.szAction))
                {
                  var namedLink = new ObjectPropertyTool.NamedLink(oFeature.szAction, oFeature.szAction);
                  _comboLinks.Items.Add(namedLink);
                }
              }
              else
              {
                sbContent.AppendLine("ID: " + ((Overlay)triple.value1).Name);
              }
            }
          }
        }
      _textProperties.Text = sbContent.ToString();
      // The button and combo are enabled only when there are links. The first link is preselected,
      // so the button works without picking one.
      _btnOpenLink.Enabled = _comboLinks.Enabled = _comboLinks.Items.Count > 0;
      if (_comboLinks.Items.Count > 0) _comboLinks.SelectedIndex = 0;
      // Puts the caret at the start with nothing selected, so the text box shows its first line.
      _textProperties.Select(0, 0);
    }
      catch (Exception ex)
      {
        LogManager.GetLogger(GetType()).Error(ex.Message, ex);

        TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
      }
    }

    /// <summary>
    /// Disposes the held marker and empties every box and the link combo. ResetUi calls this before
    /// the groups are disabled.
    /// </summary>
    internal void ClearSelection()
    {
      if (!IsHandleCreated)
        return;

      try
      {
        if (_hoMarker != null)
        {
          // Setting the field to null after disposing keeps a later clear from disposing the same
          // marker again.
          _hoMarker.Dispose();
          _hoMarker = null;
        }

        _textMinX.Text = "";
        _textMaxX.Text = "";
        _textMinY.Text = "";
        _textMaxY.Text = "";
        _textMinZ.Text = "";
        _textMaxZ.Text = "";
        _textWidth.Text = "";
        _textDepth.Text = "";
        _textHeight.Text = "";

        _textProperties.Text = "";

        _btnOpenLink.Enabled = false;
        // The combo's Enabled flag is not reset here. SetSelection sets it again from the item
        // count.
        _comboLinks.Items.Clear();
      }
      catch (Exception ex)
      {
        LogManager.GetLogger(GetType()).Error(ex.Message, ex);

        TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
      }
    }    

    #endregion

    #region TemplateToolWindow Members

    /// <summary>
    /// Enables the form and groups only when a model is loaded. Otherwise the disabled state from
    /// ResetUi stays.
    /// </summary>
    protected override void InitializeUi()
    {
      base.InitializeUi();

      try
      {
        if (_ctrlViewer.Runtime.IsModelLoaded)
        {
          Enabled = true;
          _grpLinks.Enabled = _grpProperties.Enabled = _grpDimensions.Enabled = true;
        }
      }
      catch (Exception ex)
      {
        LogManager.GetLogger(GetType()).Error(ex.Message, ex);

        TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
      }
    }
    protected override void ResetUi()
    {
      try
      {
        ClearSelection();

        _grpLinks.Enabled = _grpProperties.Enabled = _grpDimensions.Enabled = false;
      }
      catch (Exception ex)
      {
        LogManager.GetLogger(GetType()).Error(ex.Message, ex);

        TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
      }
      finally
      {
        // The base reset runs in finally, so it happens even if clearing the form failed.
        base.ResetUi();
      }
    }
    #endregion

    #region Control Events

    /// <summary>
    /// Opens the selected link's target, passing the model URL along. The index check skips the
    /// call when the combo is empty.
    /// </summary>
    private void OnOpenLinkBtnClick(object sender, EventArgs e)
    {
      try
      {
        if (_comboLinks.SelectedIndex >= 0)
          WebViewer.Utils.Tools.OpenLink(((ObjectPropertyTool.NamedLink)_comboLinks.SelectedItem).Link, _ctrlViewer.Runtime.Model.Url);
      }
      catch (Exception ex)
      {
        LogManager.GetLogger(GetType()).Error(ex.Message, ex);

        TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
      }
    }
    #endregion

    #region Dispose

    /// <summary>
    /// Disposes the designer's component container before the base window's own disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    #endregion
  }
}
