using System.Xml.Serialization;
using Shared.Interfaces;

namespace Shared.CCF3
{
    /// <summary>
    /// A file of the model as the header lists it: its name (e.g. "1_2.zcg", streamed zipped and
    /// stored as "1_2.ccg"), MD5 hash and size. BlockIdx is the block it belongs to when the header
    /// names it; otherwise the name gives it. Url is the model part, set at run time.
    /// </summary>
    public class CompactCityModelEntry : IMissingFile
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public string cchash { get; set; }

        [XmlAttribute]
        public long size { get; set; }

        [XmlIgnore]
        public BlockIdx BlockIdx { get; set; }

        [XmlIgnore]
        public ModelUrl Url { get; set; }
    }
}
