// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType { None, DateTime, DateTimeAdvancingCaret, Numeric, RegEx, Regular, Simple, Custom }
}
