namespace Shared.CCF3
{
    /// <summary>
    /// Index of a raster cell over the whole model (no 0 on either axis).
    /// </summary>
    public abstract class GlobalIdxBase<THIS> : IdxBase<int, THIS> where THIS : GlobalIdxBase<THIS>
    {
        protected GlobalIdxBase(int x, int y) : base(x, y)
        {
        }

        protected GlobalIdxBase(string name) : base(name)
        {
        }
    }
}
