// Stand-in for SevenZipSharp's FileInfoEventArgs: the entry whose extraction starts.
using System;

namespace SevenZip
{
    public class FileInfoEventArgs : EventArgs
    {
        public FileInfoEventArgs(ArchiveFileInfo fileInfo) { FileInfo = fileInfo; }

        public ArchiveFileInfo FileInfo { get; private set; }

        public bool Cancel { get; set; }
    }
}
