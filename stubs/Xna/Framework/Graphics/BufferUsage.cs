// Stand-in for XNA Framework 3.1's BufferUsage (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    [System.Flags]
    public enum BufferUsage
    {
        None = 0,
        WriteOnly = 8,
        Points = 64
    }
}
