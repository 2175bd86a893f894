namespace Shared.Interfaces
{
    /// <summary>
    /// A point in geo coordinates (decimal precision).
    /// </summary>
    public interface IVertex
    {
        decimal X { get; set; }
        decimal Y { get; set; }
        decimal Z { get; set; }
    }
}
