using System.Xml.Serialization;
using Shared.CCF3;

namespace Shared.XML
{
    /// <summary>
    /// Entry of a format 2 header naming a further header: CCM is its file name without
    /// extension, Hash the MD5 of its file. ModelUrl is the part it was read for, set at run time.
    /// </summary>
    public class CCMHash : ICCMHash
    {
        [XmlAttribute("ccm")]
        public string CCM { get; set; }

        [XmlAttribute("hash")]
        public string Hash { get; set; }

        [XmlIgnore]
        public ModelUrl ModelUrl { get; set; }
    }
}
