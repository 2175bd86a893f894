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
        // A polygon filled and bordered (fill and border colour), and the outline render styles of
        // such polygons: the bits that OverlayManager and SimpleFeatureOverlay test.
        LineStringPolygon = 256 | Polygon | Stroked | Filled,
        Outline_Black = 512 | Polygon | Stroked,
        Outline_Gray50 = 1024 | Polygon | Stroked,

        SimpleFeaturePoint = Point,
        SimpleFeatureLine = Line,
        SimpleFeatureFace = Polygon,
        PolyExtruded = Polygon | Extruded,
        Polyon = Polygon,
        NONE = None,
        STYLE_WIREFRAME_FLAG = 2048 | Stroked,
        STYLE_POLYGON_FLAG = Polygon | Filled,
        STYLE_LINEOUT_FLAG = 4096,
        STYLE_LINEIN_FLAG = 8192,
        STYLE_LINEINOUT_FLAG = STYLE_LINEOUT_FLAG | STYLE_LINEIN_FLAG,
    }
}
