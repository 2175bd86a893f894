// Stand-in for BruTile.Web.OsmTileSource (not served): fetches tiles of an OsmRequest over HTTP (through
// the given proxy) and keeps them in the file cache; a tile that fails is not asked for again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using BruTile.Cache;

namespace BruTile.Web
{
    public class OsmTileSource : ITileSource
    {
        private readonly OsmRequest _request;
        private readonly FileCache _cache;
        private readonly string _userAgent;
        private readonly IWebProxy _proxy;
        private readonly ICredentials _credentials;
        private readonly HashSet<string> _failed = new HashSet<string>();

        public OsmTileSource(OsmRequest request, FileCache cache, string userAgent, IWebProxy proxy, ICredentials credentials)
        {
            _request = request ?? throw new ArgumentNullException(nameof(request));
            _cache = cache;
            _userAgent = userAgent ?? "CityViewer";
            _proxy = proxy;
            _credentials = credentials;
        }

        /// <summary>Milliseconds a tile request may take.</summary>
        private const int Timeout = 5000;

        public byte[] GetTile(int level, int col, int row)
        {
            var cached = _cache != null ? _cache.Find(level, col, row) : null;
            if (cached != null) return cached;
            var uri = _request.GetUri(level, col, row);
            lock (_failed)
            {
                if (_failed.Contains(uri.AbsoluteUri)) return null;
            }
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.UserAgent = _userAgent;
                request.Timeout = Timeout;
                if (_proxy != null) request.Proxy = _proxy;
                if (_credentials != null) request.Credentials = _credentials;
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    var bytes = ms.ToArray();
                    if (_cache != null) _cache.Add(level, col, row, bytes);
                    return bytes;
                }
            }
            catch (Exception)
            {
                lock (_failed) _failed.Add(uri.AbsoluteUri);
                return null;
            }
        }
    }
}
