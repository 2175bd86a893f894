// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>An on/off switch, shown as a check box labelled with the on or off text.</summary>
    public class ToggleSwitch : CheckBox
    {
        public ToggleSwitch()
        {
            Properties = new RepositoryItemToggleSwitch { OwnerEdit = this };
            UpdateText();
        }

        public RepositoryItemToggleSwitch Properties { get; private set; }

        public bool IsOn
        {
            get { return Checked; }
            set { Checked = value; }
        }

        public event EventHandler Toggled;

        internal void UpdateText()
        {
            Text = Checked ? Properties.OnText : Properties.OffText;
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            base.OnCheckedChanged(e);
            UpdateText();
            if (Toggled != null) Toggled(this, e);
            Properties.RaiseToggled(this);
        }
    }
}
