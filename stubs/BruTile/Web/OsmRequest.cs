// Stand-in for BruTile.Web.OsmRequest (not served): the tile address of a known service.
using System;
using System.Globalization;
using BruTile.Predefined;

namespace BruTile.Web
{
    public class OsmRequest
    {
        private readonly string _template;

        public OsmRequest(KnownTileSource source)
        {
            Source = source;
            switch (source)
            {
                case KnownTileSource.OpenStreetMapD: _template = "https://a.tile.openstreetmap.de/{0}/{1}/{2}.png"; break;
                case KnownTileSource.Gis24: _template = "https://tileserver.gis24.eu/osm_tiles/{0}/{1}/{2}.png"; break;
                case KnownTileSource.Cycle: _template = "http://a.tile.opencyclemap.org/cycle/{0}/{1}/{2}.png"; break;
                case KnownTileSource.CycleOutdoor: _template = "http://a.tile2.opencyclemap.org/transport/{0}/{1}/{2}.png"; break;
                case KnownTileSource.Toner: _template = "http://a.tile.stamen.com/toner/{0}/{1}/{2}.png"; break;
                case KnownTileSource.TonerLite: _template = "http://a.tile.stamen.com/toner-lite/{0}/{1}/{2}.jpg"; break;
                case KnownTileSource.MapQuestRoads: _template = "http://otile1.mqcdn.com/tiles/1.0.0/osm/{0}/{1}/{2}.png"; break;
                default: _template = "https://a.tile.openstreetmap.org/{0}/{1}/{2}.png"; break;
            }
        }

        public KnownTileSource Source { get; private set; }

        public Uri GetUri(int level, int col, int row)
        {
            return new Uri(string.Format(CultureInfo.InvariantCulture, _template, level, col, row));
        }
    }
}
