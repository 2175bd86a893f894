/*
 * Named integer ids for the viewer's configuration values, grouped into ranges by area: general
 * 1000s, model 2000s, display 10000s, head-up display 20000s, environment 30000s, navigation
 * 40000s, collision 50000s, tools 60000s and 70000s, and interaction 80000s. GetConstants uses
 * reflection to list each public static field with its literal value for logging. New constants
 * therefore show up in that listing without further changes.
 */
namespace WebViewer
{
    /// <summary>
    /// The iConfigId values of the IWebViewerAccess setters and getters (Set/GetInteger, Float,
    /// Bool, String, Color). The typed getter that reads a value back must match its setter.
    /// </summary>
    public static class CONFIG_SETTING
    {
        // general (integer / bool)
        public const int CS_THROW_ERROR_ON_UNKNOWN_CONSTANT = 1001;
        /// <summary>
        /// General settings sit in steps of ten above the error flag's 1001.
        /// </summary>
        public const int CS_CAMERA_MODE = 1010;
        public const int CS_CULL_MODE = 1020;
        public const int CS_FILL_MODE = 1030;
        // model (read only)
        public const int CS_MODEL_LOADED = 2010;
        /// <summary>
        /// These model values are grouped under the read-only heading, so they are meant to be read
        /// and not set.
        /// </summary>
        public const int CS_MODEL_SRID = 2020;
        public const int CS_MODEL_NAME = 2030;
        public const int CS_MODEL_DESCRIPTION = 2040;
        public const int CS_MODEL_BOUNDS = 2050;
        // display
        public const int CS_FIELD_OF_VIEW = 10010;
        public const int CS_FARPLANE = 10020;
        public const int CS_MULTISAMPLE_TYPE = 10030;
        public const int CS_UNTEXTURED_SURFACE_COLOR = 10040;
        public const int CS_SUN_ENABLED = 10050;
        // head-up display
        public const int CS_COMPASS_SCALE_MODE = 20010;
        public const int CS_COMPASS_SCALE_FACTOR = 20020;
        public const int CS_COMPASS_PRIORITY = 20030;
        public const int CS_LEGEND_SCALE_MODE = 20050;
        public const int CS_LEGEND_SCALE_FACTOR = 20060;
        /// <summary>
        /// The show flags follow the scale and priority values in the same head-up range, with a
        /// gap at 20040.
        /// </summary>
        public const int CS_SHOW_COMPASS = 20070;
        public const int CS_SHOW_LEGEND = 20080;
        // environment
        public const int CS_ENVIRONMENT = 30010;
        public const int CS_FOG_ENABLED = 30020;
        public const int CS_CLOUD_COVER = 30030;
        public const int CS_AMBIENT_INTENSITY = 30040;
        public const int CS_DIRECTIONAL_LIGHT_ENABLED = 30050;
        public const int CS_SYNC_SUN_TO_SYSTEM_TIME = 30060;
        public const int CS_TIME_OF_DAY = 30070;
        // navigation
        public const int CS_SENSITIVITY_LOOK = 40010;
        public const int CS_SENSITIVITY_WALK = 40020;
        public const int CS_FOCUS_BUILDING_ON_DOUBLECLICK = 40030;
        public const int CS_NAVIGATE_TO_TERRAIN_ON_DOUBLECLICK = 40040;
        public const int CS_FLIGHT_ANIMATION_TIME = 40050;
        public const int CS_ORIENTATE_NORTH_AFTER_NAVIGATION = 40060;
        public const int CS_PEDESTRIAN_HEIGHT = 40070;
        public const int CS_ZOOM_TO_COORDINATE_ON_MOUSEWHEEL = 40080;
        // collision and selection
        public const int CS_COLLISION_DETECTION = 50010;
        public const int CS_MAX_COLLISION_DISTANCE = 50020;
        public const int CS_HIGHLIGHT_OBJECTS = 50030;
        // tools
        public const int CS_SHADOW_ACTIVE = 60010;
        public const int CS_SHADOW_DATETIME = 60020;
        public const int CS_SHADOW_RANGE = 60030;
        public const int CS_SHADOW_SMOOTHING_TYPE = 60040;
        public const int CS_SHADOW_OPACITY = 60050;
        public const int CS_SHADOW_RENDER_ALWAYS = 60060;
        /// <summary>
        /// The stereo values are placed under the tools heading but use their own 70000 range.
        /// </summary>
        public const int CS_STEREO_ENABLED = 70010;
        public const int CS_STEREO_EYE_DISTANCE = 70020;
        public const int CS_STEREO_FOCAL_DISTANCE = 70030;
        // interaction
        public const int CS_FOCUS_ON_MOUSE_HOVER = 80010;
        /// <summary>
        /// This value sits one above the hover setting rather than ten, so not every id in a range
        /// is spaced by ten.
        /// </summary>
        public const int CS_SHOW_PROPERTY_FORM = 80011;

        /// <summary>Every constant of this class as "NAME = value" lines, for the log.</summary>
        public static string GetConstants()
        {
            // Const fields are static literals, so Public and Static together pick up every
            // constant in the class, and GetRawConstantValue reads the literal without an
            // instance. Each line reads, for example, "CS_CAMERA_MODE = 1010". The lines come in
            // the order reflection returns the fields.
            return string.Join(System.Environment.NewLine, System.Linq.Enumerable.Select(
                typeof(CONFIG_SETTING).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static),
                fi => fi.Name + " = " + fi.GetRawConstantValue()));
        }
    }
}
