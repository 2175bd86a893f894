namespace Shared.Classes
{
    /// <summary>
    /// How a terrain height was found, best first: a smaller value is a better quality, and a
    /// maximum quality lets every quality up to it be used.
    /// </summary>
    public enum HeightReturnQuality
    {
        EXACT_VALUE = 0,
        EXACT_BBOX_VALUE = 1,
        FIRST_SEGMENT = 2,
        BLOCK_BBOX = 3,
        NONE = 4,

        NoError = EXACT_VALUE,
        ErrorInValue = NONE,
        Invalid = NONE,
    }
}
