using System.Collections.Generic;
using System.Xml.Serialization;

namespace Shared.XML.CompactCityFeature
{
    /// <summary>
    /// The features (<see cref="ModelPermission"/> names) that one application may use on the
    /// model, and whether its users have to sign in.
    /// </summary>
    public class ApplicationFeatureRecord
    {
        [XmlAttribute("Id")]
        public string Id { get; set; }

        [XmlElement("Grant")]
        public List<string> Grant { get; set; } = new List<string>();

        [XmlAttribute("UserAuth")]
        public bool UserAuth { get; set; }
    }
}
