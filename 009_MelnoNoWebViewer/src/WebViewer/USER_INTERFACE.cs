namespace WebViewer
{
    /// <summary>
    /// Ids of the dialogs, tools and toolbars that a page opens with Open/IsOpen and switches
    /// with ShowToolbar/IsToolbarShown: 1000xxx dialogs and tools, 3000xxx toolbars (2000xxx are
    /// the COMMAND ids). The control's own menu items open the dialogs by these numbers.
    /// </summary>
    public static class USER_INTERFACE
    {
        public const int UI_DIALOG_FILEOPEN = 1000010;
        public const int UI_DIALOG_FEEDBACK = 1000020;
        public const int UI_DIALOG_CACHECONFIG = 1000030;
        public const int UI_DIALOG_SETTINGS_DISPLAY = 1000040;
        public const int UI_DIALOG_PROXYDETAILS = 1000050;
        public const int UI_DIALOG_SETTINGS_KEYS = 1000060;
        public const int UI_DIALOG_SCREENSHOT = 1000080;
        public const int UI_DIALOG_ABOUT = 1000090;
        public const int UI_DIALOG_MODELINFO = 1000100;
        public const int UI_DIALOG_SETTINGS_COLLISION = 1000110;
        public const int UI_DIALOG_CHANGELOG = 1000120;
        public const int UI_DIALOG_KEYCODES = 1000130;
        public const int UI_MAINMENU = 1000140;
        public const int UI_TOOL_MEASURING = 1000210;
        public const int UI_TOOL_LAYERSELECTION = 1000220;

        public const int UI_TOOLBAR_MENU = 3000010;
        public const int UI_TOOLBAR_STATUS = 3000020;
        public const int UI_TOOLBAR_DISPLAY = 3000030;
        public const int UI_TOOLBAR_CAMERA = 3000040;
        public const int UI_TOOLBAR_LOCATION = 3000050;
        public const int UI_TOOLBAR_TOOLS = 3000060;
        public const int UI_TOOLBAR_MODEL = 3000070;
        public const int UI_TOOLBAR_LASTLOCATIONS = 3000080;
        public const int UI_TOOLBAR_ADDRESS = 3000090;

        /// <summary>Every constant of this class as "NAME = value" lines, for the log.</summary>
        public static string GetConstants()
        {
            return string.Join(System.Environment.NewLine, System.Linq.Enumerable.Select(
                typeof(USER_INTERFACE).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static),
                fi => fi.Name + " = " + fi.GetRawConstantValue()));
        }
    }
}
