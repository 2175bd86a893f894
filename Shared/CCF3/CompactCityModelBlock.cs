using System.Xml.Serialization;

namespace Shared.CCF3
{
    /// <summary>
    /// A block of a model header: its index (X and, on the ground plane's second axis, Y) and the
    /// height range of its geometry.
    /// </summary>
    public class CompactCityModelBlock : ICompactCityModelBlock
    {
        [XmlAttribute]
        public int IndexX { get; set; }

        [XmlAttribute]
        public int IndexY { get; set; }

        [XmlAttribute]
        public float BlockMinY { get; set; }

        [XmlAttribute]
        public float BlockMaxY { get; set; }

        public CompactCityModelBlock()
        {
            BlockMinY = float.MaxValue;
            BlockMaxY = float.MinValue;
        }
    }
}
