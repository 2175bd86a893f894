using Shared.Classes;

namespace Shared.CCF3
{
    /// <summary>
    /// The header of a streamed city model (the model.ccm file), as the runtime reads it from
    /// either format version: its name, identity, block range and start view.
    /// </summary>
    public interface ICompactCityModel
    {
        string Version { get; }
        string UUID { get; }
        string CityModelName { get; }
        string CityModelDescription { get; }

        int BlocksMinX { get; }
        int BlocksMaxX { get; }
        int BlocksMinZ { get; }
        int BlocksMaxZ { get; }

        bool HasStartLocation();
        Location GetStartPosition();
        SlimMath.Vector3 GetStartDirection();

        bool HasCCMHeaps();
        System.Collections.Generic.IEnumerable<ICCMHash> GetCCMHeaps();
    }
}
