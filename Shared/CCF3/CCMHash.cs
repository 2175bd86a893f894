using System.Xml.Serialization;

namespace Shared.CCF3
{
    /// <summary>
    /// Entry of a model header naming a further header: CCM is its file name without extension,
    /// Hash the MD5 of its file, Url the address of a distributed part (empty for a heap of this
    /// model). ModelUrl is the part it was read for, set at run time.
    /// </summary>
    public class CCMHash : ICCMHash
    {
        [XmlAttribute("ccm")]
        public string CCM { get; set; }

        [XmlAttribute("hash")]
        public string Hash { get; set; }

        [XmlAttribute("url")]
        public string Url { get; set; }

        [XmlIgnore]
        public ModelUrl ModelUrl { get; set; }
    }
}
