using System.IO;

namespace Shared.CCF3.CCG
{
    /// <summary>
    /// A terrain tile of a block geometry: its index in the block, its height range and the range
    /// of its triangles in the block's buffers.
    /// Layout: int32 TileIndexX, int32 TileIndexY, float MinHeight, float MaxHeight, int32
    /// StartIndex, int32 PrimitiveCount, int32 MinIndex, int32 NumVertices.
    /// </summary>
    public class TileListElement
    {
        public int TileIndexX { get; private set; }
        public int TileIndexY { get; private set; }
        public float MinHeight { get; private set; }
        public float MaxHeight { get; private set; }
        public int StartIndex { get; private set; }
        public int PrimitiveCount { get; private set; }
        public int MinIndex { get; private set; }
        public int NumVertices { get; private set; }

        internal static TileListElement Read(BinaryReader br)
        {
            TileListElement tile = new TileListElement();
            tile.TileIndexX = br.ReadInt32();
            tile.TileIndexY = br.ReadInt32();
            tile.MinHeight = br.ReadSingle();
            tile.MaxHeight = br.ReadSingle();
            tile.StartIndex = br.ReadInt32();
            tile.PrimitiveCount = br.ReadInt32();
            tile.MinIndex = br.ReadInt32();
            tile.NumVertices = br.ReadInt32();
            return tile;
        }
    }
}
