using Shared.Interfaces;

namespace Shared.Classes
{
    /// <summary>
    /// A triangle of three geo points.
    /// </summary>
    public interface ITriangle
    {
        IVertex v1 { get; }
        IVertex v2 { get; }
        IVertex v3 { get; }
    }
}
