// Replacement update server (the product's update service can't be had): answers a
// CompactUpdateRequest from a folder of offered versions, laid out as
// <folder>/<product>/<version>/<build>/<installer>, and serves the installers for download.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Stubs.Servers
{
    public class UpdateServer : SmallHttpServer
    {
        public const string Namespace = "http://www.renrodor.de/SOFTWARE_UPDATE_SERVICE";
        private readonly string _strFolder;

        public UpdateServer(int port, string strFolder) : base(port)
        {
            _strFolder = Path.GetFullPath(strFolder);
        }

        protected override SmallHttpResponse Handle(SmallHttpRequest request)
        {
            string strPath = Uri.UnescapeDataString(request.Url.AbsolutePath);
            if (request.Method == "GET" && strPath.StartsWith("/download/"))
                return Download(strPath.Substring("/download/".Length));
            if (request.Method != "POST")
                return SmallHttpResponse.Text(200, "update server");

            var doc = new XmlDocument();
            try
            {
                doc.Load(new MemoryStream(request.Body));
            }
            catch (XmlException ex)
            {
                return SmallHttpResponse.Text(400, "not XML: " + ex.Message);
            }
            string strProduct = Field(doc, "ProductId");
            Version version;
            int iBuild;
            if (doc.DocumentElement.LocalName != "CompactUpdateRequest" || string.IsNullOrEmpty(strProduct)
                || !Version.TryParse(Field(doc, "ProductVersion") ?? "", out version) || !int.TryParse(Field(doc, "ProductBuild"), out iBuild))
                return SmallHttpResponse.Text(400, "not a CompactUpdateRequest with product, version and build");

            // The newest offer of the product, by version and then build, if it is newer than the request's.
            string strProductFolder = Path.Combine(_strFolder, strProduct);
            var offer = (Directory.Exists(strProductFolder) ? Directory.GetDirectories(strProductFolder) : new string[0])
                .SelectMany(v => Directory.GetDirectories(v).Select(b => new { Dir = b, Version = ParseVersion(Path.GetFileName(v)), Build = ParseInt(Path.GetFileName(b)) }))
                .Where(o => o.Version != null && o.Build >= 0 && Directory.GetFiles(o.Dir).Length > 0)
                .OrderByDescending(o => o.Version).ThenByDescending(o => o.Build)
                .FirstOrDefault();
            if (offer == null || offer.Version < version || (offer.Version == version && offer.Build <= iBuild))
                return new SmallHttpResponse { Status = 204 };

            string strFile = Directory.GetFiles(offer.Dir).OrderBy(f => f).First();
            string strLink = string.Format("http://127.0.0.1:{0}/download/{1}/{2}/{3}/{4}", Port, Uri.EscapeDataString(strProduct),
                Path.GetFileName(Path.GetDirectoryName(offer.Dir)), offer.Build, Uri.EscapeDataString(Path.GetFileName(strFile)));
            var sb = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(sb))
            {
                w.WriteStartElement("CompactUpdateResponse", Namespace);
                w.WriteElementString("ProductVersion", Namespace, Path.GetFileName(Path.GetDirectoryName(offer.Dir)));
                w.WriteElementString("ProductBuild", Namespace, offer.Build.ToString());
                w.WriteElementString("ReleaseDate", Namespace, XmlConvert.ToString(File.GetLastWriteTime(strFile), XmlDateTimeSerializationMode.RoundtripKind));
                w.WriteElementString("DownloadLink", Namespace, strLink);
                w.WriteEndElement();
            }
            return new SmallHttpResponse { ContentType = "text/xml", Body = Encoding.UTF8.GetBytes(sb.ToString().Replace("encoding=\"utf-16\"", "encoding=\"utf-8\"")) };
        }

        private SmallHttpResponse Download(string strRelative)
        {
            string strFile = Path.GetFullPath(Path.Combine(_strFolder, strRelative));
            if (!strFile.StartsWith(_strFolder + Path.DirectorySeparatorChar) || !File.Exists(strFile))
                return SmallHttpResponse.Text(404, "not found: " + strRelative);
            return new SmallHttpResponse { ContentType = "application/octet-stream", Body = File.ReadAllBytes(strFile) };
        }

        private static string Field(XmlDocument doc, string strName)
        {
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node.LocalName == strName)
                    return node.InnerText;
            }
            return null;
        }

        private static Version ParseVersion(string s)
        {
            Version v;
            return Version.TryParse(s, out v) ? v : null;
        }

        private static int ParseInt(string s)
        {
            int i;
            return int.TryParse(s, out i) ? i : -1;
        }
    }
}
