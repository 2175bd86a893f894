/*
 * Exposes the feature layers of one model through index-based calls: each getter or setter looks
 * the layer up in the FeatureTool built at construction and applies a lambda to it through the Get
 * and Set helpers. Layer creation, removal and the three layer events are forwarded to the same
 * tool. Picking goes through the model's collision test and maps a hit overlay back to its Feature
 * through the overlay's Tag. The tool lives as long as the service and is disposed with it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.BasicRuntime.Text;
using CityViewer.XML.Tools;
using Shared.Classes;
using Shared.XML.CompactCityFeature;

namespace MelnoNo.DesktopRuntime.Services.Feature
{
    /// <summary>
    /// The service of the feature (vector data) layers of a model: it owns the FeatureTool that
    /// loads the layers from their sources, and addresses each layer by its index in that tool.
    /// An index out of range reads as the default value and changes nothing.
    /// </summary>
    public class FeatureService : FeaturedService
    {
        public delegate void FeatureLayerCreatedCallback(string strName, string strSource, int iLayerIndex);
        public delegate void FeatureLayerCreationFailedCallback(string strName, string strSource);

        /// <summary>Feature overlays are static overlays; picking tests those only.</summary>
        private static readonly CollisionParam FeatureCollisionParam = new CollisionParam(false, false, false, true, false, false, null);

        /// <summary>
        /// Created once in the constructor and never replaced, so the event accessors below can
        /// subscribe to it directly; its layer indices are the ones every per-layer method here
        /// takes.
        /// </summary>
        private FeatureTool _tool;

        /// <summary>
        /// Handlers are added to and removed from the tool's own event, so the tool raises them;
        /// the service keeps no handler list of its own.
        /// </summary>
        public event FeatureLayerCreatedCallback FeatureLayerCreated
        {
            add { _tool.FeatureLayerCreated += value; }
            remove { _tool.FeatureLayerCreated -= value; }
        }

        public event FeatureLayerCreationFailedCallback FeatureLayerCreationFailed
        {
            add { _tool.FeatureLayerCreationFailed += value; }
            remove { _tool.FeatureLayerCreationFailed -= value; }
        }

        public event FuncIn<string> FeatureLayerRemoved
        {
            add { _tool.FeatureLayerRemoved += value; }
            remove { _tool.FeatureLayerRemoved -= value; }
        }

        internal FeatureService(CityModel model, DesktopRuntime runtime, TextRenderingManager textManager)
            : base(ModelPermission.OVERLAY, model)
        {
            // The tool gets the runtime's overlay factory and the given text manager; layer code
            // such as BuildLineFeature reaches both through its feature tool to create overlays
            // and labels.
            _tool = new FeatureTool(runtime, runtime.GetOverlayFactory(), textManager);
        }

        protected override void Dispose()
        {
            _tool.Dispose();
            base.Dispose();
        }

        public void CreateFeatureLayerAsync(string strName, string strSource, List<Pair<string, int>> layerAttributes, string strLabelAttribute, string strHeightAttribute, string strScaleAttribute, string strColorAttribute, string strActionAttribute, string strSymbolAttribute, FEATURE_SOURCE_TYPE sourceType, string strUserPwd, bool bHideInitially)
        {
            // Only hands the request to the tool; a layer that is still being built cannot yet be
            // addressed by index, and FeatureLayerCreated or FeatureLayerCreationFailed carry the
            // outcome.
            _tool.CreateLayerAsync(strName, strSource, layerAttributes, strLabelAttribute, strHeightAttribute, strScaleAttribute, strColorAttribute, strActionAttribute, strSymbolAttribute, sourceType, strUserPwd, bHideInitially);
        }

        public bool RemoveFeatureLayer(int iLayer) { return _tool.RemoveLayer(iLayer); }
        public int GetFeatureLayerCount() { return _tool.LayerCount; }
        public int GetLayerIndex(string strName) { return _tool.GetLayerIndex(strName); }

        /// <summary>
        /// Maps a missing layer to default(T). For an index the tool doesn't hold, the bool getters
        /// give false, the Scale getter 0, the string getters null and GetFeatureLayerStyle 0, so
        /// the result can't tell a missing layer from a real false or zero.
        /// </summary>
        private T Get<T>(int iLayer, Func<FeatureLayer, T> get)
        {
            FeatureLayer layer = _tool.GetLayer(iLayer);
            return layer == null ? default(T) : get(layer);
        }

        private void Set(int iLayer, Action<FeatureLayer> set)
        {
            // Setters on a missing layer do nothing and report nothing; for example,
            // SetFeatureLayerVisible(5, true) with three layers is ignored.
            FeatureLayer layer = _tool.GetLayer(iLayer);
            if (layer != null)
            {
                set(layer);
            }
        }

        /// <summary>
        /// The feature whose overlay is hit first at the given point of the view, or null.
        /// </summary>
        public Feature TryGetFeature(int iX, int iY)
        {
            // The hit test is limited by FeatureCollisionParam, and its two extra outputs are
            // discarded; the result is null when nothing is hit or the hit object isn't an
            // Overlay.
            Overlay overlay = Model.TestCollision(iX, iY, FeatureCollisionParam, out _, out _) as Overlay;
            // Feature overlays carry their Feature in Tag (BuildLineFeature sets it), so an
            // overlay with any other tag also yields null.
            return overlay == null ? null : overlay.Tag as Feature;
        }

        /// <summary>
        /// Features are keyed by the SpatiaLite table's PK_UID column, the one source kind.
        /// </summary>
        public string GetFeatureLayerIdAttributeName(int iLayer) { return Get(iLayer, l => "PK_UID"); }

        /// <summary>
        /// Each method below is one call on the layer, made through Get or Set, so all of them
        /// share the missing-layer behaviour described at Get.
        /// </summary>
        public string GetFeatureLayerName(int iLayer) { return Get(iLayer, l => l.Name); }
        public string GetFeatureLayerTitle(int iLayer) { return Get(iLayer, l => l.Title); }
        public void SetFeatureLayerTitle(int iLayer, string strTitle) { Set(iLayer, l => l.SetTitle(strTitle)); }
        public string GetFeatureLayerLabelAttributeName(int iLayer) { return Get(iLayer, l => l.LabelAttributeName); }
        public string GetFeatureLayerHeightAttributeName(int iLayer) { return Get(iLayer, l => l.RelativeHeightAttributeName); }
        public string GetFeatureLayerScaleAttributeName(int iLayer) { return Get(iLayer, l => l.ScaleAttributeName); }
        public string GetFeatureLayerColorAttributeName(int iLayer) { return Get(iLayer, l => l.ColorAttributeName); }
        public string GetFeatureLayerActionAttributeName(int iLayer) { return Get(iLayer, l => l.ActionAttributeName); }
        public string GetFeatureLayerSymbolAttributeName(int iLayer) { return Get(iLayer, l => l.SymbolAttributeName); }
        public string GetFeatureLayerSymbol(int iLayer) { return Get(iLayer, l => l.Symbol); }
        public void SetFeatureLayerSymbol(int iLayer, string strSymbol) { Set(iLayer, l => l.SetSymbol(strSymbol)); }
        public float GetFeatureLayerScale(int iLayer) { return Get(iLayer, l => l.Scale); }
        public void SetFeatureLayerScale(int iLayer, float fScale) { Set(iLayer, l => l.Scale = fScale); }
        public void SetFeatureLayerColor(int iLayer, Color color) { Set(iLayer, l => l.Color = color); }
        /// <summary>
        /// The style comes back as an int for the requested geometry kind, but it is set for all
        /// three kinds at once through the typed enums of SetFeatureLayerStyle.
        /// </summary>
        public int GetFeatureLayerStyle(int iLayer, FEATURE_REPRESENTATION_TYPE type) { return Get(iLayer, l => l.GetStyle(type)); }
        public void SetFeatureLayerStyle(int iLayer, POINT_REPRESENTATION_STYLE point, LINE_REPRESENTATION_STYLE line, POLYGON_REPRESENTATION_STYLE polygon) { Set(iLayer, l => l.SetStyle(point, line, polygon)); }
        public bool IsFeatureLayerVisible(int iLayer) { return Get(iLayer, l => l.IsVisible); }
        public void SetFeatureLayerVisible(int iLayer, bool bVisible) { Set(iLayer, l => l.SetVisible(bVisible)); }
        public bool IsFeatureLayerGeometryVisible(int iLayer) { return Get(iLayer, l => l.IsGeometryVisible); }
        public void SetFeatureLayerGeometryVisible(int iLayer, bool bVisible) { Set(iLayer, l => l.SetGeometryVisible(bVisible)); }
        public bool AreFeatureLayerLabelsVisible(int iLayer) { return Get(iLayer, l => l.AreLabelsVisible); }
        public void SetFeatureLayerLabelsVisible(int iLayer, bool bVisible) { Set(iLayer, l => l.SetLabelsVisible(bVisible)); }
        public bool IsFeatureLayerMeasureVisible(int iLayer) { return Get(iLayer, l => l.IsMeasureVisible); }
        public void SetFeatureLayerMeasureVisible(int iLayer, bool bVisible) { Set(iLayer, l => l.SetMeasureVisible(bVisible)); }
        public bool IsFeatureLayerToolTipVisible(int iLayer) { return Get(iLayer, l => l.IsToolTipVisible); }
        /// <summary>
        /// This overload reads the layer straight from the feature, such as one returned by
        /// TryGetFeature, with no index lookup, so it needs a non-null feature.
        /// </summary>
        public bool IsFeatureLayerToolTipVisible(Feature feature) { return feature.pLayer.IsToolTipVisible; }
        public void SetFeatureLayerToolTipVisible(int iLayer, bool bVisible) { Set(iLayer, l => l.SetToolTipVisible(bVisible)); }
        public bool IsFeatureLayerSelectable(int iLayer) { return Get(iLayer, l => l.IsSelectable); }
        public bool IsFeatureLayerSelectable(Feature feature) { return feature.pLayer.IsSelectable; }
        public void SetFeatureLayerSelectable(int iLayer, bool bSelectable) { Set(iLayer, l => l.SetSelectable(bSelectable)); }
        /// <summary>
        /// Each height setting has an enabled flag and a value that are read by separate getters,
        /// while its setter takes both together, so changing only the mode still means passing the
        /// flag.
        /// </summary>
        public bool IsFeatureLayerAbsoluteHeightModeEnabled(int iLayer) { return Get(iLayer, l => l.IsAbsoluteHeightModeEnabled); }
        public AbsoluteHeightMode GetFeatureLayerAbsoluteHeightMode(int iLayer) { return Get(iLayer, l => l.AbsoluteHeightMode); }
        public void SetFeatureLayerAbsoluteHeightMode(int iLayer, bool bUse, AbsoluteHeightMode mode) { Set(iLayer, l => l.SetAbsoluteHeightMode(bUse, mode)); }
        public bool IsFeatureLayerRelativeHeightModeEnabled(int iLayer) { return Get(iLayer, l => l.IsRelativeHeightModeEnabled); }
        public RelativeHeightMode GetFeatureLayerRelativeHeightMode(int iLayer) { return Get(iLayer, l => l.RelativeHeightMode); }
        public void SetFeatureLayerRelativeHeightMode(int iLayer, bool bUse, string strAttribute, RelativeHeightMode mode) { Set(iLayer, l => l.SetFeatureLayerRelativeHeightMode(bUse, strAttribute, mode)); }
        public bool IsFeatureLayerHeightOffsetEnabled(int iLayer) { return Get(iLayer, l => l.IsLayerHeightOffsetEnabled); }
        public double GetFeatureLayerHeightOffset(int iLayer) { return Get(iLayer, l => l.LayerHeightOffset); }
        public void SetFeatureLayerHeightOffset(int iLayer, bool bUse, double dOffset) { Set(iLayer, l => l.SetFeatureLayerHeightOffset(bUse, dOffset)); }
    }
}
