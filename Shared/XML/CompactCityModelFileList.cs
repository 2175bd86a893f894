using System.Collections.Generic;
using System.Xml.Serialization;

namespace Shared.XML
{
    /// <summary>
    /// The files of a format 2 model by kind: buffers (.zcb), geometry (.zcg), overlays (.zco)
    /// and textures (.zct).
    /// </summary>
    public class CompactCityModelFileList
    {
        [XmlArrayItem("File")]
        public List<CompactCityModelFile> CompactBufferFiles { get; set; }

        [XmlArrayItem("File")]
        public List<CompactCityModelFile> CompactGeometryFiles { get; set; }

        [XmlArrayItem("File")]
        public List<CompactCityModelFile> CompactOverlayFiles { get; set; }

        [XmlArrayItem("File")]
        public List<CompactCityModelFile> CompactTexturesFiles { get; set; }
    }
}
