// Stand-in for SharpMap.Layers.WmsLayer (not served): reads a WMS GetCapabilities document (1.1.x or 1.3.0,
// kept for the given cache time) and draws the GetMap image of its chosen layers for the view. See ../Map.cs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using SharpMap.Web.Wms.Client;

namespace SharpMap.Layers
{
    public class WmsLayer : Layer
    {
        private const string XLink = "http://www.w3.org/1999/xlink";
        private static readonly Dictionary<string, Tuple<DateTime, string>> CapabilitiesCache = new Dictionary<string, Tuple<DateTime, string>>();
        private string _getMapUrl;
        private string _imageFormat;

        public WmsLayer(string layerName, string url, TimeSpan cachetime, IWebProxy proxy, ICredentials credentials) : base(layerName)
        {
            Proxy = proxy;
            Credentials = credentials;
            LayerList = new Collection<string>();
            OutputFormats = new Collection<string>();
            ContinueOnError = true;
            TimeOut = 10000;
            BgColor = Color.White;
            Transparent = true;
            SRID = 4326;
            Parse(GetCapabilities(url, cachetime));
        }

        public IWebProxy Proxy { get; set; }
        public ICredentials Credentials { get; set; }
        public string Version { get; private set; }
        public WmsServiceDescription ServiceDescription { get; private set; }
        public WmsServerLayer RootLayer { get; private set; }
        public Collection<string> OutputFormats { get; private set; }
        public Collection<string> LayerList { get; private set; }
        public Color BgColor { get; set; }
        public bool Transparent { get; set; }
        public bool ContinueOnError { get; set; }

        /// <summary>Milliseconds a request may take.</summary>
        public int TimeOut { get; set; }

        public void SetImageFormat(string mimeType)
        {
            if (!OutputFormats.Contains(mimeType)) throw new ArgumentException("The service does not offer " + mimeType);
            _imageFormat = mimeType;
        }

        public void AddLayer(string name)
        {
            if (Find(RootLayer, name) == null) throw new ArgumentException("Layer not found: " + name);
            LayerList.Add(name);
        }

        public void RemoveAllLayers()
        {
            LayerList.Clear();
        }

        private static WmsServerLayer Find(WmsServerLayer layer, string name)
        {
            if (layer == null) return null;
            if (layer.Name == name) return layer;
            return layer.ChildLayers.Select(c => Find(c, name)).FirstOrDefault(l => l != null);
        }

        private string GetCapabilities(string url, TimeSpan cachetime)
        {
            string request = url;
            if (url.IndexOf("REQUEST=", StringComparison.OrdinalIgnoreCase) < 0)
                request = url + (url.Contains("?") ? (url.EndsWith("?") || url.EndsWith("&") ? "" : "&") : "?") + "SERVICE=WMS&REQUEST=GetCapabilities";
            lock (CapabilitiesCache)
            {
                Tuple<DateTime, string> cached;
                if (CapabilitiesCache.TryGetValue(request, out cached) && cached.Item1 > DateTime.Now) return cached.Item2;
            }
            string xml = Encoding.UTF8.GetString(Download(request));
            lock (CapabilitiesCache) CapabilitiesCache[request] = Tuple.Create(DateTime.Now + cachetime, xml);
            return xml;
        }

        private byte[] Download(string url)
        {
            var request = WebRequest.Create(url);
            request.Timeout = TimeOut;
            if (Proxy != null) request.Proxy = Proxy;
            if (Credentials != null) request.Credentials = Credentials;
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        #region Capabilities

        private static IEnumerable<XmlElement> Children(XmlNode node, string name)
        {
            return node == null ? Enumerable.Empty<XmlElement>() : node.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == name);
        }

        private static XmlElement Child(XmlNode node, params string[] path)
        {
            foreach (var name in path)
            {
                node = Children(node, name).FirstOrDefault();
                if (node == null) return null;
            }
            return (XmlElement)node;
        }

        private static string Text(XmlNode node, string name)
        {
            var e = Child(node, name);
            return e != null ? e.InnerText.Trim() : string.Empty;
        }

        private static string Href(XmlElement e)
        {
            return e == null ? string.Empty : e.GetAttribute("href", XLink);
        }

        private void Parse(string xml)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            var root = doc.DocumentElement;
            if (root == null || !root.LocalName.EndsWith("Capabilities", StringComparison.Ordinal))
                throw new InvalidDataException("Not a WMS capabilities document.");
            Version = root.GetAttribute("version");
            var service = Child(root, "Service");
            ServiceDescription = new WmsServiceDescription
            {
                Title = Text(service, "Title"),
                Abstract = Text(service, "Abstract"),
                AccessConstraints = Text(service, "AccessConstraints"),
                Fees = Text(service, "Fees"),
                OnlineResource = Href(Child(service, "OnlineResource"))
            };
            var capability = Child(root, "Capability");
            var getMap = Child(capability, "Request", "GetMap");
            foreach (var format in Children(getMap, "Format")) OutputFormats.Add(format.InnerText.Trim());
            _getMapUrl = Href(Child(getMap, "DCPType", "HTTP", "Get", "OnlineResource"));
            if (string.IsNullOrEmpty(_getMapUrl)) _getMapUrl = ServiceDescription.OnlineResource;
            _imageFormat = OutputFormats.FirstOrDefault(f => f == "image/png") ?? OutputFormats.FirstOrDefault();
            var layer = Child(capability, "Layer");
            if (layer == null) throw new InvalidDataException("The service lists no layer.");
            RootLayer = ParseLayer(layer, new string[0]);
        }

        private static WmsServerLayer ParseLayer(XmlElement e, string[] inheritedCrs)
        {
            var crs = Children(e, "CRS").Concat(Children(e, "SRS"))
                .SelectMany(c => c.InnerText.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            var all = inheritedCrs.Concat(crs).Distinct().ToArray();
            return new WmsServerLayer
            {
                Name = Text(e, "Name"),
                Title = Text(e, "Title"),
                Abstract = Text(e, "Abstract"),
                Queryable = e.GetAttribute("queryable") == "1",
                CRS = all,
                Style = Children(e, "Style").Select(s => new WmsLayerStyle
                {
                    Name = Text(s, "Name"),
                    Title = Text(s, "Title"),
                    Abstract = Text(s, "Abstract"),
                    LegendUrl = new WmsStyleLegend
                    {
                        Format = Text(Child(s, "LegendURL"), "Format"),
                        OnlineResource = new WmsOnlineResource { Type = "simple", OnlineResource = Href(Child(s, "LegendURL", "OnlineResource")) }
                    }
                }).ToArray(),
                ChildLayers = Children(e, "Layer").Select(c => ParseLayer(c, all)).ToArray()
            };
        }

        #endregion

        /// <summary>The GetMap request for the view of the map.</summary>
        public string GetRequestUrl(Map map)
        {
            var box = map.Envelope;
            var ci = CultureInfo.InvariantCulture;
            bool v13 = Version != null && Version.StartsWith("1.3", StringComparison.Ordinal);
            // WMS 1.3.0 takes EPSG:4326 in latitude, longitude order.
            string bbox = v13 && SRID == 4326
                ? string.Format(ci, "{0},{1},{2},{3}", box.MinY, box.MinX, box.MaxY, box.MaxX)
                : string.Format(ci, "{0},{1},{2},{3}", box.MinX, box.MinY, box.MaxX, box.MaxY);
            var sb = new StringBuilder(_getMapUrl);
            if (!_getMapUrl.Contains("?")) sb.Append('?');
            else if (!_getMapUrl.EndsWith("?") && !_getMapUrl.EndsWith("&")) sb.Append('&');
            sb.Append("SERVICE=WMS&VERSION=").Append(Version).Append("&REQUEST=GetMap");
            sb.Append("&LAYERS=").Append(Uri.EscapeDataString(string.Join(",", LayerList)));
            // STYLES always asks for the default style of each layer, as n − 1 bare commas (two
            // layers give ","); SharpMap's WmsLayer can instead send named styles added through
            // AddStyle, which this stub lacks.
            sb.Append("&STYLES=").Append(new string(',', Math.Max(0, LayerList.Count - 1)));
            sb.Append("&FORMAT=").Append(Uri.EscapeDataString(_imageFormat ?? "image/png"));
            sb.Append(v13 ? "&CRS=" : "&SRS=").Append("EPSG:").Append(SRID.ToString(ci));
            sb.Append("&BBOX=").Append(bbox);
            sb.Append("&WIDTH=").Append(map.Size.Width.ToString(ci)).Append("&HEIGHT=").Append(map.Size.Height.ToString(ci));
            sb.Append("&TRANSPARENT=").Append(Transparent ? "TRUE" : "FALSE");
            if (!BgColor.IsEmpty) sb.Append("&BGCOLOR=0x").Append((BgColor.ToArgb() & 0xFFFFFF).ToString("X6", ci));
            return sb.ToString();
        }

        public override void Render(Graphics g, Map map)
        {
            if (LayerList.Count == 0) return;
            try
            {
                var bytes = Download(GetRequestUrl(map));
                using (var ms = new MemoryStream(bytes))
                using (var img = Image.FromStream(ms))
                {
                    g.DrawImage(img, new Rectangle(0, 0, map.Size.Width, map.Size.Height));
                }
            }
            catch (Exception)
            {
                if (!ContinueOnError) throw;
            }
        }
    }
}
