// Stand-in for XNA Framework 3.1's CompilerOptions (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    [System.Flags]
    public enum CompilerOptions
    {
        None = 0,
        Debug = 1
    }
}
