using Shared.CCF3;

namespace MelnoNo.BasicRuntime.Streaming
{
    /// <summary>
    /// Provides path information for model files
    /// </summary>
    internal interface IPathProvider
    {
        /// <summary>
        /// Provides path by taking the current model revision into account
        /// </summary>
        /// <param name="url">url to an asset</param>
        string CurrentModelPath( ModelUrl url );
    }
}
