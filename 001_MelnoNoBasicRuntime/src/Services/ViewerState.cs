namespace MelnoNo.BasicRuntime.Services
{
    /// <summary>
    /// Whether a camera service is moving the camera right now.
    /// </summary>
    public enum ViewerState
    {
        Deactive,
        Active
    }
}
