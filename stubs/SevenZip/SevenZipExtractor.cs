// Stand-in for SevenZipSharp's SevenZipExtractor (which wraps the native 7z.dll): reads 7z archives
// by handing on to SharpCompress, with the members that the project calls. An encrypted archive
// opens only with its password; without one, extraction fails as with the original.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Readers;

namespace SevenZip
{
    public class SevenZipExtractor : IDisposable
    {
        private readonly SevenZipArchive _archive;
        private readonly SevenZipArchiveEntry[] _entries;

        public event EventHandler<FileInfoEventArgs> FileExtractionStarted;

        public SevenZipExtractor(Stream archiveStream) : this(archiveStream, null) { }

        public SevenZipExtractor(Stream archiveStream, string password) : this(archiveStream, password, true) { }

        public SevenZipExtractor(string archiveFullName) : this(File.OpenRead(archiveFullName), null, false) { }

        private SevenZipExtractor(Stream archiveStream, string password, bool leaveStreamOpen)
        {
            _archive = SevenZipArchive.Open(archiveStream, new ReaderOptions { Password = password, LeaveStreamOpen = leaveStreamOpen });
            _entries = _archive.Entries.ToArray();
            ArchiveFileData = new ReadOnlyCollection<ArchiveFileInfo>(_entries.Select((e, i) => new ArchiveFileInfo
            {
                Index = i,
                FileName = e.Key,
                Size = (ulong)e.Size,
                IsDirectory = e.IsDirectory,
                Encrypted = e.IsEncrypted
            }).ToList());
        }

        public int FilesCount { get { return _entries.Length; } }

        public ReadOnlyCollection<ArchiveFileInfo> ArchiveFileData { get; private set; }

        /// <summary>Writes the entry with the given index into the stream (a folder writes nothing).</summary>
        public void ExtractFile(int index, Stream stream)
        {
            var info = ArchiveFileData[index];
            FileExtractionStarted?.Invoke(this, new FileInfoEventArgs(info));
            if (!info.IsDirectory)
                _entries[index].WriteTo(stream);
        }

        /// <summary>Writes every entry below the directory, keeping the archive's folders.</summary>
        public void ExtractArchive(string directory)
        {
            for (int i = 0; i < _entries.Length; i++)
            {
                var info = ArchiveFileData[i];
                string target = Path.Combine(directory, info.FileName.Replace('\\', '/'));
                if (info.IsDirectory)
                {
                    Directory.CreateDirectory(target);
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (var output = new FileStream(target, FileMode.Create, FileAccess.Write))
                    ExtractFile(i, output);
            }
        }

        public void Dispose()
        {
            _archive.Dispose();
        }
    }
}
