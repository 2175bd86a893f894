using System.Xml.Serialization;
using Shared.CCF3;
using Shared.Interfaces;

namespace Shared.XML
{
    /// <summary>
    /// A file of a format 2 model as its header lists it: name (as streamed, e.g. "1_2.zcg"),
    /// MD5 hash and size. Url is the model part, set at run time.
    /// </summary>
    public class CompactCityModelFile : IMissingFile
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public string cchash { get; set; }

        [XmlAttribute]
        public long size { get; set; }

        [XmlIgnore]
        public ModelUrl Url { get; set; }
    }
}
