using System;
using CityViewer.XML.Types;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// An image that the recorder puts on the video, and where. Shown by its file name.
    /// </summary>
    [Serializable]
    public class RecorderLogo
    {
        public RecorderLogo()
        {
        }

        public RecorderLogo(string path)
        {
            Path = path;
        }

        public string Path { get; set; }

        public ElementPosition Position { get; set; } = ElementPosition.rBOTTOM_RIGHT;

        public override string ToString()
        {
            return System.IO.Path.GetFileName(Path ?? string.Empty);
        }
    }
}
