// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using System;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemToggleSwitch : RepositoryItem
    {
        private string _onText = "On";
        private string _offText = "Off";

        public bool AutoWidth { get; set; }

        public string OnText { get { return _onText; } set { _onText = value; ((ToggleSwitch)OwnerEdit).UpdateText(); } }
        public string OffText { get { return _offText; } set { _offText = value; ((ToggleSwitch)OwnerEdit).UpdateText(); } }

        public event EventHandler Toggled;

        internal void RaiseToggled(object sender)
        {
            if (Toggled != null) Toggled(sender, EventArgs.Empty);
        }

        protected override void OnReadOnlyChanged()
        {
            OwnerEdit.Enabled = !ReadOnly;
        }
    }
}
