namespace WebViewer
{
    /// <summary>
    /// The iFormat values of IWebViewerAccess.SaveScreenshot.
    /// </summary>
    public enum ScreenshotFormat
    {
        FORMAT_JPG = 0,
        FORMAT_PNG = 1,
        FORMAT_BMP = 2
    }
}
