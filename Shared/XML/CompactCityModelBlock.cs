using System.Xml.Serialization;
using Shared.CCF3;

namespace Shared.XML
{
    /// <summary>
    /// A block of a format 2 header: its index (X and Z on the ground plane) and the height range
    /// of its geometry. As a model block its second index (IndexY) is IndexZ.
    /// </summary>
    public class CompactCityModelBlock : ICompactCityModelBlock
    {
        [XmlAttribute]
        public int IndexX { get; set; }

        [XmlAttribute]
        public int IndexZ { get; set; }

        [XmlAttribute]
        public float BlockMinY { get; set; }

        [XmlAttribute]
        public float BlockMaxY { get; set; }

        public CompactCityModelBlock()
        {
            BlockMinY = float.MaxValue;
            BlockMaxY = float.MinValue;
        }

        int ICompactCityModelBlock.IndexY
        {
            get { return IndexZ; }
        }
    }
}
