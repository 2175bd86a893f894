// Replacement model streaming server (the product's model servers can't be had): serves a model
// folder, laid out as on disk (NAME.ccf, model/model.ccm, model/X_Y.ccg ...), over HTTP as the
// runtime's streaming path fetches it: the model file and every ".z.." file that is asked for where
// only its ".c.." file lies are sent packed in a 7z archive (the client unpacks what it downloads
// with 7z), other files as they are; a Range header is answered with that part of the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;

namespace Stubs.Servers
{
    public class ModelServer : SmallHttpServer
    {
        private readonly string _strFolder;
        // packed files by path, so that every range of a file is cut from the same bytes
        private readonly Dictionary<string, Tuple<DateTime, byte[]>> _dicPacked = new Dictionary<string, Tuple<DateTime, byte[]>>();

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

        /// <summary>The bytes sent for path: the file itself, or packed as the client expects it; null when there is none.</summary>
        private byte[] Content(string path)
        {
            string name = Path.GetFileName(path);
            string ext = Path.GetExtension(path).ToLowerInvariant();
            if (File.Exists(path))
            {
                if (ext == ".ccf" && !IsArchive(path))
                    return Packed(path);
                return File.ReadAllBytes(path);
            }
            // X.zcm, X.zcg, X.zcb ... that the folder holds only unpacked as X.ccm, X.ccg, X.ccb ...
            if (ext.StartsWith(".z") && ext.Length > 2)
            {
                string unpacked = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(name) + ".c" + ext.Substring(2));
                if (File.Exists(unpacked))
                    return Packed(unpacked);
            }
            return null;
        }

        private static bool IsArchive(string path)
        {
            var head = new byte[4];
            using (FileStream fs = File.OpenRead(path))
                fs.Read(head, 0, head.Length);
            return (head[0] == 'P' && head[1] == 'K') || (head[0] == 0x37 && head[1] == 'z');
        }

        private byte[] Packed(string path)
        {
            DateTime written = File.GetLastWriteTimeUtc(path);
            lock (_dicPacked)
            {
                Tuple<DateTime, byte[]> packed;
                if (!_dicPacked.TryGetValue(path, out packed) || packed.Item1 != written)
                    _dicPacked[path] = packed = Tuple.Create(written, SevenZip(Path.GetFileName(path), File.ReadAllBytes(path)));
                return packed.Item2;
            }
        }

        /// <summary>
        /// A 7z archive holding the one file stored (the "copy" method): the signature header, the
        /// file's bytes, and the header that describes them (7z's format description, 7zFormat.txt).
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
