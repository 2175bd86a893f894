using Shared.CCF3;

namespace Shared.Interfaces
{
    /// <summary>
    /// What streaming asks of the camera: what it sees and how far away things are, to order
    /// downloads.
    /// </summary>
    public interface ICamera
    {
        bool IsBlockVisible(IBlock block);
        bool IsBlockVisible(IModelBox box);
        bool IsSegmentVisible(IBlock block, LocalSegmentIdx idx);
        bool IsTileVisible(IBlock block, LocalTileIdx idx);
        float GetDistanceToCam(IBlock block);
        float GetDistanceToCam(BlockIdx idx);
        float GetDistanceToCam(IModelBox box);
        float GetDistanceToCam_streaming(IBlock block, LocalTileIdx idx);
        float GetDistanceToCam_streaming(IBlock block, LocalSegmentIdx idx);
    }
}
