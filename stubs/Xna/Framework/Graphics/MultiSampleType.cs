// Stand-in for XNA Framework 3.1's MultiSampleType (see README).
namespace Microsoft.Xna.Framework.Graphics
{
    public enum MultiSampleType
    {
        None = 0,
        NonMaskable = 1,
        TwoSamples = 2,
        FourSamples = 4,
        EightSamples = 8,
        SixteenSamples = 16
    }
}
