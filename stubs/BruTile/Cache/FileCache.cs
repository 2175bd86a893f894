// Stand-in for BruTile.Cache.FileCache (not served): tiles stored as files <dir>/<level>/<col>/<row>.<format>.
using System;
using System.IO;

namespace BruTile.Cache
{
    public class FileCache
    {
        private readonly string _directory;
        private readonly string _format;

        public FileCache(string directory, string format)
        {
            _directory = directory;
            _format = format;
        }

        private string FileName(int level, int col, int row)
        {
            return Path.Combine(_directory, level.ToString(), col.ToString(), row + "." + _format);
        }

        public void Add(int level, int col, int row, byte[] image)
        {
            var file = FileName(level, col, row);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, image);
        }

        public byte[] Find(int level, int col, int row)
        {
            var file = FileName(level, col, row);
            try
            {
                return File.Exists(file) ? File.ReadAllBytes(file) : null;
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
