using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using MelnoNo.DesktopRuntime.Services.Feature;
using MelnoNo.DesktopViewer.UI.General;
using CityViewer.XML.Tools;

namespace MelnoNo.DesktopViewer.UI.Tools.VectorData
{
    /// <summary>
    /// Hands the properties that a vector data layer keeps in the tool settings on to its feature
    /// layer in the feature service, and knows the project folder of the layers' symbols.
    /// </summary>
    [ComVisible(false)]
    internal class VectorLayerTool
    {
        private readonly CityViewerControl _ctrlViewer;
        private readonly FeatureService _svcFeature;

        public VectorLayerTool(CityViewerControl ctrlViewer, FeatureService svcFeature)
        {
            _ctrlViewer = ctrlViewer;
            _svcFeature = svcFeature;
        }

        /// <summary>
        /// The folder of the project's symbol images ("symbols" in the project folder).
        /// </summary>
        public string GetSymbolPath()
        {
            return Path.Combine(TemplateToolWindow.GetProjectPath(false), "symbols");
        }

        /// <summary>
        /// Sets every stored property of the layer wrapper on the feature layer with that index.
        /// </summary>
        public void UpdateLayerProperties(int iLayerIndex, VectorDataSettings.LayerWrapper l)
        {
            if (iLayerIndex < 0 || iLayerIndex >= _svcFeature.GetFeatureLayerCount())
                throw new ArgumentOutOfRangeException(nameof(iLayerIndex));

            if (!string.IsNullOrEmpty(l.Title))
                _svcFeature.SetFeatureLayerTitle(iLayerIndex, l.Title);
            _svcFeature.SetFeatureLayerVisible(iLayerIndex, l.Visible3D);
            _svcFeature.SetFeatureLayerSelectable(iLayerIndex, l.Selectable);
            _svcFeature.SetFeatureLayerToolTipVisible(iLayerIndex, l.TooltipVisible);
            _svcFeature.SetFeatureLayerLabelsVisible(iLayerIndex, l.LabelsVisible);
            _svcFeature.SetFeatureLayerGeometryVisible(iLayerIndex, l.GeometryVisible);
            _svcFeature.SetFeatureLayerMeasureVisible(iLayerIndex, l.MeasureVisible);
            _svcFeature.SetFeatureLayerScale(iLayerIndex, l.Scale);
            _svcFeature.SetFeatureLayerStyle(iLayerIndex, l.PointStyle, l.LineStyle, l.PolygonStyle);
            _svcFeature.SetFeatureLayerColor(iLayerIndex, Color.FromArgb(l.ColorAlpha, l.ColorRed, l.ColorGreen, l.ColorBlue));
            _svcFeature.SetFeatureLayerAbsoluteHeightMode(iLayerIndex, l.UseAbsoluteHeightMode, l.AbsoluteHeightMode);
            _svcFeature.SetFeatureLayerRelativeHeightMode(iLayerIndex, l.UseRelativeHeightMode, l.RelativeHeightModeAttribute, l.RelativeHeightMode);
            _svcFeature.SetFeatureLayerHeightOffset(iLayerIndex, l.UseHeightOffset, l.HeightOffset);

            // A symbol is kept by file name; the file lies in the project's symbol folder.
            if (!string.IsNullOrEmpty(l.Symbol))
            {
                string strSymbolFile = Path.Combine(GetSymbolPath(), l.Symbol);
                if (File.Exists(strSymbolFile))
                    _svcFeature.SetFeatureLayerSymbol(iLayerIndex, strSymbolFile);
            }
        }
    }
}
