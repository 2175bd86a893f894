// Stand-in for SevenZipSharp's ArchiveFileInfo: what the project reads of an archive entry.
namespace SevenZip
{
    public struct ArchiveFileInfo
    {
        public int Index { get; set; }
        public string FileName { get; set; }
        public ulong Size { get; set; }
        public bool IsDirectory { get; set; }
        public bool Encrypted { get; set; }
    }
}
