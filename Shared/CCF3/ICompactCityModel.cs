using Shared.Classes;

namespace Shared.CCF3
{
    /// <summary>
    /// The header of a streamed city model (the model.ccm file), as the runtime reads it from
    /// either format version: its name, identity, block range (the streamer sets it for
    /// an empty range) and start view.
    /// </summary>
    public interface ICompactCityModel
    {
        string Version { get; }
        string UUID { get; }
        string CityModelName { get; }
        string CityModelDescription { get; }

        int BlocksMinX { get; set; }
        int BlocksMaxX { get; set; }
        int BlocksMinZ { get; set; }
        int BlocksMaxZ { get; set; }

        bool HasStartLocation();
        Location GetStartPosition();
        SlimMath.Vector3 GetStartDirection();

        bool HasCCMHeaps();
        System.Collections.Generic.IEnumerable<ICCMHash> GetCCMHeaps();
    }
}
