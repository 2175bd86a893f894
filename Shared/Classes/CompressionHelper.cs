using System;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;
using SharpCompress.Writers;
using SharpCompress.Writers.Zip;

namespace Shared.Classes
{
    /// <summary>
    /// Packs files into zip archives and unpacks archives (zip, 7z, ...) into folders, handing on
    /// to SharpCompress. An archive that needs a password is opened only with that password; an
    /// archive is written without one (no key is given for writing).
    /// </summary>
    public static class CompressionHelper
    {
        /// <summary>Writes the files (stored under their names) into a zip archive.</summary>
        public static void Compress(bool bCompress, string[] files, Stream output, string password, bool bLeaveOpen)
        {
            using (IWriter writer = OpenWriter(bCompress, output, password, bLeaveOpen))
            {
                foreach (string file in files)
                    writer.Write(Path.GetFileName(file), file);
            }
        }

        /// <summary>Writes the directory's files (with their relative paths) into a zip archive.</summary>
        public static void CompressDirectory(bool bCompress, string directory, Stream output, string password, bool bLeaveOpen)
        {
            using (IWriter writer = OpenWriter(bCompress, output, password, bLeaveOpen))
            {
                string root = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (string file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string name = Path.GetFullPath(file).Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
                    writer.Write(name, file);
                }
            }
        }

        /// <summary>Unpacks the archive into the folder; returns the path of its first file, relative to the folder.</summary>
        public static string Extract(Stream input, string targetDirectory, string password, bool bLeaveOpen, string tempPath)
        {
            Directory.CreateDirectory(targetDirectory);
            string first = null;
            using (IArchive archive = ArchiveFactory.Open(input, new ReaderOptions { Password = password, LeaveStreamOpen = bLeaveOpen }))
            {
                foreach (IArchiveEntry entry in archive.Entries.Where(e => !e.IsDirectory))
                {
                    entry.WriteToDirectory(targetDirectory, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                    if (first == null)
                        first = entry.Key.Replace('/', Path.DirectorySeparatorChar);
                }
            }
            return first;
        }

        public static string Extract(string archiveFile, string targetDirectory, string password = null)
        {
            using (Stream s = new FileStream(archiveFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                return Extract(s, targetDirectory, password, false, null);
        }

        public static string Extract(byte[] archive, string targetDirectory)
        {
            using (Stream s = new MemoryStream(archive, false))
                return Extract(s, targetDirectory, null, false, null);
        }

        private static IWriter OpenWriter(bool bCompress, Stream output, string password, bool bLeaveOpen)
        {
            if (!string.IsNullOrEmpty(password))
                throw new NotSupportedException("Encrypted archives are not written.");
            ZipWriterOptions options = new ZipWriterOptions(bCompress ? CompressionType.Deflate : CompressionType.None) { LeaveStreamOpen = bLeaveOpen };
            return WriterFactory.Open(output, ArchiveType.Zip, options);
        }
    }
}
