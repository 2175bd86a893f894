// Stand-in for BruTile.Predefined.KnownTileSource (not served): the tile services the callers name.
namespace BruTile.Predefined
{
    public enum KnownTileSource
    {
        OpenStreetMap,
        OpenStreetMapD,
        Gis24,
        Cycle,
        CycleOutdoor,
        Toner,
        TonerLite,
        MapQuestRoads
    }
}
