namespace Shared.Interfaces
{
    /// <summary>
    /// An axis-aligned box in geo coordinates.
    /// </summary>
    public interface IGeoBox
    {
        IVertex Min { get; }
        IVertex Max { get; }
    }
}
