namespace WebViewer
{
    /// <summary>
    /// The logType values of IWebViewerAccess.Log; any other value logs at debug level.
    /// </summary>
    public enum LOG
    {
        TYPE_DEBUG = 0,
        TYPE_INFO = 1,
        TYPE_WARN = 2,
        TYPE_ERROR = 3,
        TYPE_FATAL = 4
    }
}
