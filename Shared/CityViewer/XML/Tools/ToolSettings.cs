using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// The settings of one tool window, stored in a project (.cvp) and matched to the window by
    /// <see cref="ClassName"/>, the window's type name. Two settings are equal when they store the
    /// same values (a tool window is dirty when its settings differ from those it started with).
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(AddressSearchSettings))]
    [XmlInclude(typeof(FavoritesSettings))]
    [XmlInclude(typeof(LayerSelectorSettings))]
    [XmlInclude(typeof(MapSettings))]
    [XmlInclude(typeof(MeasuringToolSettings))]
    [XmlInclude(typeof(ObjectSearchSettings))]
    [XmlInclude(typeof(ObjectToolSettings))]
    [XmlInclude(typeof(OverlaySettings))]
    [XmlInclude(typeof(PoiSettings))]
    [XmlInclude(typeof(PointcloudPanoramaSettings))]
    [XmlInclude(typeof(RecorderSettings))]
    [XmlInclude(typeof(RoadConditionSettings))]
    [XmlInclude(typeof(ShadowSimulationSettings))]
    [XmlInclude(typeof(StereoSettings))]
    [XmlInclude(typeof(VectorDataSettings))]
    [XmlInclude(typeof(XraySettings))]
    public abstract class ToolSettings
    {
        private static XmlSerializer _serializer;

        internal static XmlSerializer Serializer
        {
            get { return _serializer ?? (_serializer = new XmlSerializer(typeof(ToolSettings))); }
        }

        protected ToolSettings()
        {
        }

        protected ToolSettings(string className)
        {
            ClassName = className;
        }

        /// <summary>Full type name of the tool window these settings belong to.</summary>
        [XmlAttribute]
        public string ClassName { get; set; }

        /// <summary>A deep copy.</summary>
        public ToolSettings Clone()
        {
            using (StringReader reader = new StringReader(ToXml()))
                return (ToolSettings)Serializer.Deserialize(reader);
        }

        internal string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                Serializer.Serialize(writer, this);
            return sb.ToString();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            ToolSettings other = obj as ToolSettings;
            return other != null && other.GetType() == GetType() && other.ToXml() == ToXml();
        }

        /// <summary>By type and class name only: the XML writer hashes the objects it writes.</summary>
        public override int GetHashCode()
        {
            return GetType().GetHashCode() ^ (ClassName ?? string.Empty).GetHashCode();
        }
    }
}
