namespace Shared.Interfaces
{
    /// <summary>
    /// A 3D vector in double precision.
    /// </summary>
    public interface IVector3double
    {
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
    }
}
