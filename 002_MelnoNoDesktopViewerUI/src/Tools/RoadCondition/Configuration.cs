using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    /// <summary>
    /// The road condition workspace's config.xml: the shapefile column names that the data manager
    /// reads and the default street height. The workspace is the folder of the file; the shape is
    /// Shape/do_not_replace_this.shp.shp in it (the login copies each file of the chosen shapefile
    /// as do_not_replace_this.shp + its extension), the sections lie below Streets. The column indices and
    /// the street, section and part lists are filled while working and are not saved.
    /// </summary>
    [Serializable()]
    [XmlRoot("Configuration")]
    [ComVisible(false)]
    public class Configuration
    {
        private const string ShapeFolder = "Shape";
        private const string ShapeFile = "do_not_replace_this.shp.shp";

        [XmlIgnore]
        public Dictionary<string, Street> _dicStreetSections;

        [XmlIgnore]
        public List<StreetSection> _listStreetSections;

        [XmlIgnore]
        public Dictionary<int, StreetPart> _dicStreetParts;

        /// <summary>
        /// For XmlSerializer: every name empty.
        /// </summary>
        public Configuration()
        {
        }

        /// <summary>
        /// With bDefaults, the column names that a new workspace's shapefile is expected to have.
        /// </summary>
        public Configuration(bool bDefaults)
        {
            if (!bDefaults)
                return;
            ShapeNameColumnName = "NAME";
            ShapeColorColumnName = "COLOR";
            ShapeSectionColumnName = "SECTION";
            ShapeConditionName = "CONDITION";
            ShapeStreetKeyColumnName = "STREETKEY";
            ShapeStreetNameColumnName = "STREETNAME";
            ShapeOldConditionColumnName = "OLDCOND";
            ShapeRenovatedColumnName = "RENOVATED";
            ShapeIgnoreColumnName = "IGNORE";
            ShapeStreetSurfaceTypeName = "SURFACE";
            ShapeDefaultHeight = 0.5f;
        }

        public string ShapeNameColumnName { get; set; }
        public string ShapeColorColumnName { get; set; }
        public string ShapeSectionColumnName { get; set; }
        public string ShapeConditionName { get; set; }
        public string ShapeStreetKeyColumnName { get; set; }
        public string ShapeStreetNameColumnName { get; set; }
        public string ShapeOldConditionColumnName { get; set; }
        public string ShapeRenovatedColumnName { get; set; }
        public string ShapeIgnoreColumnName { get; set; }
        public string ShapeStreetSurfaceTypeName { get; set; }

        /// <summary>Height of the street overlays above the terrain.</summary>
        public float ShapeDefaultHeight { get; set; }

        [XmlIgnore] public int ShapeNameColumnIndex { get; set; } = -1;
        [XmlIgnore] public int ShapeColorColumnIndex { get; set; } = -1;
        [XmlIgnore] public int ShapeSectionColumnIndex { get; set; } = -1;
        [XmlIgnore] public int ShapeConditionIndex { get; set; } = -1;
        [XmlIgnore] public int ShapeStreetKeyColumnIndex { get; set; } = -1;
        [XmlIgnore] public int ShapeStreetNameColumnIndex { get; set; } = -1;
        [XmlIgnore] public int ShapeOldConditionColumnIndex { get; set; } = -1;
        [XmlIgnore] public int ShapeRenovatedColumnIndex { get; set; } = -1;
        [XmlIgnore] public int ShapeIgnoreColumnIndex { get; set; } = -1;
        [XmlIgnore] public int ShapeStreetSurfaceTypeIndex { get; set; } = -1;

        /// <summary>The config file's path; set by Load and Save(string).</summary>
        [XmlIgnore]
        public string Filename { get; private set; }

        [XmlIgnore]
        public string WorkingDirectory
        {
            get { return Filename == null ? null : Path.GetDirectoryName(Filename); }
        }

        public string GetShapePath()
        {
            return Path.Combine(Path.Combine(WorkingDirectory, ShapeFolder), ShapeFile);
        }

        /// <summary>A copy of the section list, safe to walk while the list changes.</summary>
        public List<StreetSection> GetSectionSnapshot()
        {
            if (_listStreetSections == null)
                return new List<StreetSection>();
            lock (_listStreetSections)
            {
                return new List<StreetSection>(_listStreetSections);
            }
        }

        public static Configuration Load(string strFilename)
        {
            Configuration config;
            using (var fs = new FileStream(strFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                config = (Configuration)new XmlSerializer(typeof(Configuration)).Deserialize(reader);
            }
            config.Filename = strFilename;
            return config;
        }

        public void Save()
        {
            if (Filename == null)
                throw new InvalidOperationException("The configuration has no file yet.");
            Save(Filename);
        }

        public void Save(string strFilename)
        {
            using (var fs = new FileStream(strFilename, FileMode.Create))
            {
                new XmlSerializer(typeof(Configuration)).Serialize(fs, this);
            }
            Filename = strFilename;
        }
    }
}
