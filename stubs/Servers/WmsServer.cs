// Replacement WMS server (the web map services that the Map tool asks can't be reached here): a WMS
// 1.1.1 on 127.0.0.1 whose layers are the shapefiles of a folder. GetCapabilities lists them,
// GetMap draws the asked layers for the box with the SharpMap stand-in (reprojected from the
// shapefile's .prj, EPSG:4326 when it has none, to the asked EPSG:4326, EPSG:3857 or UTM system),
// GetLegendGraphic draws a layer's colour and name (all layers' for the root layer's style). A tile path ".../{z}/{x}/{y}.png" (as the map's tile
// sources ask, through a proxy setting pointing here) is a GetMap of all layers for that Web Mercator tile.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using DotSpatial.Projections;
using NetTopologySuite.Geometries;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using ProjNet.IO.CoordinateSystems;
using SharpMap.Data.Providers;
using SharpMap.Layers;

namespace Stubs.Servers
{
    public class WmsServer : SmallHttpServer
    {
        private static readonly Color[] LayerColors = { Color.SteelBlue, Color.IndianRed, Color.SeaGreen, Color.DarkOrange, Color.MediumPurple, Color.Goldenrod };
        private static readonly string[] Systems = { "EPSG:4326", "EPSG:3857", "EPSG:25832", "EPSG:25833", "EPSG:31467" };
        private readonly string _strFolder;

        public WmsServer(int port, string strFolder) : base(port)
        {
            _strFolder = Path.GetFullPath(strFolder);
        }

        private List<string> LayerNames
        {
            get { return Directory.GetFiles(_strFolder, "*.shp").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList(); }
        }

        protected override SmallHttpResponse Handle(SmallHttpRequest request)
        {
            var query = HttpUtility.ParseQueryString(request.Url.Query);
            Func<string, string> q = key => query.AllKeys.Where(k => k != null && k.Equals(key, StringComparison.OrdinalIgnoreCase)).Select(k => query[k]).FirstOrDefault();
            var tile = System.Text.RegularExpressions.Regex.Match(request.Url.AbsolutePath, @"/(\d+)/(\d+)/(\d+)\.(png|jpe?g)$");
            if (tile.Success)
            {
                int z = int.Parse(tile.Groups[1].Value), x = int.Parse(tile.Groups[2].Value), y = int.Parse(tile.Groups[3].Value);
                double size = 2 * 20037508.342789244 / (1 << z), left = -20037508.342789244 + x * size, top = 20037508.342789244 - y * size;
                string box = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", left, top - size, left + size, top);
                var args = new Dictionary<string, string> { { "LAYERS", string.Join(",", LayerNames) }, { "SRS", "EPSG:3857" }, { "BBOX", box }, { "FORMAT", "image/" + tile.Groups[4].Value } };
                return GetMap(key => args.TryGetValue(key, out string v) ? v : null);
            }
            // A request without REQUEST is taken as GetCapabilities, and SERVICE and VERSION are
            // never checked, whereas a WMS 1.1.1 server requires REQUEST.
            string strRequest = q("REQUEST") ?? "GetCapabilities";
            switch (strRequest.ToLowerInvariant())
            {
                case "getcapabilities":
                    return new SmallHttpResponse { ContentType = "application/vnd.ogc.wms_xml", Body = Encoding.UTF8.GetBytes(Capabilities(request.Url)) };
                case "getmap":
                    return GetMap(q);
                case "getlegendgraphic":
                    return Legend(q("LAYER"));
                default:
                    // Errors here and below are plain text with status 400, not the
                    // ServiceExceptionReport XML that WMS 1.1.1 returns by default, and
                    // GetFeatureInfo is among the requests refused.
                    return SmallHttpResponse.Text(400, "unknown request " + strRequest);
            }
        }

        private string Capabilities(Uri url)
        {
            string strUrl = url.GetLeftPart(UriPartial.Path) + "?";
            var sb = new StringBuilder();
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (var w = XmlWriter.Create(sb, settings))
            {
                // Unlike full WMS 1.1.1 capabilities, the document gives no LatLonBoundingBox or
                // BoundingBox for any layer, so the layers' extent is not advertised.
                w.WriteStartElement("WMT_MS_Capabilities");
                w.WriteAttributeString("version", "1.1.1");
                w.WriteStartElement("Service");
                w.WriteElementString("Name", "OGC:WMS");
                w.WriteElementString("Title", "Replacement WMS of " + Path.GetFileName(_strFolder));
                w.WriteElementString("Abstract", "The shapefiles of a folder as map layers.");
                Resource(w, strUrl);
                w.WriteElementString("Fees", "none");
                w.WriteElementString("AccessConstraints", "none");
                w.WriteEndElement();
                w.WriteStartElement("Capability");
                w.WriteStartElement("Request");
                foreach (var op in new[] { "GetCapabilities", "GetMap", "GetLegendGraphic" })
                {
                    w.WriteStartElement(op);
                    foreach (var f in op == "GetCapabilities" ? new[] { "application/vnd.ogc.wms_xml" } : new[] { "image/png", "image/jpeg" })
                        w.WriteElementString("Format", f);
                    w.WriteStartElement("DCPType");
                    w.WriteStartElement("HTTP");
                    w.WriteStartElement("Get");
                    Resource(w, strUrl);
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteStartElement("Layer");
                w.WriteElementString("Title", "Layers");
                foreach (var srs in Systems) w.WriteElementString("SRS", srs);
                Style(w, strUrl, "", 20 * Math.Max(1, LayerNames.Count));
                foreach (var name in LayerNames)
                {
                    w.WriteStartElement("Layer");
                    w.WriteAttributeString("queryable", "0");
                    w.WriteElementString("Name", name);
                    w.WriteElementString("Title", name);
                    Style(w, strUrl, name, 20);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>A default style whose legend is GetLegendGraphic of the layer (all layers: "").</summary>
        private static void Style(XmlWriter w, string strUrl, string name, int height)
        {
            w.WriteStartElement("Style");
            w.WriteElementString("Name", "default");
            w.WriteElementString("Title", "default");
            w.WriteStartElement("LegendURL");
            w.WriteAttributeString("width", "120");
            w.WriteAttributeString("height", height.ToString(CultureInfo.InvariantCulture));
            w.WriteElementString("Format", "image/png");
            Resource(w, strUrl + "SERVICE=WMS&REQUEST=GetLegendGraphic&FORMAT=image/png&LAYER=" + Uri.EscapeDataString(name));
            w.WriteEndElement();
            w.WriteEndElement();
        }

        private static void Resource(XmlWriter w, string strHref)
        {
            w.WriteStartElement("OnlineResource");
            w.WriteAttributeString("xmlns", "xlink", null, "http://www.w3.org/1999/xlink");
            w.WriteAttributeString("xlink", "type", "http://www.w3.org/1999/xlink", "simple");
            w.WriteAttributeString("xlink", "href", "http://www.w3.org/1999/xlink", strHref);
            w.WriteEndElement();
        }

        private SmallHttpResponse GetMap(Func<string, string> q)
        {
            var ci = CultureInfo.InvariantCulture;
            // WIDTH and HEIGHT default to 256 and SRS to EPSG:4326, though WMS 1.1.1 makes all
            // three mandatory for GetMap, and a missing or non-numeric BBOX throws in double.Parse
            // and comes back as Serve's 500.
            int width = int.Parse(q("WIDTH") ?? "256", ci), height = int.Parse(q("HEIGHT") ?? "256", ci);
            if (width <= 0 || height <= 0 || width > 4096 || height > 4096)
                return SmallHttpResponse.Text(400, "bad WIDTH/HEIGHT");
            string srs = q("SRS") ?? q("CRS") ?? "EPSG:4326";
            int srid;
            if (!srs.StartsWith("EPSG:", StringComparison.OrdinalIgnoreCase) || !int.TryParse(srs.Substring(5), NumberStyles.Integer, ci, out srid))
                return SmallHttpResponse.Text(400, "bad SRS " + srs);
            double[] box = (q("BBOX") ?? "").Split(',').Select(s => double.Parse(s, ci)).ToArray();
            if (box.Length != 4)
                return SmallHttpResponse.Text(400, "bad BBOX");
            // WMS 1.3.0 gives EPSG:4326 boxes in latitude, longitude order.
            if (q("VERSION") == "1.3.0" && srid == 4326)
                box = new[] { box[1], box[0], box[3], box[2] };
            var target = ProjectionInfo.FromEpsgCode(srid).CoordinateSystem;

            var map = new SharpMap.Map { Size = new Size(width, height) };
            map.ZoomToBox(new Envelope(box[0], box[2], box[1], box[3]));
            var names = LayerNames;
            // STYLES is not read: each layer is drawn in the fixed colour at its index in the
            // sorted layer list (the third name gets SeaGreen), and the SRS is not checked against
            // Systems.
            foreach (string name in (q("LAYERS") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = names.IndexOf(name);
                if (i < 0)
                    return SmallHttpResponse.Text(400, "unknown layer " + name);
                string shp = Path.Combine(_strFolder, name + ".shp");
                var geometries = NetTopologySuite.IO.Esri.Shapefile.ReadAllGeometries(shp);
                var layer = new VectorLayer(name, new GeometryProvider(geometries));
                var color = LayerColors[i % LayerColors.Length];
                layer.Style.Fill = new SolidBrush(Color.FromArgb(128, color));
                layer.Style.Line = new Pen(color, 2);
                layer.Style.Outline = new Pen(color, 1);
                layer.Style.EnableOutline = true;
                var source = SourceSystem(shp);
                if (!(source.EqualParams(target)))
                    layer.CoordinateTransformation = new CoordinateTransformationFactory().CreateFromCoordinateSystems(source, target);
                map.Layers.Add(layer);
            }
            // BGCOLOR is ignored: the background is always white unless TRANSPARENT is TRUE, which
            // matches only the WMS 1.1.1 default colour.
            bool transparent = string.Equals(q("TRANSPARENT"), "TRUE", StringComparison.OrdinalIgnoreCase);
            // FORMAT is never refused: any value containing "jp" gives JPEG and any other, an
            // unsupported one included, gives PNG, where WMS 1.1.1 answers with an InvalidFormat
            // exception.
            string format = q("FORMAT") ?? "image/png";
            using (var bmp = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    if (!transparent) g.Clear(Color.White);
                    map.RenderMap(g);
                }
                return Image(bmp, format);
            }
        }

        private static CoordinateSystem SourceSystem(string shp)
        {
            string prj = Path.ChangeExtension(shp, ".prj");
            if (File.Exists(prj))
            {
                try
                {
                    return (CoordinateSystem)CoordinateSystemWktReader.Parse(File.ReadAllText(prj));
                }
                catch (Exception)
                {
                    // an unreadable .prj counts as none
                }
            }
            return GeographicCoordinateSystem.WGS84;
        }

        private SmallHttpResponse Legend(string strLayer)
        {
            var names = LayerNames;
            // no layer named: the legend of all layers (the root layer's style), one row each
            var shown = string.IsNullOrEmpty(strLayer) ? names : new List<string> { strLayer };
            if (shown.Any(n => names.IndexOf(n) < 0))
                return SmallHttpResponse.Text(400, "unknown layer " + strLayer);
            using (var bmp = new Bitmap(120, 20 * Math.Max(1, shown.Count)))
            {
                using (var g = Graphics.FromImage(bmp))
                using (var font = new Font(FontFamily.GenericSansSerif, 8f))
                {
                    g.Clear(Color.White);
                    for (int row = 0; row < shown.Count; row++)
                        using (var brush = new SolidBrush(LayerColors[names.IndexOf(shown[row]) % LayerColors.Length]))
                        {
                            g.FillRectangle(brush, 2, 20 * row + 4, 16, 12);
                            g.DrawString(shown[row], font, Brushes.Black, 22, 20 * row + 3);
                        }
                }
                return Image(bmp, "image/png");
            }
        }

        private static SmallHttpResponse Image(Bitmap bmp, string format)
        {
            using (var ms = new MemoryStream())
            {
                bool jpeg = format.IndexOf("jp", StringComparison.OrdinalIgnoreCase) >= 0;
                bmp.Save(ms, jpeg ? ImageFormat.Jpeg : ImageFormat.Png);
                return new SmallHttpResponse { ContentType = jpeg ? "image/jpeg" : "image/png", Body = ms.ToArray() };
            }
        }
    }
}
