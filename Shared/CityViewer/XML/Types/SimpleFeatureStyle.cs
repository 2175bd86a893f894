using System;

namespace CityViewer.XML.Types
{
    /// <summary>
    /// How a simple feature (point, line, polygon) is drawn; flags that combine.
    /// </summary>
    [Flags]
    public enum SimpleFeatureStyle
    {
        None = 0,
        Point = 1,
        Line = 2,
        Polygon = 4,
        Stroked = 8,
        Filled = 16,
        Extruded = 32,
        Arrow = 64,
        CenterWidthLine = 128,
        LineStringPolygon = 256,
        Outline_Black = 512,
        Outline_Gray50 = 1024,

        SimpleFeaturePoint = Point,
        SimpleFeatureLine = Line,
        SimpleFeatureFace = Polygon,
        PolyExtruded = Polygon | Extruded,
    }
}
