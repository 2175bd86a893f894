// Stand-in for XNA Framework 3.1's QueryUsages (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    [System.Flags]
    public enum QueryUsages
    {
        None = 0,
        Filter = 131072,
        PostPixelShaderBlending = 524288
    }
}
