// Replacement model streaming server (the product's model servers can't be had): publishes a model
// folder as laid out on disk (NAME.ccf, model/model.ccm, model/X_Y.ccg ...) in the form that the
// runtime streams: each model file packed in a 7z archive (model/X_Y.zcg for model/X_Y.ccg,
// model/model.zcm for the header, the model file under its own name), the header's entries naming
// the size of the packed file that is served, the model file naming the hash of that header.
// Other files go as they are; a Range header is answered with that part of the file.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Stubs.Servers
{
    public class ModelServer : SmallHttpServer
    {
        private readonly string _strFolder;

        public ModelServer(int port, string strFolder) : base(port)
        {
            _strFolder = Path.GetFullPath(strFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        protected override SmallHttpResponse Handle(SmallHttpRequest request)
        {
            string relative = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            string path = Path.GetFullPath(Path.Combine(_strFolder, relative));
            if (!path.StartsWith(_strFolder, StringComparison.Ordinal))
                return SmallHttpResponse.Text(403, "outside the model folder");

            byte[] data = Content(path);
            if (data == null)
                return SmallHttpResponse.Text(404, "not found: " + relative);

            var response = new SmallHttpResponse { ContentType = "application/octet-stream", Body = data };
            string range;
            if (request.Headers.TryGetValue("Range", out range))
            {
                Match m = Regex.Match(range, @"bytes=(\d*)-(\d*)");
                if (m.Success && m.Groups[1].Value.Length > 0)
                {
                    long from = long.Parse(m.Groups[1].Value);
                    long to = m.Groups[2].Value.Length > 0 ? Math.Min(long.Parse(m.Groups[2].Value), data.Length - 1) : data.Length - 1;
                    if (from >= data.Length || to < from)
                        return SmallHttpResponse.Text(416, "range not satisfiable");
                    response.Status = 206;
                    response.Body = new byte[to - from + 1];
                    Array.Copy(data, from, response.Body, 0, response.Body.Length);
                }
            }
            return response;
        }

        /// <summary>The bytes sent for path, packed and published as the client expects them; null when there is none.</summary>
        private byte[] Content(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (File.Exists(path))
                return ext == ".ccf" && !IsArchive(path) ? SevenZip(Path.GetFileName(path), PublishedCcf(path)) : File.ReadAllBytes(path);
            // X.zcm, X.zcg, X.zcb ... that the folder holds only unpacked as X.ccm, X.ccg, X.ccb ...
            string unpacked = Unpacked(path);
            if (unpacked == null)
                return null;
            return SevenZip(Path.GetFileName(unpacked), Path.GetFileName(unpacked) == "model.ccm" ? PublishedCcm(unpacked) : File.ReadAllBytes(unpacked));
        }

        private static string Unpacked(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (!ext.StartsWith(".z") || ext.Length < 3)
                return null;
            string unpacked = Path.ChangeExtension(path, ".c" + ext.Substring(2));
            return File.Exists(unpacked) ? unpacked : null;
        }

        /// <summary>The model file, naming the hash of the header that is served.</summary>
        private static byte[] PublishedCcf(string path)
        {
            string ccm = Path.Combine(Path.GetDirectoryName(path), "model", "model.ccm");
            var doc = new XmlDocument();
            doc.Load(path);
            XmlNode hash = doc.DocumentElement == null ? null : doc.DocumentElement["CCMHash"];
            if (hash == null || !File.Exists(ccm))
                return File.ReadAllBytes(path);
            using (MD5 md5 = MD5.Create())
                hash.InnerText = BitConverter.ToString(md5.ComputeHash(PublishedCcm(ccm)));
            return Bytes(doc);
        }

        /// <summary>The header, each entry whose file lies unpacked beside it naming the size of that file packed.</summary>
        private static byte[] PublishedCcm(string path)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlElement entry in doc.SelectNodes("//*[@name and @size and @cchash]"))
            {
                string unpacked = Unpacked(Path.Combine(Path.GetDirectoryName(path), entry.GetAttribute("name")));
                if (unpacked != null)
                    entry.SetAttribute("size", SevenZip(Path.GetFileName(unpacked), File.ReadAllBytes(unpacked)).Length.ToString());
            }
            return Bytes(doc);
        }

        private static byte[] Bytes(XmlDocument doc)
        {
            using (var ms = new MemoryStream())
            {
                doc.Save(ms);
                return ms.ToArray();
            }
        }

        private static bool IsArchive(string path)
        {
            var head = new byte[2];
            using (FileStream fs = File.OpenRead(path))
                fs.Read(head, 0, head.Length);
            return (head[0] == 'P' && head[1] == 'K') || (head[0] == 0x37 && head[1] == 'z');
        }

        /// <summary>
        /// A 7z archive holding the one file stored (the "copy" method): the signature header, the
        /// file's bytes, and the header that describes them (7z's format description, 7zFormat.txt).
        /// It holds no time, so a file is packed to the same bytes for each range that is asked.
        /// </summary>
        private static byte[] SevenZip(string name, byte[] content)
        {
            var header = new MemoryStream();
            header.WriteByte(0x01);                                     // Header
            header.WriteByte(0x04);                                     // MainStreamsInfo
            header.WriteByte(0x06); Number(header, 0); Number(header, 1);   // PackInfo: at 0, one stream
            header.WriteByte(0x09); Number(header, content.Length); header.WriteByte(0x00);
            header.WriteByte(0x07); header.WriteByte(0x0B); Number(header, 1); header.WriteByte(0x00);   // UnPackInfo: one folder
            Number(header, 1); header.WriteByte(0x01); header.WriteByte(0x00);   // one coder, id 00 (copy)
            header.WriteByte(0x0C); Number(header, content.Length); header.WriteByte(0x00);
            header.WriteByte(0x08); header.WriteByte(0x0A); header.WriteByte(0x01);   // SubStreamsInfo: the file's CRC
            header.Write(BitConverter.GetBytes(Crc32(content)), 0, 4); header.WriteByte(0x00);
            header.WriteByte(0x00);                                     // end of MainStreamsInfo
            header.WriteByte(0x05); Number(header, 1);                  // FilesInfo: one file
            byte[] abName = Encoding.Unicode.GetBytes(name + "\0");
            header.WriteByte(0x11); Number(header, abName.Length + 1); header.WriteByte(0x00);
            header.Write(abName, 0, abName.Length);
            header.WriteByte(0x00); header.WriteByte(0x00);             // end of FilesInfo, of Header
            byte[] abHeader = header.ToArray();

            var start = new MemoryStream();
            var w = new BinaryWriter(start);
            w.Write((long)content.Length);                              // NextHeaderOffset
            w.Write((long)abHeader.Length);                             // NextHeaderSize
            w.Write(Crc32(abHeader));                                   // NextHeaderCRC
            byte[] abStart = start.ToArray();

            var archive = new MemoryStream();
            archive.Write(new byte[] { (byte)'7', (byte)'z', 0xBC, 0xAF, 0x27, 0x1C, 0, 4 }, 0, 8);
            archive.Write(BitConverter.GetBytes(Crc32(abStart)), 0, 4);
            archive.Write(abStart, 0, abStart.Length);
            archive.Write(content, 0, content.Length);
            archive.Write(abHeader, 0, abHeader.Length);
            return archive.ToArray();
        }

        /// <summary>7z's variable length number: the first byte's leading ones count the little-endian bytes that follow.</summary>
        private static void Number(Stream s, long value)
        {
            int n = 0;
            while (n < 8 && (ulong)value >= 1UL << (7 * (n + 1)))
                n++;
            int first = n == 8 ? 0xFF : (0xFF << (8 - n)) & 0xFF | (int)((ulong)value >> (8 * n));
            s.WriteByte((byte)first);
            for (int i = 0; i < n; i++)
                s.WriteByte((byte)((ulong)value >> (8 * i)));
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
