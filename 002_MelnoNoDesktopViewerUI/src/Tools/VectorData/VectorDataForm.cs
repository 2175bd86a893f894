/*
 * Manages the vector data layers held in the tool settings and keeps three views of them in step:
 * the 3D feature layers in the feature service, the 2D SharpMap layers on the map form, and this
 * window's layer tree and attribute grid. When a model loads, each saved layer is sent to the
 * feature service for asynchronous creation. The created and failed callbacks then either register
 * the map layer, data connection and combo entry for that layer, or drop it from the settings.
 * Edits in the layer tree (visibility, colour, properties, title) reach the feature service
 * through a layer index found by name and title, and reach the map through _dicMapLayers. Saving
 * copies matching layer files from the backup project folder into the project's vectordata folder.
 * As a mouse listener on the render control, the window shows tooltips and cursor changes for
 * features under the pointer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopRuntime;
using MelnoNo.DesktopRuntime.Services.Feature;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.DesktopViewer.UI.Tools.Map;
using MelnoNo.WebViewer.UI.Tools;
using CityViewer.XML.Tools;
using log4net;
using log4net.Repository.Hierarchy;
using Shared;
using Shared.Classes;
using Shared.UI.Controls;
using Shared.UI.Controls.ColorChooser;
using Shared.UI.Controls.TreeGridView;
using Shared.UI.Forms;
using SharpMap;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using SharpMap.Rendering.Symbolizer;
using SharpMap.Styles;
using SlimMath;
using MelnoNo.DesktopViewer.Properties;

namespace MelnoNo.DesktopViewer.UI.Tools.VectorData
{
    /// <summary>
    /// Tool window for vector layers that also listens to render-control mouse events; it is
    /// registered as a permanent listener only when a model with a feature service has loaded.
    /// </summary>
    internal class VectorDataForm : TemplateToolWindow, IToolMouseListener
    {
        #region Components
        
        /// <summary>
        /// Status-strip label inserted at index 0 by the constructor; its icon shows the locked or
        /// unlocked state depending on whether the feature service could be activated.
        /// </summary>
        private ToolStripLabel _tslVectorData = null;
        
        private ToolStripContainer _tscData;

        /// <summary>
        /// Tree grid with one header node per source type and one child row per layer. Layer rows
        /// carry their LayerWrapper in Tag and header rows have a null Tag, which is how every
        /// handler tells them apart. Column indexes used by the handlers are 0 visible, 1 caption,
        /// 2 colour, 3 settings.
        /// </summary>
        private TreeGridView _gvLayers;

        private ToolStrip _stripData;

        private ToolStripDropDownButton _tsbtnAdd;
        private ToolStripMenuItem _itemWfs;
        private ToolStripButton _tsbtnRemove;

        private DataGridViewCheckBoxColumn _colVisible;
        private TreeGridColumn _colCaption;
        private DataGridViewButtonColumn _colColor;
        private DataGridViewButtonColumn _colSettings;

        private ToolStripMenuItem _itemShapefile;

        /// <summary>
        /// Image indexes used by UpdateLayerGrid: 0 and 1 for the shapefile and WFS header nodes, 2
        /// and 3 for shapefile and WFS layer rows, following the key order set in
        /// InitializeComponent.
        /// </summary>
        private ImageList _ilLayers;
        private TabControl _ctrlTabs;
        private TabPage _tabLayers;
        private TabPage _tabData;
        private ToolStripContainer _tscDatasets;
        private ToolStrip _stripLayer;
        /// <summary>
        /// Holds LayerWrapper objects added by RegisterSpatialLayer; selecting one binds that
        /// layer's data table to _gvData.
        /// </summary>
        private ToolStripComboBox _tscomboLayer;
        private ToolStripLabel toolStripLabel2;
        private DataGridView _gvData;

        /// <summary>
        /// Map form that receives the 2D layers; its MapReady event triggers a forced
        /// re-registration of every shapefile layer.
        /// </summary>
        private readonly MapForm _formMap;

        /// <summary>
        /// Per-layer data connections: prepared in RegisterSpatialLayer, disconnected while saving,
        /// removed with a layer and cleared in ResetUi.
        /// </summary>
        private readonly LayerDataManager _dataManager;

        /// <summary>
        /// Context menu whose Tag is set to the right-clicked LayerWrapper just before it opens, so
        /// its item handler knows the layer.
        /// </summary>
        private ContextMenuStrip _cmLayer;
        private ToolStripMenuItem showDataItemsToolStripMenuItem;

        /// <summary>
        /// Tooltip for the feature under the mouse; its Tag holds the feature it was built for, so
        /// a different feature causes a new tooltip.
        /// </summary>
        private ToolTip _ttipFeature;

        private System.ComponentModel.IContainer components;

        #endregion

        /// <summary>
        /// Tool settings whose Layers list is the source for the tree, the map registrations and
        /// the feature layers created on model load.
        /// </summary>
        private VectorDataSettings _settings = null;

        /// <summary>
        /// Map from a layer wrapper to the SharpMap layer registered for it, used to restyle the
        /// map layer after edits and to unregister it on removal.
        /// </summary>
        private readonly IDictionary<VectorDataSettings.LayerWrapper, VectorLayer> _dicMapLayers = new Dictionary<VectorDataSettings.LayerWrapper, VectorLayer>();

        /// <summary>
        /// Activated in OnModelLoaded; null when the model offers no flight service, in which case
        /// double-click navigation falls back to the camera.
        /// </summary>
        private FlightService _svcFlight= null;
        /// <summary>
        /// Activated in OnModelLoaded; null when unavailable, and then the content panel stays
        /// disabled so the layer handlers that use it are not reachable through the UI.
        /// </summary>
        private FeatureService _svcFeature= null;

        /// <summary>
        /// Created in OnModelLoaded together with the feature service; supplies the symbol folder
        /// and pushes wrapper properties to a feature layer index.
        /// </summary>
        private VectorLayerTool VectorLayerTools= null;

        /// <summary>
        /// Builds the designer controls first, because the status label and data manager set up
        /// below go into controls and the form that must already exist. It also subscribes to the
        /// map's MapReady event and to the shared "FeatureService.LayerVisible" interop event, so
        /// visibility changes made by other tools reach this tree.
        /// </summary>
        public VectorDataForm(CityViewerControl ctrlViewer, MapForm formMap)
            : base(ctrlViewer, TemplateToolWindow.ToolCategory.Visualization)
        {
            InitializeComponent();

            this._formMap = formMap;
            this._formMap.MapReady += new EventHandler(OnMapReady);

            this._settings = new VectorDataSettings(GetType().FullName);

            this._tslVectorData = new ToolStripLabel(MelnoNo.DesktopViewer.Properties.Resources.strLabelVectorData, MelnoNo.DesktopViewer.Properties.Resources.imgLock16);
            this._tslVectorData.ToolTipText = MelnoNo.DesktopViewer.Properties.Resources.strFeatureLocked;
            this._stripStatus.Items.Insert(0, this._tslVectorData);

            this._dataManager = new LayerDataManager(this);

            this._ctrlViewer.ToolInteropEvents["FeatureService.LayerVisible"] += new KeyEventHandler<string, object>.Handler(this.ModelVisibilityChanged);
        }

        #region Features

        /// <summary>
        /// Handles "FeatureService.LayerVisible" raised by other tools; args is the feature layer
        /// index. The new visibility is read back from the service, copied into each matching
        /// wrapper, pushed to the feature layer, applied to the map layer and shown in the check
        /// box cell.
        /// </summary>
        private void ModelVisibilityChanged(object sender, string key, object args)
        {
            // This form raises the same event with itself as sender after a check box change, so
            // its own raise is ignored here.
            if (sender == this)
                return;

            // The cast needs args to be a boxed int; anything else throws an InvalidCastException
            // out of this handler.
            var iIndex= (int) args;

            var strLayerName=  this._svcFeature.GetFeatureLayerName(iIndex);
            // Matching is by name only, so if several wrappers share the layer name, every one of
            // their rows takes the same visibility.
            foreach (TreeGridNode node in _gvLayers.Rows)
            {
                VectorDataSettings.LayerWrapper l = node.Tag as VectorDataSettings.LayerWrapper;
                if (l != null && l.Name == strLayerName)
                {
                    l.Visible3D = _svcFeature.IsFeatureLayerVisible(iIndex);
                    VectorLayerTools.UpdateLayerProperties(iIndex, l);
                    if (_dicMapLayers.ContainsKey(l))
                    {
                        this.ApplyLayerStyleToMap(l, _dicMapLayers[l]);
                    }
                    if (node.Cells.Count > 0)
                    {
                        node.Cells[0].Value = l.Visible3D;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the SharpMap style of a map layer from the wrapper. The old style and its parts
        /// are disposed, then a new style gets the wrapper colour for line, fill and point symbol,
        /// with size Scale * 20. Example: Scale 0.5 gives a 10 pixel line width and a 10 by 10
        /// symbol. The layer's Enabled flag follows Visible3D, and the map redraws when ready.
        /// </summary>
        private void ApplyLayerStyleToMap(VectorDataSettings.LayerWrapper wrapper, VectorLayer vectorLayer)
        {
            if (vectorLayer.Style != null)
            {
                if (vectorLayer.Style.PointSymbolizer != null)
                {
                    // Only these two symbolizer types are created below, so these are the two
                    // whose Dispose is called before the reference is dropped.
                    if (vectorLayer.Style.PointSymbolizer is RasterPointSymbolizer)
                    {
                        ((RasterPointSymbolizer)vectorLayer.Style.PointSymbolizer).Dispose();
                    }
                    else if (vectorLayer.Style.PointSymbolizer is PathPointSymbolizer)
                    {
                        ((PathPointSymbolizer)vectorLayer.Style.PointSymbolizer).Dispose();
                    }
                    vectorLayer.Style.PointSymbolizer = null;
                }
                if (vectorLayer.Style.Fill != null)
                {
                    vectorLayer.Style.Fill.Dispose();
                    vectorLayer.Style.Fill = null;
                }
                if (vectorLayer.Style.Line != null)
                {
                    vectorLayer.Style.Line.Dispose();
                    vectorLayer.Style.Line = null;
                }
                // Style parts are set to null before the style itself is disposed.
                vectorLayer.Style.Dispose();
            }

            // The next lines set the colour of Line right away, so they depend on a new
            // VectorStyle already having a Line pen.
            vectorLayer.Style = new VectorStyle();
            vectorLayer.Style.Line.Color = Color.FromArgb(wrapper.ColorAlpha, wrapper.ColorRed, wrapper.ColorGreen, wrapper.ColorBlue);
            vectorLayer.Style.Line.Width = wrapper.Scale * 20f;

            bool bCreateSymbol = true;
            // Symbol is a file name taken relative to the symbol folder given by VectorLayerTools.
            // A missing file, or a failed load or resize, leaves bCreateSymbol true and falls back
            // to the circle.
            if (!String.IsNullOrEmpty(wrapper.Symbol))
            {
                var strSymbolFile = Path.Combine(this.VectorLayerTools.GetSymbolPath(), wrapper.Symbol);
                if (System.IO.File.Exists(strSymbolFile))
                {
                    try
                    {
                        RasterPointSymbolizer style = new RasterPointSymbolizer();
                        // The bitmap is resized to a square of Scale * 20 pixels, and
                        // Convert.ToInt32 rounds the value. Example: Scale 0.37 gives 7.4, which
                        // becomes 7. Scale 0 gives size 0, the Bitmap constructor throws, and the
                        // catch below leads to the circle fallback.
                        var symbol =new Bitmap(Bitmap.FromFile(strSymbolFile), Convert.ToInt32(wrapper.Scale * 20f), Convert.ToInt32(wrapper.Scale * 20f));
                        style.Symbol = symbol;
                        vectorLayer.Style.PointSymbolizer = style;
                        bCreateSymbol = false;
                    }
                    catch (Exception)
                    {
                        // A failed symbol load only stops in an attached debugger; otherwise it is
                        // silent and the circle is used.
                        if (Debugger.IsAttached)
                            Debugger.Break();
                    }
                }
            }

            // Fallback point symbol is a circle with a black 1 pixel outline, filled with the
            // layer colour, of diameter Scale * 20.
            if (bCreateSymbol)
                vectorLayer.Style.PointSymbolizer = PathPointSymbolizer.CreateCircle(new Pen(Color.Black, 1), new SolidBrush(Color.FromArgb(wrapper.ColorAlpha, wrapper.ColorRed, wrapper.ColorGreen, wrapper.ColorBlue)), wrapper.Scale * 20f);
            vectorLayer.Style.Fill = new SolidBrush(Color.FromArgb(wrapper.ColorAlpha, wrapper.ColorRed, wrapper.ColorGreen, wrapper.ColorBlue));

            // The 2D map layer is shown or hidden together with the 3D feature layer.
            vectorLayer.Enabled = wrapper.Visible3D;

            // UpdateMap is called only once the map is ready, because the style can be applied
            // while the map form is still loading.
            if (this._formMap != null && this._formMap.IsMapReady)
                this._formMap.UpdateMap();
        }

        /// <summary>
        /// The setter casts with as, so a settings object of another type leaves _settings null.
        /// The new object is then handed to SetCheckDirtyingSettings.
        /// </summary>
        protected internal override ToolSettings Settings
        {
            get
            {
                return this._settings;
            }
            set
            {
                this._settings = value as VectorDataSettings;
                this.SetCheckDirtyingSettings(this._settings);
            }
        }

        /// <summary>
        /// Shapefile layer sources are always resolved into this "vectordata" subfolder of the
        /// project path, using only the file name stored in the wrapper.
        /// </summary>
        private string GetProjectPathVectorData()
        {
            return Path.Combine(GetProjectPath(false), "vectordata");
        }

        /// <summary>
        /// Counterpart in the path that GetProjectPath(true) returns; SaveSettings copies layer
        /// files from here into the folder above.
        /// </summary>
        private string GetBackupProjectPathVectorData()
        {
            return Path.Combine(GetProjectPath(true), "vectordata");
        }

        /// <summary>
        /// Rebuilds the layer tree from the settings and then registers any missing map layers. Off
        /// the UI thread it re-queues itself with BeginInvoke and returns at once, so the caller
        /// continues before the tree is rebuilt.
        /// </summary>
        private void UpdateLayerGrid()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(UpdateLayerGrid));
                return;
            }
            // Layout is suspended while rows are rebuilt and resumed in finally, even when a row
            // fails.
            this._gvLayers.SuspendLayout();
            try
            {
                try
                {
                    // If clearing the tree nodes throws, the plain DataGridView rows are cleared
                    // instead so that stale rows do not remain.
                    this._gvLayers.Nodes.Clear();
                }
                catch (Exception)
                {
                    this._gvLayers.Rows.Clear();
                }

                VectorDataSettings settings = this._settings;
                var treeDatabaseNode = (TreeGridNode) null;
                var treeWfsNode = (TreeGridNode) null;

                foreach (VectorDataSettings.LayerWrapper layerWrapper in settings.Layers)
                {
                    TreeGridNode node = null;
                    // Header nodes are created lazily, on the first layer of each type, so a type
                    // without layers gets no header row. All layers of one type are added under
                    // the same header.
                    switch (layerWrapper.Type)
                    {
                        case FEATURE_SOURCE_TYPE.SHAPEFILE:
                            if (null == treeDatabaseNode)
                            {
                                // Header rows hold a checked box, the localized group caption and
                                // two empty button cells; they get no Tag, and the cell painting
                                // handler hides everything except the caption.
                                treeDatabaseNode = this._gvLayers.Nodes.Add(new object[] { true, MelnoNo.DesktopViewer.Properties.Resources.strDatabase, string.Empty, string.Empty });
                            }
                            node = treeDatabaseNode;
                            node.ImageIndex = 0;
                            break;

                        case FEATURE_SOURCE_TYPE.WFS:
                            if (null == treeWfsNode)
                            {
                                treeWfsNode = this._gvLayers.Nodes.Add(new object[] { true, MelnoNo.DesktopViewer.Properties.Resources.strWfs, string.Empty, string.Empty });
                            }
                            node = treeWfsNode;
                            node.ImageIndex = 1;
                            break;
                    }


                    // Cell values follow the column order: visibility, layer name, an empty colour
                    // button and a "..." settings button. Tag links the row back to its wrapper
                    // for every handler.
                    var row = node.Nodes.Add(new object[] { layerWrapper.Visible3D, layerWrapper.Name, string.Empty, "..." });
                    row.Tag = layerWrapper;
                    

                    // The colour swatch is drawn with alpha forced to 255, so a translucent layer
                    // still shows a solid swatch of its RGB colour.
                    var backColor = Color.FromArgb(255, layerWrapper.ColorRed, layerWrapper.ColorGreen, layerWrapper.ColorBlue);
                    DataGridViewButtonCell cell = (DataGridViewButtonCell)row.Cells[2];
                    // Flat, not Popup: Mono's DataGridViewButtonCell refuses Popup ("FlatStyle cannot be set to Popup").
                    cell.FlatStyle = FlatStyle.Flat;
                    cell.Style.BackColor = backColor;
                    // The selection colour is set to the same swatch colour so that selecting the
                    // row does not hide the layer colour.
                    cell.Style.SelectionBackColor = backColor;
                    
                    switch (layerWrapper.Type)
                    {
                        case FEATURE_SOURCE_TYPE.SHAPEFILE:
                            row.ImageIndex = 2;
                            break;

                        case FEATURE_SOURCE_TYPE.WFS:
                            row.ImageIndex = 3;
                            break;
                    }

                    // Expands the group node on each pass so that new layer rows are visible.
                    node.Expand();
                }
            }
            catch (Exception ex)
            {
                // Errors while filling the tree are shown in a dialog rather than thrown to the
                // caller.
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            }
            finally
            {
                this._gvLayers.ResumeLayout(true);
            }

            // Map registration runs in its own try block after layout resumes, so a failure in
            // either step does not stop the other. The default bForce=false registers only layers
            // not yet present in _dicMapLayers.
            try
            {
                this.RegisterMapLayers() ;
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Puts one shapefile layer on the map, prepares its data connection and adds it to the
        /// layer combo, resolving the source into the project vectordata folder by file name. With
        /// bReaddMap a new map layer is always registered and replaces the dictionary entry;
        /// without it a layer already in the dictionary is left as is. Exceptions are logged, not
        /// thrown.
        /// </summary>
        private void RegisterSpatialLayer(VectorDataSettings.LayerWrapper l, bool bReaddMap)
        {
            try
            {
                var strSource = Path.Combine(GetProjectPathVectorData(), Path.GetFileName(l.Source));
                if (this._formMap.IsMapReady)
                {
                    // The forced path comes from OnMapReady, after the map has been (re)built.
                    if (bReaddMap)
                    {
                        if (this._dicMapLayers.ContainsKey(l))
                        {
                            this._dicMapLayers.Remove(l);
                        }

                        // RegisterVectorLayer may return null; then no style is applied and no
                        // dictionary entry is made, so later restyling skips this layer.
                        var vectorLayer = this._formMap.RegisterVectorLayer(strSource, l.Name);
                        if (vectorLayer != null)
                        {
                            this.ApplyLayerStyleToMap(l, vectorLayer);
                            if (!this._dicMapLayers.ContainsKey(l))
                            {
                                this._dicMapLayers.Add(l, vectorLayer);
                            }
                        }
                    }
                    else
                    {
                        if (!this._dicMapLayers.ContainsKey(l))
                        {
                            var vectorLayer = this._formMap.RegisterVectorLayer(strSource, l.Name);
                            if (vectorLayer != null)
                            {
                                this.ApplyLayerStyleToMap(l, vectorLayer);
                                if (!this._dicMapLayers.ContainsKey(l))
                                {
                                    this._dicMapLayers.Add(l, vectorLayer);
                                }
                            }
                        }
                    }
                }

                // The data connection is prepared even when the map is not ready yet, so the data
                // tab works before the map exists.
                this._dataManager.PrepareConnection(l, strSource);

                // The combo is touched only once the window handle exists.
                if (this.IsHandleCreated)
                {
                    // Contains keeps each wrapper in the combo once, so repeated registrations do
                    // not add duplicate items.
                    if (!this._tscomboLayer.Items.Contains(l))
                    {
                        this._tscomboLayer.Items.Add(l);
                        // Selecting index 0 when nothing is selected raises SelectedIndexChanged,
                        // which loads that layer's data into the attribute grid.
                        if (this._tscomboLayer.SelectedIndex < 0)
                        {
                            this._tscomboLayer.SelectedIndex = 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
              LogManager.GetLogger(GetType()).Error(e.Message, e);
            }
        }

        /// <summary>
        /// Returns the first settings wrapper whose source file name and layer name both match, or
        /// null. Callers reduce full paths to file names first, because wrappers can store sources
        /// with different directories.
        /// </summary>
        private VectorDataSettings.LayerWrapper GetFeatureLayerWrapper(string strName, string strSource)
        {
            foreach (VectorDataSettings.LayerWrapper l in this._settings.Layers)
            {
                if (Path.GetFileName(l.Source) == strSource && l.Name == strName)
                {
                    return l;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search of the feature service layers for one whose name and title both equal the
        /// wrapper's; returns -1 when none matches or the service throws. Example: two layers named
        /// "roads" with titles "A" and "B" resolve to different indexes. Callers do nothing when
        /// the result is -1.
        /// </summary>
        private int GetFeatureLayerIndex(VectorDataSettings.LayerWrapper l)
        {
            int iIndex = -1;
            try
            {
                int iCount = this._svcFeature.GetFeatureLayerCount();
                for (int i = 0; i < iCount; i++)
                {
                    if (this._svcFeature.GetFeatureLayerName(i) == l.Name && this._svcFeature.GetFeatureLayerTitle(i) == l.Title)
                    {
                        iIndex = i;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            }
            return iIndex;
        }

        /// <summary>
        /// Registers every shapefile layer from the settings on the map. It returns at once while
        /// the map is not ready, because OnMapReady repeats this with bForce=true once it is. The
        /// lock on this serialises it with the feature layer callbacks and model loading, which
        /// lock the same object.
        /// </summary>
        private void RegisterMapLayers(bool bForce = false)
        {
            lock (this)
            {
                if (!this._formMap.IsMapReady)
                {
                    return;
                }

                foreach (VectorDataSettings.LayerWrapper l in this._settings.Layers)
                {
                    try
                    {
                        if (l.Type == FEATURE_SOURCE_TYPE.SHAPEFILE)
                        {
                            this.RegisterSpatialLayer(l, bForce);
                        }
                    }
                    catch (Exception)
                    {
                        if (Debugger.IsAttached)
                        {
                            Debugger.Break();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Feature service callback for a layer that could not be created: the matching wrapper is
        /// removed from the settings. Its tree row stays until the next UpdateLayerGrid.
        /// </summary>
        private void OnFeatureLayerCreationFailed(string strLayer, string strSource)
        {
            lock (this)
            {
                try
                {
                    var settings = this._settings;
                    // The service reports the source it was given, a full path for shapefiles, so
                    // only the file name is compared with the wrappers.
                    strSource = Path.GetFileName(strSource);
                    var wrapper = GetFeatureLayerWrapper(strLayer, strSource);
                    if (wrapper != null)
                    {
                        settings.Layers.Remove(wrapper);
                    }
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }
            }
        }

        /// <summary>
        /// Feature service callback for a created layer: iId is used as the feature layer index to
        /// push the wrapper's properties. For shapefiles it then registers the map layer, data
        /// connection and combo entry without replacing an existing map layer.
        /// </summary>
        private void OnFeatureLayerCreated(string strLayer, string strSource, int iId)
        {
            lock (this)
            {
                try
                {
                    strSource = Path.GetFileName(strSource);
                    var wrapper = GetFeatureLayerWrapper(strLayer, strSource);
                    if (wrapper != null)
                    {
                        this.VectorLayerTools.UpdateLayerProperties(iId, wrapper);
                        if (wrapper.Type == FEATURE_SOURCE_TYPE.SHAPEFILE)
                        {
                            this.RegisterSpatialLayer(wrapper, false);
                        }
                    }
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }
            }
        }

        /// <summary>
        /// The map has just become ready, so every shapefile layer is registered again, replacing
        /// the entries in _dicMapLayers.
        /// </summary>
        private void OnMapReady(object sender, EventArgs e)
        {
            this.RegisterMapLayers(true);
        }

        #endregion

        #region Inherited methods

        /// <summary>
        /// Fills the window once a model is loaded: rebuilds the tree, registers map layers and
        /// enables the form. The content panel and the unlocked icon depend on whether the feature
        /// service was activated.
        /// </summary>
        protected override void InitializeUi()
        {
            try
            {
                if (this._ctrlViewer.Runtime.IsModelLoaded)
                {
                    this.UpdateLayerGrid();
                    this.RegisterMapLayers(false);

                    this.Enabled = true;
                    this._pnlContent.Enabled = this._svcFeature != null;

                    this._tslVectorData.Image = this._svcFeature != null ? MelnoNo.DesktopViewer.Properties.Resources.imgLockOpen16 : MelnoNo.DesktopViewer.Properties.Resources.imgLock16;
                    this._tslVectorData.ToolTipText = MelnoNo.DesktopViewer.Properties.Resources.strFeatureUnlocked;
                }
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Clears all per-model state: data connections, map layer entries, the data grid and the
        /// layer combo. The finally block always empties the tree, shows the lock icon, disables
        /// the window and clears Dirty, even if the clearing above throws.
        /// </summary>
        protected override void ResetUi()
        {
            try
            {
                this._dataManager.ClearConnections();
                this._dicMapLayers.Clear();

                this._gvData.DataSource = null;
                this._tscomboLayer.Items.Clear();
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            }
            finally
            {
                this._gvLayers.Nodes.Clear();

                this._tslVectorData.Image = MelnoNo.DesktopViewer.Properties.Resources.imgLock16;
                this._tslVectorData.ToolTipText = MelnoNo.DesktopViewer.Properties.Resources.strFeatureLocked;
                
                this._pnlContent.Enabled = this.Enabled = false;

                this.Dirty = false;
            }
        }

        /// <summary>
        /// Detaches from the feature service and the render control before the base class handles
        /// the close. The -= calls remove the handlers added in OnModelLoaded, because delegates
        /// for the same method and target compare equal.
        /// </summary>
        protected override void OnModelClosed(object sender, EventArgs e)
        {
            if (this._svcFeature != null)
            {
                this._svcFeature.FeatureLayerCreated -= new FeatureService.FeatureLayerCreatedCallback(this.OnFeatureLayerCreated);
                this._svcFeature.FeatureLayerCreationFailed -= new FeatureService.FeatureLayerCreationFailedCallback(this.OnFeatureLayerCreationFailed);
            }
            // The feature tooltip is disposed here as well, since it is not part of the designer
            // components container.
            if (this._ttipFeature != null)
            {
                this._ttipFeature.Dispose();
                this._ttipFeature = null;
            }

            this._tslVectorData.Image = MelnoNo.DesktopViewer.Properties.Resources.imgLock16;

            this._pnlContent.Enabled = false;

            this._ctrlViewer.UnregisterPermanentToolListener(this);

            base.OnModelClosed(sender, e);
        }

        /// <summary>
        /// Activates the feature and flight services and sets the lock state, then, only if a
        /// feature service exists, registers as mouse listener and asks the service to create every
        /// saved layer asynchronously. base.OnModelLoaded runs in finally, so it runs on every
        /// path, including the early return.
        /// </summary>
        protected override void OnModelLoaded(object sender, EventArgs<CityModel> e)
        {
            try
            {
                this._svcFeature = e.Value.ServiceManager.TryActivateService<FeatureService>();
                this._svcFlight = e.Value.ServiceManager.TryActivateService<FlightService>();


                this._tslVectorData.Image = this._svcFeature != null ? MelnoNo.DesktopViewer.Properties.Resources.imgLockOpen16 : MelnoNo.DesktopViewer.Properties.Resources.imgLock16;
                this._pnlContent.Enabled = this._svcFeature != null;

                // Without a feature service none of the layer setup below runs; the return still
                // passes through the finally block.
                if (this._svcFeature == null)
                {
                    return;
                }

                this._ctrlViewer.RegisterPermanentToolListener(this);

                this.VectorLayerTools= new VectorLayerTool(this._ctrlViewer, this._svcFeature);

                // Callbacks are attached before any creation request is made, so no result of the
                // requests below is missed.
                this._svcFeature.FeatureLayerCreated += new FeatureService.FeatureLayerCreatedCallback(this.OnFeatureLayerCreated);
                this._svcFeature.FeatureLayerCreationFailed += new FeatureService.FeatureLayerCreationFailedCallback(this.OnFeatureLayerCreationFailed);

                var settings = this._settings;

                // Holding the lock means callbacks that take the same lock on another thread wait
                // until every request has been issued and the invalid layers have been removed.
                lock (this)
                {
                    var invalidLayers = new List<VectorDataSettings.LayerWrapper>();
                    foreach (VectorDataSettings.LayerWrapper l in settings.Layers)
                    {
                        try
                        {
                            // Shapefile sources are resolved into the project vectordata folder by
                            // file name; other source types are passed exactly as stored.
                            string strSource = l.Source;
                            if (l.Type == FEATURE_SOURCE_TYPE.SHAPEFILE)
                                strSource = Path.Combine(this.GetProjectPathVectorData(), Path.GetFileName(l.Source));

                            var attributes= LayerDataManager.GetLayerAttributes(strSource, l.Name);
                            this._svcFeature.CreateFeatureLayerAsync(l.Name, strSource, attributes, l.LabelAttribute, l.HeightAttribute, l.ScaleAttribute, l.ColorAttribute, l.ActionAttribute, l.SymbolAttribute, l.Type, string.Empty, true);
                        }
                        catch (Exception ex)
                        {
                            LogManager.GetLogger(GetType()).Warn(ex);

                            if (Debugger.IsAttached)
                            {
                                Debugger.Break();
                            }

                            // A layer whose attributes cannot be read or whose request throws is
                            // collected and removed after the loop, because removing inside the
                            // foreach would invalidate the enumerator.
                            invalidLayers.Add(l);
                        }
                    }

                    foreach (VectorDataSettings.LayerWrapper l in invalidLayers)
                    {
                        settings.Layers.Remove(l);
                    }
                }
            }
            catch (Exception)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
            }
            finally
            {
                base.OnModelLoaded(sender, e);
            }
        }

        /// <summary>
        /// Called when settings are saved: returns Cancel unless a project is being saved. A
        /// default project loses all its layers. Otherwise each file in the backup vectordata
        /// folder whose name matches a layer source is disconnected and copied into the project
        /// vectordata folder. Files that match no layer are not copied. The data manager is told
        /// about the save start first and about its end in DoneSaving.
        /// </summary>
        protected internal override DialogResult SaveSettings(bool bSavingProject)
        {
            this._dataManager.DoneSaving(false);
            DialogResult r = DialogResult.OK;
            string strPath;
            string strBackupPath;
            if (bSavingProject)
            {
                strPath = this.GetProjectPathVectorData();
                strBackupPath = this.GetBackupProjectPathVectorData();
            }
            else
            {
                return DialogResult.Cancel;
            }

            VectorDataSettings settings = this._settings;
            // A default project has no folder of its own, so no layer can be kept in it.
            if (Project.IsDefault)
            {
                settings.Layers.Clear();
            }
            else
            {
                string[] strBackupFiles;
                // A missing backup folder is treated as empty, so nothing is copied.
                if (Directory.Exists(strBackupPath))
                {
                    strBackupFiles = Directory.GetFiles(strBackupPath);
                }
                else
                {
                    strBackupFiles = new string[0];
                }


                foreach (string strFile in strBackupFiles)
                {
                    bool bDelete = true;
                    bool bCopy = false;

                    foreach (VectorDataSettings.LayerWrapper l in settings.Layers)
                    {
                        if (!String.IsNullOrEmpty(l.Source))
                        {
                            var strLayerFile = Path.Combine(strBackupPath, Path.GetFileName(l.Source));
                            // The comparison is case-insensitive, so "Roads.db" in the folder
                            // matches a layer source ending in "roads.db".
                            if (strFile.ToLower() == strLayerFile.ToLower())
                            {

                                // The layer's connection is closed before the copy so that its
                                // file is not held open.
                                this._dataManager.Disconnect(l);

                                bDelete = false;
                                bCopy = true;

                                break;
                            }
                        }
                    }

                    // Clears the pooled SQLite connections, releasing file handles the pools might
                    // still keep on the layer files, before any copy.
                    System.Data.SQLite.SQLiteConnection.ClearAllPools();

                    if (bCopy)
                    {
                        try
                        {

                            // The target folder is created on first use.
                            if (!Directory.Exists(strPath))
                            {
                                Directory.CreateDirectory(strPath);
                            }

                            var dest = Path.Combine(strPath, Path.GetFileName(strFile));
                            // File.Copy without overwrite throws if the target file already
                            // exists; the exception goes on to the caller of SaveSettings.
                            System.IO.File.Copy(strFile, dest);
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }
            }


            return r;
        }

        /// <summary>
        /// Completes the save sequence begun by DoneSaving(false) in SaveSettings.
        /// </summary>
        public override void DoneSaving()
        {
            this._dataManager.DoneSaving(true);
        }

        #endregion

        #region Layer tab

        /// <summary>
        /// Header rows (null Tag) get every cell except the caption filled with the grid colour and
        /// marked handled, which hides their check box and buttons. Layer rows use the default
        /// painting.
        /// </summary>
        private void OnLayerGridCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                try
                {
                    if (this._gvLayers.Rows[e.RowIndex].Tag == null)
                    {
                        if (e.ColumnIndex != 1)
                        {
                            using (Brush brush = new SolidBrush(this._gvLayers.GridColor))
                            {
                                Rectangle rect = e.CellBounds;
                                e.Graphics.FillRectangle(brush, rect);
                            }
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }
            }
        }

        /// <summary>
        /// Handles clicks on the check box, colour and settings cells of layer rows; header rows
        /// and clicks on headers or row headers are ignored. Each action needs the feature layer
        /// index, looked up by name and title on every click, and does nothing if the layer is not
        /// found in the service.
        /// </summary>
        private void OnLayerGridCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (e.RowIndex < 0 || e.ColumnIndex < 0)
                {
                    return;
                }
                DataGridViewRow row = this._gvLayers.Rows[e.RowIndex];
                if (row.Tag != null)
                {
                    VectorDataSettings.LayerWrapper l = (VectorDataSettings.LayerWrapper)row.Tag;
                    int iLayerIndex = GetFeatureLayerIndex(l);
                    if (iLayerIndex >= 0)
                    {
                        switch (e.ColumnIndex)
                        {
                            case 0:
                                // Mono's grid raises no CurrentCellDirtyStateChanged for a check box
                                // click; where it is raised, its handler has already taken the value.
                                if (!Equals(row.Cells[0].EditedFormattedValue, l.Visible3D))
                                    this.OnLayerGridCurrentCellDirtyStateChanged(sender, e);
                                break;

                            case 2:
                                // The dialog is shown with the project colour palette.
                                var dlg = new ColorChooser(true, Project.ColorPalette);
                                // Each colour change in the dialog is applied to the 3D layer
                                // straight away as a live preview. The grid, the map and the dirty
                                // flag are only updated after OK; cancel puts the old colour back.
                                dlg.ColorChanged += delegate(object o, EventArgs args)
                                {
                                    l.ColorRed = dlg.Color.R;
                                    l.ColorGreen = dlg.Color.G;
                                    l.ColorBlue = dlg.Color.B;
                                    l.ColorAlpha = dlg.Color.A;
                                    this._svcFeature.SetFeatureLayerColor(iLayerIndex, dlg.Color);
                                    this.VectorLayerTools.UpdateLayerProperties(iLayerIndex, l);
                                };
                                // The colour before the dialog is kept so that cancel can restore
                                // the wrapper and the 3D layer.
                                var colorOld = Color.FromArgb(l.ColorAlpha, l.ColorRed, l.ColorGreen, l.ColorBlue);
                                dlg.Color = colorOld;
                                if (dlg.ShowDialog(this) == DialogResult.OK)
                                {
                                    l.ColorRed = dlg.Color.R;
                                    l.ColorGreen = dlg.Color.G;
                                    l.ColorBlue = dlg.Color.B;
                                    l.ColorAlpha = dlg.Color.A;
                                    this.VectorLayerTools.UpdateLayerProperties(iLayerIndex, l);
                                    // The tree is rebuilt so that the colour swatch shows the new
                                    // colour; the map layer is then restyled to match.
                                    this.UpdateLayerGrid();
                                    
                                    if (_dicMapLayers.ContainsKey(l))
                                    {
                                        this.ApplyLayerStyleToMap(l, _dicMapLayers[l]);
                                    }

                                    this.Dirty = true;
                                }
                                else
                                {
                                    // On cancel only the wrapper and feature layer properties go
                                    // back to the old colour; the grid and map were never changed,
                                    // so they need no update.
                                    l.ColorRed = colorOld.R;
                                    l.ColorGreen = colorOld.G;
                                    l.ColorBlue = colorOld.B;
                                    l.ColorAlpha = colorOld.A;
                                    this.VectorLayerTools.UpdateLayerProperties(iLayerIndex, l);
                                }
                                break;

                            case 3:
                                // The properties dialog gets the "symbols" folder under the
                                // project path for symbol selection.
                                string strSymbolPath = Path.Combine(GetProjectPath(false), "symbols");
                                
                                // The properties dialog gets this layer's own data table, which
                                // is empty when the layer has no open connection.
                                DataTable dtLayer;
                                this._dataManager.GetDataTable(l, out dtLayer);
                                var formLayerpropertis = new LayerPropertiesForm(this._ctrlViewer.Runtime, this._svcFeature, strSymbolPath, iLayerIndex, l, dtLayer, Project.ColorPalette);
                                if (formLayerpropertis.ShowDialog(this) == DialogResult.OK)
                                {
                                    // Settings changed in the dialog are shown by rebuilding the
                                    // tree and restyling the map layer.
                                    this.UpdateLayerGrid();

                                    if (_dicMapLayers.ContainsKey(l))
                                    {
                                        this.ApplyLayerStyleToMap(l, _dicMapLayers[l]);
                                    }

                                    this.Dirty = true;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Applies a check box change in a layer row. CommitEdit writes the clicked state into the
        /// cell Value at once; otherwise Value keeps the old state until the cell is left.
        /// Visible3D is then pushed to the feature layer, announced to other tools and applied to
        /// the map layer, and the view is rendered.
        /// </summary>
        private void OnLayerGridCurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            try
            {
                if (this._gvLayers.CurrentRow == null)
                    return;

                // Header rows have a null Tag and are not linked to a layer, so their check boxes
                // change nothing.
                if (this._gvLayers.CurrentRow.Tag == null)
                    return;

                ((DataGridView)sender).CommitEdit(DataGridViewDataErrorContexts.Commit);

                var l = (VectorDataSettings.LayerWrapper) this._gvLayers.CurrentRow.Tag;
                
                int iLayerIndex = GetFeatureLayerIndex(l);
                if (iLayerIndex >= 0)
                {
                    if (((DataGridView) sender).CurrentCell.ColumnIndex == 0)
                    {
                        var checkCell = (DataGridViewCheckBoxCell) _gvLayers.CurrentCell;
                        // The committed check box value is unboxed as bool; after CommitEdit it
                        // holds the new state.
                        l.Visible3D = (bool) checkCell.Value;
                        this.VectorLayerTools.UpdateLayerProperties(iLayerIndex, l);
                        // Raised with this form as sender, so ModelVisibilityChanged in this form
                        // ignores its own notification.
                        _ctrlViewer.ToolInteropEvents.TryInvoke("FeatureService.LayerVisible",this);

                        if (_dicMapLayers.ContainsKey(l))
                        {
                            this.ApplyLayerStyleToMap(l, _dicMapLayers[l]);
                        }
                    }
                    // Dirty and rendering apply whenever the layer is found, whatever the current
                    // column.
                    this.Dirty = true;

                    _ctrlViewer.Runtime.Render();
                }
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Enables Remove only when a layer row is selected and selects the same layer in the data
        /// combo. Items are compared by reference, and setting SelectedIndex raises the combo's
        /// change event, which reloads the attribute grid; an item already selected is left alone.
        /// </summary>
        private void OnLayerGridSelectionChanged(object sender, EventArgs e)
        {
            bool bSelected = false;
            VectorDataSettings.LayerWrapper l = null;
            if (this._gvLayers.SelectedRows.Count > 0)
            {
                l = this._gvLayers.SelectedRows[0].Tag as VectorDataSettings.LayerWrapper;
            }
            bSelected = l != null;

            this._tsbtnRemove.Enabled = bSelected;

            if (bSelected)
            {
                int iIndex = 0;
                foreach (object lItem in this._tscomboLayer.Items)
                {
                    if (lItem == l)
                    {
                        if (this._tscomboLayer.SelectedIndex == iIndex)
                        {
                            break;
                        }
                        this._tscomboLayer.SelectedIndex = iIndex;
                        return;
                    }
                    iIndex++;
                }
            }
        }

        /// <summary>
        /// On right-click over a layer row, the row's wrapper is stored in the context menu Tag and
        /// the menu opens at the mouse position; header rows get no menu.
        /// </summary>
        private void OnLayerGridMouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                int iRow =this._gvLayers.HitTest(e.X, e.Y).RowIndex;
                if (iRow >= 0 && this._gvLayers.Rows[iRow].Tag != null)
                {
                    this._cmLayer.Tag = this._gvLayers.Rows[iRow].Tag;
                    this._cmLayer.Show(this._gvLayers, e.X, e.Y);
                }
            }
        }

        /// <summary>
        /// Blocks caption editing on header rows, whose captions are group labels and not layer
        /// titles.
        /// </summary>
        private void OnLayerGridCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            try
            {
                if (this._gvLayers.Rows[e.RowIndex].Tag == null)
                {
                    if (e.ColumnIndex == 1)
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Stores an edited caption as the layer title in the wrapper and the feature service.
        /// </summary>
        private void OnLayerGridCellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (e.ColumnIndex == 1)
                {
                    if (this._gvLayers.Rows[e.RowIndex].Tag != null)
                    {
                        VectorDataSettings.LayerWrapper l = (VectorDataSettings.LayerWrapper)this._gvLayers.Rows[e.RowIndex].Tag;
                        // The index is looked up before Title is changed, because the lookup
                        // matches on the current title; with the new title it would not find the
                        // layer.
                        int iLayerIndex = GetFeatureLayerIndex(l);
                        l.Title = this._gvLayers.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString();
                        this._svcFeature.SetFeatureLayerTitle(iLayerIndex, l.Title);
                        this.Dirty = true;
                    }
                }
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            }
        }

        /// <summary>
        /// Context menu action: selects the right-clicked layer in the combo if it is registered
        /// there, then switches to the data tab.
        /// </summary>
        private void OnDataItemsItemClick(object sender, EventArgs e)
        {
            try
            {
                var l = (VectorDataSettings.LayerWrapper) this._cmLayer.Tag;
                if (this._tscomboLayer.Items.Contains(l))
                {
                    this._tscomboLayer.SelectedItem = l;
                }
                this._ctrlTabs.SelectTab(this._tabData);
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            }
        }

        #region Datenverbindung hinzufügen/entfernen

        private void OnAddWfsItemClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Adds shapefile layers through the import dialog. A default project is refused with a
        /// warning, because the imported files are placed in the project's vectordata folder. Each
        /// imported wrapper is added to the settings and registered on the map, in the data manager
        /// and in the combo, before the tree is rebuilt once.
        /// </summary>
        private void OnAddShapefileItemClick(object sender, EventArgs e)
        {
            if (Project.IsDefault)
            {
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strWarning, MelnoNo.DesktopViewer.Properties.Resources.strProjectSaveRequired, SystemIcons.Warning, System.Windows.Forms.MessageBoxButtons.OK, null, null);
                return;
            }

            var form = new NewDbLayerForm(_svcFeature, this.VectorLayerTools, GetProjectPathVectorData());
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                var settings = this._settings;
                foreach (VectorDataSettings.LayerWrapper l in form.ImportedLayers)
                {
                    settings.Layers.Add(l);
                    RegisterSpatialLayer(l, false);
                }
                this.UpdateLayerGrid();
                
                this.Dirty = true;

                _ctrlViewer.Runtime.Render();
            }
        }

        /// <summary>
        /// After a Yes confirmation, removes the selected layer from the settings, the feature
        /// service, the combo, the data manager and, when the map is ready, the map. Nothing is
        /// removed when the feature service has no layer with this name and title.
        /// </summary>
        private void OnRemoveBtnClick(object sender, EventArgs e)
        {
            try
            {
                if (this._gvLayers.SelectedRows.Count == 0)
                {
                    return;
                }
                if (this._gvLayers.SelectedRows[0].Tag == null)
                {
                    return;
                }
                var r = TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strDeleteLayerTitle, MelnoNo.DesktopViewer.Properties.Resources.strDeleteLayerQuestion, SystemIcons.Question, System.Windows.Forms.MessageBoxButtons.YesNo, null, null);
                if (r == DialogResult.Yes)
                {
                    VectorDataSettings settings = this._settings;
                    var l = (VectorDataSettings.LayerWrapper)this._gvLayers.SelectedRows[0].Tag;
                    // The index is taken before anything is removed, while the wrapper still
                    // matches its feature layer.
                    int iLayerIndex = GetFeatureLayerIndex(l);
                    if (iLayerIndex >= 0)
                    {
                        settings.Layers.Remove(l);

                        this._svcFeature.RemoveFeatureLayer(iLayerIndex);

                        if (this._tscomboLayer.Items.Contains(l))
                        {
                            this._tscomboLayer.Items.Remove(l);
                        }

                        this._dataManager.RemoveConnection(l);

                        if (this._formMap.IsMapReady)
                        {
                            if (this._dicMapLayers.ContainsKey(l))
                            {
                                this._formMap.UnregisterVectorLayer(this._dicMapLayers[l]);
                                this._dicMapLayers.Remove(l);
                            }
                        }
                            // The tree is rebuilt so that the removed layer's row and possibly an
                            // empty group header disappear.
                            this.UpdateLayerGrid();
                            this.Dirty = true;

                        _ctrlViewer.Runtime.Render();
                    }
                }
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            }
        }

        #endregion

        #endregion

        #region Datenobjekte-Tab

        /// <summary>
        /// Binds the selected layer's data table to the attribute grid; with no selection, or when
        /// the data manager returns no table, the grid stays empty. The last column fills the
        /// remaining width.
        /// </summary>
        private void OnSelectedDataLayerChanged(object sender, EventArgs e)
        {
            this._gvData.SuspendLayout();
            try
            {
                // DataSource is reset first so that a failure below does not leave the previous
                // layer's rows shown.
                this._gvData.DataSource = null;
                if (this._tscomboLayer.SelectedIndex < 0)
                {
                    this._gvData.DataSource = null;
                    return;
                }

                VectorDataSettings.LayerWrapper l = (VectorDataSettings.LayerWrapper)this._tscomboLayer.SelectedItem;
                DataTable dt;
                if (this._dataManager.GetDataTable(l, out dt))
                {
                    this._gvData.DataSource = dt;
                    this._gvData.Columns[this._gvData.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            }
            finally
            {
                this._gvData.ResumeLayout(true);
            }
        }

        /// <summary>
        /// On a double-click of an attribute row, flies to that feature in 3D. A box is built
        /// around the row's geometry and moved vertically by three parts: minus its centre height
        /// when absolute height mode is off, the height attribute in relative mode, and the layer
        /// height offset. Example: centre Z 12, relative height 5 in a mode other than
        /// FromAboveDownwards, offset 2 gives -12 - 5 + 2 = -15.
        /// </summary>
        private void OnDataGridCellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (e.RowIndex < 0) return;
                DataRowView view = (DataRowView)this._gvData.Rows[e.RowIndex].DataBoundItem;
                VectorDataSettings.LayerWrapper l = (VectorDataSettings.LayerWrapper)_tscomboLayer.SelectedItem;
                if (l == null) return;
                IGeometry geom;

                // The feature layer index is found by name here, unlike the name-and-title match
                // used in the layer tree.
                var iLayerIndex = this._svcFeature.GetLayerIndex(l.Name);
                if (iLayerIndex < 0)
                    return;

                BoundingBox3D bbox = null;
                // The first column of the row is used as the feature id for the attribute lookup
                // below.
                string strId = view.Row[0].ToString();
                if (this._dataManager.TryGetRowGeometry(l, view, out geom))
                {
                    foreach (var coord in geom.Coordinates)
                    {
                        if (bbox == null)
                        {
                           // The first coordinate seeds a box of 0.1 units in each direction in
                           // model space; each later coordinate is added by Union.
                           bbox= new BoundingBox3D(new Location(new GeoVector3(coord.X, coord.Y, coord.Z)).Model, 0.1f, 0.1f, 0.1f); 
                        }
                        else
                        {
                            bbox.Union(new Location(new GeoVector3(coord.X, coord.Y, coord.Z)));
                        }
                    }

                    if (bbox != null)
                    {
                        double dY = 0;
                        // In absolute mode the box keeps its height; modes other than Rgk only
                        // stop in an attached debugger.
                        if (this._svcFeature.IsFeatureLayerAbsoluteHeightModeEnabled(iLayerIndex))
                        {
                            if (_svcFeature.GetFeatureLayerAbsoluteHeightMode(iLayerIndex) != CityViewer.XML.Tools.AbsoluteHeightMode.Rgk && Debugger.IsAttached)
                            {
                                Debugger.Break();
                            }
                        }
                        else
                        {
                            // Without absolute mode the box is moved down by its own centre
                            // height, so the geometry's Z values no longer lift it.
                            dY = (double)(-1 * bbox.Center.Geo.Z);
                        }

                        float fAddY = 0;
                        if (this._svcFeature.IsFeatureLayerRelativeHeightModeEnabled(iLayerIndex))
                        {
                            CityViewer.XML.Tools.RelativeHeightMode mode = this._svcFeature.GetFeatureLayerRelativeHeightMode(iLayerIndex);
                            var strHeightAttribute = this._svcFeature.GetFeatureLayerHeightAttributeName(iLayerIndex);
                            var obj= this._dataManager.GetFeatureAttribute(strId, iLayerIndex, strHeightAttribute);

                            if (obj != null)
                            {
                                var convertible = obj as IConvertible;
                                // Numeric values are converted with the invariant culture.
                                // DateTime and string values go to float.TryParse, which leaves 0
                                // when parsing fails, and a failed numeric conversion also leaves
                                // 0.
                                if (convertible != null && !(obj is DateTime) && !(obj is string))
                                {
                                    try
                                    {
                                        fAddY = convertible.ToSingle(System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                else
                                {
                                    float.TryParse(obj.ToString(), out fAddY);
                                }
                            }
                            // The attribute height is negated in every relative mode except
                            // FromAboveDownwards.
                            if (mode != CityViewer.XML.Tools.RelativeHeightMode.FromAboveDownwards)
                                fAddY = -1 * fAddY;
                        }


                        double dAdd = 0;
                        if (this._svcFeature.IsFeatureLayerHeightOffsetEnabled(iLayerIndex))
                        {
                            dAdd = this._svcFeature.GetFeatureLayerHeightOffset(iLayerIndex);
                        }

                        var dMove = dY + fAddY + dAdd;
                        // The sum is cast to float, because the box is moved with a
                        // single-precision Vector3.
                        var fMove = (float)dMove;

                        // Only a non-zero shift creates a new box, moving both corners along the
                        // model Y axis.
                        if (fMove != 0)
                            bbox = new BoundingBox3D(bbox.LeftLowerFront.Model + new Vector3(0, fMove, 0), bbox.RightUpperBack.Model + new Vector3(0, fMove, 0));
                    }
                }

                if (bbox != null)
                {
                    // The flight service's NavigateTo is used when available; otherwise the camera
                    // focuses the box directly.
                    if (this._svcFlight != null)
                    {
                        this._svcFlight.NavigateTo(bbox);
                    }
                    else 
                    {
                        this._ctrlViewer.Runtime.Camera.FocusBox(bbox);
                    }
                }

            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, MelnoNo.DesktopViewer.Properties.Resources.strError, ex, true);
            }
        }
        #endregion

        #region Render mouse listener interface

        /// <summary>
        /// Mouse down is never consumed by this tool.
        /// </summary>
        public void OnRenderControlMouseDown(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        public void OnRenderControlMouseMove(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        /// <summary>
        /// Runs on intermittent mouse moves over the render control. When the feature service
        /// reports a feature under the pointer, the event is consumed, the cursor shows whether the
        /// feature is selectable and, if the feature's layer allows it, a tooltip with id, label,
        /// layer and optional length, area and action text is shown. With no feature the cursor is
        /// reset and the tooltip disposed.
        /// </summary>
        public void OnRenderControlMouseMoveIntermittent(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;

            Feature mouseOverFeature = null;
            if (this._svcFeature != null)
            {
                if (this._svcFeature.GetFeatureLayerCount() > 0)
                {
                    // The feature is hit-tested at the pointer's pixel position in the render
                    // control.
                    mouseOverFeature = this._svcFeature.TryGetFeature(args.X, args.Y);
                    if (mouseOverFeature != null)
                    {
                        bCancelEvent = true;
                        // Tag and the feature are compared by reference, so a tooltip built for
                        // another feature object is disposed and built again.
                        if (this._ttipFeature != null && this._ttipFeature.Tag != mouseOverFeature)
                        {
                            this._ttipFeature.Dispose();
                            this._ttipFeature = null;
                        }
                        if (this._svcFeature.IsFeatureLayerToolTipVisible(mouseOverFeature) && this._ttipFeature == null)
                        {
                            this._ttipFeature = new ToolTip();
                            this._ttipFeature.IsBalloon = false;
                            this._ttipFeature.ToolTipTitle = this.Text;
                            this._ttipFeature.Tag = mouseOverFeature;
                            // The text is an "ID:" line, an empty line, the feature label and a
                            // line with the localized layer caption and the layer name; length and
                            // area are added below only when greater than zero.
                            string strToolTipText = new StringBuilder().AppendLine("ID: " + mouseOverFeature.Id).AppendLine().AppendLine(mouseOverFeature.strLabel).AppendLine(MelnoNo.DesktopViewer.Properties.Resources.strLayer + ": " + mouseOverFeature.LayerName).ToString();
                            if (mouseOverFeature.fLength > 0.0)
                            {
                                strToolTipText = new StringBuilder().Append(strToolTipText).AppendLine("Length: " + mouseOverFeature.fLength).ToString();
                            }
                            if (mouseOverFeature.fArea > 0.0)
                            {
                                strToolTipText = new StringBuilder().Append(strToolTipText).AppendLine("Area: " + mouseOverFeature.fArea).ToString();
                            }
                            if (!String.IsNullOrEmpty(mouseOverFeature.szAction))
                            {
                                strToolTipText = new StringBuilder().Append(strToolTipText).AppendLine(mouseOverFeature.szAction).ToString();
                            }
                            Point mouseOverPoint = this._ctrlViewer.RenderControl.PointToScreen(args.Location);
                            this._ctrlViewer._formParent.PointToClient(mouseOverPoint);
                            this._ttipFeature.ToolTipIcon = ToolTipIcon.Info;
                            this._ttipFeature.SetToolTip(this._ctrlViewer.RenderControl, strToolTipText);
                            // The tooltip appears 2 pixels right and 2 pixels below the pointer
                            // inside the render control.
                            this._ttipFeature.Show(strToolTipText, this._ctrlViewer.RenderControl, args.Location + new Size(2, 2));
                        }
                        else if (this._ttipFeature != null)
                        {
                            // An existing tooltip for the same feature is shown again at the new
                            // pointer position with the text it was given by SetToolTip.
                            this._ttipFeature.Show(this._ttipFeature.GetToolTip(this._ctrlViewer.RenderControl), this._ctrlViewer.RenderControl, args.Location + new Size(2, 2));
                        }
                    }
                }
            }
            // bCancelEvent is true only when _svcFeature exists and a feature was found, so the
            // selectability check below always has both.
            if (bCancelEvent)
            {
                if (this._svcFeature.IsFeatureLayerSelectable(mouseOverFeature))
                {
                    this._ctrlViewer.RenderControl.Cursor = Cursors.Hand;
                }
                else
                {
                    this._ctrlViewer.RenderControl.Cursor = Cursors.Default;
                }
            }
            else
            {
                this._ctrlViewer.RenderControl.Cursor = Cursors.Default;
                if (this._ttipFeature != null)
                {
                    this._ttipFeature.Dispose();
                }
                this._ttipFeature = null;
            }
        }

        /// <summary>
        /// A left click without dragging on a feature of a selectable layer is consumed by this
        /// tool; it only sets bCancelEvent and stops in an attached debugger, with no further
        /// action.
        /// </summary>
        public void OnRenderControlMouseUp(MouseEventArgs args, bool bMouseMovedAfterDown, out bool bCancelEvent)
        {
            bCancelEvent = false;
            if (!bMouseMovedAfterDown && args.Button == MouseButtons.Left && this._svcFeature != null && this._svcFeature.GetFeatureLayerCount() > 0)
            {
                Feature feature = this._svcFeature.TryGetFeature(args.X, args.Y);
                if (feature != null && this._svcFeature.IsFeatureLayerSelectable(feature))
                {
                    bCancelEvent = true;
                    if (Debugger.IsAttached)
                        Debugger.Break();
                }
            }
        }

        /// <summary>
        /// Wheel events are never consumed.
        /// </summary>
        public void OnRenderControlMouseWheel(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        /// <summary>
        /// Double-clicks are never consumed.
        /// </summary>
        public void OnRenderControlMouseDoubleClick(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        /// <summary>
        /// Unregistration needs no cleanup here; the feature tooltip is disposed in OnModelClosed.
        /// </summary>
        public void OnMouseListenerUnregistered()
        {
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// The components container holds the image list and the context menu, which
        /// InitializeComponent created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout from the form resources and wires every event handler used above: the
        /// tree's edit, click, paint, selection and mouse events, the add and remove buttons, the
        /// combo's selection change, the attribute grid double-click and the context menu item. The
        /// column order added here fixes the indexes 0 to 3 that the handlers check. The attribute
        /// grid is read-only with programmatic editing only.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VectorDataForm));
            this._tscData = new System.Windows.Forms.ToolStripContainer();
            this._gvLayers = new Shared.UI.Controls.TreeGridView.TreeGridView();
            this._colVisible = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this._colCaption = new Shared.UI.Controls.TreeGridView.TreeGridColumn();
            this._colColor = new System.Windows.Forms.DataGridViewButtonColumn();
            this._colSettings = new System.Windows.Forms.DataGridViewButtonColumn();
            this._ilLayers = new System.Windows.Forms.ImageList(this.components);
            this._stripData = new System.Windows.Forms.ToolStrip();
            this._tsbtnAdd = new System.Windows.Forms.ToolStripDropDownButton();
            this._itemWfs = new System.Windows.Forms.ToolStripMenuItem();
            this._itemShapefile = new System.Windows.Forms.ToolStripMenuItem();
            this._tsbtnRemove = new System.Windows.Forms.ToolStripButton();
            this._tscDatasets = new System.Windows.Forms.ToolStripContainer();
            this._gvData = new System.Windows.Forms.DataGridView();
            this._stripLayer = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this._tscomboLayer = new System.Windows.Forms.ToolStripComboBox();
            this._ctrlTabs = new System.Windows.Forms.TabControl();
            this._tabLayers = new System.Windows.Forms.TabPage();
            this._tabData = new System.Windows.Forms.TabPage();
            this._cmLayer = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.showDataItemsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._pnlContent.SuspendLayout();
            this._tscData.ContentPanel.SuspendLayout();
            this._tscData.TopToolStripPanel.SuspendLayout();
            this._tscData.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._gvLayers)).BeginInit();
            this._stripData.SuspendLayout();
            this._tscDatasets.ContentPanel.SuspendLayout();
            this._tscDatasets.TopToolStripPanel.SuspendLayout();
            this._tscDatasets.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._gvData)).BeginInit();
            this._stripLayer.SuspendLayout();
            this._ctrlTabs.SuspendLayout();
            this._tabLayers.SuspendLayout();
            this._tabData.SuspendLayout();
            this._cmLayer.SuspendLayout();
            this.SuspendLayout();
            // 
            // _lblDescription
            // 
            resources.ApplyResources(this._lblDescription, "_lblDescription");
            this._hlpProvider.SetHelpKeyword(this._lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblDescription, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblDescription.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblDescription, resources.GetString("_lblDescription.HelpString"));
            this._ttControls.SetToolTip(this._lblDescription, resources.GetString("_lblDescription.ToolTip"));
            // 
            // _lblTitle
            // 
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            this._hlpProvider.SetHelpKeyword(this._lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._lblTitle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_lblTitle.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._lblTitle, resources.GetString("_lblTitle.HelpString"));
            this._ttControls.SetToolTip(this._lblTitle, resources.GetString("_lblTitle.ToolTip"));
            // 
            // _hlpProvider
            // 
            resources.ApplyResources(this._hlpProvider, "_hlpProvider");
            // 
            // _pnlContent
            // 
            resources.ApplyResources(this._pnlContent, "_pnlContent");
            this._pnlContent.Controls.Add(this._ctrlTabs);
            this._hlpProvider.SetHelpKeyword(this._pnlContent, resources.GetString("_pnlContent.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._pnlContent, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlContent.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._pnlContent, resources.GetString("_pnlContent.HelpString"));
            this._hlpProvider.SetShowHelp(this._pnlContent, ((bool)(resources.GetObject("_pnlContent.ShowHelp"))));
            this._ttControls.SetToolTip(this._pnlContent, resources.GetString("_pnlContent.ToolTip"));
            // 
            // _tscData
            // 
            resources.ApplyResources(this._tscData, "_tscData");
            // 
            // _tscData.BottomToolStripPanel
            // 
            resources.ApplyResources(this._tscData.BottomToolStripPanel, "_tscData.BottomToolStripPanel");
            this._hlpProvider.SetHelpKeyword(this._tscData.BottomToolStripPanel, resources.GetString("_tscData.BottomToolStripPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscData.BottomToolStripPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscData.BottomToolStripPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscData.BottomToolStripPanel, resources.GetString("_tscData.BottomToolStripPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscData.BottomToolStripPanel, ((bool)(resources.GetObject("_tscData.BottomToolStripPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscData.BottomToolStripPanel, resources.GetString("_tscData.BottomToolStripPanel.ToolTip"));
            // 
            // _tscData.ContentPanel
            // 
            resources.ApplyResources(this._tscData.ContentPanel, "_tscData.ContentPanel");
            this._tscData.ContentPanel.Controls.Add(this._gvLayers);
            this._hlpProvider.SetHelpKeyword(this._tscData.ContentPanel, resources.GetString("_tscData.ContentPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscData.ContentPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscData.ContentPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscData.ContentPanel, resources.GetString("_tscData.ContentPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscData.ContentPanel, ((bool)(resources.GetObject("_tscData.ContentPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscData.ContentPanel, resources.GetString("_tscData.ContentPanel.ToolTip"));
            this._hlpProvider.SetHelpKeyword(this._tscData, resources.GetString("_tscData.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscData, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscData.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscData, resources.GetString("_tscData.HelpString"));
            // 
            // _tscData.LeftToolStripPanel
            // 
            resources.ApplyResources(this._tscData.LeftToolStripPanel, "_tscData.LeftToolStripPanel");
            this._hlpProvider.SetHelpKeyword(this._tscData.LeftToolStripPanel, resources.GetString("_tscData.LeftToolStripPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscData.LeftToolStripPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscData.LeftToolStripPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscData.LeftToolStripPanel, resources.GetString("_tscData.LeftToolStripPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscData.LeftToolStripPanel, ((bool)(resources.GetObject("_tscData.LeftToolStripPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscData.LeftToolStripPanel, resources.GetString("_tscData.LeftToolStripPanel.ToolTip"));
            this._tscData.Name = "_tscData";
            // 
            // _tscData.RightToolStripPanel
            // 
            resources.ApplyResources(this._tscData.RightToolStripPanel, "_tscData.RightToolStripPanel");
            this._hlpProvider.SetHelpKeyword(this._tscData.RightToolStripPanel, resources.GetString("_tscData.RightToolStripPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscData.RightToolStripPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscData.RightToolStripPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscData.RightToolStripPanel, resources.GetString("_tscData.RightToolStripPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscData.RightToolStripPanel, ((bool)(resources.GetObject("_tscData.RightToolStripPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscData.RightToolStripPanel, resources.GetString("_tscData.RightToolStripPanel.ToolTip"));
            this._hlpProvider.SetShowHelp(this._tscData, ((bool)(resources.GetObject("_tscData.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscData, resources.GetString("_tscData.ToolTip"));
            // 
            // _tscData.TopToolStripPanel
            // 
            resources.ApplyResources(this._tscData.TopToolStripPanel, "_tscData.TopToolStripPanel");
            this._tscData.TopToolStripPanel.Controls.Add(this._stripData);
            this._hlpProvider.SetHelpKeyword(this._tscData.TopToolStripPanel, resources.GetString("_tscData.TopToolStripPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscData.TopToolStripPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscData.TopToolStripPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscData.TopToolStripPanel, resources.GetString("_tscData.TopToolStripPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscData.TopToolStripPanel, ((bool)(resources.GetObject("_tscData.TopToolStripPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscData.TopToolStripPanel, resources.GetString("_tscData.TopToolStripPanel.ToolTip"));
            // 
            // _gvLayers
            // 
            resources.ApplyResources(this._gvLayers, "_gvLayers");
            this._gvLayers.AllowUserToAddRows = false;
            this._gvLayers.AllowUserToDeleteRows = false;
            this._gvLayers.AllowUserToResizeRows = false;
            this._gvLayers.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this._colVisible,
            this._colCaption,
            this._colColor,
            this._colSettings});
            this._hlpProvider.SetHelpKeyword(this._gvLayers, resources.GetString("_gvLayers.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._gvLayers, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_gvLayers.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._gvLayers, resources.GetString("_gvLayers.HelpString"));
            this._gvLayers.ImageList = this._ilLayers;
            this._gvLayers.MultiSelect = false;
            this._gvLayers.Name = "_gvLayers";
            this._gvLayers.RowHeadersVisible = false;
            this._gvLayers.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._hlpProvider.SetShowHelp(this._gvLayers, ((bool)(resources.GetObject("_gvLayers.ShowHelp"))));
            this._ttControls.SetToolTip(this._gvLayers, resources.GetString("_gvLayers.ToolTip"));
            this._gvLayers.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.OnLayerGridCellBeginEdit);
            this._gvLayers.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnLayerGridCellContentClick);
            this._gvLayers.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnLayerGridCellEndEdit);
            this._gvLayers.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.OnLayerGridCellPainting);
            this._gvLayers.CurrentCellDirtyStateChanged += new System.EventHandler(this.OnLayerGridCurrentCellDirtyStateChanged);
            this._gvLayers.SelectionChanged += new System.EventHandler(this.OnLayerGridSelectionChanged);
            this._gvLayers.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnLayerGridMouseClick);
            // 
            // _colVisible
            // 
            this._colVisible.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            resources.ApplyResources(this._colVisible, "_colVisible");
            this._colVisible.Name = "_colVisible";
            this._colVisible.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // _colCaption
            // 
            this._colCaption.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this._colCaption.DefaultNodeImage = null;
            resources.ApplyResources(this._colCaption, "_colCaption");
            this._colCaption.Name = "_colCaption";
            this._colCaption.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // _colColor
            // 
            this._colColor.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this._colColor.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            resources.ApplyResources(this._colColor, "_colColor");
            this._colColor.Name = "_colColor";
            this._colColor.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // _colSettings
            // 
            this._colSettings.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            resources.ApplyResources(this._colSettings, "_colSettings");
            this._colSettings.Name = "_colSettings";
            this._colSettings.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // _ilLayers
            // 
            this._ilLayers.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_ilLayers.ImageStream")));
            this._ilLayers.TransparentColor = System.Drawing.Color.Transparent;
            this._ilLayers.Images.SetKeyName(0, "database_16.png");
            this._ilLayers.Images.SetKeyName(1, "earth_16.png");
            this._ilLayers.Images.SetKeyName(2, "layer_database_16.png");
            this._ilLayers.Images.SetKeyName(3, "layer_web_16.png");
            // 
            // _stripData
            // 
            resources.ApplyResources(this._stripData, "_stripData");
            this._stripData.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this._hlpProvider.SetHelpKeyword(this._stripData, resources.GetString("_stripData.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._stripData, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_stripData.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._stripData, resources.GetString("_stripData.HelpString"));
            this._stripData.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._tsbtnAdd,
            this._tsbtnRemove});
            this._stripData.Name = "_stripData";
            this._hlpProvider.SetShowHelp(this._stripData, ((bool)(resources.GetObject("_stripData.ShowHelp"))));
            this._stripData.Stretch = true;
            this._ttControls.SetToolTip(this._stripData, resources.GetString("_stripData.ToolTip"));
            // 
            // _tsbtnAdd
            // 
            resources.ApplyResources(this._tsbtnAdd, "_tsbtnAdd");
            this._tsbtnAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsbtnAdd.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._itemWfs,
            this._itemShapefile});
            this._tsbtnAdd.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigatePlus16;
            this._tsbtnAdd.Name = "_tsbtnAdd";
            // 
            // _itemWfs
            // 
            resources.ApplyResources(this._itemWfs, "_itemWfs");
            this._itemWfs.Name = "_itemWfs";
            this._itemWfs.Click += new System.EventHandler(this.OnAddWfsItemClick);
            // 
            // _itemShapefile
            // 
            resources.ApplyResources(this._itemShapefile, "_itemShapefile");
            this._itemShapefile.Name = "_itemShapefile";
            this._itemShapefile.Click += new System.EventHandler(this.OnAddShapefileItemClick);
            // 
            // _tsbtnRemove
            // 
            resources.ApplyResources(this._tsbtnRemove, "_tsbtnRemove");
            this._tsbtnRemove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsbtnRemove.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgNavigateMinus16;
            this._tsbtnRemove.Name = "_tsbtnRemove";
            this._tsbtnRemove.Click += new System.EventHandler(this.OnRemoveBtnClick);
            // 
            // _tscDatasets
            // 
            resources.ApplyResources(this._tscDatasets, "_tscDatasets");
            // 
            // _tscDatasets.BottomToolStripPanel
            // 
            resources.ApplyResources(this._tscDatasets.BottomToolStripPanel, "_tscDatasets.BottomToolStripPanel");
            this._hlpProvider.SetHelpKeyword(this._tscDatasets.BottomToolStripPanel, resources.GetString("_tscDatasets.BottomToolStripPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscDatasets.BottomToolStripPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscDatasets.BottomToolStripPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscDatasets.BottomToolStripPanel, resources.GetString("_tscDatasets.BottomToolStripPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscDatasets.BottomToolStripPanel, ((bool)(resources.GetObject("_tscDatasets.BottomToolStripPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscDatasets.BottomToolStripPanel, resources.GetString("_tscDatasets.BottomToolStripPanel.ToolTip"));
            // 
            // _tscDatasets.ContentPanel
            // 
            resources.ApplyResources(this._tscDatasets.ContentPanel, "_tscDatasets.ContentPanel");
            this._tscDatasets.ContentPanel.Controls.Add(this._gvData);
            this._hlpProvider.SetHelpKeyword(this._tscDatasets.ContentPanel, resources.GetString("_tscDatasets.ContentPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscDatasets.ContentPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscDatasets.ContentPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscDatasets.ContentPanel, resources.GetString("_tscDatasets.ContentPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscDatasets.ContentPanel, ((bool)(resources.GetObject("_tscDatasets.ContentPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscDatasets.ContentPanel, resources.GetString("_tscDatasets.ContentPanel.ToolTip"));
            this._hlpProvider.SetHelpKeyword(this._tscDatasets, resources.GetString("_tscDatasets.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscDatasets, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscDatasets.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscDatasets, resources.GetString("_tscDatasets.HelpString"));
            // 
            // _tscDatasets.LeftToolStripPanel
            // 
            resources.ApplyResources(this._tscDatasets.LeftToolStripPanel, "_tscDatasets.LeftToolStripPanel");
            this._hlpProvider.SetHelpKeyword(this._tscDatasets.LeftToolStripPanel, resources.GetString("_tscDatasets.LeftToolStripPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscDatasets.LeftToolStripPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscDatasets.LeftToolStripPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscDatasets.LeftToolStripPanel, resources.GetString("_tscDatasets.LeftToolStripPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscDatasets.LeftToolStripPanel, ((bool)(resources.GetObject("_tscDatasets.LeftToolStripPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscDatasets.LeftToolStripPanel, resources.GetString("_tscDatasets.LeftToolStripPanel.ToolTip"));
            this._tscDatasets.Name = "_tscDatasets";
            // 
            // _tscDatasets.RightToolStripPanel
            // 
            resources.ApplyResources(this._tscDatasets.RightToolStripPanel, "_tscDatasets.RightToolStripPanel");
            this._hlpProvider.SetHelpKeyword(this._tscDatasets.RightToolStripPanel, resources.GetString("_tscDatasets.RightToolStripPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscDatasets.RightToolStripPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscDatasets.RightToolStripPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscDatasets.RightToolStripPanel, resources.GetString("_tscDatasets.RightToolStripPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscDatasets.RightToolStripPanel, ((bool)(resources.GetObject("_tscDatasets.RightToolStripPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscDatasets.RightToolStripPanel, resources.GetString("_tscDatasets.RightToolStripPanel.ToolTip"));
            this._hlpProvider.SetShowHelp(this._tscDatasets, ((bool)(resources.GetObject("_tscDatasets.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscDatasets, resources.GetString("_tscDatasets.ToolTip"));
            // 
            // _tscDatasets.TopToolStripPanel
            // 
            resources.ApplyResources(this._tscDatasets.TopToolStripPanel, "_tscDatasets.TopToolStripPanel");
            this._tscDatasets.TopToolStripPanel.Controls.Add(this._stripLayer);
            this._hlpProvider.SetHelpKeyword(this._tscDatasets.TopToolStripPanel, resources.GetString("_tscDatasets.TopToolStripPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscDatasets.TopToolStripPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscDatasets.TopToolStripPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscDatasets.TopToolStripPanel, resources.GetString("_tscDatasets.TopToolStripPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscDatasets.TopToolStripPanel, ((bool)(resources.GetObject("_tscDatasets.TopToolStripPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscDatasets.TopToolStripPanel, resources.GetString("_tscDatasets.TopToolStripPanel.ToolTip"));
            // 
            // _gvData
            // 
            resources.ApplyResources(this._gvData, "_gvData");
            this._gvData.AllowUserToAddRows = false;
            this._gvData.AllowUserToDeleteRows = false;
            this._gvData.AllowUserToResizeRows = false;
            this._gvData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._gvData.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this._hlpProvider.SetHelpKeyword(this._gvData, resources.GetString("_gvData.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._gvData, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_gvData.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._gvData, resources.GetString("_gvData.HelpString"));
            this._gvData.MultiSelect = false;
            this._gvData.Name = "_gvData";
            this._gvData.ReadOnly = true;
            this._gvData.RowHeadersVisible = false;
            this._gvData.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this._hlpProvider.SetShowHelp(this._gvData, ((bool)(resources.GetObject("_gvData.ShowHelp"))));
            this._ttControls.SetToolTip(this._gvData, resources.GetString("_gvData.ToolTip"));
            this._gvData.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnDataGridCellDoubleClick);
            // 
            // _stripLayer
            // 
            resources.ApplyResources(this._stripLayer, "_stripLayer");
            this._hlpProvider.SetHelpKeyword(this._stripLayer, resources.GetString("_stripLayer.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._stripLayer, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_stripLayer.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._stripLayer, resources.GetString("_stripLayer.HelpString"));
            this._stripLayer.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel2,
            this._tscomboLayer});
            this._stripLayer.Name = "_stripLayer";
            this._hlpProvider.SetShowHelp(this._stripLayer, ((bool)(resources.GetObject("_stripLayer.ShowHelp"))));
            this._ttControls.SetToolTip(this._stripLayer, resources.GetString("_stripLayer.ToolTip"));
            // 
            // toolStripLabel2
            // 
            resources.ApplyResources(this.toolStripLabel2, "toolStripLabel2");
            this.toolStripLabel2.Name = "toolStripLabel2";
            // 
            // _tscomboLayer
            // 
            resources.ApplyResources(this._tscomboLayer, "_tscomboLayer");
            this._tscomboLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._tscomboLayer.Name = "_tscomboLayer";
            this._tscomboLayer.SelectedIndexChanged += new System.EventHandler(this.OnSelectedDataLayerChanged);
            // 
            // _ctrlTabs
            // 
            resources.ApplyResources(this._ctrlTabs, "_ctrlTabs");
            this._ctrlTabs.Controls.Add(this._tabLayers);
            this._ctrlTabs.Controls.Add(this._tabData);
            this._hlpProvider.SetHelpKeyword(this._ctrlTabs, resources.GetString("_ctrlTabs.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._ctrlTabs, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_ctrlTabs.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._ctrlTabs, resources.GetString("_ctrlTabs.HelpString"));
            this._ctrlTabs.Name = "_ctrlTabs";
            this._ctrlTabs.SelectedIndex = 0;
            this._hlpProvider.SetShowHelp(this._ctrlTabs, ((bool)(resources.GetObject("_ctrlTabs.ShowHelp"))));
            this._ttControls.SetToolTip(this._ctrlTabs, resources.GetString("_ctrlTabs.ToolTip"));
            // 
            // _tabLayers
            // 
            resources.ApplyResources(this._tabLayers, "_tabLayers");
            this._tabLayers.Controls.Add(this._tscData);
            this._hlpProvider.SetHelpKeyword(this._tabLayers, resources.GetString("_tabLayers.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tabLayers, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabLayers.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tabLayers, resources.GetString("_tabLayers.HelpString"));
            this._tabLayers.Name = "_tabLayers";
            this._hlpProvider.SetShowHelp(this._tabLayers, ((bool)(resources.GetObject("_tabLayers.ShowHelp"))));
            this._ttControls.SetToolTip(this._tabLayers, resources.GetString("_tabLayers.ToolTip"));
            this._tabLayers.UseVisualStyleBackColor = true;
            // 
            // _tabData
            // 
            resources.ApplyResources(this._tabData, "_tabData");
            this._tabData.Controls.Add(this._tscDatasets);
            this._hlpProvider.SetHelpKeyword(this._tabData, resources.GetString("_tabData.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tabData, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tabData.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tabData, resources.GetString("_tabData.HelpString"));
            this._tabData.Name = "_tabData";
            this._hlpProvider.SetShowHelp(this._tabData, ((bool)(resources.GetObject("_tabData.ShowHelp"))));
            this._ttControls.SetToolTip(this._tabData, resources.GetString("_tabData.ToolTip"));
            this._tabData.UseVisualStyleBackColor = true;
            // 
            // _cmLayer
            // 
            resources.ApplyResources(this._cmLayer, "_cmLayer");
            this._hlpProvider.SetHelpKeyword(this._cmLayer, resources.GetString("_cmLayer.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._cmLayer, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_cmLayer.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._cmLayer, resources.GetString("_cmLayer.HelpString"));
            this._cmLayer.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showDataItemsToolStripMenuItem});
            this._cmLayer.Name = "_cmLayer";
            this._hlpProvider.SetShowHelp(this._cmLayer, ((bool)(resources.GetObject("_cmLayer.ShowHelp"))));
            this._ttControls.SetToolTip(this._cmLayer, resources.GetString("_cmLayer.ToolTip"));
            // 
            // showDataItemsToolStripMenuItem
            // 
            resources.ApplyResources(this.showDataItemsToolStripMenuItem, "showDataItemsToolStripMenuItem");
            this.showDataItemsToolStripMenuItem.Name = "showDataItemsToolStripMenuItem";
            this.showDataItemsToolStripMenuItem.Click += new System.EventHandler(this.OnDataItemsItemClick);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.Appearance.FontSizeDelta = ((int)(resources.GetObject("VectorDataForm.Appearance.FontSizeDelta")));
            this.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("VectorDataForm.Appearance.FontStyleDelta")));
            this.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("VectorDataForm.Appearance.GradientMode")));
            this.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("VectorDataForm.Appearance.Image")));
            this.Appearance.Options.UseFont = true;
            this.Description = "Darstellung von Vektordaten";
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "VectorDataForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this._ttControls.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.Controls.SetChildIndex(this._pnlContent, 0);
            this._pnlContent.ResumeLayout(false);
            this._tscData.ContentPanel.ResumeLayout(false);
            this._tscData.TopToolStripPanel.ResumeLayout(false);
            this._tscData.TopToolStripPanel.PerformLayout();
            this._tscData.ResumeLayout(false);
            this._tscData.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._gvLayers)).EndInit();
            this._stripData.ResumeLayout(false);
            this._stripData.PerformLayout();
            this._tscDatasets.ContentPanel.ResumeLayout(false);
            this._tscDatasets.TopToolStripPanel.ResumeLayout(false);
            this._tscDatasets.TopToolStripPanel.PerformLayout();
            this._tscDatasets.ResumeLayout(false);
            this._tscDatasets.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._gvData)).EndInit();
            this._stripLayer.ResumeLayout(false);
            this._stripLayer.PerformLayout();
            this._ctrlTabs.ResumeLayout(false);
            this._tabLayers.ResumeLayout(false);
            this._tabData.ResumeLayout(false);
            this._cmLayer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
