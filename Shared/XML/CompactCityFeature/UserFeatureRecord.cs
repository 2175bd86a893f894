using System;
using System.Xml.Serialization;

namespace Shared.XML.CompactCityFeature
{
    /// <summary>
    /// A user who may open the model: name, (encrypted) password, the application it is for (empty:
    /// any) and the period of access (DateTime.MinValue: unlimited).
    /// </summary>
    public class UserFeatureRecord
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Password")]
        public string Password { get; set; }

        [XmlAttribute("AppId")]
        public string AppId { get; set; }

        [XmlElement("Begin")]
        public DateTime Begin { get; set; } = DateTime.MinValue;

        [XmlElement("End")]
        public DateTime End { get; set; } = DateTime.MinValue;
    }
}
