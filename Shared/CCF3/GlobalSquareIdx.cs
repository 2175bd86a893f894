namespace Shared.CCF3
{
    /// <summary>
    /// Index of a square over the whole model; its text form "X_Y" is also its file name stem.
    /// </summary>
    public class GlobalSquareIdx : GlobalIdxBase<GlobalSquareIdx>
    {
        public GlobalSquareIdx(int x, int y) : base(x, y)
        {
        }

        public GlobalSquareIdx(string name) : base(name)
        {
        }
    }
}
