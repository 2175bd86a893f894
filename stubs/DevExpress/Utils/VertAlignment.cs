// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
namespace DevExpress.Utils
{
    public enum VertAlignment { Default, Top, Center, Bottom }
}
