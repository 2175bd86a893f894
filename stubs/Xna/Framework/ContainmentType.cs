// Stand-in for XNA Framework 3.1's ContainmentType (see README).
namespace Microsoft.Xna.Framework
{
    public enum ContainmentType
    {
        Disjoint,
        Contains,
        Intersects
    }
}
