namespace Shared.CCF3
{
    /// <summary>
    /// Index of a tile inside its block.
    /// </summary>
    public class LocalTileIdx : LocalIdxBase<LocalTileIdx>
    {
        public LocalTileIdx(int x, int y) : base(x, y)
        {
        }

        public LocalTileIdx(string name) : base(name)
        {
        }
    }
}
