using System.Collections.Generic;
using System.Xml.Serialization;

namespace Shared.XML.CompactCityFeature
{
    /// <summary>
    /// The feature file of a model (.ccf): the hash of its header (model.ccm), the model's record
    /// (expiry, open message, access key) and which applications and users may use which
    /// features (<see cref="ModelPermission"/> names).
    /// </summary>
    [XmlRoot("CompactCityFeature")]
    public class CompactCityFeature
    {
        private static XmlSerializer _serializer;

        /// <summary>MD5 hash (hex) of the model.ccm that belongs to this file.</summary>
        [XmlElement("CCMHash")]
        public string CCMHash { get; set; }

        [XmlElement("ModelFeatureRecord")]
        public ModelFeatureRecord ModelFeatureRecord { get; set; } = new ModelFeatureRecord();

        [XmlArray("ApplicationRecords")]
        [XmlArrayItem("ApplicationFeatureRecord")]
        public List<ApplicationFeatureRecord> ApplicationRecords { get; set; } = new List<ApplicationFeatureRecord>();

        [XmlArray("UserRecords")]
        [XmlArrayItem("UserFeatureRecord")]
        public List<UserFeatureRecord> UserRecords { get; set; } = new List<UserFeatureRecord>();

        public static XmlSerializer GetSerializer()
        {
            if (_serializer == null)
                _serializer = new XmlSerializer(typeof(CompactCityFeature));
            return _serializer;
        }
    }
}
