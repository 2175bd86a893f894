/*
 * Lets the user keep a list of WMS services, look at one, and build an ordered list of that
 * service's leaf layers, all stored in a shared MapSettings object. OnFormLoad copies the saved
 * services into the services list and restores the saved selection, which runs
 * OnSelectedServiceIndexChanged. That handler contacts the service through the proxy settings,
 * fills the detail boxes, stores a GetCapabilities URL on the capabilities button and calls
 * PopulateLayers to build the tree and re-list the saved layers. The buttons then edit the lists,
 * and OnFormClosing writes services, selection and layer names back into the settings.
 */
using CityViewer.XML.Tools;
using Shared.ProxyClient.XML;
using Shared.UI.Forms;
using SharpMap.Layers;
using SharpMap.Web.Wms.Client;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using MelnoNo.DesktopViewer.Properties;

namespace MelnoNo.DesktopViewer.UI.Tools.Map
{
  /// <summary>
  /// Form to manage information about downloading and providing tiles overlaying the <see cref="MelnoNo.DesktopViewer.UI.MainForm"/>.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class WmsManagerForm : TemplateDialogForm
  {
    /// <summary>
    /// Keeps reference to the map settings section for configuration. See <see cref="CityViewer.XML.Tools.MapSettings"/> for more details.
    /// </summary>
    private readonly MapSettings _settings;

    /// <summary>
    /// Class to serialize <see cref="SharpMap.Web.Wms.Client.WmsServerLayer"/> in a <see cref="System.Windows.Forms.ListBox"/>.
    /// </summary>
    protected class LayerWrapper
    {
      #region Properties (2) 

      /// <summary>
      /// Gets the <see cref="SharpMap.Web.Wms.Client.WmsServerLayer"/> object.
      /// </summary>
      /// <value>
      /// <see cref="SharpMap.Web.Wms.Client.WmsServerLayer"/>
      /// </value>
      public WmsServerLayer Layer { get; private set; }

      /// <summary>
      /// Gets the identifier of the <see cref="SharpMap.Web.Wms.Client.WmsServerLayer"/>.
      /// </summary>
      /// <value>
      /// <see cref="string"/>
      /// </value>
      public string Id { get { return Layer.Name; } }
      #endregion Properties 

      #region Constructors (1) 

      /// <summary>
      /// Constructor to build a <see cref="MelnoNo.DesktopViewer.UI.Tools.Map.WmsManagerForm.LayerWrapper"/> object for a <see cref="SharpMap.Web.Wms.Client.WmsServerLayer"/>.
      /// </summary>
      /// <param name="layer"><see cref="SharpMap.Web.Wms.Client.WmsServerLayer"/></param>
      public LayerWrapper(WmsServerLayer layer)
      {
        // The layer is stored as given; Id and ToString dereference it, so a null layer fails only
        // when the wrapper is displayed or compared.
        Layer = layer;
      }

      #endregion Constructors 

      #region Methods (1) 

      // Public Methods (1) 

      /// <summary>
      /// Returns a string that represents the current object.
      /// </summary>
      /// <returns>
      /// A string that represents the current object.
      /// </returns>
      public override string ToString()
      {
        // Uses the same text as the tree nodes built in PopulateLayers: title "Roads" with name
        // "rd" gives "Roads (rd)", and an empty title gives just "rd".
        if (!string.IsNullOrEmpty(Layer.Title))
        {
          return Layer.Title + (!string.IsNullOrEmpty(Layer.Name) ? " (" + Layer.Name + ")" : "");
        }
        else
        {
          return Layer.Name;
        }
      }
      #endregion Methods 
    }

    /// <summary>
    /// Constructor for a <see cref="MelnoNo.DesktopViewer.UI.Tools.Map.WmsManagerForm"/> object.
    /// </summary>
    /// <param name="settings">An object of <see cref="CityViewer.XML.Tools.MapSettings"/> that describes the visualization mode.</param>
    public WmsManagerForm(MapSettings settings)
    {
      InitializeComponent();

      // The settings object is changed in place, and only by OnFormClosing; until then
      // PopulateLayers still reads the values saved from the previous session.
      _settings = settings;
    }

    /// <summary>
    /// Recursively fill the list of layers provided by a web map service
    /// </summary>
    /// <param name="layer">Layer to add</param>
    /// <param name="tnParent">
    /// Parent layer node.
    /// </param>
    private void PopulateLayers(WmsServerLayer layer, TreeNode tnParent)
    {
      TreeNode tn;

      // The name is used alone when the title is empty, so a layer with neither shows an empty
      // node.
      string sDescription = string.IsNullOrEmpty(layer.Title) ? layer.Name : layer.Title +
        (!string.IsNullOrEmpty(layer.Name) ? " (" + layer.Name + ")" : "");

      // Nodes with children get 0 and leaves get 1, the two positions of the image list filled in
      // OnFormLoad; the layer itself rides along so the selection handlers can read it back from
      // the node's Tag.
      if (layer.ChildLayers.GetLength(0) > 0)
      {
        tn = new IntelligentTreeNode(sDescription, 0, 0, IntelligentTreeNode.NodeType.Standard, layer);
      }
      else
      {
        tn = new IntelligentTreeNode(sDescription, 1, 1, IntelligentTreeNode.NodeType.Standard, layer);

        // Saved layers come back only for named leaves, and only when the current service index
        // equals the saved one. The result follows tree order, not saved order: saved "b","a" with
        // tree order a,b lists a then b. A name saved twice is listed twice.
        if ((_lbServices.SelectedIndex == _settings.SelectedService) && !string.IsNullOrEmpty(layer.Name))
        {
          foreach (var sLayer in _settings.SelectedLayers)
          {
            if (sLayer.Equals(layer.Name))
            {
              _lbLayers.Items.Add(new LayerWrapper(layer));
            }
          }
        }
      }

      // A null parent marks the root layer, which becomes a top-level node.
      if (tnParent != null)
      {
        tnParent.Nodes.Add(tn);
      }
      else
      {
        _tvLayers.Nodes.Add(tn);
      }

      // Depth-first recursion, so child nodes keep the order the service reports them in.
      foreach (var l in layer.ChildLayers)
      {
        PopulateLayers(l, tn);
      }
    }

    #region - Executes the on click event for the capabilities button. -

    /// <summary>
    ///  Executes the on click event for the capabilities button.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The event arguments.</param>
    private void OnCapabilitiesBtnClick(object sender, EventArgs e)
    {
      // Does nothing when no service is selected; the button is also disabled in that state.
      if (_lbServices.SelectedIndex != -1)
      {
        try
        {
          var item = (_lbServices.SelectedItem as ServiceListItem);

          _textUrl.Text = item.Value;

          var bResult = false;

          // Requests the URL built in OnSelectedServiceIndexChanged and kept in the button's Tag,
          // not the raw service address.
          var http = (HttpWebResponse)ProxySettings.GetInstance().GetWebRequest(_btnCapabilities.Tag as string).GetResponse();

          if (http.StatusCode == HttpStatusCode.OK)
          {
            using (Stream stream = http.GetResponseStream())
            {
              using (var reader = new StreamReader(stream))
              {

                string sTxt = reader.ReadToEnd();

                // An empty body leaves bResult false, which leads to the warning below.
                if (!string.IsNullOrEmpty(sTxt))
                {
                  bResult = true;

                  var form = new CapabilitiesForm(sTxt);
                  form.ShowDialog(this);
                }

                reader.Close();
              }
            }
          }
          // Reached with bResult false for a non-OK status or an empty body.
          if (!bResult)
          {
            TemplateMessageBox.ShowDialog(this, Resources.strWarning, Resources.strCapabilitiesNotAvailable, SystemIcons.Warning);
          }
        }
        catch (Exception ex)
        {
          // Network and parsing failures end here and are shown as an error, not as the "not
          // available" warning.
          TemplateMessageBox.ShowDialog(this, Resources.strError, ex.Message, SystemIcons.Error);
        }
      }
    }
    #endregion

    #region - Executes the on click event for the add button. -

    /// <summary>
    ///  Executes the on click event for the add button.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The event arguments.</param>
    private void OnAddBtnClick(object sender, EventArgs e)
    {
      try
      {
        // Checked before trimming, so whitespace-only input gets past this test; it then fails
        // when the request is built and is reported by the outer catch.
        if (string.IsNullOrEmpty(_textNewUrl.Text))
        {
          TemplateMessageBox.ShowDialog(this, Resources.strInputError, Resources.strWmsAddressRequired, SystemIcons.Error);
          return;
        }

        _textNewUrl.Text = _textNewUrl.Text.Trim();

        var req = ProxySettings.GetInstance().GetWebRequest(_textNewUrl.Text);
        // ServiceDescription is read right after construction, so this step is where the server is
        // contacted; any failure skips the add and shows the exception message.
        var tmpWms = new WmsLayer("Test", _textNewUrl.Text, TimeSpan.FromHours(1), req.Proxy, req.Credentials);

        // By default the service is stored under the online resource it advertises.
        var sServiceUrl = tmpWms.ServiceDescription.OnlineResource;

        try
        {
          // Use the entered address when the service's online resource
          // points to a different host.

          var uriCapabilities = new Uri(_textNewUrl.Text);
          // Hosts are compared case-insensitively; if the advertised host differs from the entered
          // one, the entered address is kept instead.
          var uriMap = new Uri(tmpWms.ServiceDescription.OnlineResource);

          if (uriCapabilities.Host.ToLower() != uriMap.Host.ToLower())
            sServiceUrl = _textNewUrl.Text;
        }
        catch (Exception)
        {
          // An unparsable online resource leaves the advertised value in use; the break only
          // pauses an attached debugger.
          if (Debugger.IsAttached)
            Debugger.Break();
        }

        // No duplicate check, so the same service can be listed more than once.
        _lbServices.Items.Add(new ServiceListItem(tmpWms.ServiceDescription.Title, sServiceUrl));
      }
      catch (Exception ex)
      {
        TemplateMessageBox.ShowDialog(this, Resources.strError, ex.Message, SystemIcons.Error);
      }
    }
    #endregion

    #region - Executes the on click event for the remove button. -

    /// <summary>
    ///  Executes the on click event for the remove button.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The event arguments.</param>
    private void OnRemoveBtnClick(object sender, EventArgs e)
    {
      if (_lbServices.SelectedIndex >= 0)
      {
        _lbServices.Items.Remove(_lbServices.SelectedItem);

        // Only the detail boxes are cleared here; the tree and the active layer list are reset by
        // the selection-change handler.
        _textUrl.Text = _textCaption.Text = _textDescription.Text = _textTerms.Text = "";
      }
    }
    #endregion

    #region - Executes the on selected index change event for the services list box. -

    /// <summary>
    ///  Executes the on selected index change event for the services list box.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The event arguments.</param>
    private void OnSelectedServiceIndexChanged(object sender, EventArgs e)
    {
      // Everything is reset first, so a failed or empty selection leaves an empty tree, an empty
      // layer list and a disabled capabilities button.
      _btnRemove.Enabled = _lbServices.SelectedIndex != -1;
      _textUrl.Text = _textCaption.Text = _textDescription.Text = _textTerms.Text = "";

      _tvLayers.Nodes.Clear();

      _lbLayers.Items.Clear();
      _btnCapabilities.Enabled = false;

      if (_lbServices.SelectedIndex != -1)
      {
        try
        {
          // Get the selected service 
          var item = (_lbServices.SelectedItem as ServiceListItem);

          _textUrl.Text = item.Value;

          var req = ProxySettings.GetInstance().GetWebRequest(item.Value);
          // The service is fetched again on every selection change; no result is cached by this
          // form.
          var wms = new WmsLayer("Test", item.Value, TimeSpan.FromHours(1), req.Proxy, req.Credentials);

          _textCaption.Text = wms.ServiceDescription.Title;
          _textDescription.Text = wms.ServiceDescription.Abstract;
          _textTerms.Text = wms.ServiceDescription.AccessConstraints;

          _btnCapabilities.Enabled = true;

          try
          {
            var sURL = item.Value;

            // Any query on the stored address is cut off before the GetCapabilities parameters are
            // added: "base?map=x" becomes "base?REQUEST=GetCapabilities&VERSION=" plus the
            // service's version plus "&SERVICE=WMS".
            var uri = new Uri(item.Value);

            if (!string.IsNullOrEmpty(uri.Query))
            {
              sURL = sURL.Replace(uri.Query, "");
            }

            _btnCapabilities.Tag = sURL + "?REQUEST=GetCapabilities&VERSION=" + wms.Version + "&SERVICE=WMS";
          }
          catch (Exception)
          {
            // If the address cannot be parsed, the Tag is left as it was.
            if (Debugger.IsAttached)
              Debugger.Break();
          }

          // The layer list was cleared above, so PopulateLayers can restore saved layers without
          // creating duplicates.
          PopulateLayers(wms.RootLayer, null);

          _tvLayers.ExpandAll();
        }
        catch (Exception)
        {
          // The URL stays visible while the other boxes are marked offline, and any layers already
          // added before the failure remain.
          _textTerms.Text = _textCaption.Text = _textDescription.Text = "- OFFLINE -";
          _btnCapabilities.Enabled = false;
        }
      }
    }
    #endregion

    #region - Executes the on after selection event for the layers tree. -

    /// <summary>
    ///  Executes the on after selection event for the layers tree.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The event arguments.</param>
    private void OnAfterLayerNodeSelect(object sender, TreeViewEventArgs e)
    {
      // Only leaf layers can be added; group nodes and an empty selection leave the add button
      // disabled.
      var b = false;

      if (_tvLayers.SelectedNode != null)
      {
        var layer = _tvLayers.SelectedNode.Tag as WmsServerLayer;
        b = layer.ChildLayers.GetLength(0) == 0;
      }

      _btnAddLayer.Enabled = b;
    }
    #endregion

    #region - Executes the on selected active layer index change event for the active layers list box. -

    /// <summary>
    ///  Executes the on selected index change event for the active layers list box.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The event arguments.</param>
    private void OnSelectedActiveLayerIndexChanged(object sender, EventArgs e)
    {
      // All three buttons share one condition; the up and down handlers check the list bounds
      // themselves.
      _btnRemoveLayer.Enabled = _btnUp.Enabled = _btnDown.Enabled = _lbLayers.SelectedItem != null;
    }
    #endregion

    #region - Executes the on click event for the add layer button. -

    /// <summary>
    ///  Executes the on click event for the add layer button.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The event arguments.</param>
    private void OnAddLayerBtnClick(object sender, EventArgs e)
    {
      // Several selected nodes are handled in one click.
      foreach (TreeNode tn in _tvLayers.SelectedNodes)
      {
        var layer = tn.Tag as WmsServerLayer;

        bool bAdd = false;

        // Check if the layer exists already
        foreach (var obj in _lbLayers.Items)
        {
          // Duplicates are detected by layer name; bAdd set to true means the name is already
          // listed, so the layer is skipped.
          if ((obj as LayerWrapper).Id == layer.Name)
          {
            bAdd = true;
            break;
          }
        }
        // and add it
        if (!bAdd)
        {
          // New layers go to the top, so adding A then B in one pass lists B above A.
          _lbLayers.Items.Insert(0, new LayerWrapper(layer));
        }
      }
    }
    #endregion

    #region - Executes the on click event for the remove layer button. -

    /// <summary>
    ///  Executes the on click event for the remove layer button.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The event arguments.</param>
    private void OnRemoveLayerBtnClick(object sender, EventArgs e)
    {
      // Guard for a click when nothing is selected.
      if (_lbLayers.SelectedItem == null)
      {
        return;
      }

      _lbLayers.Items.Remove(_lbLayers.SelectedItem);
    }
    #endregion

    #region - Executes the on click event for the up button. -

    /// <summary>
    ///  Executes the on click event for the up button.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The event arguments.</param>
    private void OnUpBtnClick(object sender, EventArgs e)
    {
      // The top item cannot move higher.
      if (_lbLayers.SelectedItem == null || _lbLayers.SelectedIndex == 0)
      {
        return;
      }

      // Remove and reinsert the layer with a higher index
      var iIndex = _lbLayers.SelectedIndex;
      var val = _lbLayers.SelectedItem;

      // Index 2 is removed and reinserted at index 1.
      _lbLayers.Items.Remove(_lbLayers.SelectedItem);
      _lbLayers.Items.Insert(iIndex - 1, val);
    }
    #endregion

    #region - Executes the on click event for the down button. -

    /// <summary>
    ///  Executes the on click event for the down button.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The event arguments.</param>
    private void OnDownBtnClick(object sender, EventArgs e)
    {
      if (_lbLayers.SelectedItem == null)
      {
        return;
      }

      // Remove and reinsert the layer with a lower index
      var iIndex = _lbLayers.SelectedIndex;

      // The last item cannot move lower. With 3 items, index 2 returns here; index 1 is removed,
      // leaving 2 items, and is reinserted at 2, the new end.
      if (iIndex >= _lbLayers.Items.Count - 1)
      {
        return;
      }

      var val = _lbLayers.SelectedItem;

      _lbLayers.Items.Remove(_lbLayers.SelectedItem);
      _lbLayers.Items.Insert(iIndex + 1, val);
    }
    #endregion

    #region - Executes the form closing event. -

    /// <summary>
    ///  Executes the form closing event.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The event arguments.</param>
    private void OnFormClosing(object sender, FormClosingEventArgs e)
    {
      // Write back settings
      _settings.Services.Clear();
      // The settings are rebuilt from the lists on every close, whatever button closed the dialog;
      // only layer names are kept, in list order.
      _settings.SelectedLayers.Clear();
      // Saved as -1 when no service is selected, which OnFormLoad then ignores.
      _settings.SelectedService = _lbServices.SelectedIndex;

      // Every service item is cast to ServiceListItem, the only type added by load and by
      // OnAddBtnClick.
      foreach (ServiceListItem item in _lbServices.Items)
      {
        _settings.Services.Add(item);
      }

      foreach (LayerWrapper item in _lbLayers.Items)
      {
        _settings.SelectedLayers.Add(item.Id);
      }
    }
    #endregion

    #region - Executes the load event. -

    /// <summary>
    ///  Executes the form load event.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The event arguments.</param>
    private void OnFormLoad(object sender, EventArgs e)
    {
      // The order of these images sets positions 0 and 1, which PopulateLayers relies on.
      var il = new ImageList();

      il.Images.Add(global::MelnoNo.DesktopViewer.Properties.Resources.imgLayers16);
      il.Images.Add(global::MelnoNo.DesktopViewer.Properties.Resources.imgMap16);

      _tvLayers.ImageList = il;

      // Fill the list of services, get default values
      foreach (ServiceListItem item in _settings.Services)
      {
        // The list is filled before the selection is restored, so the saved index can be checked
        // against its count.
        _lbServices.Items.Add(item);
      }

      // A saved index outside the list is ignored. Setting a valid index fires
      // OnSelectedServiceIndexChanged, which loads that service and restores its layers.
      if (_settings.SelectedService >= 0 && _settings.SelectedService < _lbServices.Items.Count)
      {
        _lbServices.SelectedIndex = _settings.SelectedService;
      }
    }
    #endregion

    #region - Dispose-Method. -

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing"><c>true</c> for managed resources to be released.</param>
    protected override void Dispose(bool disposing)
    {
      // components owns the tooltip created in InitializeComponent.
      if (disposing && components != null)
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }
    #endregion

    #region Windows Code (1) 

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WmsManagerForm));
            this._grpNew = new System.Windows.Forms.GroupBox();
            this._btnAdd = new System.Windows.Forms.Button();
            this._textNewUrl = new System.Windows.Forms.TextBox();
            this._lblNewUrl = new System.Windows.Forms.Label();
            this._lbServices = new System.Windows.Forms.ListBox();
            this._lblServices = new System.Windows.Forms.Label();
            this._grpDetails = new System.Windows.Forms.GroupBox();
            this._tloLayers = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this._btnRemoveLayer = new System.Windows.Forms.Button();
            this._btnAddLayer = new System.Windows.Forms.Button();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this._btnDown = new System.Windows.Forms.Button();
            this._btnUp = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this._tvLayers = new System.Windows.Forms.IntelligentTreeView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this._lbLayers = new System.Windows.Forms.ListBox();
            this._btnCapabilities = new System.Windows.Forms.Button();
            this._lblTerms = new System.Windows.Forms.Label();
            this._textTerms = new System.Windows.Forms.TextBox();
            this._textUrl = new System.Windows.Forms.TextBox();
            this._textDescription = new System.Windows.Forms.TextBox();
            this._textCaption = new System.Windows.Forms.TextBox();
            this._lblUrl = new System.Windows.Forms.Label();
            this._lblAbstract = new System.Windows.Forms.Label();
            this._lblCaption = new System.Windows.Forms.Label();
            this._btnRemove = new System.Windows.Forms.Button();
            this._ttTip = new System.Windows.Forms.ToolTip(this.components);
            this._grpNew.SuspendLayout();
            this._grpDetails.SuspendLayout();
            this._tloLayers.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // _lblDescription
            // 
            this._hlpProvider.SetShowHelp(this._lblDescription, ((bool)(resources.GetObject("_lblDescription.ShowHelp"))));
            resources.ApplyResources(this._lblDescription, "_lblDescription");
            // 
            // _lblTitle
            // 
            this._hlpProvider.SetShowHelp(this._lblTitle, ((bool)(resources.GetObject("_lblTitle.ShowHelp"))));
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            // 
            // _hlpProvider
            // 
            resources.ApplyResources(this._hlpProvider, "_hlpProvider");
            // 
            // _grpNew
            // 
            resources.ApplyResources(this._grpNew, "_grpNew");
            this._grpNew.Controls.Add(this._btnAdd);
            this._grpNew.Controls.Add(this._textNewUrl);
            this._grpNew.Controls.Add(this._lblNewUrl);
            this._grpNew.Name = "_grpNew";
            this._hlpProvider.SetShowHelp(this._grpNew, ((bool)(resources.GetObject("_grpNew.ShowHelp"))));
            this._grpNew.TabStop = false;
            // 
            // _btnAdd
            // 
            resources.ApplyResources(this._btnAdd, "_btnAdd");
            this._btnAdd.Name = "_btnAdd";
            this._hlpProvider.SetShowHelp(this._btnAdd, ((bool)(resources.GetObject("_btnAdd.ShowHelp"))));
            this._btnAdd.UseVisualStyleBackColor = true;
            this._btnAdd.Click += new System.EventHandler(this.OnAddBtnClick);
            // 
            // _textNewUrl
            // 
            resources.ApplyResources(this._textNewUrl, "_textNewUrl");
            this._textNewUrl.Name = "_textNewUrl";
            this._hlpProvider.SetShowHelp(this._textNewUrl, ((bool)(resources.GetObject("_textNewUrl.ShowHelp"))));
            // 
            // _lblNewUrl
            // 
            resources.ApplyResources(this._lblNewUrl, "_lblNewUrl");
            this._lblNewUrl.Name = "_lblNewUrl";
            this._hlpProvider.SetShowHelp(this._lblNewUrl, ((bool)(resources.GetObject("_lblNewUrl.ShowHelp"))));
            // 
            // _lbServices
            // 
            resources.ApplyResources(this._lbServices, "_lbServices");
            this._lbServices.FormattingEnabled = true;
            this._lbServices.Name = "_lbServices";
            this._hlpProvider.SetShowHelp(this._lbServices, ((bool)(resources.GetObject("_lbServices.ShowHelp"))));
            this._lbServices.SelectedIndexChanged += new System.EventHandler(this.OnSelectedServiceIndexChanged);
            // 
            // _lblServices
            // 
            resources.ApplyResources(this._lblServices, "_lblServices");
            this._lblServices.Name = "_lblServices";
            this._hlpProvider.SetShowHelp(this._lblServices, ((bool)(resources.GetObject("_lblServices.ShowHelp"))));
            // 
            // _grpDetails
            // 
            resources.ApplyResources(this._grpDetails, "_grpDetails");
            this._grpDetails.Controls.Add(this._tloLayers);
            this._grpDetails.Controls.Add(this._btnCapabilities);
            this._grpDetails.Controls.Add(this._lblTerms);
            this._grpDetails.Controls.Add(this._textTerms);
            this._grpDetails.Controls.Add(this._textUrl);
            this._grpDetails.Controls.Add(this._textDescription);
            this._grpDetails.Controls.Add(this._textCaption);
            this._grpDetails.Controls.Add(this._lblUrl);
            this._grpDetails.Controls.Add(this._lblAbstract);
            this._grpDetails.Controls.Add(this._lblCaption);
            this._grpDetails.Name = "_grpDetails";
            this._hlpProvider.SetShowHelp(this._grpDetails, ((bool)(resources.GetObject("_grpDetails.ShowHelp"))));
            this._grpDetails.TabStop = false;
            // 
            // _tloLayers
            // 
            resources.ApplyResources(this._tloLayers, "_tloLayers");
            this._tloLayers.Controls.Add(this.flowLayoutPanel1, 1, 0);
            this._tloLayers.Controls.Add(this.flowLayoutPanel2, 3, 0);
            this._tloLayers.Controls.Add(this.panel1, 0, 0);
            this._tloLayers.Controls.Add(this.panel2, 2, 0);
            this._tloLayers.Name = "_tloLayers";
            this._hlpProvider.SetShowHelp(this._tloLayers, ((bool)(resources.GetObject("_tloLayers.ShowHelp"))));
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this._btnRemoveLayer);
            this.flowLayoutPanel1.Controls.Add(this._btnAddLayer);
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this._hlpProvider.SetShowHelp(this.flowLayoutPanel1, ((bool)(resources.GetObject("flowLayoutPanel1.ShowHelp"))));
            // 
            // _btnRemoveLayer
            // 
            resources.ApplyResources(this._btnRemoveLayer, "_btnRemoveLayer");
            this._btnRemoveLayer.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigateLeft16;
            this._btnRemoveLayer.Name = "_btnRemoveLayer";
            this._hlpProvider.SetShowHelp(this._btnRemoveLayer, ((bool)(resources.GetObject("_btnRemoveLayer.ShowHelp"))));
            this._ttTip.SetToolTip(this._btnRemoveLayer, resources.GetString("_btnRemoveLayer.ToolTip"));
            this._btnRemoveLayer.UseVisualStyleBackColor = true;
            this._btnRemoveLayer.Click += new System.EventHandler(this.OnRemoveLayerBtnClick);
            // 
            // _btnAddLayer
            // 
            resources.ApplyResources(this._btnAddLayer, "_btnAddLayer");
            this._btnAddLayer.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigateRight16;
            this._btnAddLayer.Name = "_btnAddLayer";
            this._hlpProvider.SetShowHelp(this._btnAddLayer, ((bool)(resources.GetObject("_btnAddLayer.ShowHelp"))));
            this._ttTip.SetToolTip(this._btnAddLayer, resources.GetString("_btnAddLayer.ToolTip"));
            this._btnAddLayer.UseVisualStyleBackColor = true;
            this._btnAddLayer.Click += new System.EventHandler(this.OnAddLayerBtnClick);
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Controls.Add(this._btnDown);
            this.flowLayoutPanel2.Controls.Add(this._btnUp);
            resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this._hlpProvider.SetShowHelp(this.flowLayoutPanel2, ((bool)(resources.GetObject("flowLayoutPanel2.ShowHelp"))));
            // 
            // _btnDown
            // 
            resources.ApplyResources(this._btnDown, "_btnDown");
            this._btnDown.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigateDown16;
            this._btnDown.Name = "_btnDown";
            this._hlpProvider.SetShowHelp(this._btnDown, ((bool)(resources.GetObject("_btnDown.ShowHelp"))));
            this._ttTip.SetToolTip(this._btnDown, resources.GetString("_btnDown.ToolTip"));
            this._btnDown.UseVisualStyleBackColor = true;
            this._btnDown.Click += new System.EventHandler(this.OnDownBtnClick);
            // 
            // _btnUp
            // 
            resources.ApplyResources(this._btnUp, "_btnUp");
            this._btnUp.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigateUp16;
            this._btnUp.Name = "_btnUp";
            this._hlpProvider.SetShowHelp(this._btnUp, ((bool)(resources.GetObject("_btnUp.ShowHelp"))));
            this._ttTip.SetToolTip(this._btnUp, resources.GetString("_btnUp.ToolTip"));
            this._btnUp.UseVisualStyleBackColor = true;
            this._btnUp.Click += new System.EventHandler(this.OnUpBtnClick);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this._tvLayers);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            this._hlpProvider.SetShowHelp(this.panel1, ((bool)(resources.GetObject("panel1.ShowHelp"))));
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this._hlpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // _tvLayers
            // 
            resources.ApplyResources(this._tvLayers, "_tvLayers");
            this._tvLayers.Name = "_tvLayers";
            this._hlpProvider.SetShowHelp(this._tvLayers, ((bool)(resources.GetObject("_tvLayers.ShowHelp"))));
            this._tvLayers.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterLayerNodeSelect);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this._lbLayers);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            this._hlpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this._hlpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // _lbLayers
            // 
            resources.ApplyResources(this._lbLayers, "_lbLayers");
            this._lbLayers.FormattingEnabled = true;
            this._lbLayers.Name = "_lbLayers";
            this._hlpProvider.SetShowHelp(this._lbLayers, ((bool)(resources.GetObject("_lbLayers.ShowHelp"))));
            this._lbLayers.SelectedIndexChanged += new System.EventHandler(this.OnSelectedActiveLayerIndexChanged);
            // 
            // _btnCapabilities
            // 
            resources.ApplyResources(this._btnCapabilities, "_btnCapabilities");
            this._btnCapabilities.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgTextTree16;
            this._btnCapabilities.Name = "_btnCapabilities";
            this._hlpProvider.SetShowHelp(this._btnCapabilities, ((bool)(resources.GetObject("_btnCapabilities.ShowHelp"))));
            this._ttTip.SetToolTip(this._btnCapabilities, resources.GetString("_btnCapabilities.ToolTip"));
            this._btnCapabilities.UseVisualStyleBackColor = true;
            this._btnCapabilities.Click += new System.EventHandler(this.OnCapabilitiesBtnClick);
            // 
            // _lblTerms
            // 
            resources.ApplyResources(this._lblTerms, "_lblTerms");
            this._lblTerms.Name = "_lblTerms";
            this._hlpProvider.SetShowHelp(this._lblTerms, ((bool)(resources.GetObject("_lblTerms.ShowHelp"))));
            // 
            // _textTerms
            // 
            resources.ApplyResources(this._textTerms, "_textTerms");
            this._textTerms.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._textTerms.Name = "_textTerms";
            this._textTerms.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textTerms, ((bool)(resources.GetObject("_textTerms.ShowHelp"))));
            // 
            // _textUrl
            // 
            resources.ApplyResources(this._textUrl, "_textUrl");
            this._textUrl.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._textUrl.Name = "_textUrl";
            this._textUrl.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textUrl, ((bool)(resources.GetObject("_textUrl.ShowHelp"))));
            // 
            // _textDescription
            // 
            resources.ApplyResources(this._textDescription, "_textDescription");
            this._textDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._textDescription.Name = "_textDescription";
            this._textDescription.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textDescription, ((bool)(resources.GetObject("_textDescription.ShowHelp"))));
            // 
            // _textCaption
            // 
            resources.ApplyResources(this._textCaption, "_textCaption");
            this._textCaption.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._textCaption.Name = "_textCaption";
            this._textCaption.ReadOnly = true;
            this._hlpProvider.SetShowHelp(this._textCaption, ((bool)(resources.GetObject("_textCaption.ShowHelp"))));
            // 
            // _lblUrl
            // 
            resources.ApplyResources(this._lblUrl, "_lblUrl");
            this._lblUrl.Name = "_lblUrl";
            this._hlpProvider.SetShowHelp(this._lblUrl, ((bool)(resources.GetObject("_lblUrl.ShowHelp"))));
            // 
            // _lblAbstract
            // 
            resources.ApplyResources(this._lblAbstract, "_lblAbstract");
            this._lblAbstract.Name = "_lblAbstract";
            this._hlpProvider.SetShowHelp(this._lblAbstract, ((bool)(resources.GetObject("_lblAbstract.ShowHelp"))));
            // 
            // _lblCaption
            // 
            resources.ApplyResources(this._lblCaption, "_lblCaption");
            this._lblCaption.Name = "_lblCaption";
            this._hlpProvider.SetShowHelp(this._lblCaption, ((bool)(resources.GetObject("_lblCaption.ShowHelp"))));
            // 
            // _btnRemove
            // 
            resources.ApplyResources(this._btnRemove, "_btnRemove");
            this._btnRemove.Name = "_btnRemove";
            this._hlpProvider.SetShowHelp(this._btnRemove, ((bool)(resources.GetObject("_btnRemove.ShowHelp"))));
            this._btnRemove.UseVisualStyleBackColor = true;
            this._btnRemove.Click += new System.EventHandler(this.OnRemoveBtnClick);
            // 
            // WmsManagerForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._btnRemove);
            this.Controls.Add(this._grpDetails);
            this.Controls.Add(this._lblServices);
            this.Controls.Add(this._lbServices);
            this.Controls.Add(this._grpNew);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "WmsManagerForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.Load += new System.EventHandler(this.OnFormLoad);
            this.Controls.SetChildIndex(this._grpNew, 0);
            this.Controls.SetChildIndex(this._lbServices, 0);
            this.Controls.SetChildIndex(this._lblServices, 0);
            this.Controls.SetChildIndex(this._grpDetails, 0);
            this.Controls.SetChildIndex(this._btnRemove, 0);
            this._grpNew.ResumeLayout(false);
            this._grpNew.PerformLayout();
            this._grpDetails.ResumeLayout(false);
            this._grpDetails.PerformLayout();
            this._tloLayers.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

    }
    #endregion

    private GroupBox _grpNew;
    private Button _btnAdd;
    private TextBox _textNewUrl;
    private Label _lblNewUrl;
    /// <summary>
    /// Holds ServiceListItem entries; its index is what gets compared with and saved as the
    /// selected service.
    /// </summary>
    private ListBox _lbServices;
    private Label _lblServices;
    private GroupBox _grpDetails;
    private Button _btnRemove;
    private Label _lblUrl;
    private Label _lblAbstract;
    private Label _lblCaption;
    private TextBox _textCaption;
    private TextBox _textUrl;
    private TextBox _textDescription;
    private Label _lblTerms;
    private TextBox _textTerms;
    /// <summary>
    /// Its Tag carries the GetCapabilities URL used by OnCapabilitiesBtnClick.
    /// </summary>
    private Button _btnCapabilities;
    private ToolTip _ttTip;
    private TableLayoutPanel _tloLayers;
    private IntelligentTreeView _tvLayers;
    /// <summary>
    /// Holds LayerWrapper entries; their top-to-bottom order is the order saved on closing.
    /// </summary>
    private ListBox _lbLayers;
    private FlowLayoutPanel flowLayoutPanel1;
    private Button _btnAddLayer;
    private Button _btnRemoveLayer;
    private FlowLayoutPanel flowLayoutPanel2;
    private Button _btnUp;
    private Button _btnDown;
    private Panel panel1;
    private Label label1;
    private Panel panel2;
    private Label label2;
  }
}
