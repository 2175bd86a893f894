using System.Xml.Serialization;

namespace Shared.XML
{
    /// <summary>
    /// An object (building) of a format 2 segment: its id as the file stores it and the index
    /// where its triangles start.
    /// </summary>
    public class IDBinding
    {
        [XmlAttribute]
        public string BuildingID { get; set; }

        [XmlAttribute]
        public int StartIndex { get; set; }
    }
}
