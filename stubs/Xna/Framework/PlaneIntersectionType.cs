// Stand-in for XNA Framework 3.1's PlaneIntersectionType (see README).
namespace Microsoft.Xna.Framework
{
    public enum PlaneIntersectionType
    {
        Front,
        Back,
        Intersecting
    }
}
