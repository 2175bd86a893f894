using System.Xml.Serialization;

namespace Shared.CCF3
{
    /// <summary>
    /// The object type groups of one geometry variant (index) as the model header lists them.
    /// </summary>
    public class VariantType
    {
        [XmlAttribute]
        public int index { get; set; }

        [XmlArrayItem("ObjType")]
        public ObjType[] ObjTypes { get; set; }
    }
}
