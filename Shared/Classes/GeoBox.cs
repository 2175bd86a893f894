using Shared.Interfaces;

namespace Shared.Classes
{
    /// <summary>
    /// An axis-aligned box in geo coordinates, given by its minimum and maximum corner.
    /// </summary>
    public class GeoBox : IGeoBox
    {
        public GeoBox(IVertex min, IVertex max)
        {
            Min = min;
            Max = max;
        }

        public IVertex Min { get; private set; }

        public IVertex Max { get; private set; }

        public override string ToString()
        {
            return "[" + Min + " - " + Max + "]";
        }
    }
}
