// Stand-in for SlimMath's PlaneIntersectionType (see README).
namespace SlimMath
{
    public enum PlaneIntersectionType
    {
        Back,
        Front,
        Intersecting
    }
}
