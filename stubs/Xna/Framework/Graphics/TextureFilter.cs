// Stand-in for XNA Framework 3.1's TextureFilter (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum TextureFilter
    {
        None,
        Point,
        Linear,
        Anisotropic,
        PyramidalQuad,
        GaussianQuad
    }
}
