namespace WebViewer
{
    /// <summary>
    /// Ids of the windows in the 3D view that ShowToolbar/IsToolbarShown switch like toolbars.
    /// </summary>
    public static class COMMAND
    {
        public const int WINDOW_SHOWCOMPASS = 2000010;
        public const int WINDOW_SHOWLEGEND = 2000020;
    }
}
