namespace Shared.CCF3
{
    /// <summary>
    /// Index of a segment or tile inside its block, from 0 to (count per block - 1) on each axis.
    /// </summary>
    public abstract class LocalIdxBase<THIS> : IdxBase<int, THIS> where THIS : LocalIdxBase<THIS>
    {
        protected LocalIdxBase(int x, int y) : base(x, y)
        {
        }

        protected LocalIdxBase(string name) : base(name)
        {
        }
    }
}
