/*
 * Holds the cache size thresholds, the cache paths and a flag that records whether the model was
 * closed correctly, as one lazily loaded instance backed by an XML file in the global settings
 * folder. The first GetInstance call reads the file through CacheSettingsSerializer. A missing
 * file gives defaults, and a file that reads as null or throws is deleted and replaced by
 * defaults. Save writes the current values back with the same serializer.
 */
using System;
using System.IO;
using log4net;
using CityViewer.XML.Settings;
using CityViewer.XML.Tools;
using Shared.Assembly;

namespace MelnoNo.BasicRuntime.XML
{
    [GenerateCodeToKeepMethodsAndClassesFromOptimization]
    [Serializable]
    public class CacheSettings
    {
        #region signleton / instance

        private static readonly string SettingsFilename = RuntimeConstants.GlobalSettingsPath + "CacheSettings.xml";
        private static CacheSettings s_Instance;

        public static CacheSettings GetInstance()
        {
            // Later calls return the cached instance without reading the file again, so changes on
            // disk are not picked up.
            if (s_Instance == null)
            {
                try
                {
                    if (File.Exists(SettingsFilename))
                    {
                        LogManager.GetLogger(typeof(CacheSettings)).Info("Loading CacheSettings " + SettingsFilename);

                        using (var fs = new FileStream(SettingsFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            var xml = new CacheSettingsSerializer();
                            s_Instance = (CacheSettings)xml.Deserialize(fs);
                        }

                        // The reader returns null when the document has no root element, so such a
                        // file counts as unreadable.
                        if (s_Instance == null)
                        {
                            LogManager.GetLogger(typeof(ViewerSettings)).Info("Loading CacheSettings failed: Creating new CacheSettings");

                            try
                            {
                                File.Delete(SettingsFilename);
                            }
                            catch
                            {
                            }
                            s_Instance = new CacheSettings();
                        }
                    }
                    else
                    {
                        LogManager.GetLogger(typeof(CacheSettings)).Info("Creating new CacheSettings");
                        s_Instance = new CacheSettings();
                    }
                }
                catch (Exception e)
                {
                    // Any read failure ends up here, such as a malformed number or an unexpected
                    // root element; the file is removed so that the next Save writes a fresh one.
                    LogManager.GetLogger(typeof(CacheSettings)).Info("Error while loading CacheSettings. Deleting " + Path.GetFileName(SettingsFilename) + " and Creating new CacheSettings", e);

                    try
                    {
                        if (File.Exists(SettingsFilename))
                        {
                            File.Delete(SettingsFilename);
                        }
                    }
                    catch
                    {
                    }

                    s_Instance = new CacheSettings();
                }
            }
            return s_Instance;
        }

        /// <summary>
        /// The constructor is protected, yet the XML reader creates instances through it by
        /// reflection, so any value missing from a file keeps these defaults.
        /// </summary>
        protected CacheSettings()
        {
            DefaultCachePath = RuntimeConstants.DefaultCachePath;
            CurrentCachePath = RuntimeConstants.DefaultCachePath;
            UseDefaultCachePath = true;
            ModelClosedCorrectly = true;

            CacheThresholdLow = 131072000L;  //125 MiB
            CacheThresholdHigh = 1572864000L; //1500 MiB
        }

        #endregion

        public long CacheThresholdLow { get; set; }
        public long CacheThresholdHigh { get; set; }
        public string CurrentCachePath { get; set; }
        public string DefaultCachePath { get; set; }
        public bool UseDefaultCachePath { get; set; }
        public bool ModelClosedCorrectly { get; set; }

        public void Save()
        {
            try
            {
                // FileMode.Create truncates an existing file, so the saved file holds only the
                // current values.
                using (Stream stream = new FileStream(SettingsFilename, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var se = new CacheSettingsSerializer();
                    se.Serialize(stream, this);
                }

                Paths.SetFullFilePermissions(SettingsFilename);
            }
            catch (Exception e)
            {
                // Failures are logged as warnings and not rethrown, so callers cannot tell whether
                // the save succeeded.
                LogManager.GetLogger(GetType()).Warn("Saving CacheSettings failed " + SettingsFilename, e);
            }
        }
    }
}
