using Shared.Interfaces;

namespace Shared.Classes
{
    /// <summary>
    /// A triangle of three geo points.
    /// </summary>
    public class Triangle : ITriangle
    {
        public IVertex v1 { get; set; }
        public IVertex v2 { get; set; }
        public IVertex v3 { get; set; }

        public Triangle()
        {
        }

        public Triangle(IVertex v1, IVertex v2, IVertex v3)
        {
            this.v1 = v1;
            this.v2 = v2;
            this.v3 = v3;
        }
    }
}
