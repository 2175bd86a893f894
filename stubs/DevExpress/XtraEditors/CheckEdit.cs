// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>A check box; with a radio CheckStyle and a RadioGroupIndex it acts as a radio button of that group.</summary>
    public class CheckEdit : CheckBox
    {
        public CheckEdit()
        {
            Properties = new RepositoryItemCheckEdit { OwnerEdit = this };
        }

        public RepositoryItemCheckEdit Properties { get; private set; }

        private bool IsRadio
        {
            get { return Properties.CheckStyle == CheckStyles.Radio || Properties.CheckStyle == CheckStyles.Style1 || Properties.RadioGroupIndex >= 0; }
        }

        public object EditValue
        {
            get { return Checked; }
            set { Checked = Convert.ToBoolean(value); }
        }

        protected override void OnClick(EventArgs e)
        {
            // A checked radio button stays checked when clicked again.
            if (IsRadio && Checked)
                return;
            base.OnClick(e);
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            if (Checked && Properties.RadioGroupIndex >= 0 && Parent != null)
            {
                foreach (Control c in Parent.Controls)
                {
                    var other = c as CheckEdit;
                    if (other != null && other != this && other.Properties.RadioGroupIndex == Properties.RadioGroupIndex)
                        other.Checked = false;
                }
            }
            base.OnCheckedChanged(e);
        }
    }
}
