using System.Collections.Generic;
using System.Xml.Serialization;

namespace Shared.XML
{
    /// <summary>
    /// The geometry description of a block in format 2 (X_Z.ccg), an XML document with root
    /// "CompactCityGeometry": the block's segments (TileList.CCGTile, a grid of BlockSize x
    /// BlockSize) and whether its index buffer holds 32-bit indices. The block's buffers
    /// (X_Z.ccb) are the vertex bytes followed by the index bytes.
    /// </summary>
    [XmlRoot("CompactCityGeometry")]
    public class CompactCityGeometry
    {
        public TileListType TileList { get; set; }

        public bool use32BitIndices { get; set; }

        public class TileListType
        {
            [XmlAttribute]
            public int BlockSize { get; set; }

            [XmlElement("CCGTile")]
            public List<CCGTile> CCGTile { get; set; }
        }
    }
}
