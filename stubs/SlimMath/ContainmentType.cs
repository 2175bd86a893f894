// Stand-in for SlimMath's ContainmentType (see README).
namespace SlimMath
{
    public enum ContainmentType
    {
        Disjoint,
        Contains,
        Intersects
    }
}
