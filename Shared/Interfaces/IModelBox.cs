using SlimMath;

namespace Shared.Interfaces
{
    /// <summary>
    /// An axis-aligned box in model coordinates.
    /// </summary>
    public interface IModelBox
    {
        /// <summary>Minimum corner.</summary>
        Vector3 LowerLeft { get; set; }

        /// <summary>Maximum corner.</summary>
        Vector3 UpperRight { get; set; }
    }
}
