// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraEditors
{
    public class SimpleButton : Button
    {
        public SimpleButton()
        {
            Appearance = new AppearanceObject();
            Appearance.Changed += delegate { Appearance.ApplyTo(this); };
        }

        public new AppearanceObject Appearance { get; private set; }
    }
}
