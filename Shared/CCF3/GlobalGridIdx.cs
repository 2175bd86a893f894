using System.Globalization;

namespace Shared.CCF3
{
    /// <summary>
    /// Index of an overlay grid cell (one block wide) for one geometry variant. NoVariant marks the
    /// cells of overlays that are shown in every variant.
    /// </summary>
    public class GlobalGridIdx : GlobalIdxBase<GlobalGridIdx>
    {
        public const int NoVariant = -1;

        public int Variant { get; private set; }

        public bool IsNoVariant
        {
            get { return Variant == NoVariant; }
        }

        public GlobalGridIdx(int x, int y, int iVariant) : base(x, y)
        {
            Variant = iVariant;
        }

        public override bool Equals(GlobalGridIdx other)
        {
            return base.Equals(other) && other.Variant == Variant;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() * 31 + Variant;
        }

        public override string ToString()
        {
            return base.ToString() + "_" + Variant.ToString(CultureInfo.InvariantCulture);
        }
    }
}
