// Stand-in for SharpMap.Web.Wms.Client (not served): the parts of a WMS capabilities document that the
// callers read (see ../../../Layers/WmsLayer.cs).
namespace SharpMap.Web.Wms.Client
{
    /// <summary>A layer of the service; its CRS list includes the ones it inherits from its parents.</summary>
    public class WmsServerLayer
    {
        public string Name { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Abstract { get; set; } = string.Empty;
        public string[] CRS { get; set; } = new string[0];
        public WmsServerLayer[] ChildLayers { get; set; } = new WmsServerLayer[0];
        public WmsLayerStyle[] Style { get; set; } = new WmsLayerStyle[0];
        public bool Queryable { get; set; }
    }

    public class WmsLayerStyle
    {
        public string Name { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Abstract { get; set; } = string.Empty;
        public WmsStyleLegend LegendUrl { get; set; } = new WmsStyleLegend();
    }

    public class WmsStyleLegend
    {
        public string Format { get; set; } = string.Empty;
        public WmsOnlineResource OnlineResource { get; set; } = new WmsOnlineResource();
    }

    public class WmsOnlineResource
    {
        public string Type { get; set; } = string.Empty;
        public string OnlineResource { get; set; } = string.Empty;
    }

    /// <summary>The Service section of the capabilities.</summary>
    public class WmsServiceDescription
    {
        public string Title { get; set; } = string.Empty;
        public string Abstract { get; set; } = string.Empty;
        public string AccessConstraints { get; set; } = string.Empty;
        public string Fees { get; set; } = string.Empty;
        public string OnlineResource { get; set; } = string.Empty;
    }
}
