// Stand-in for XNA Framework 3.1's SaveStateMode (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum SaveStateMode
    {
        None,
        SaveState
    }
}
