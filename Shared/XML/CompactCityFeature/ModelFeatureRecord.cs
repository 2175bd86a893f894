using System;
using System.Xml.Serialization;

namespace Shared.XML.CompactCityFeature
{
    /// <summary>
    /// What holds for the whole model: when it expires (DateTime.MinValue: never), the message
    /// shown on opening and the (encrypted) access key that opening asks for, if any.
    /// </summary>
    public class ModelFeatureRecord
    {
        [XmlElement("ExpirationDate")]
        public DateTime ExpirationDate { get; set; } = DateTime.MinValue;

        [XmlElement("OpenMsg")]
        public string OpenMsg { get; set; }

        [XmlElement("AccessKey")]
        public string AccessKey { get; set; }
    }
}
