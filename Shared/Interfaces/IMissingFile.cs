using Shared.CCF3;

namespace Shared.Interfaces
{
    /// <summary>
    /// A model file that is not on disk yet and has to be streamed: its name, size, content hash
    /// and the model part it belongs to.
    /// </summary>
    public interface IMissingFile
    {
        string name { get; }
        long size { get; }
        string cchash { get; }
        ModelUrl Url { get; }
    }
}
