using System.Xml.Serialization;

namespace Shared.XML
{
    /// <summary>
    /// A draw part of a format 2 segment: where its triangles lie in the block's buffers and,
    /// when Textured, where its texture lies in the segment's texture file.
    /// </summary>
    public class CCGGeometryPart
    {
        [XmlAttribute]
        public bool Textured { get; set; }

        [XmlAttribute]
        public long TextureOffset { get; set; }

        [XmlAttribute]
        public long TextureSize { get; set; }

        [XmlAttribute]
        public int StartIndex { get; set; }

        [XmlAttribute]
        public int FaceCount { get; set; }

        [XmlAttribute]
        public int MinIndex { get; set; }

        [XmlAttribute]
        public int NumVertices { get; set; }
    }
}
