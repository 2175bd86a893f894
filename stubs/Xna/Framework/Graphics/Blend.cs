// Stand-in for XNA Framework 3.1's Blend (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum Blend
    {
        Zero = 1,
        One = 2,
        SourceColor = 4,
        InverseSourceColor = 8,
        SourceAlpha = 16,
        InverseSourceAlpha = 32,
        DestinationAlpha = 64,
        InverseDestinationAlpha = 128,
        DestinationColor = 256,
        InverseDestinationColor = 512
    }
}
