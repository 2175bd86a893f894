namespace Shared.CCF3
{
    /// <summary>
    /// Index of a segment inside its block.
    /// </summary>
    public class LocalSegmentIdx : LocalIdxBase<LocalSegmentIdx>
    {
        public LocalSegmentIdx(int x, int y) : base(x, y)
        {
        }

        public LocalSegmentIdx(string name) : base(name)
        {
        }
    }
}
