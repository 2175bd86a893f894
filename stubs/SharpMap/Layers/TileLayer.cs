// Stand-in for SharpMap.Layers.TileLayer (not served): draws the 256 px Web Mercator tiles of a tile source
// (BruTile stand-in) that cover the view, at the level nearest to the map's resolution. See ../Map.cs.
using System;
using System.Drawing;
using System.IO;
using BruTile;
using NetTopologySuite.Geometries;

namespace SharpMap.Layers
{
    public class TileLayer : Layer
    {
        private const double HalfWorld = 20037508.342789244;
        private readonly ITileSource _source;

        public TileLayer(ITileSource tileSource, string layerName) : base(layerName)
        {
            _source = tileSource ?? throw new ArgumentNullException(nameof(tileSource));
            SRID = 3857;
        }

        /// <summary>
        /// Unlike SharpMap's TileLayer, which takes its levels and resolutions from the tile
        /// source's schema, this stub assumes a fixed 256-pixel Web Mercator grid with levels 0 to
        /// 19, and draws nothing when the view needs more than 256 tiles.
        /// </summary>
        public override void Render(Graphics g, Map map)
        {
            double resolution0 = 2 * HalfWorld / 256.0;
            int level = (int)Math.Round(Math.Log(resolution0 / map.PixelSize, 2));
            level = Math.Max(0, Math.Min(19, level));
            int n = 1 << level;
            double tileSize = 2 * HalfWorld / n;
            var view = map.Envelope;
            int col0 = Math.Max(0, (int)Math.Floor((view.MinX + HalfWorld) / tileSize));
            int col1 = Math.Min(n - 1, (int)Math.Floor((view.MaxX + HalfWorld) / tileSize));
            int row0 = Math.Max(0, (int)Math.Floor((HalfWorld - view.MaxY) / tileSize));
            int row1 = Math.Min(n - 1, (int)Math.Floor((HalfWorld - view.MinY) / tileSize));
            if ((long)(col1 - col0 + 1) * (row1 - row0 + 1) > 256) return;
            for (int row = row0; row <= row1; row++)
            {
                for (int col = col0; col <= col1; col++)
                {
                    var bytes = _source.GetTile(level, col, row);
                    if (bytes == null) continue;
                    try
                    {
                        using (var ms = new MemoryStream(bytes))
                        using (var img = Image.FromStream(ms))
                        {
                            var topLeft = map.WorldToImage(new Coordinate(col * tileSize - HalfWorld, HalfWorld - row * tileSize));
                            var bottomRight = map.WorldToImage(new Coordinate((col + 1) * tileSize - HalfWorld, HalfWorld - (row + 1) * tileSize));
                            g.DrawImage(img, RectangleF.FromLTRB(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y));
                        }
                    }
                    catch (ArgumentException)
                    {
                        // not an image
                    }
                }
            }
        }
    }
}
