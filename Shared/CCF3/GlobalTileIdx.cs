namespace Shared.CCF3
{
    /// <summary>
    /// Index of a tile over the whole model; its text form "X_Y" is also its file name stem.
    /// </summary>
    public class GlobalTileIdx : GlobalIdxBase<GlobalTileIdx>
    {
        public GlobalTileIdx(int x, int y) : base(x, y)
        {
        }

        public GlobalTileIdx(string name) : base(name)
        {
        }
    }
}
