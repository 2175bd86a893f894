using System.Xml.Serialization;

namespace Shared.Xml.CompactCityGeometry
{
    /// <summary>
    /// Reads and writes the format 2 block geometry (Shared.XML.CompactCityGeometry).
    /// </summary>
    public class CompactCityGeometrySerializer : XmlSerializer
    {
        public CompactCityGeometrySerializer() : base(typeof(Shared.XML.CompactCityGeometry))
        {
        }
    }
}
