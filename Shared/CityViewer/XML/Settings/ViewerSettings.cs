using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using CityViewer.XML.Tools;
using CityViewer.XML.Types;
using log4net;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;

namespace CityViewer.XML.Settings
{
    /// <summary>
    /// The viewer's settings (view, rendering, environment, input, recent files). Two layers:
    /// the user's default settings, kept in ViewerSettings.xml in the user's settings folder, and
    /// the settings of an opened project, which take the place of the defaults while the project is
    /// open (<see cref="GetInstance"/>). Colours are texts as the runtime's colour converter reads
    /// them; null means the runtime's own colour.
    /// </summary>
    [Serializable]
    [XmlRoot("ViewerSettings")]
    public class ViewerSettings
    {
        private const int MaxMruEntries = 10;
        private const int MaxStartLocations = 20;

        private static readonly object Lock = new object();
        private static ViewerSettings _defaultInstance;
        private static ViewerSettings _projectInstance;
        private static string _projectInstanceXml;
        private static XmlSerializer _serializer;

        private static XmlSerializer Serializer
        {
            get { return _serializer ?? (_serializer = new XmlSerializer(typeof(ViewerSettings))); }
        }

        /// <summary>The file of the default settings.</summary>
        public static string SettingsFilename
        {
            get { return RuntimeConstants.UserSettingsPath + "ViewerSettings.xml"; }
        }

        #region Instances

        /// <summary>
        /// The settings in force: those of the opened project, else the defaults (see
        /// <see cref="GetDefaultInstance"/>).
        /// </summary>
        public static ViewerSettings GetInstance(bool bReload = false, FuncIn<ViewerSettings> changeDefaults = null)
        {
            lock (Lock)
            {
                if (_projectInstance != null && !bReload)
                    return _projectInstance;
                return GetDefaultInstance(bReload, changeDefaults);
            }
        }

        /// <summary>
        /// The user's default settings, read from their file on first use (or with bReload). When
        /// there is no file yet, changeDefaults may change the built-in defaults; stored values
        /// always take precedence.
        /// </summary>
        public static ViewerSettings GetDefaultInstance(bool bReload = false, FuncIn<ViewerSettings> changeDefaults = null)
        {
            lock (Lock)
            {
                if (_defaultInstance == null || bReload)
                {
                    ViewerSettings settings = null;
                    try
                    {
                        if (File.Exists(SettingsFilename))
                        {
                            using (Stream s = new FileStream(SettingsFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
                                settings = (ViewerSettings)Serializer.Deserialize(s);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger(typeof(ViewerSettings)).Error("Reading the viewer settings failed", ex);
                        settings = null;
                    }
                    if (settings == null)
                    {
                        settings = new ViewerSettings();
                        if (changeDefaults != null)
                            changeDefaults(settings);
                    }
                    _defaultInstance = settings;
                }
                return _defaultInstance;
            }
        }

        /// <summary>Puts a project's settings in force (null: the defaults again).</summary>
        public static void SetProjectSettings(ViewerSettings settings)
        {
            lock (Lock)
            {
                _projectInstance = settings;
                _projectInstanceXml = settings == null ? null : settings.ToXml();
            }
        }

        /// <summary>Whether the project's settings changed since they were put in force.</summary>
        public static bool ProjectSettingsDirty()
        {
            lock (Lock)
                return _projectInstance != null && _projectInstance.ToXml() != _projectInstanceXml;
        }

        public ViewerSettings Clone()
        {
            using (StringReader reader = new StringReader(ToXml()))
                return (ViewerSettings)Serializer.Deserialize(reader);
        }

        internal string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                Serializer.Serialize(writer, this);
            return sb.ToString();
        }

        /// <summary>Writes these settings to the default settings file; with bThrow an error is passed on, else logged.</summary>
        public void Save(bool bThrow = true)
        {
            try
            {
                string dir = Path.GetDirectoryName(SettingsFilename);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                using (Stream s = new FileStream(SettingsFilename, FileMode.Create, FileAccess.Write, FileShare.None))
                    Serializer.Serialize(s, this);
            }
            catch (Exception ex)
            {
                if (bThrow)
                    throw;
                LogManager.GetLogger(typeof(ViewerSettings)).Error("Saving the viewer settings failed", ex);
            }
        }

        #endregion

        #region Recent files and start locations

        /// <summary>Recently opened models, latest first.</summary>
        public List<string> ModelMruList { get; set; } = new List<string>();

        /// <summary>Recently opened projects, latest first.</summary>
        public List<string> ProjectMruList { get; set; } = new List<string>();

        /// <summary>Last camera positions, latest first.</summary>
        public List<StartLocation> StartLocationList { get; set; } = new List<StartLocation>();

        public static void AddModelMruEntry(string strModel)
        {
            ViewerSettings settings = GetDefaultInstance();
            AddMru(settings.ModelMruList, strModel);
            settings.Save(false);
        }

        public static void AddProjectMruEntry(string strProject)
        {
            ViewerSettings settings = GetDefaultInstance();
            AddMru(settings.ProjectMruList, strProject);
            settings.Save(false);
        }

        private static void AddMru(List<string> list, string entry)
        {
            if (string.IsNullOrEmpty(entry))
                return;
            list.RemoveAll(e => string.Equals(e, entry, StringComparison.OrdinalIgnoreCase));
            list.Insert(0, entry);
            if (list.Count > MaxMruEntries)
                list.RemoveRange(MaxMruEntries, list.Count - MaxMruEntries);
        }

        /// <summary>Puts the location first in the list (an equal one moves up); the oldest drop out.</summary>
        public void AddStartLocation(StartLocation location)
        {
            if (location == null)
                return;
            StartLocationList.Remove(location);
            StartLocationList.Insert(0, location);
            if (StartLocationList.Count > MaxStartLocations)
                StartLocationList.RemoveRange(MaxStartLocations, StartLocationList.Count - MaxStartLocations);
        }

        /// <summary>"x,y,z" in invariant culture, as the start locations store coordinates.</summary>
        public static string VectorToString(decimal x, decimal y, decimal z)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", x, y, z);
        }

        #endregion

        #region General

        /// <summary>Version and build of the program that wrote the settings ("4.2_117").</summary>
        public string CurrentVersion { get; set; }

        public bool ShowTipsOnStartup { get; set; } = true;

        public bool AlwaysOnTop { get; set; }

        public bool ShowAddressInfo { get; set; } = true;

        public bool AutomaticallyJumpToLastLocation { get; set; }

        /// <summary>Where feedback and error reports go; absent: FeedbackForm.FeedbackBaseUrl.</summary>
        public string FeedbackUrl { get; set; }

        /// <summary>The geocoder (Nominatim) of the address search and address info; absent: its BaseURL.</summary>
        public string AddressSearchUrl { get; set; }

        #endregion

        #region Camera and navigation

        public CameraMode CameraMode { get; set; } = CameraMode.Exploration_Orbit_Model;

        /// <summary>Vertical field of view in radians.</summary>
        public float FieldOfView { get; set; } = (float)(Math.PI / 4);

        public float Farplane { get; set; } = 10000f;

        public bool CollisionDetection { get; set; } = true;

        public float MaxCollisionDistance { get; set; } = 500f;

        public float PedestrianHeight { get; set; } = 1.8f;

        /// <summary>Mouse look sensitivity, 0..1.</summary>
        public float SensitivityLook { get; set; } = 0.5f;

        /// <summary>Movement sensitivity, 0..1.</summary>
        public float SensitivityWalk { get; set; } = 0.5f;

        /// <summary>Whether the input timer interval is fixed by the user (else measured).</summary>
        public bool InputTimerMode { get; set; }

        /// <summary>Interval of the input timer in milliseconds.</summary>
        public int InputTimerInterval { get; set; } = 32;

        /// <summary>Duration of a camera flight in milliseconds.</summary>
        public int FlightServiceAnimationTime { get; set; } = 2000;

        public bool OrientateNorthAfterNavigation { get; set; }

        public bool FocusBuildingOnDoubleClick { get; set; } = true;

        public bool NavigateToTerrainOnDoubleClick { get; set; } = true;

        public bool ZoomToCoordinateOnMouseWheel { get; set; } = true;

        #endregion

        #region Rendering

        public int AntialiasingLevel { get; set; }

        public float TextureScaleFactor { get; set; } = 1f;

        public int AlphaThreshold { get; set; } = 128;

        public FillMode FillModeXna { get; set; } = FillMode.Solid;

        public CullMode CullModeXna { get; set; } = CullMode.None;

        public string Effect { get; set; }

        public bool ShowMaterials { get; set; } = true;

        public bool ShowTextures { get; set; } = true;

        public bool RenderHouses { get; set; } = true;

        public bool RenderTerrain { get; set; } = true;

        /// <summary>Index of the terrain texture variant.</summary>
        public int RenderTerrainTextures { get; set; }

        /// <summary>Which geometry variants are shown.</summary>
        public bool[] GeometryVariants { get; set; } = new bool[0];

        public string UntexturedSurfaceColor { get; set; }

        public string BackgroundColor { get; set; }

        public bool CameraLightEnabled { get; set; }

        #endregion

        #region Environment

        public string Environment { get; set; }

        public bool FogEnabled { get; set; }

        public string AmbientIntensity { get; set; }

        public float CloudCover { get; set; }

        public bool SunEnabled { get; set; } = true;

        public byte SunShininess { get; set; } = 32;

        public bool SyncSunToSystemTime { get; set; }

        public DateTime TimeOfDay { get; set; } = new DateTime(DateTime.Now.Year, 6, 21, 12, 0, 0);

        #endregion

        #region Heads-up display

        public bool ShowCompass { get; set; } = true;

        public float CompassScaleFactor { get; set; } = 1f;

        public ElementScaleMode CompassScaleMode { get; set; } = ElementScaleMode.None;

        public CompassSourcePriority CompassPriority { get; set; } = CompassSourcePriority.ModelCustomDefault;

        public bool ShowLegend { get; set; } = true;

        public float LegendScaleFactor { get; set; } = 1f;

        public ElementScaleMode LegendScaleMode { get; set; } = ElementScaleMode.None;

        #endregion

        #region Screenshots

        public int ScreenshotExportFormatIndex { get; set; }

        public int ScreenshotQuality { get; set; } = 90;

        public bool ScreenshotMaxMultisamping { get; set; }

        #endregion
    }
}
