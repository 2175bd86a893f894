namespace CityViewer.XML.Tools
{
    /// <summary>
    /// The kind of store a vector data (feature) layer is read from, as the layer settings keep it
    /// and the desktop runtime's feature tool opens it. A database layer is a SpatiaLite file; the
    /// other names of a kind are the ones its callers use.
    /// </summary>
    public enum FEATURE_SOURCE_TYPE
    {
        DATABASE,
        SPATIALITE = DATABASE,
        FEATURE_SOURCE_SPATIALITE = DATABASE,
        SHAPEFILE = DATABASE,
        WFS,
        WEB_FEATURE_SERVICE = WFS,
        SOS
    }
}
