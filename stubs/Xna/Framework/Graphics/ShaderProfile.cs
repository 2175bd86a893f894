// Stand-in for XNA Framework 3.1's ShaderProfile (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum ShaderProfile
    {
        Unknown = -1,
        PS_1_1 = 0,
        PS_2_0 = 4,
        PS_3_0 = 7,
        VS_1_1 = 8,
        VS_2_0 = 9,
        VS_3_0 = 12
    }
}
