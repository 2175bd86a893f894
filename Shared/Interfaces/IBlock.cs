using System.Collections.Generic;
using Shared.CCF3;

namespace Shared.Interfaces
{
    /// <summary>
    /// A block of the model grid: its index, box, the model parts (urls) that have data in it, the
    /// blocks it overlaps and its distance to the camera.
    /// </summary>
    public interface IBlock
    {
        BlockIdx BlockIdx { get; set; }
        IModelBox Box { get; set; }
        List<ModelUrl> Urls { get; set; }
        List<BlockIdx> Overlaps { get; set; }
        float CameraDistance { get; set; }

        bool IsImmediatlyLoadable(ModelUrl url);
        void SetIsImmediatlyLoadable(ModelUrl url, bool bIsImmediatlyLoadable);
    }
}
