/*
 * Shows a 2D map in a tool window under the 3D viewer's camera. The map comes from a preset tile
 * source or a configured WMS server, and a camera marker and the model boundary are drawn on top
 * of it. Choosing a source or changing settings runs InitializeMap, which first calls ResetMap to
 * clear layers and event subscriptions. It then builds the background layer, fixes the map SRID,
 * creates the coordinate converter and camera layers, and subscribes to camera and boundary
 * events. Those events feed UpdateCameraPosition and OnModelBoundaryChanged, which convert between
 * model and map SRID and mark the variable layers for redraw. Both SRID fields stay -1 until a
 * model and a map are set up, and the public methods do nothing while either is -1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Net;
using System.Resources;
using System.Windows.Forms;
using BruTile;
using BruTile.Cache;
using BruTile.Predefined;
using BruTile.Web;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.DesktopViewer.Properties;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.DesktopViewer.Utils;
using MelnoNo.WebViewer;
using MelnoNo.WebViewer.Utils;
using CityViewer.XML.Tools;
using log4net;
using NetTopologySuite.Geometries;
using Shared.Classes;
using Location = Shared.Classes.Location;
using Shared.ProxyClient.XML;
using Shared.UI.Forms;

using SharpMap.Data.Providers;
using SharpMap.Forms;
using SharpMap.Forms.ToolBar;
using SharpMap.Layers;
using SharpMap.Rendering.Decoration;
using SharpMap.Rendering.Decoration.ScaleBar;
using SharpMap.Rendering.Symbolizer;
using SharpMap.Styles;
using SharpMap.Web.Wms.Client;
using SlimMath;

namespace MelnoNo.DesktopViewer.UI.Tools.Map
{
    /// <summary>
    /// Represents the map view
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    // ReSharper disable once InconsistentNaming
    internal class MapForm : TemplateToolWindow
    {
        /// <summary>
        /// Raised at the end of a successful InitializeMap, after IsMapReady has become true; an
        /// exception thrown by a handler is logged and not shown to the user.
        /// </summary>
        internal event EventHandler MapReady;
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        protected internal override ToolSettings Settings
        {
            // ReSharper disable once UnusedMember.Global
            get
            {
                // Before the handle exists the combo box holds no user choice, so the stored
                // settings are returned unchanged.
                if (IsHandleCreated)
                {
                    bool clear = true;
                    // Combo indexes 0 to 7 are preset tile sources stored as negative codes, index
                    // n becoming -(n+1), so index 3 is saved as -4; InitializeUi maps them back.
                    // Index 8 is the WMS entry and keeps the non-negative service index and its
                    // layer list.
                    switch (_comboMapSource.SelectedIndex)
                    {
                        case 0:
                            _settings.SelectedService = -1;
                            break;
                        case 1:
                            _settings.SelectedService = -2;
                            break;
                        case 2:
                            _settings.SelectedService = -3;
                            break;
                        case 3:
                            _settings.SelectedService = -4;
                            break;
                        case 4:
                            _settings.SelectedService = -5;
                            break;
                        case 5:
                            _settings.SelectedService = -6;
                            break;
                        case 6:
                            _settings.SelectedService = -7;
                            break;
                        case 7:
                            _settings.SelectedService = -8;
                            break;
                        case 8:
                            clear = false;
                            break;
                    }

                    // Layer names only apply to a WMS service, so they are dropped for every tile
                    // source; a SelectedIndex of -1 matches no case and also clears them while
                    // leaving SelectedService as it was.
                    if (clear)
                        _settings.SelectedLayers.Clear();
                }

                return _settings;
            }

            set
            {
                // Any value that is not a MapSettings becomes null here.
                _settings = value as MapSettings;
                SetCheckDirtyingSettings(_settings);
            }
        }

        /// <summary>
        /// True only between a successful InitializeMap and the next ResetMap.
        /// </summary>
        internal bool IsMapReady { get; private set; }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        public MapForm(CityViewerControl ctrlViewer)
            : base(ctrlViewer,
                   ToolCategory.SearchInformation)
        {
            InitializeComponent();
            // Default settings keyed by the type's full name; the Settings setter replaces them
            // with stored ones.
            _settings = new MapSettings(GetType().FullName);
            IsMapReady = false;
            // The status label starts with the locked icon; InitializeUi swaps in the unlocked one
            // once the model has a positive SRID, and ResetUi restores the locked one.
            _tslMap = new ToolStripLabel(Resources.strLabelMap, Resources.imgLock16);
            _tslMap.ToolTipText = Resources.strFeatureLocked;
            // Inserted at index 0 so the label comes first in the status strip.
            _stripStatus.Items.Insert(0, _tslMap);
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        protected override void OnModelLoaded(object sender, EventArgs<CityModel> e)
        {
            try
            {
                // The flight service is optional; while it is null, a double-click on the map sets
                // the camera position directly instead of flying there.
                _svcFlight = e.Value.ServiceManager.TryActivateService<FlightService>();
            }
            catch (Exception ex)
            {
                // Breaks into an attached debugger, then logs the error and shows it in a dialog.
                if (Debugger.IsAttached) Debugger.Break();
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex);
            }
            finally
            {
                // Runs in finally so the base model-loaded handling happens even when activating
                // the service failed.
                base.OnModelLoaded(sender, e);
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        protected override void OnModelClosed(object sender, System.EventArgs e)
        {
            // Zoom levels of 1.0 or below are not saved, so an unzoomed map does not overwrite the
            // stored LastZoom; OnSelectedMapSourceIndexChanged uses the same rule.
            if (_mapBox.Map != null)
            {
                if (_mapBox.Map.Zoom > 1.0)
                    _settings.LastZoom = _mapBox.Map.Zoom;
            }
            base.OnModelClosed(sender, e);
            try
            {
                _svcFlight = null;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex);
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        public void UpdateMap()
        {
            // Refreshing is skipped until both the model SRID and the map SRID are known.
            if (_iSridModel != -1 && _iSridMap != -1)
            {
                _mapBox.Refresh();
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        public VectorLayer RegisterVectorLayer(string strFilename, string strTable)
        {
            // Returns null while either SRID is still -1 or when the table is not found in the
            // file.
            if (_iSridModel != -1 && _iSridMap != -1)
            {
                VectorLayer l = OpenSpatialiteLayer(strFilename, strTable);
                if (l != null)
                {
                    // The layer is tagged with the model SRID and gets forward and reverse
                    // transforms, so its data is drawn in map coordinates and map queries map back
                    // to model coordinates.
                    l.SRID = _iSridModel;
                    l.CoordinateTransformation = CoordinateTransformationWrapper.FromSrid(_iSridModel, _iSridMap);
                    l.ReverseCoordinateTransformation = CoordinateTransformationWrapper.FromSrid(_iSridMap, _iSridModel);
                    
                    // Fixed yellow style: a 12-pixel black-edged circle for points, an 8-pixel
                    // line and a solid fill.
                    l.Style = new VectorStyle();
                    l.Style.PointSymbolizer = PathPointSymbolizer.CreateCircle(new Pen(Color.Black, 1), new SolidBrush(Color.Yellow), 12);
                    l.Style.Line = new Pen(Color.Yellow, 8);
                    l.Style.Fill = new SolidBrush(Color.Yellow);
                    l.Style.Enabled = true;
                    // Added to Map.Layers, which ResetMap clears on every rebuild; after a source
                    // change the layer is no longer in the map and UnregisterVectorLayer returns
                    // false for it.
                    _mapBox.Map.Layers.Add(l);
                    _mapBox.Refresh();
                    return l;
                }
            }
            return null;
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        public bool UnregisterVectorLayer(VectorLayer l)
        {
            // Removes and disposes only a layer the map still contains, so the caller must not use
            // the layer after a true result.
            if (_iSridModel != -1 && _iSridMap != -1 && _mapBox.Map.Layers.Contains(l))
            {
                _mapBox.Map.Layers.Remove(l);
                l.Dispose();
                return true;
            }
            return false;
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private static VectorLayer OpenSpatialiteLayer(string strFilename, string strTable)
        {
            // Lists the geometry tables of the SpatiaLite file through a SQLite connection string;
            // the first case-insensitive match wins, so "Roads" finds table "roads", giving a
            // layer named "'roads' - " followed by its geometry column.
            var spatialTables = SpatiaLite.GetSpatialTables("Data Source=" + strFilename + ";Version=3");
            foreach (var db in spatialTables)
            {
                if (strTable.Equals(db.Table, StringComparison.InvariantCultureIgnoreCase))
                {
                    return new VectorLayer(string.Format("{0} - {1}", "'" + db.Table + "'", db.GeometryColumn), db);
                }
            }
            return null;
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void UpdateCameraSymbol()
        {
            // None hides both camera layers, Circle shows only the first one with the location
            // icon, and Frustum shows both with the two frustum images; the toolbar button mirrors
            // the choice. Both layers exist only after a successful InitializeMap.
            switch (_settings.CameraSymbol)
            {
                case MapSettings.LocationSymbol.None:
                    _layerCamera.Style.Enabled = _layerCamera2.Style.Enabled = false;
                    _tsbtnSymbol.Image = Resources.imgEmpty16;
                    break;
                case MapSettings.LocationSymbol.Circle:
                    _layerCamera.Style.Enabled = true;
                    _layerCamera2.Style.Enabled = false;
                    _layerCamera.Style.Symbol = Resources.imgLocation28;
                    _tsbtnSymbol.Image = Resources.imgLocation16;
                    break;
                case MapSettings.LocationSymbol.Frustum:
                    _layerCamera.Style.Enabled = _layerCamera2.Style.Enabled = true;
                    _layerCamera.Style.Symbol = Resources.imgFrustum;
                    _layerCamera2.Style.Symbol = Resources.imgFrustum2;
                    _tsbtnSymbol.Image = Resources.imgFrustum16;
                    break;
            }

            // The frustum factor depends on the chosen symbol's width, so it is recomputed before
            // the symbol scale that uses it.
            UpdateCameraFrustumScale();
            UpdateSymbolScale(0.0);
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void UpdateCameraPosition(double dX, double dY, double dZ, bool bForce)
        {
            try
            {
                // Works only on an enabled map, which requires a successful InitializeMap;
                // otherwise the call returns without doing anything.
                if (_mapBox.Enabled)
                {
                    if (_ctrlViewer.Runtime.IsModelLoaded && _converter != null)
                    {
                        // In UTM mode an easting above 32000000 carries a bias that is stripped
                        // before transforming, so 32500000 becomes 500000; OnMapDoubleClick adds
                        // it back.
                        if (Shared.Classes.Location.IsUTM)
                            if (dX > 32000000)
                                dX -= 32000000;

                        double[] vecM = _converter.TransformToMap(dX, dY, dZ);

                        // Both camera layers wrap this same point, so moving it moves both;
                        // GeometryChanged tells the geometry that cached derived data is stale.
                        _ptCameraPosition.X = vecM[0];
                        _ptCameraPosition.Y = vecM[1];
                        _ptCameraPosition.GeometryChanged();

                        // Asks the variable layers to redraw on their next timer tick instead of
                        // refreshing the whole map.
                        VariableLayerCollection.TouchTimer();

                        // Image corners (0,0) and (width,height) map to the world top-left and
                        // bottom-right, so wLoc.Y is the top edge and wLoc2.Y the bottom edge in
                        // the bounds test below.
                        var wLoc = _mapBox.Map.ImageToWorld(new PointF(0.0f, 0.0f));
                        var wLoc2 = _mapBox.Map.ImageToWorld(new PointF(_mapBox.Size.Width, _mapBox.Size.Height));

                        var v = _ctrlViewer.Runtime.Camera.Direction;
                        // Heading in the X/Z plane, converted to degrees: direction (0,0,1) gives
                        // atan2(0,1) = 0, and (-1,0,0) gives atan2(1,0) = 90.
                        float f = Convert.ToSingle(Math.Atan2(-v.X, v.Z));
                        _layerCamera.Style.SymbolRotation = Convert.ToSingle(f * 180.0 / Math.PI);
                        _layerCamera2.Style.SymbolRotation = _layerCamera.Style.SymbolRotation;
                        UpdateSymbolScale(0.0);

                        if (_settings.AutoCenterMap || bForce)
                        {
                            // Recenters only when the camera leaves the visible extent, so moves
                            // inside the view do not pan the map; bForce recenters regardless of
                            // position.
                            if ((vecM[0] < wLoc.X || vecM[0] > wLoc2.X || vecM[1] < wLoc2.Y || vecM[1] > wLoc.Y) || bForce)
                            {
                                _mapBox.Map.Center = new Coordinate(_ptCameraPosition.X, _ptCameraPosition.Y);
                                _mapBox.Refresh();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex);
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void InitializeMap()
        {
            // Clears everything from the previous source first, including the camera and boundary
            // subscriptions, so repeated calls do not attach the handlers twice.
            ResetMap();

            try
            {
                bool bLegendPresent = false;
                bool bSuccess = false;

                if (_comboMapSource.SelectedIndex == 8)
                {
                    // The WMS entry needs SelectedService to be a valid index into the configured
                    // services; otherwise nothing is added and bSuccess stays false.
                    if (_settings.SelectedService >= 0 && _settings.SelectedService < _settings.Services.Count)
                    {
                        var strUri = _settings.Services[_settings.SelectedService].Value;

                        // The proxy settings yield a web request only to read its proxy and
                        // credentials for the WMS client.
                        var proxy = ProxySettings.GetInstance().GetWebRequest(strUri);
                        var map = new WmsLayer("Current", strUri, TimeSpan.FromHours(24.0), proxy.Proxy, proxy.Proxy != null ? proxy.Proxy.Credentials : null);
                        // The layer starts empty so only the user's SelectedLayers are requested;
                        // errors on single layers do not abort a request, and requests time out
                        // after 20000 ms.
                        map.RemoveAllLayers();
                        map.ContinueOnError = true;
                        map.TimeOut = 20000;
                        map.SRID = _iSridModel;
                        map.BgColor = Color.Empty;
                        map.Transparent = false;

                        if (!CheckSridConsistency(map))
                            map.SRID = 4326; // fallback to WGS84

                        {
                            // The legend button is offered when any style of the root layer has a
                            // non-empty legend URL.
                            var aStyle = map.RootLayer.Style;
                            for (int k = 0; k < aStyle.Length; k++)
                            {
                                if (!String.IsNullOrEmpty(aStyle[k].LegendUrl.OnlineResource.OnlineResource))
                                {
                                    bLegendPresent = true;
                                    break;
                                }
                            }
                        }

                        // Picks the first PNG format when high-quality tiles are requested,
                        // otherwise the first JPEG under either MIME spelling; if the server lists
                        // no match, the layer keeps its default format.
                        foreach (var strFormat in map.OutputFormats)
                        {
                            if (_settings.RequestHqImageTiles)
                            {
                                if (strFormat.Equals("image/png", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    map.SetImageFormat(strFormat);
                                    break;
                                }
                            }
                            else
                            {
                                if (strFormat.Equals("image/jpeg", StringComparison.InvariantCultureIgnoreCase) ||
                                    strFormat.Equals("image/jpg", StringComparison.InvariantCultureIgnoreCase)) // I've seen this 'mistake'
                                {
                                    map.SetImageFormat(strFormat);
                                    break;
                                }
                            }
                        }

                        foreach (string strLayer in _settings.SelectedLayers)
                        {
                            try
                            {
                                // AddLayer throws for names the server does not offer; each such
                                // name is skipped so the remaining ones still load.
                                map.AddLayer(strLayer);
                            }
                            catch( Exception )
                            {
                                if (Debugger.IsAttached)
                                    Debugger.Break();
                            }
                        }

                        // An empty layer list fails here. CheckSridConsistency may replace
                        // map.SRID with a system every selected layer supports, and that final
                        // value becomes the map SRID.
                        if (map.LayerList.Count > 0 && CheckSridConsistency(map))
                        {
                            _iSridMap = map.SRID;
                            _mapBox.Map.BackgroundLayer.Add(map);
                            bSuccess = true;
                        }
                    }
                }
                else
                {
                    
                    try
                    {
                        // The tile sources use EPSG:3857, Web Mercator.
                        _iSridMap = 3857;
                        HttpWebRequest proxy;
                        KnownTileSource src;
                        string strImgType = "png";
                        switch (_comboMapSource.SelectedIndex)
                        {
                            // The default branch covers index 0 and any index not listed below.
                            default:
                                // OSM
                                src = KnownTileSource.OpenStreetMap;
                                proxy = ProxySettings.GetInstance().GetWebRequest("https://a.tile.openstreetmap.org");
                                break;
                            case 1:
                                // OSM DE
                                src = KnownTileSource.OpenStreetMapD;
                                proxy = ProxySettings.GetInstance().GetWebRequest("https://a.tile.openstreetmap.de");
                                break;
                            case 2:
                                // GIS24
                                src = KnownTileSource.Gis24;
                                proxy = ProxySettings.GetInstance().GetWebRequest("https://tileserver.gis24.eu/osm_tiles");
                                break;
                            case 3:
                                // Cycle
                                src = KnownTileSource.Cycle;
                                proxy = ProxySettings.GetInstance().GetWebRequest("http://a.tile.opencyclemap.org");
                                break;
                            case 4:
                                // Cycle 2
                                src = KnownTileSource.CycleOutdoor;
                                proxy = ProxySettings.GetInstance().GetWebRequest("http://a.tile2.opencyclemap.org");
                                break;
                            case 5:
                                // Toner
                                src = KnownTileSource.Toner;
                                proxy = ProxySettings.GetInstance().GetWebRequest("http://a.tile.stamen.com");
                                break;
                            case 6:
                                // Toner Lite
                                src = KnownTileSource.TonerLite;
                                // Only this source stores cached tiles with the jpg extension;
                                // every other source uses png.
                                strImgType = "jpg";
                                proxy = ProxySettings.GetInstance().GetWebRequest("http://a.tile.stamen.com");
                                break;
                            case 7:
                                // MapQuest
                                src = KnownTileSource.MapQuestRoads;
                                proxy = ProxySettings.GetInstance().GetWebRequest("http://otile1.mqcdn.com");
                                break;
                        }

                        // Each source gets its own cache subfolder named after its KnownTileSource
                        // value, so tiles from different sources do not mix on disk.
                        FileCache cacheTilesToDisk = new FileCache(_ctrlViewer.Runtime.CacheManager.CachePath + src.ToString() + "\\", strImgType);
                        // The layer is named "OSM"; UpdateCameraFrustumScale checks this name to
                        // adjust the frustum scale.
                        TileLayer tileLayer = new TileLayer(new OsmTileSource(new OsmRequest(src), cacheTilesToDisk, null, proxy.Proxy, proxy.Proxy != null ? proxy.Proxy.Credentials : null), "OSM");
                        _mapBox.Map.BackgroundLayer.Add(tileLayer);
                    }
                    catch (Exception)
                    {
                        if (Debugger.IsAttached)
                            Debugger.Break();
                        // If building the tile layer fails, the map SRID falls back to the model
                        // SRID and bSuccess is still set, so the map is enabled without a
                        // background.
                        _iSridMap = _iSridModel;
                    }
                    bSuccess = true;
                }

                // Both SRIDs must be positive; a model without a valid SRID leaves the map
                // disabled whatever the source.
                bSuccess = bSuccess && _iSridMap > 0 && _iSridModel > 0;

                _mapBox.Enabled = bSuccess;
                _tsbtnLegend.Enabled = bSuccess && bLegendPresent;
                _mapBox.BackgroundImage = bSuccess ? null : Resources.imgForbidden48;

                if (bSuccess)
                {
                    // Converts between map and model SRID for UpdateCameraPosition and
                    // OnMapDoubleClick; it stays null until the first success.
                    _converter = new CoordinateConverter(_iSridMap, _iSridModel);

                    _ctrlViewer.Runtime.Camera.CameraModified += OnCameraModified;
                    _ctrlViewer.Runtime.ModelBoundaryChanged += OnModelBoundaryChanged;

                    _mapBox.ActiveTool = MapBox.Tools.Pan;
                    // Restores the zoom saved on the last source change or model close.
                    _mapBox.Map.Zoom = _settings.LastZoom;
                    _mapBox.Map.Decorations.Add(new ScaleBar());
                    _mapBox.MapQueryMode = MapBox.MapQueryType.VisibleLayers;
                    _mapBox.ShowProgressUpdate = true;

                    // Two layers draw the same camera point with different symbols; the second
                    // one's scale is limited to between 1 and 2 in UpdateSymbolScale.
                    _layerCamera = new VectorLayer("Camera");
                    _layerCamera.Style.Symbol = Resources.imgFrustum;
                    _layerCamera.Style = _layerCamera.Style;

                    _layerCamera2 = new VectorLayer("Camera2");
                    _layerCamera2.Style.Symbol = Resources.imgFrustum2;
                    _layerCamera2.Style = _layerCamera2.Style;

                    // The initial point comes from the geo position with the UTM bias removed,
                    // matching the points UpdateCameraPosition produces later.
                    var loc = _ctrlViewer.Runtime.Camera.Position.Geo;
                    var coord = new CoordinateZ((double)loc.X, (double)loc.Y, 0);
                    if(Shared.Classes.Location.IsUTM)
                        if (coord.X > 32000000)
                            coord.X -= 32000000;
                    _ptCameraPosition = GeometryFactory.Default.CreatePoint(coord);
                    _layerCamera.DataSource = new GeometryProvider(_ptCameraPosition);
                    _layerCamera2.DataSource = new GeometryProvider(_ptCameraPosition);

                    // Variable layers redraw on a timer without a full map refresh, which suits
                    // the moving camera marker.
                    _mapBox.Map.VariableLayers.Add(_layerCamera);
                    _mapBox.Map.VariableLayers.Add(_layerCamera2);

                    // The boundary is drawn here only if the model already has a hole geometry;
                    // later changes arrive through ModelBoundaryChanged.
                    if (_ctrlViewer.Runtime.IsModelLoaded && _ctrlViewer.Runtime.Model.ModelBoundaryHole != null)
                        OnModelBoundaryChanged(this, new EventArgs<Pair<IGeometry>>(new Pair<IGeometry>(_ctrlViewer.Runtime.Model.ModelBoundary, _ctrlViewer.Runtime.Model.ModelBoundaryHole)));

                    // Static SharpMap setting shared by all variable layer collections, with 1000
                    // ms between redraws.
                    VariableLayerCollection.Interval = 1000.0;
                    // Lets the user pan beyond the extent of the layers' data.
                    _mapBox.Map.EnforceMaximumExtents = false;
                    // The symbol is chosen first because the forced position update that follows
                    // applies rotation and scale to it and centers the map.
                    UpdateCameraSymbol();
                    UpdateCameraPosition((double)loc.X, (double)loc.Y, (double)loc.Z, true);

                    IsMapReady = true;

                    try
                    {
                        // Raised only after IsMapReady is true, so handlers can already call
                        // RegisterVectorLayer.
                        MapReady?.Invoke(this, System.EventArgs.Empty);
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex);
            }
        }


        private void Map_MapViewOnChange()
        {
            // Pan and zoom change the pixel size, and the camera symbol size depends on it.
            UpdateSymbolScale(0.0);
        }

        private void ResetMap()
        {
            // Closing the legend raises FormClosed, whose handler clears _formLegend, so no legend
            // of the old WMS layer outlives the rebuild.
            if (_formLegend != null)
            {
                try
                {
                    _formLegend.Close();
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                }
            }

            // Clears all four layer collections, dropping the background, camera, boundary and
            // registered layers.
            _mapBox.Map.Decorations.Clear();
            _mapBox.Map.Layers.Clear();
            _mapBox.Map.BackgroundLayer.Clear();
            _mapBox.Map.VariableLayers.Clear();
            _mapBox.BackgroundImage = Resources.imgForbidden48;
            _mapBox.ShowProgressUpdate = false;
            _tsbtnLegend.Enabled = false;

            try
            {
                // Removing a handler that was never attached does nothing in C#, so ResetMap works
                // before the first InitializeMap too.
                _ctrlViewer.Runtime.Camera.CameraModified -= OnCameraModified;
                _ctrlViewer.Runtime.ModelBoundaryChanged -= OnModelBoundaryChanged;
            }
            catch (Exception)
            {
            }
            
            IsMapReady = false;

            // A disabled map makes UpdateCameraPosition and OnMapDoubleClick return without
            // effect.
            _mapBox.Enabled = false;
            _mapBox.Refresh();
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private static bool CheckSridConsistency(WmsLayer layer)
        {
            // Note: GetSupportedSrid() yields very wrong results,
            // as doing intersection of root layer's CSV's is by no means
            // a legitimate WMS operation.
            // Supported SRID's must be examined on a per layer basis.

            var listLayers = new List<WmsServerLayer>();
            // Resolves each requested layer name in the capabilities tree so CRS support can be
            // checked per layer.
            foreach (var strName in layer.LayerList)
                listLayers.Add(FindLayer(layer.RootLayer, strName));

            // Keeps the current SRID if every requested layer lists "EPSG:" plus its number, for
            // example "EPSG:25832".
            if (FindSrid(listLayers, "EPSG:" + layer.SRID))
                return true;

            // Otherwise the first root CRS supported by all requested layers wins; the number
            // after the colon becomes the SRID, so "EPSG:4326" gives 4326.
            foreach (string strCrs in layer.RootLayer.CRS)
            {
                if (FindSrid(listLayers, strCrs))
                {
                    string[] strParts = strCrs.Split(':');
                    layer.SRID = Convert.ToInt32(strParts[1]);
                    return true;
                }
            }
            return false;
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private static bool FindSrid(IList<WmsServerLayer> listLayers, string strSelectedCrs)
        {
            // Find coordinate system code
            foreach (var l in listLayers)
            {
                // Exact, case-sensitive comparison; one layer lacking the code makes the result
                // false, and an empty list returns true.
                bool bFound = false;
                foreach (string strCrs in l.CRS)
                {
                    if (strCrs.Equals(strSelectedCrs))
                    {
                        bFound = true;
                        break;
                    }
                }

                if (!bFound)
                    return false;
            }
            return true;
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private static WmsServerLayer FindLayer(WmsServerLayer layerRoot, string strName)
        {
            // Depth-first search that matches only leaf layers by name; a layer with children is
            // never returned itself, even if its name matches.
            if (layerRoot.ChildLayers != null && layerRoot.ChildLayers.Length > 0)
            {
                foreach (var child in layerRoot.ChildLayers)
                {
                    WmsServerLayer l = FindLayer(child, strName);
                    // A miss comes back as a new empty layer, so an empty name tells a miss from a
                    // hit.
                    if (!String.IsNullOrEmpty(l.Name))
                        return l;
                }
            }
            else
            {
                if (layerRoot.Name.Equals(strName))
                    return layerRoot;
            }
            return new WmsServerLayer();
        }
        
        protected void OnPreferencesLabelClick(object sender, System.EventArgs e)
        {
            // The dialog edits _settings in place; only OK rebuilds the map, and because of |= a
            // cancel leaves Dirty as it was instead of clearing it.
            MapToolPropertiesForm frmProperties = new MapToolPropertiesForm(_settings);
            bool bDirty = frmProperties.ShowDialog(this) == DialogResult.OK;

            Dirty |= bDirty;
            if (bDirty)
                InitializeMap();
        }

        protected override void InitializeUi()
        {
            base.InitializeUi();
            try
            {
                // Inverse of the Settings getter: codes -1 to -8 select indexes 0 to 7, and any
                // other value, including a non-negative WMS index, selects 8. Changing
                // SelectedIndex fires OnSelectedMapSourceIndexChanged, which already runs
                // InitializeMap when a model is loaded.
                switch (_settings.SelectedService)
                {
                    case -1:
                        _comboMapSource.SelectedIndex = 0;
                        break;
                    case -2:
                        _comboMapSource.SelectedIndex = 1;
                        break;
                    case -3:
                        _comboMapSource.SelectedIndex = 2;
                        break;
                    case -4:
                        _comboMapSource.SelectedIndex = 3;
                        break;
                    case -5:
                        _comboMapSource.SelectedIndex = 4;
                        break;
                    case -6:
                        _comboMapSource.SelectedIndex = 5;
                        break;
                    case -7:
                        _comboMapSource.SelectedIndex = 6;
                        break;
                    case -8:
                        _comboMapSource.SelectedIndex = 7;
                        break;
                    default:
                        _comboMapSource.SelectedIndex = 8;
                        break;
                }
                _tsbtnAutoCenter.Checked = _settings.AutoCenterMap;

                // Without a loaded model the map is not built and the window's enabled state is
                // left as it is.
                if (_ctrlViewer.Runtime.IsModelLoaded)
                {
                    Enabled = true;

                    try
                    {
                        // The model SRID gates the map; zero or below keeps the content panel
                        // disabled and the lock icon, and InitializeMap then ends with the map
                        // disabled.
                        _iSridModel = _ctrlViewer.Runtime.Model.SRID;

                        if (_iSridModel > 0)
                        {
                            _pnlContent.Enabled = true;
                            _tslMap.Image = Resources.imgLockOpen16;
                            _tslMap.ToolTipText = Resources.strFeatureUnlocked;
                        }
                        else
                        {
                            _pnlContent.Enabled = false;
                        }

                        InitializeMap();
                        // Both zoom events rescale the camera symbols, so their size follows the
                        // zoom while zooming and after it.
                        _mapBox.MapZoomChanged += UpdateSymbolScale;
                        _mapBox.MapZooming += UpdateSymbolScale;
                        _mapBox.Map.MapViewOnChange += Map_MapViewOnChange;
                    }
                    catch (Exception)
                    {
                        if (Debugger.IsAttached)
                            Debugger.Break();
                    }
                }
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex);
            }
        }

        protected override void ResetUi()
        {
            try
            {
                ResetMap();

                _pnlContent.Enabled = false;
                // Back to the -1 sentinels, which make UpdateMap, RegisterVectorLayer and
                // UnregisterVectorLayer do nothing until the next InitializeUi.
                _iSridMap = _iSridModel = -1;
                _tslMap.Image = Resources.imgLock16;
                _tslMap.ToolTipText = Resources.strFeatureLocked;
                _pnlContent.Enabled = Enabled = false;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex);
            }
            finally
            {
                // Runs in finally so the base reset happens even when clearing the map failed.
                base.ResetUi();
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void OnModelBoundaryChanged(object sender, EventArgs<Pair<IGeometry>> eventArgs)
        {
            // Boundary changes can arrive from another thread; the call is posted to the UI thread
            // without waiting before any layer is touched.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs<Pair<IGeometry>>>(OnModelBoundaryChanged), sender, eventArgs);
                return;
            }

            // The previous layer and its data provider are disposed before a new one is added, so
            // VariableLayers holds one boundary layer at most.
            if (_layerModelbox != null)
            {
                // Remove old
                _mapBox.Map.VariableLayers.Remove(_layerModelbox);
                _layerModelbox.DataSource.Dispose();
                _layerModelbox.Dispose();
                _layerModelbox = null;
            }

            if (_layerModelbox == null)
            {
                // Add new
                _layerModelbox = new VectorLayer("Modelbox");
                _layerModelbox.Style = _layerModelbox.Style;
                // Draws the runtime model's ModelBoundaryHole, not the geometries carried in the
                // event args.
                IGeometry geom = _ctrlViewer.Runtime.Model.ModelBoundaryHole;
                // Only the first coordinate's X is tested for the UTM bias; when present, a copy
                // is shifted so the model's own geometry keeps its values.
                if (Shared.Classes.Location.IsUTM)
                    if (geom.Coordinate.X > 32000000)
                    {
                        geom = (IGeometry)geom.Copy();
                        foreach (var coord in geom.Coordinates)
                        {
                            coord.X -= 32000000;
                        }
                        geom.GeometryChanged();
                    }
                _layerModelbox.DataSource = new GeometryProvider(geom);
                _layerModelbox.SRID = _iSridModel;
                // Same model-to-map transforms as RegisterVectorLayer, so the boundary lines up
                // with the camera point.
                _layerModelbox.CoordinateTransformation = CoordinateTransformationWrapper.FromSrid(_iSridModel, _iSridMap);
                _layerModelbox.ReverseCoordinateTransformation = CoordinateTransformationWrapper.FromSrid(_iSridMap, _iSridModel);
                _layerModelbox.Style = new VectorStyle();
                // The default fill brush is disposed before it is replaced.
                _layerModelbox.Style.Fill.Dispose();
                // A semi-transparent black hatch without outline shades the area; clipping limits
                // drawing to the visible view.
                _layerModelbox.Style.Fill = new HatchBrush(HatchStyle.Percent20, Color.FromArgb(128, 0, 0, 0), Color.FromArgb(10, 0, 0, 0));
                _layerModelbox.Style.EnableOutline = false;
                _layerModelbox.ClippingEnabled = true;
                _layerModelbox.Style.Enabled = true;
                _mapBox.Map.VariableLayers.Add(_layerModelbox);
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void OnCameraModified(object sender, EventArgs<bool> e)
        {
            var loc = _ctrlViewer.Runtime.Camera.Position;

            // A camera change with e.Value false that moved less than 5 model units since the last
            // full update only turns the symbol; this path runs on the calling thread without
            // being marshalled.
            if (!e.Value)
            {
                if ((loc.Model - _locOldCamPos.Model).Length < 5.0f)
                {
                    var v = _ctrlViewer.Runtime.Camera.Direction;
                    float f = Convert.ToSingle(Math.Atan2(-v.X, v.Z));
                    f = Convert.ToSingle(f * 180.0 / Math.PI);
                    // Skips the redraw when the heading has not changed.
                    if (f != _layerCamera.Style.SymbolRotation)
                    {
                        _layerCamera.Style.SymbolRotation = f;
                        _layerCamera2.Style.SymbolRotation = f;
                        UpdateSymbolScale(0.0);
                        VariableLayerCollection.TouchTimer();
                    }
                    return;
                }
            }

            // The full update touches controls, so it is posted to the UI thread.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs<bool>>(OnCameraModified), sender, e);
                return;
            }
            
            // The reference position changes only here, so small moves add up: with moves of 2
            // units, the first two (2 and 4 units away) take the fast path and the third (6 units)
            // does a full update.
            _locOldCamPos = loc;
            UpdateCameraPosition((double)loc.Geo.X, (double)loc.Geo.Y, (double)loc.Geo.Z, false);
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void UpdateCameraFrustumScale()
        {
            try
            {
                if (_settings.CameraSymbol == MapSettings.LocationSymbol.Frustum)
                {
                    // Frustum factor is 1 divided by the symbol width, so a 100-pixel image gives
                    // (50/100)/50 = 0.01; other symbols get 0, which UpdateSymbolScale raises to
                    // the minimum scale 1.
                    _fFrustumToZoomFactor = (50.0f / _layerCamera.Style.Symbol.Width) / 50.0f;
                }
                else
                {
                    _fFrustumToZoomFactor = 0;
                }

                // With the "OSM" tile layer the factor is multiplied by 100/62.137119, about
                // 1.609, so 0.01 becomes about 0.0161; WMS backgrounds keep the plain factor.
                if (_mapBox.Map.BackgroundLayer.Count > 0 && _mapBox.Map.BackgroundLayer[0].LayerName == "OSM")
                {
                    _fFrustumToZoomFactor *= (100.0f / 62.137119f) / (100.0f / 100.0f);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error("Error in UpdateCameraFrustumScale", ex);
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void UpdateSymbolScale(double d)
        {
            // Scale is the far plane divided by the pixel size times the factor: far plane 1000,
            // pixel size 2 and factor 0.01 give 5. At least 1 and at most the larger map side
            // divided by 50, so a 400-pixel side caps it at 8 and 5 stays.
            double zoom = _ctrlViewer.Runtime.Camera.Farplane / _mapBox.Map.PixelSize;
            zoom *= _fFrustumToZoomFactor;
            if (zoom < 1)
                zoom = 1;

            int dim = Math.Max(_mapBox.Height, _mapBox.Width);
            if (zoom * 50.0 > dim )
                zoom = (double)dim / 50.0;

            // Null checks allow calls from zoom events before InitializeMap has created the camera
            // layers.
            if (_layerCamera != null && _layerCamera.Style != null)
                _layerCamera.Style.SymbolScale = (float)zoom;

            // The second symbol uses a third of the scale, kept between 1 and 2, so a scale of 5
            // gives about 1.67.
            if (_layerCamera2 != null && _layerCamera2.Style != null)
                _layerCamera2.Style.SymbolScale = (float)Math.Max(1.0f, Math.Min(2.0f, zoom / 3.0f));

        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void OnMapDoubleClick(object sender, System.EventArgs e)
        {
            try
            {
                // Requires an enabled map and a converter, which exist only after a successful
                // InitializeMap.
                if (_mapBox.Enabled && _converter != null)
                {
                    // Cursor position is turned into client pixels, then world coordinates, then
                    // model coordinates.
                    var ptMouse = _mapBox.PointToClient(Cursor.Position);
                    var loc = _mapBox.Map.ImageToWorld(ptMouse);

                    var vecModel = _converter.TransformToModel(loc.X, loc.Y);

                    double bias = 0;
                    if (Shared.Classes.Location.IsUTM) // restore UTM bias if applicable
                    {
                        // The bias is added only when the current camera easting carries it, so
                        // the target has the same form as the camera position.
                        if (_ctrlViewer.Runtime.Camera.Position.Geo.X > 32000000)
                        {
                            bias = 32000000;
                        }
                    }

                    // The target is placed at height 0.
                    Location locNew = new Location((decimal)(vecModel[0] + bias), (decimal)vecModel[1], 0);

                    if (_svcFlight != null)
                    {
                        // Flies there through the flight service, with OnNavigationStopped
                        // recentering when the flight ends; without the service the camera jumps
                        // directly.
                        _svcFlight.NavigateTo(locNew, OnNavigationStopped, true);
                    }
                    else
                    {
                        _ctrlViewer.Runtime.Camera.Position = locNew;
                    }
                }
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex);
            }
        }

        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void OnMapMouseHover(object sender, System.EventArgs e)
        {
            // Hover is ignored while a refresh runs; OnMapRefreshing sets the flag, OnMapRefreshed
            // clears it, and all three take the same lock.
            lock(this)
            {
                if (_bMapBusy)
                    return;
            }

            try
            {
                var ptMouse = _mapBox.PointToClient(Cursor.Position);
                var loc = _mapBox.Map.ImageToWorld(ptMouse);
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex);
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void OnMapRefreshing(object sender, System.EventArgs e)
        {
            lock(this)
            {
                _bMapBusy = true;
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void OnMapRefreshed(object sender, System.EventArgs e)
        {
            lock(this)
            {
                _bMapBusy = false;
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void OnNavigationStopped()
        {
            var loc = _ctrlViewer.Runtime.Camera.Position;
            // The forced update recenters the map on the camera's final position after a flight.
            UpdateCameraPosition((double)loc.Geo.X, (double)loc.Geo.Y, (double)loc.Geo.Z, true);
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void OnFormResize(object sender, System.EventArgs e)
        {
            // Redraws the map so it fills the new size.
            _mapBox.Refresh();
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void OnLegendFormClosed(object sender, FormClosedEventArgs e)
        {
            // Unsubscribes and clears the reference so OnLegendBtnClick can open a new legend and
            // ResetMap has nothing left to close.
            _formLegend.FormClosed -= OnLegendFormClosed;
            _formLegend = null;
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void OnSymbolDropDownOpening(object sender, System.EventArgs e)
        {
            // Check marks are synced from the settings each time the menu opens.
            _itemNone.Checked = _settings.CameraSymbol == MapSettings.LocationSymbol.None;
            _itemCircle.Checked = _settings.CameraSymbol == MapSettings.LocationSymbol.Circle;
            _itemFrustum.Checked = _settings.CameraSymbol == MapSettings.LocationSymbol.Frustum;
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void OnSymbolDropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // A click on any other item leaves the setting unchanged but still redraws and marks
            // the settings dirty.
            if (e.ClickedItem == _itemNone) _settings.CameraSymbol = MapSettings.LocationSymbol.None;
            else if (e.ClickedItem == _itemCircle) _settings.CameraSymbol = MapSettings.LocationSymbol.Circle;
            else if (e.ClickedItem == _itemFrustum) _settings.CameraSymbol = MapSettings.LocationSymbol.Frustum;

            UpdateCameraSymbol();
            _mapBox.Refresh();
            Dirty = true;
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void OnConfigureMapBtnClick(object sender, System.EventArgs e)
        {
            // The dialog edits _settings in place; the map is rebuilt whatever the dialog result.
            WmsManagerForm frmWms = new WmsManagerForm(_settings);
            frmWms.ShowDialog(this);
            InitializeMap();
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void OnSelectedMapSourceIndexChanged(object sender, System.EventArgs e)
        {
            // The configure button is enabled by comparing the combo text with "WebMapService", so
            // the text of that item in the resources must match.
            _btnConfigureMap.Enabled = _comboMapSource.Text == "WebMapService";

            if (_ctrlViewer.Runtime.IsModelLoaded)
            {
                // Saved before the rebuild because InitializeMap restores the zoom from LastZoom.
                if (_mapBox.Map != null && _mapBox.Map.Zoom > 1.0)
                    _settings.LastZoom = _mapBox.Map.Zoom;

                InitializeMap();
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void OnLegendBtnClick(object sender, System.EventArgs e)
        {
            // Only one legend window is open at a time.
            if (_formLegend != null)
                return;

            // The legend button is enabled only for a WMS source with a legend URL, so background
            // layer 0 is the WmsLayer here.
            var map = (WmsLayer)_mapBox.Map.BackgroundLayer[0];

            _formLegend = new MapLegendForm(map);
            _formLegend.FormClosed += OnLegendFormClosed;
            _formLegend.Show(this);
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        private void OnAutoCenterBtnClick(object sender, System.EventArgs e)
        {
            // CheckOnClick flips Checked before Click fires, so this reads the new state; the
            // forced update then recenters at once.
            _settings.AutoCenterMap = _tsbtnAutoCenter.Checked;
            Dirty = true;
            var loc = _ctrlViewer.Runtime.Camera.Position;
            UpdateCameraPosition((double)loc.Geo.X, (double)loc.Geo.Y, (double)loc.Geo.Z, true);
        }
        //-----------------------------------------------------------------------------------------------------------------------

        //-----------------------------------------------------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container holding the components created in
            // InitializeComponent, then the base form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Builds the designer layout from resources and wires control events: map refresh start
        /// and end toggle the busy flag, double-click navigates the camera, toolbar items change
        /// centering, symbol and legend, and form resize refreshes the map. The order of the nine
        /// combo items defines the index mapping used by Settings, InitializeUi and InitializeMap.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapForm));
            this._tscMap = new System.Windows.Forms.ToolStripContainer();
            this._mapBox = new SharpMap.Forms.MapBox();
            this._stripZoom = new SharpMap.Forms.ToolBar.MapZoomToolStrip(this.components);
            this._stripExport = new System.Windows.Forms.ToolStrip();
            this._tsbtnAutoCenter = new System.Windows.Forms.ToolStripButton();
            this._tsbtnSymbol = new System.Windows.Forms.ToolStripSplitButton();
            this._itemNone = new System.Windows.Forms.ToolStripMenuItem();
            this._itemCircle = new System.Windows.Forms.ToolStripMenuItem();
            this._itemFrustum = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this._tsbtnLegend = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this._tslPreferences = new System.Windows.Forms.ToolStripLabel();
            this._comboMapSource = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this._btnConfigureMap = new System.Windows.Forms.Button();
            this._pnlContent.SuspendLayout();
            this._tscMap.ContentPanel.SuspendLayout();
            this._tscMap.TopToolStripPanel.SuspendLayout();
            this._tscMap.SuspendLayout();
            this._stripExport.SuspendLayout();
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
            this._pnlContent.Controls.Add(this._tscMap);
            this._pnlContent.Controls.Add(this._comboMapSource);
            this._pnlContent.Controls.Add(this.label1);
            this._pnlContent.Controls.Add(this._btnConfigureMap);
            this._hlpProvider.SetHelpKeyword(this._pnlContent, resources.GetString("_pnlContent.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._pnlContent, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_pnlContent.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._pnlContent, resources.GetString("_pnlContent.HelpString"));
            this._hlpProvider.SetShowHelp(this._pnlContent, ((bool)(resources.GetObject("_pnlContent.ShowHelp"))));
            this._ttControls.SetToolTip(this._pnlContent, resources.GetString("_pnlContent.ToolTip"));
            // 
            // _tscMap
            // 
            resources.ApplyResources(this._tscMap, "_tscMap");
            // 
            // _tscMap.BottomToolStripPanel
            // 
            resources.ApplyResources(this._tscMap.BottomToolStripPanel, "_tscMap.BottomToolStripPanel");
            this._hlpProvider.SetHelpKeyword(this._tscMap.BottomToolStripPanel, resources.GetString("_tscMap.BottomToolStripPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscMap.BottomToolStripPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscMap.BottomToolStripPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscMap.BottomToolStripPanel, resources.GetString("_tscMap.BottomToolStripPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscMap.BottomToolStripPanel, ((bool)(resources.GetObject("_tscMap.BottomToolStripPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscMap.BottomToolStripPanel, resources.GetString("_tscMap.BottomToolStripPanel.ToolTip"));
            // 
            // _tscMap.ContentPanel
            // 
            resources.ApplyResources(this._tscMap.ContentPanel, "_tscMap.ContentPanel");
            this._tscMap.ContentPanel.Controls.Add(this._mapBox);
            this._hlpProvider.SetHelpKeyword(this._tscMap.ContentPanel, resources.GetString("_tscMap.ContentPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscMap.ContentPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscMap.ContentPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscMap.ContentPanel, resources.GetString("_tscMap.ContentPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscMap.ContentPanel, ((bool)(resources.GetObject("_tscMap.ContentPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscMap.ContentPanel, resources.GetString("_tscMap.ContentPanel.ToolTip"));
            this._hlpProvider.SetHelpKeyword(this._tscMap, resources.GetString("_tscMap.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscMap, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscMap.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscMap, resources.GetString("_tscMap.HelpString"));
            // 
            // _tscMap.LeftToolStripPanel
            // 
            resources.ApplyResources(this._tscMap.LeftToolStripPanel, "_tscMap.LeftToolStripPanel");
            this._hlpProvider.SetHelpKeyword(this._tscMap.LeftToolStripPanel, resources.GetString("_tscMap.LeftToolStripPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscMap.LeftToolStripPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscMap.LeftToolStripPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscMap.LeftToolStripPanel, resources.GetString("_tscMap.LeftToolStripPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscMap.LeftToolStripPanel, ((bool)(resources.GetObject("_tscMap.LeftToolStripPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscMap.LeftToolStripPanel, resources.GetString("_tscMap.LeftToolStripPanel.ToolTip"));
            this._tscMap.Name = "_tscMap";
            // 
            // _tscMap.RightToolStripPanel
            // 
            resources.ApplyResources(this._tscMap.RightToolStripPanel, "_tscMap.RightToolStripPanel");
            this._hlpProvider.SetHelpKeyword(this._tscMap.RightToolStripPanel, resources.GetString("_tscMap.RightToolStripPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscMap.RightToolStripPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscMap.RightToolStripPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscMap.RightToolStripPanel, resources.GetString("_tscMap.RightToolStripPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscMap.RightToolStripPanel, ((bool)(resources.GetObject("_tscMap.RightToolStripPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscMap.RightToolStripPanel, resources.GetString("_tscMap.RightToolStripPanel.ToolTip"));
            this._hlpProvider.SetShowHelp(this._tscMap, ((bool)(resources.GetObject("_tscMap.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscMap, resources.GetString("_tscMap.ToolTip"));
            // 
            // _tscMap.TopToolStripPanel
            // 
            resources.ApplyResources(this._tscMap.TopToolStripPanel, "_tscMap.TopToolStripPanel");
            this._tscMap.TopToolStripPanel.Controls.Add(this._stripExport);
            this._tscMap.TopToolStripPanel.Controls.Add(this._stripZoom);
            this._hlpProvider.SetHelpKeyword(this._tscMap.TopToolStripPanel, resources.GetString("_tscMap.TopToolStripPanel.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._tscMap.TopToolStripPanel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_tscMap.TopToolStripPanel.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._tscMap.TopToolStripPanel, resources.GetString("_tscMap.TopToolStripPanel.HelpString"));
            this._hlpProvider.SetShowHelp(this._tscMap.TopToolStripPanel, ((bool)(resources.GetObject("_tscMap.TopToolStripPanel.ShowHelp"))));
            this._ttControls.SetToolTip(this._tscMap.TopToolStripPanel, resources.GetString("_tscMap.TopToolStripPanel.ToolTip"));
            // 
            // _mapBox
            // 
            resources.ApplyResources(this._mapBox, "_mapBox");
            this._mapBox.ActiveTool = SharpMap.Forms.MapBox.Tools.None;
            this._mapBox.BackColor = System.Drawing.Color.White;
            this._mapBox.BackgroundImage = global::MelnoNo.DesktopViewer.Properties.Resources.imgForbidden48;
            this._mapBox.Cursor = System.Windows.Forms.Cursors.Hand;
            this._mapBox.FineZoomFactor = 10D;
            this._hlpProvider.SetHelpKeyword(this._mapBox, resources.GetString("_mapBox.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._mapBox, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_mapBox.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._mapBox, resources.GetString("_mapBox.HelpString"));
            this._mapBox.MapQueryMode = SharpMap.Forms.MapBox.MapQueryType.LayerByIndex;
            this._mapBox.Name = "_mapBox";
            this._mapBox.PanOnClick = false;
            this._mapBox.PreviewMode = SharpMap.Forms.MapBox.PreviewModes.Fast;
            this._mapBox.QueryGrowFactor = 5F;
            this._mapBox.QueryLayerIndex = 0;
            this._mapBox.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244)))));
            this._mapBox.SelectionForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(244)))), ((int)(((byte)(244)))), ((int)(((byte)(244))))); this._hlpProvider.SetShowHelp(this._mapBox, ((bool)(resources.GetObject("_mapBox.ShowHelp"))));
            this._mapBox.ShowProgressUpdate = false;
            this._ttControls.SetToolTip(this._mapBox, resources.GetString("_mapBox.ToolTip"));
            this._mapBox.WheelZoomMagnitude = 2D;
            this._mapBox.MapRefreshing += new System.EventHandler(this.OnMapRefreshing);
            this._mapBox.MapRefreshed += new System.EventHandler(this.OnMapRefreshed);
            this._mapBox.DoubleClick += new System.EventHandler(this.OnMapDoubleClick);
            this._mapBox.MouseHover += new System.EventHandler(this.OnMapMouseHover);
            // 
            // _stripZoom
            // 
            resources.ApplyResources(this._stripZoom, "_stripZoom");
            this._hlpProvider.SetHelpKeyword(this._stripZoom, resources.GetString("_stripZoom.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._stripZoom, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_stripZoom.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._stripZoom, resources.GetString("_stripZoom.HelpString"));
            this._stripZoom.Items.Add(this._tslPreferences);
            this._stripZoom.MapControl = this._mapBox;
            this._stripZoom.Name = "_stripZoom";
            this._hlpProvider.SetShowHelp(this._stripZoom, ((bool)(resources.GetObject("_stripZoom.ShowHelp"))));
            this._ttControls.SetToolTip(this._stripZoom, resources.GetString("_stripZoom.ToolTip"));
            // 
            // _stripExport
            // 
            resources.ApplyResources(this._stripExport, "_stripExport");
            this._hlpProvider.SetHelpKeyword(this._stripExport, resources.GetString("_stripExport.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._stripExport, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_stripExport.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._stripExport, resources.GetString("_stripExport.HelpString"));
            this._stripExport.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._tsbtnAutoCenter,
            this._tsbtnSymbol,
            this.toolStripSeparator2,
            this._tsbtnLegend,
            this.toolStripSeparator1});
            this._stripExport.Name = "_stripExport";
            this._hlpProvider.SetShowHelp(this._stripExport, ((bool)(resources.GetObject("_stripExport.ShowHelp"))));
            this._ttControls.SetToolTip(this._stripExport, resources.GetString("_stripExport.ToolTip"));
            // 
            // _tsbtnAutoCenter
            // 
            resources.ApplyResources(this._tsbtnAutoCenter, "_tsbtnAutoCenter");
            this._tsbtnAutoCenter.CheckOnClick = true;
            this._tsbtnAutoCenter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsbtnAutoCenter.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgTarget16;
            this._tsbtnAutoCenter.Name = "_tsbtnAutoCenter";
            this._tsbtnAutoCenter.Click += new System.EventHandler(this.OnAutoCenterBtnClick);
            // 
            // _tsbtnSymbol
            // 
            resources.ApplyResources(this._tsbtnSymbol, "_tsbtnSymbol");
            this._tsbtnSymbol.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsbtnSymbol.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._itemNone,
            this._itemCircle,
            this._itemFrustum});
            this._tsbtnSymbol.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgEmpty16;
            this._tsbtnSymbol.Name = "_tsbtnSymbol";
            this._tsbtnSymbol.DropDownOpening += new System.EventHandler(this.OnSymbolDropDownOpening);
            this._tsbtnSymbol.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.OnSymbolDropDownItemClicked);
            // 
            // _itemNone
            // 
            resources.ApplyResources(this._itemNone, "_itemNone");
            this._itemNone.Name = "_itemNone";
            // 
            // _itemCircle
            // 
            resources.ApplyResources(this._itemCircle, "_itemCircle");
            this._itemCircle.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgLocation16;
            this._itemCircle.Name = "_itemCircle";
            // 
            // _itemFrustum
            // 
            resources.ApplyResources(this._itemFrustum, "_itemFrustum");
            this._itemFrustum.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgFrustum16;
            this._itemFrustum.Name = "_itemFrustum";
            // 
            // toolStripSeparator2
            // 
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // _tsbtnLegend
            // 
            resources.ApplyResources(this._tsbtnLegend, "_tsbtnLegend");
            this._tsbtnLegend.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this._tsbtnLegend.Image = global::MelnoNo.DesktopViewer.Properties.Resources.imgLegend16;
            this._tsbtnLegend.Name = "_tsbtnLegend";
            this._tsbtnLegend.Click += new System.EventHandler(this.OnLegendBtnClick);
            // 
            // toolStripSeparator1
            // 
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // _tslPreferences
            // 
            resources.ApplyResources(this._tslPreferences, "_tslPreferences");
            this._tslPreferences.IsLink = true;
            this._tslPreferences.Name = "_tslPreferences";
            this._tslPreferences.Click += new System.EventHandler(this.OnPreferencesLabelClick);
            // 
            // _comboMapSource
            // 
            resources.ApplyResources(this._comboMapSource, "_comboMapSource");
            this._comboMapSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboMapSource.FormattingEnabled = true;
            this._hlpProvider.SetHelpKeyword(this._comboMapSource, resources.GetString("_comboMapSource.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._comboMapSource, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_comboMapSource.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._comboMapSource, resources.GetString("_comboMapSource.HelpString"));
            this._comboMapSource.Items.AddRange(new object[] {
            resources.GetString("_comboMapSource.Items"),
            resources.GetString("_comboMapSource.Items1"),
            resources.GetString("_comboMapSource.Items2"),
            resources.GetString("_comboMapSource.Items3"),
            resources.GetString("_comboMapSource.Items4"),
            resources.GetString("_comboMapSource.Items5"),
            resources.GetString("_comboMapSource.Items6"),
            resources.GetString("_comboMapSource.Items7"),
            resources.GetString("_comboMapSource.Items8")});
            this._comboMapSource.Name = "_comboMapSource";
            this._hlpProvider.SetShowHelp(this._comboMapSource, ((bool)(resources.GetObject("_comboMapSource.ShowHelp"))));
            this._ttControls.SetToolTip(this._comboMapSource, resources.GetString("_comboMapSource.ToolTip"));
            this._comboMapSource.SelectedIndexChanged += new System.EventHandler(this.OnSelectedMapSourceIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this._hlpProvider.SetHelpKeyword(this.label1, resources.GetString("label1.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this.label1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label1.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this.label1, resources.GetString("label1.HelpString"));
            this.label1.Name = "label1";
            this._hlpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            this._ttControls.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
            // 
            // _btnConfigureMap
            // 
            resources.ApplyResources(this._btnConfigureMap, "_btnConfigureMap");
            this._hlpProvider.SetHelpKeyword(this._btnConfigureMap, resources.GetString("_btnConfigureMap.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this._btnConfigureMap, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("_btnConfigureMap.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this._btnConfigureMap, resources.GetString("_btnConfigureMap.HelpString"));
            this._btnConfigureMap.Name = "_btnConfigureMap";
            this._hlpProvider.SetShowHelp(this._btnConfigureMap, ((bool)(resources.GetObject("_btnConfigureMap.ShowHelp"))));
            this._ttControls.SetToolTip(this._btnConfigureMap, resources.GetString("_btnConfigureMap.ToolTip"));
            this._btnConfigureMap.UseVisualStyleBackColor = true;
            this._btnConfigureMap.Click += new System.EventHandler(this.OnConfigureMapBtnClick);
            // 
            // MapForm
            // 
            resources.ApplyResources(this, "$this");
            this.Description = "Kartenansicht mit konfigurierbaren Datenquellen";
            this._hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this._hlpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this._hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "MapForm";
            this._hlpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this._ttControls.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.Resize += new System.EventHandler(this.OnFormResize);
            this._pnlContent.ResumeLayout(false);
            this._pnlContent.PerformLayout();
            this._tscMap.ContentPanel.ResumeLayout(false);
            this._tscMap.TopToolStripPanel.ResumeLayout(false);
            this._tscMap.TopToolStripPanel.PerformLayout();
            this._tscMap.ResumeLayout(false);
            this._tscMap.PerformLayout();
            this._stripExport.ResumeLayout(false);
            this._stripExport.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        //-----------------------------------------------------------------------------------------------------------------------
        #region Member Fields

        private Utils.CoordinateConverter _converter;

        /// <summary>
        /// Lock status label inserted into the status strip in the constructor.
        /// </summary>
        private readonly ToolStripLabel _tslMap;

        //-----------------------------------------------------------------------------------------------------------------------
        private System.ComponentModel.IContainer components;
        
        /// <summary>
        /// Nine items: indexes 0 to 7 are tile sources and 8 is WMS.
        /// </summary>
        private System.Windows.Forms.ComboBox _comboMapSource;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button _btnConfigureMap;
        /// <summary>
        /// The map control; its enabled state shows whether the last InitializeMap succeeded.
        /// </summary>
        private MapBox _mapBox;
        private ToolStripContainer _tscMap;
        private MapZoomToolStrip _stripZoom;
        private System.Windows.Forms.ToolStrip _stripExport;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripLabel _tslPreferences;
        private System.Windows.Forms.ToolStripButton _tsbtnLegend;
        private System.Windows.Forms.ToolStripButton _tsbtnAutoCenter;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSplitButton _tsbtnSymbol;
        private System.Windows.Forms.ToolStripMenuItem _itemNone;
        private System.Windows.Forms.ToolStripMenuItem _itemCircle;
        private System.Windows.Forms.ToolStripMenuItem _itemFrustum;
        /// <summary>
        /// Shared with the settings dialogs, which edit this instance in place.
        /// </summary>
        private MapSettings _settings;
        /// <summary>
        /// Null when the flight service is not available or after the model closes.
        /// </summary>
        private FlightService _svcFlight;
        /// <summary>
        /// Open legend window, or null.
        /// </summary>
        private MapLegendForm _formLegend;
        /// <summary>
        /// Main camera symbol layer, recreated by each successful InitializeMap.
        /// </summary>
        private VectorLayer _layerCamera;
        /// <summary>
        /// Second camera symbol layer sharing the same point, shown only with the frustum symbol.
        /// </summary>
        private VectorLayer _layerCamera2;
        /// <summary>
        /// Boundary layer, replaced on each boundary change.
        /// </summary>
        private VectorLayer _layerModelbox;
        /// <summary>
        /// Camera point in map coordinates, moved in place by UpdateCameraPosition.
        /// </summary>
        private IPoint _ptCameraPosition;
        /// <summary>
        /// -1 until InitializeMap sets it: 3857 for tile sources, the resolved WMS SRID otherwise.
        /// </summary>
        private int _iSridMap = -1;
        /// <summary>
        /// Model SRID read in InitializeUi; -1 when no model is set up.
        /// </summary>
        private int _iSridModel = -1;
        /// <summary>
        /// Read and written only under lock(this).
        /// </summary>
        private bool _bMapBusy;
        /// <summary>
        /// Frustum symbol scaling factor set by UpdateCameraFrustumScale; 0 for non-frustum
        /// symbols.
        /// </summary>
        private float _fFrustumToZoomFactor;
        /// <summary>
        /// Camera position at the last full update, compared against in OnCameraModified.
        /// </summary>
        private Location _locOldCamPos = new Location();
        #endregion
        //-----------------------------------------------------------------------------------------------------------------------
    }
}
