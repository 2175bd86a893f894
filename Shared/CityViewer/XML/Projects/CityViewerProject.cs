using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CityViewer.XML.Settings;
using CityViewer.XML.Tools;

namespace CityViewer.XML.Projects
{
    /// <summary>
    /// A viewer project (.cvp): the model it opens and where (ModelContext), the viewer's
    /// settings, the settings of each tool window, the window layout (DockStates) and a colour
    /// palette. Stored as XML in <see cref="Filename"/>.
    /// </summary>
    [Serializable]
    [XmlRoot("CityViewerProject")]
    public class CityViewerProject
    {
        private static XmlSerializer _serializer;

        private static XmlSerializer Serializer
        {
            get { return _serializer ?? (_serializer = new XmlSerializer(typeof(CityViewerProject))); }
        }

        /// <summary>The model and camera start of the project.</summary>
        public StartLocation ModelContext { get; set; } = new StartLocation();

        public ViewerSettings ViewerSettings { get; set; }

        public List<ToolSettings> Settings { get; set; } = new List<ToolSettings>();

        /// <summary>The dock panel's layout as XML text.</summary>
        public string DockStates { get; set; }

        [XmlIgnore]
        public List<Color> ColorPalette { get; set; } = new List<Color>();

        /// <summary>The palette as "#AARRGGBB" texts.</summary>
        [XmlArray("ColorPalette")]
        [XmlArrayItem("Color")]
        public string[] ColorPaletteEntries
        {
            get { return ColorPalette == null ? null : ColorPalette.Select(c => "#" + c.ToArgb().ToString("X8", CultureInfo.InvariantCulture)).ToArray(); }
            set
            {
                ColorPalette = value == null
                    ? new List<Color>()
                    : value.Select(s => Color.FromArgb(int.Parse(s.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture))).ToList();
            }
        }

        [XmlIgnore]
        public string Filename { get; set; }

        /// <summary>Whether this is the default project (the tool settings outside any project).</summary>
        [XmlIgnore]
        public bool IsDefault { get; set; }

        [XmlIgnore]
        public bool IsDirty { get; set; }

        /// <summary>The file name without extension; "Default" for the default project.</summary>
        [XmlIgnore]
        public string Name
        {
            get
            {
                if (IsDefault || string.IsNullOrEmpty(Filename))
                    return "Default";
                return Path.GetFileNameWithoutExtension(Filename);
            }
        }

        /// <summary>Writes the project to its file.</summary>
        public void Serialize()
        {
            if (string.IsNullOrEmpty(Filename))
                throw new InvalidOperationException("The project has no file name.");
            string dir = Path.GetDirectoryName(Filename);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            using (Stream s = new FileStream(Filename, FileMode.Create, FileAccess.Write, FileShare.None))
                Serializer.Serialize(s, this);
            IsDirty = false;
        }

        /// <summary>Reads a project file.</summary>
        public static CityViewerProject Deserialize(string strFilename)
        {
            CityViewerProject project;
            using (Stream s = new FileStream(strFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
                project = (CityViewerProject)Serializer.Deserialize(s);
            project.Filename = strFilename;
            if (project.ModelContext == null)
                project.ModelContext = new StartLocation();
            return project;
        }
    }
}
