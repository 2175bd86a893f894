using System;
using Shared.Assembly;

namespace Shared.FeedbackClient.XML
{
    /// <summary>
    /// The settings for the feedback client.
    /// </summary>
	[Serializable()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.vendor.example/COMPACT_FEEDBACK_SETTINGS", IsNullable=false)]
    public class FeedbackSettings
    {
        #region member variables

        /// <summary>
        /// Shared by all instances; the path is built once on first use.
        /// </summary>
        private static string   _SettingsFilename;      /// Filename of the settings file encapsulated by this instance
        private static FeedbackSettings s_Instance;     /// Singleton instance of the settings file

        private string          m_strName;              /// User's name
        private string          m_strMail;              /// User's email address
        private int             m_iType;                /// Dialog type

        #endregion

        #region singleton construction / destruction

        //************************************************************************
        /// <summary>
        /// Get the singleton instance of this serialization object. This will
        /// either load from the file if the file exists or create a default
        /// instance.
        /// </summary>
        /// <returns>Singleton instance of the FeedbackSettings object</returns>
        //************************************************************************
        public static FeedbackSettings GetInstance()
        {
            // Not thread-safe; the first call fixes the instance for the whole process.
            if (s_Instance == null)
            {
                // Load the Settings from the disk using serialization
                try
                {
                    using (System.IO.FileStream fileStream = new System.IO.FileStream(SettingsFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                    {
                        FeedbackSettingsSerializer serializer = new FeedbackSettingsSerializer();
                        s_Instance = (FeedbackSettings)serializer.Deserialize(fileStream);
                    }
                }
                catch (Exception)
                {
                    // create a default instance
                    s_Instance = new FeedbackSettings();
                }
            }
            return s_Instance;
        }

        #endregion

        #region properties

        //************************************************************************
        /// <summary>
        /// 'SettingsFilename' property
        /// </summary>
        //************************************************************************
        private static string SettingsFilename
        {
            get
            {
                if (_SettingsFilename == null)
                {
                    // Plain concatenation, so UserSettingsPath has to end with a directory
                    // separator.
                    _SettingsFilename = Paths.UserSettingsPath + "FeedbackSettings.xml";
                }
                return _SettingsFilename;
            }
        }

        //************************************************************************
        /// <summary>
        /// 'Name' property
        /// </summary>
        //************************************************************************
        public string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                m_strName = value;
            }
        }

        //************************************************************************
        /// <summary>
        /// 'EMail' property
        /// </summary>
        //************************************************************************
        public string Mail
        {
            get
            {
                return m_strMail;
            }
            set
            {
                m_strMail = value;
            }
        }

        //************************************************************************
        /// <summary>
        /// 'Type' property
        /// </summary>
        //************************************************************************
        public int Type
        {
            get
            {
                return m_iType;
            }
            set
            {
                m_iType = value;
            }
        }

        #endregion

        #region construction / destruction

        //************************************************************************
        /// <summary>
        /// Construction. Protected to enforce the GetInstance function and 
        /// singleton pattern used with this class.
        /// </summary>
        //************************************************************************
        protected FeedbackSettings()
        {}

        #endregion

        #region public API

        //************************************************************************
        /// <summary>
        /// Persist the settings. This serializes the settings object to the disk.
        /// </summary>
        //************************************************************************
        public void Save()
        {
            try
            {
                // Create truncates an existing file, so a failing Serialize can leave a partly
                // written settings file.
                using (System.IO.FileStream fileStream = new System.IO.FileStream(SettingsFilename, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
                {
                    FeedbackSettingsSerializer serializer = new FeedbackSettingsSerializer();
                    serializer.Serialize(fileStream, this);
                }
            }
            catch (Exception)
            {
                // Save errors are swallowed; they only break into an attached debugger.
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
            }
        }

        #endregion
    }
}
