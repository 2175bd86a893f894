namespace Shared.CCF3
{
    /// <summary>
    /// Tells whether an object type group (and subgroup) of a geometry variant is shown; the
    /// string-index filters ask it for every primitive.
    /// </summary>
    public interface IObjectTypeEnabledProvider
    {
        bool IsGroupIndexEnabled(int iVariant, int groupIdx, int subGroupIdx);
    }
}
