using System.Xml.Serialization;

namespace Shared.XML.CompactCityFeature
{
    /// <summary>
    /// The feature file of an older model: only the hash of its header.
    /// </summary>
    [XmlRoot("CompactCityFeature")]
    public class CompactCityFeatureOld
    {
        [XmlElement("CCMHash")]
        public string CCMHash { get; set; }
    }
}
