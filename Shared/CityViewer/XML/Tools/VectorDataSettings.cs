/*
 * Stores the vector data tool's feature layers. Each LayerWrapper holds its source and kind,
 * visibility switches, colour, scale and symbol, the attributes that drive labels, height, scale,
 * colour, actions and symbols, a drawing style per geometry type, and three optional height
 * adjustments. The list round-trips through the ToolSettings serializer, so a LayerWrapper
 * property is kept only if it has a public getter and setter.
 */
using System;
using System.Collections.Generic;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Settings of the vector data tool: its feature layers with source, attributes, style and
    /// height handling.
    /// </summary>
    [Serializable]
    public class VectorDataSettings : ToolSettings
    {
        /// <summary>One feature layer as the tool stores it.</summary>
        [Serializable]
        public class LayerWrapper
        {
            public string Name { get; set; }

            public string Title { get; set; }

            /// <summary>File or URL of the layer's data.</summary>
            public string Source { get; set; }

            /// <summary>
            /// An unset Type is DATABASE (value 0), the value that SPATIALITE, SHAPEFILE and
            /// FEATURE_SOURCE_SPATIALITE share.
            /// </summary>
            public FEATURE_SOURCE_TYPE Type { get; set; }

            public bool Visible3D { get; set; } = true;

            public bool Selectable { get; set; } = true;

            public bool TooltipVisible { get; set; } = true;

            public bool LabelsVisible { get; set; } = true;

            public bool GeometryVisible { get; set; } = true;

            public bool MeasureVisible { get; set; }

            /// <summary>
            /// The default colour is opaque red: 255, 0, 0 with alpha 255.
            /// </summary>
            public int ColorRed { get; set; } = 255;

            public int ColorGreen { get; set; }

            public int ColorBlue { get; set; }

            public int ColorAlpha { get; set; } = 255;

            public float Scale { get; set; } = 0.5f;

            public string Symbol { get; set; }

            public string LabelAttribute { get; set; }

            public string HeightAttribute { get; set; }

            public string ScaleAttribute { get; set; }

            public string ColorAttribute { get; set; }

            public string ActionAttribute { get; set; }

            public string SymbolAttribute { get; set; }

            /// <summary>
            /// Unset styles take the first value of each enum: SPHERE, LINE_IN_AND_OUT and POLYGON.
            /// </summary>
            public POINT_REPRESENTATION_STYLE PointStyle { get; set; }

            public LINE_REPRESENTATION_STYLE LineStyle { get; set; }

            public POLYGON_REPRESENTATION_STYLE PolygonStyle { get; set; }

            /// <summary>
            /// Each height adjustment has its own Use flag; the mode or offset beside it is kept
            /// even while that flag is off.
            /// </summary>
            public bool UseAbsoluteHeightMode { get; set; }

            public AbsoluteHeightMode AbsoluteHeightMode { get; set; }

            public bool UseRelativeHeightMode { get; set; }

            public RelativeHeightMode RelativeHeightMode { get; set; }

            public string RelativeHeightModeAttribute { get; set; }

            public bool UseHeightOffset { get; set; }

            public double HeightOffset { get; set; }

            public override string ToString()
            {
                // A null or empty Title falls back to Name; for example, Title "" with Name
                // "roads" shows "roads".
                return string.IsNullOrEmpty(Title) ? Name : Title;
            }
        }

        public VectorDataSettings()
        {
        }

        public VectorDataSettings(string className)
            : base(className)
        {
        }

        public List<LayerWrapper> Layers { get; set; } = new List<LayerWrapper>();
    }
}
