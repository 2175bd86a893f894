namespace Shared.CCF3
{
    /// <summary>
    /// Fixed names of the folders and files of a model in format 3, relative to the model folder.
    /// </summary>
    public static class CCF3Helper
    {
        /// <summary>Folder of the point cloud (metadata and .cpc squares).</summary>
        public const string PointCloudPath = "pointcloud";

        /// <summary>Folder of the panorama pictures and their metadata.</summary>
        public const string PanoramaPath = "panorama";

        /// <summary>
        /// File in the panorama folder whose first line names another folder to load the
        /// pictures from.
        /// </summary>
        public const string PanoramaPathRedirectFile = "PanoramaAlternatePath.txt";
    }
}
