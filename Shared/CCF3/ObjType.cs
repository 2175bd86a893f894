using System.Xml.Serialization;

namespace Shared.CCF3
{
    /// <summary>
    /// A named object type group of a geometry variant (from the model header), with its
    /// subgroups. variant and parent are set when the model is opened.
    /// </summary>
    public class ObjType
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public ObjectTypeBits typebits { get; set; }

        [XmlArrayItem("ObjType")]
        public ObjType[] SubTypes { get; set; }

        [XmlIgnore]
        public ObjType parent { get; set; }

        [XmlIgnore]
        public int variant { get; set; }
    }
}
