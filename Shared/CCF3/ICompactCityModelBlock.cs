namespace Shared.CCF3
{
    /// <summary>
    /// One block entry of a model header: its index and its height range on the up axis
    /// (float.MaxValue / float.MinValue when the block has no height range).
    /// </summary>
    public interface ICompactCityModelBlock
    {
        int IndexX { get; }
        int IndexY { get; }
        float BlockMinY { get; }
        float BlockMaxY { get; }
    }
}
