// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
namespace DevExpress.XtraEditors.Controls
{
    /// <summary>Standard is a check box; Radio and Style1 draw a round radio button.</summary>
    public enum CheckStyles { Standard, Radio, Style1, Style2, Style3 }
}
