// Stand-in for XNA Framework 3.1's CompareFunction (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum CompareFunction
    {
        Always,
        Never,
        Less,
        LessEqual,
        Equal,
        GreaterEqual,
        Greater,
        NotEqual
    }
}
