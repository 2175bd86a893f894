/*
 * Stores per-user update preferences in an XML file under the user settings path: the client UUID,
 * last update time, the automatic-update flag, the interval and MAC addresses. GetInstance keeps
 * one shared instance and reloads it from disk whenever there is none yet or the directory holding
 * the settings file is not named after the requested product. Save writes whatever instance it is
 * called on to the current shared file path.
 */
using System;
using System.Collections.Generic;
using Yaowi.Common.Serialization;
using System.IO;
using Shared.Assembly;

namespace Shared.UpdateClient.XML
{
    [Serializable()]
    public class UpdateSettings
    {
        
        /// <summary>
        /// Shared by all instances; GetInstance may redirect it, and Save always writes to it.
        /// </summary>
        private static string _SettingsFilename = null;


        private static UpdateSettings _instance = null;

        static string SettingsFilename
        {
            get
            {
                if (_SettingsFilename == null)
                {
                    // Built by plain concatenation, so UserSettingsPath must end with a directory
                    // separator for the file to land inside that folder.
                    _SettingsFilename = Assembly.Paths.UserSettingsPath + "UpdateSettings.xml";
                }

                return _SettingsFilename;
            }
            set
            {
                _SettingsFilename = value;
            }
        }

        /// <summary>
        /// Gibt die Singletoninstanz zurück
        /// </summary>
        public static UpdateSettings GetInstance(string strProduct)
        {
            // Reuses the cached instance only when the settings file's parent folder name equals
            // strProduct. For example, with a path ending in Product/UpdateSettings.xml,
            // GetInstance("Product") returns the cached object, while any other product name
            // reloads from disk.
            if ((_instance == null) || ((Path.GetFileName(Path.GetDirectoryName(SettingsFilename))) != strProduct))
            {
                try
                {
                    if ((Path.GetFileName(Path.GetDirectoryName(SettingsFilename))) != strProduct)
                    {
                        // Rebuilds the path from the current UserSettingsPath folder and the
                        // existing file name. If that folder still differs from strProduct, every
                        // later call reloads the file again.
                        SettingsFilename = Path.Combine(Path.GetDirectoryName(Assembly.Paths.UserSettingsPath + "UpdateSettings.xml"), Path.GetFileName(_SettingsFilename));
                    }
                    using (XmlDeserializer serializer = new XmlDeserializer())
                    {
                        _instance = (UpdateSettings)serializer.Deserialize(SettingsFilename);
                    }
                }
                catch (Exception)
                {
                    // A missing or unreadable file yields new defaults whose Uuid comes from the
                    // fingerprint. That instance is not saved here.
                    _instance = new UpdateSettings(Fingerprint.ValueWithoutMacVideoDisk());
                }
            }

            return _instance;
        }

        public string Uuid { get; set; }
        public DateTime LastUpdate { get; set; }
        public bool AutomaticUpdate { get; set; }
        public int UpdateInterval { get; set; }

        public List<string> MacAddresses { get; set; }
        
        /// <summary>
        /// Defaults: a random GUID, automatic updates on, an interval of 1 and an empty MAC address
        /// list.
        /// </summary>
        public UpdateSettings()
        {
            this.Uuid = System.Guid.NewGuid().ToString();
            this.AutomaticUpdate = true;
            this.UpdateInterval = 1;
            this.MacAddresses = new List<string>();
        }

        public UpdateSettings(string Uuid)
            : this()
        {
            this.Uuid = Uuid;
        }

        /// <summary>
        /// Creates the folder if needed, writes the XML and then sets the file's permissions. Any
        /// failure is swallowed; it only breaks into an attached debugger.
        /// </summary>
        public void Save()
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(SettingsFilename)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilename));
                }

                using (XmlSerializer serializer = new XmlSerializer())
                {
                    serializer.Serialize(this, SettingsFilename);
                }
                Assembly.Paths.SetFullFilePermissions(SettingsFilename);
            }
            catch (Exception)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
            }
        }
    }
}
