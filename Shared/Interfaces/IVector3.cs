namespace Shared.Interfaces
{
    /// <summary>
    /// A 3D point in single precision (model coordinates).
    /// </summary>
    public interface IVector3
    {
        float X { get; set; }
        float Y { get; set; }
        float Z { get; set; }

        /// <summary>The point as a math vector.</summary>
        SlimMath.Vector3 XNAVector { get; }
    }
}
