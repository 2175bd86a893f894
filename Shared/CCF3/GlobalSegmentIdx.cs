namespace Shared.CCF3
{
    /// <summary>
    /// Index of a segment over the whole model; its text form "X_Y" is also its file name stem.
    /// </summary>
    public class GlobalSegmentIdx : GlobalIdxBase<GlobalSegmentIdx>
    {
        public GlobalSegmentIdx(int x, int y) : base(x, y)
        {
        }

        public GlobalSegmentIdx(string name) : base(name)
        {
        }
    }
}
