// Replacement address search server (the web geocoder that the address search and the address
// information ask, nominatim.openstreetmap.org, can't be reached here): answers the two calls the
// code makes, "search?q=...&format=xml" and "reverse?...&lat=..&lon=..", in that service's XML from
// a data file of addresses (";"-separated, a header line naming the columns: the address parts
// such as road, house_number, postcode, city, and lat and lon).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;

namespace Stubs.Servers
{
    public class AddressServer : SmallHttpServer
    {
        private const int MaxResults = 10;
        private static readonly char[] Separators = { ' ', ',', '\t' };
        private readonly string[] _astrColumns;
        private readonly List<string[]> _listAddresses = new List<string[]>();
        private readonly int _iLat;
        private readonly int _iLon;

        public AddressServer(int port, string strDataFile) : base(port)
        {
            string[] lines = File.ReadAllLines(strDataFile, Encoding.UTF8).Where(l => l.Trim().Length > 0).ToArray();
            _astrColumns = lines[0].Split(';').Select(c => c.Trim()).ToArray();
            _iLat = Array.IndexOf(_astrColumns, "lat");
            _iLon = Array.IndexOf(_astrColumns, "lon");
            if (_iLat < 0 || _iLon < 0)
                throw new InvalidDataException("the address file names no lat and lon columns");
            foreach (string line in lines.Skip(1))
                _listAddresses.Add(line.Split(';').Select(v => v.Trim()).ToArray());
        }

        protected override SmallHttpResponse Handle(SmallHttpRequest request)
        {
            var query = HttpUtility.ParseQueryString(request.Url.Query);
            string function = request.Url.AbsolutePath.Trim('/');
            // The format parameter is not read, so both calls always answer in XML, while
            // Nominatim answers in JSON when format=json is asked for.
            if (function == "search")
                return Xml(Search(query["q"] ?? ""));
            if (function == "reverse")
            {
                double dLat, dLon;
                if (!double.TryParse(query["lat"], NumberStyles.Float, CultureInfo.InvariantCulture, out dLat)
                    || !double.TryParse(query["lon"], NumberStyles.Float, CultureInfo.InvariantCulture, out dLon))
                    return SmallHttpResponse.Text(400, "lat and lon are needed");
                return Xml(Reverse(dLat, dLon));
            }
            return SmallHttpResponse.Text(404, "address server: search?q=... or reverse?lat=..&lon=..");
        }

        /// <summary>The addresses that hold every word of the query (a word matches a part, or the start of a part's word).</summary>
        private XmlDocument Search(string strQuery)
        {
            string[] words = Words(strQuery);
            var doc = new XmlDocument();
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("searchresults"));
            root.SetAttribute("querystring", strQuery);
            if (words.Length == 0)
                return doc;
            foreach (string[] address in _listAddresses)
            {
                string[] parts = Words(string.Join(" ", Parts(address)));
                if (!words.All(w => parts.Any(p => p.StartsWith(w, StringComparison.Ordinal))))
                    continue;
                // Each place carries only display_name, lat and lon, while Nominatim's XML places
                // also carry place_id, osm_type, osm_id, boundingbox, class, type and importance.
                XmlElement place = doc.CreateElement("place");
                place.SetAttribute("display_name", DisplayName(address));
                place.SetAttribute("lat", address[_iLat]);
                place.SetAttribute("lon", address[_iLon]);
                root.AppendChild(place);
                // Results come in file order and stop at ten whatever limit is asked for, while
                // Nominatim ranks them by importance and honours limit.
                if (root.ChildNodes.Count == MaxResults)
                    break;
            }
            return doc;
        }

        /// <summary>The address nearest to the point, with its parts.</summary>
        private XmlDocument Reverse(double dLat, double dLon)
        {
            var doc = new XmlDocument();
            XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("reversegeocode"));
            double dCos = Math.Cos(dLat * Math.PI / 180);
            // The nearest address is taken however far away it lies and whatever zoom is asked
            // for, so the error below comes only from an empty address file; Nominatim looks only
            // near the point at the asked detail and otherwise answers with this error.
            string[] nearest = _listAddresses.OrderBy(a =>
            {
                double dy = Coordinate(a[_iLat]) - dLat, dx = (Coordinate(a[_iLon]) - dLon) * dCos;
                return dx * dx + dy * dy;
            }).FirstOrDefault();
            if (nearest == null)
            {
                root.AppendChild(doc.CreateElement("error")).InnerText = "Unable to geocode";
                return doc;
            }
            XmlElement result = (XmlElement)root.AppendChild(doc.CreateElement("result"));
            result.SetAttribute("lat", nearest[_iLat]);
            result.SetAttribute("lon", nearest[_iLon]);
            result.InnerText = DisplayName(nearest);
            XmlElement parts = (XmlElement)root.AppendChild(doc.CreateElement("addressparts"));
            for (int i = 0; i < _astrColumns.Length && i < nearest.Length; i++)
            {
                if (i != _iLat && i != _iLon && nearest[i].Length > 0)
                    parts.AppendChild(doc.CreateElement(_astrColumns[i])).InnerText = nearest[i];
            }
            return doc;
        }

        private IEnumerable<string> Parts(string[] address)
        {
            return address.Where((v, i) => i != _iLat && i != _iLon && v.Length > 0);
        }

        /// <summary>The parts in the file's order: "Hauptstraße 5, 34117 Kassel, Deutschland" for road;house_number;postcode;city;country.</summary>
        private string DisplayName(string[] address)
        {
            var groups = new List<string>();
            string pending = null;
            for (int i = 0; i < address.Length && i < _astrColumns.Length; i++)
            {
                if (i == _iLat || i == _iLon || address[i].Length == 0)
                    continue;
                // a house number follows its road, a city its postcode
                if (_astrColumns[i] == "road" || _astrColumns[i] == "postcode")
                {
                    if (pending != null)
                        groups.Add(pending);
                    pending = address[i];
                    continue;
                }
                groups.Add(pending != null ? pending + " " + address[i] : address[i]);
                pending = null;
            }
            if (pending != null)
                groups.Add(pending);
            return string.Join(", ", groups);
        }

        private static string[] Words(string str)
        {
            return str.ToLowerInvariant().Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        }

        private static double Coordinate(string str)
        {
            return double.Parse(str, CultureInfo.InvariantCulture);
        }

        private static SmallHttpResponse Xml(XmlDocument doc)
        {
            return new SmallHttpResponse { ContentType = "text/xml; charset=UTF-8", Body = Encoding.UTF8.GetBytes(doc.OuterXml) };
        }
    }
}
