using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    /// <summary>
    /// A section of a street with its parts, kept as one XML file (Streets/&lt;street key&gt;/&lt;section&gt;.xml).
    /// Parent and Path are not serialized; Load sets them, and the parts' parents, again.
    /// </summary>
    [Serializable()]
    [XmlType(AnonymousType = true)]
    [ComVisible(false)]
    public class StreetSection
    {
        public StreetSection()
        {
            StreetParts = new List<StreetPart>();
            Show = true;
        }

        public string Section { get; set; }

        public string StreetName { get; set; }

        public List<StreetPart> StreetParts { get; set; }

        public bool Show { get; set; }

        [NonSerialized]
        [XmlIgnore]
        public Street Parent;

        /// <summary>The file this section was loaded from or saved to last.</summary>
        [XmlIgnore]
        public string Path { get; set; }

        /// <summary>Writes the section to strPath, making its street folder if missing (the save writes a fresh Streets folder).</summary>
        public void Save(string strPath)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(strPath));
            var ser = new XmlSerializer(typeof(StreetSection));
            using (var fs = new FileStream(strPath, FileMode.Create))
            {
                ser.Serialize(fs, this);
            }
            Path = strPath;
        }

        public static StreetSection Load(string strPath)
        {
            StreetSection section;
            using (var fs = new FileStream(strPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                section = (StreetSection)new XmlSerializer(typeof(StreetSection)).Deserialize(reader);
            }
            section.Path = strPath;
            if (section.StreetParts == null)
                section.StreetParts = new List<StreetPart>();
            foreach (var part in section.StreetParts)
                part.Parent = section;
            return section;
        }

        /// <summary>
        /// Row values in the order of the sections grid: visibility, section, parts, internally
        /// marked, externally marked, percentage done.
        /// </summary>
        public object[] GetRowValues(out StreetPartWorkingStatus status)
        {
            status = GetStatus(StreetParts);
            return new object[]
            {
                Show, Section, StreetParts.Count,
                StreetParts.Count(p => p.Status == StreetPartWorkingStatus.MARKED_intern),
                StreetParts.Count(p => p.Status == StreetPartWorkingStatus.MARKED_extern),
                PercentageDone(StreetParts)
            };
        }

        /// <summary>
        /// The status of a group of parts: DONE when all are done, else a mark when one is marked
        /// (external before internal), else TODO.
        /// </summary>
        internal static StreetPartWorkingStatus GetStatus(ICollection<StreetPart> parts)
        {
            if (parts.Count > 0 && parts.All(p => p.Status == StreetPartWorkingStatus.DONE))
                return StreetPartWorkingStatus.DONE;
            if (parts.Any(p => p.Status == StreetPartWorkingStatus.MARKED_extern))
                return StreetPartWorkingStatus.MARKED_extern;
            if (parts.Any(p => p.Status == StreetPartWorkingStatus.MARKED_intern))
                return StreetPartWorkingStatus.MARKED_intern;
            return StreetPartWorkingStatus.TODO;
        }

        internal static string PercentageDone(ICollection<StreetPart> parts)
        {
            if (parts.Count == 0)
                return "0 %";
            double d = 100.0 * parts.Count(p => p.Status == StreetPartWorkingStatus.DONE) / parts.Count;
            return Math.Floor(d).ToString(CultureInfo.InvariantCulture) + " %";
        }
    }
}
