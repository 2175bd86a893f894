namespace Shared.CCF3
{
    /// <summary>
    /// A segment given by its block and its index inside the block. The text form
    /// "BlockX_BlockY_X_Y" is the stem of the segment's texture file ("1_2_0_3.cct").
    /// </summary>
    public class BlockSegmentIdx : LocalIdxBase<BlockSegmentIdx>
    {
        public BlockIdx Block { get; private set; }

        public LocalSegmentIdx LocalIdx
        {
            get { return new LocalSegmentIdx(X, Y); }
        }

        public BlockSegmentIdx(BlockIdx block, LocalSegmentIdx localIdx) : this(block, localIdx.X, localIdx.Y)
        {
        }

        public BlockSegmentIdx(BlockIdx block, int x, int y) : base(x, y)
        {
            Block = block;
        }

        public override bool Equals(BlockSegmentIdx other)
        {
            return base.Equals(other) && Block == other.Block;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ (Block == null ? 0 : Block.GetHashCode() * 7919);
        }

        public override string ToString()
        {
            return Block + "_" + base.ToString();
        }
    }
}
