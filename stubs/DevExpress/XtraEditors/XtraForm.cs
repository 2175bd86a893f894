// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public class XtraForm : Form
    {
    }
}
