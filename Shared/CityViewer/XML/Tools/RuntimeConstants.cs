using System.Drawing;
using System.IO;
using Shared.Assembly;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Where the viewer keeps its settings, temporary files and cache, and how it runs (as the
    /// desktop program or as a control in a browser). The folders end with a separator.
    /// </summary>
    public static class RuntimeConstants
    {
        /// <summary>True while the viewer runs as a control hosted in a browser page.</summary>
        public static bool IsInBrowserMode { get; set; }

        public static bool IsRunningInInternetExplorer { get; set; }

        public static bool IsRunningInFirefox { get; set; }

        /// <summary>Colour of the active (selected) highlight.</summary>
        public static Color ActiveHighlightColor { get; set; } = Color.FromArgb(255, 255, 128, 0);

        public static string UserSettingsPath
        {
            get { return Paths.UserSettingsPath; }
        }

        public static string GlobalSettingsPath
        {
            get { return Paths.GlobalSettingsPath; }
        }

        public static string ProductTempPath
        {
            get { return Paths.ProductTempPath; }
        }

        /// <summary>The model cache folder below the user's settings folder.</summary>
        public static string DefaultCachePath
        {
            get { return Path.Combine(Paths.UserSettingsPath, "Cache") + Path.DirectorySeparatorChar; }
        }
    }
}
