// Stand-in for DotSpatial.Projections.KnownCoordinateSystems (not served): the two systems the callers
// name, as ProjNET 2.0 systems (see ProjectionInfo.cs).
namespace DotSpatial.Projections
{
    public static class KnownCoordinateSystems
    {
        public static class Geographic
        {
            public static class World
            {
                public static readonly ProjectionInfo WGS1984 = ProjectionInfo.FromEpsgCode(4326);
            }
        }

        public static class Projected
        {
            public static class World
            {
                public static readonly ProjectionInfo WebMercator = ProjectionInfo.FromEpsgCode(3857);
            }
        }
    }
}
