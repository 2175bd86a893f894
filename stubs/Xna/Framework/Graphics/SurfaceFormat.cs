// Stand-in for XNA Framework 3.1's SurfaceFormat (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// XNA's SurfaceFormat has more members, such as Rgba1010102, than this stub.
    /// </summary>
    public enum SurfaceFormat
    {
        Unknown = -1,
        Color = 1,
        Bgr32 = 2,
        Bgr565 = 3,
        Bgr24 = 20,
        Bgra5551 = 4,
        Bgra4444 = 5,
        Alpha8 = 15,
        Dxt1 = 28 + 100,
        Dxt3 = 30 + 100,
        Dxt5 = 32 + 100,
        Single = 25,
        Vector2 = 26,
        Vector4 = 27,
        HalfSingle = 28,
        HalfVector2 = 29,
        HalfVector4 = 30
    }
}
