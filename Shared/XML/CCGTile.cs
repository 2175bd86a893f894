using System.Collections.Generic;
using System.Xml.Serialization;

namespace Shared.XML
{
    /// <summary>
    /// A segment of a format 2 block geometry: its index in the block (IndexX, IndexZ), vertex
    /// count, box, draw parts, the segments its objects reach into and the object ids with the
    /// index where their triangles start.
    /// </summary>
    public class CCGTile
    {
        [XmlAttribute]
        public int IndexX { get; set; }

        [XmlAttribute]
        public int IndexZ { get; set; }

        [XmlAttribute]
        public int VerticeCount { get; set; }

        /// <summary>
        /// The box of the segment's geometry (center in model coordinates).
        /// </summary>
        public CCF3.CompactCityModel.BoundingBoxType GeometryBox { get; set; }

        public GeometryPartListType GeometryPartList { get; set; }

        public OverlappingGeometryBoxesType OverlappingGeometryBoxes { get; set; }

        [XmlArrayItem("IDBinding")]
        public List<IDBinding> IDBindings { get; set; }

        public class GeometryPartListType
        {
            [XmlElement("CCGGeometryPart")]
            public List<CCGGeometryPart> CCGGeometryPart { get; set; }

            public int Count
            {
                get { return CCGGeometryPart == null ? 0 : CCGGeometryPart.Count; }
            }
        }

        /// <summary>
        /// Segments of this block (TileReference) and of other blocks (BlockReference) that the
        /// segment's objects reach into.
        /// </summary>
        public class OverlappingGeometryBoxesType
        {
            [XmlElement("TileReference")]
            public List<TileReferenceType> TileReference { get; set; }

            [XmlElement("BlockReference")]
            public List<BlockReferenceType> BlockReference { get; set; }
        }

        public class TileReferenceType
        {
            [XmlAttribute]
            public int IndexX { get; set; }

            [XmlAttribute]
            public int IndexZ { get; set; }
        }

        public class BlockReferenceType
        {
            [XmlAttribute]
            public int BlockIndexX { get; set; }

            [XmlAttribute]
            public int BlockIndexZ { get; set; }

            public TileReferenceType TileReference { get; set; }
        }
    }
}
