// Stand-in for BruTile (not served): OpenStreetMap-style tile sources ({z}/{x}/{y} in Web Mercator, 256 px
// tiles) fetched over HTTP with a proxy and kept in a file cache. Called members only.
namespace BruTile
{
    /// <summary>A source of 256 px Web Mercator tiles (level z, column x, row y counted from the top).</summary>
    public interface ITileSource
    {
        /// <summary>The tile image bytes, or null when the tile can't be had.</summary>
        byte[] GetTile(int level, int col, int row);
    }
}
