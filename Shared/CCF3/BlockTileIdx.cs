namespace Shared.CCF3
{
    /// <summary>
    /// A tile given by its block and its index inside the block. The text form
    /// "BlockX_BlockY_X_Y" is the stem of the tile's texture file ("1_2_0_3.tile.cct").
    /// </summary>
    public class BlockTileIdx : LocalIdxBase<BlockTileIdx>
    {
        public BlockIdx Block { get; private set; }

        public LocalTileIdx LocalIdx
        {
            get { return new LocalTileIdx(X, Y); }
        }

        public BlockTileIdx(BlockIdx block, LocalTileIdx localIdx) : this(block, localIdx.X, localIdx.Y)
        {
        }

        public BlockTileIdx(BlockIdx block, int x, int y) : base(x, y)
        {
            Block = block;
        }

        public override bool Equals(BlockTileIdx other)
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
