// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemCheckEdit : RepositoryItem
    {
        public RepositoryItemCheckEdit()
        {
            RadioGroupIndex = -1;
        }

        /// <summary>The text beside the box (the owner's Text).</summary>
        public string Caption
        {
            get { return OwnerEdit.Text; }
            set { OwnerEdit.Text = value; }
        }

        public CheckStyles CheckStyle { get; set; }

        /// <summary>Check edits of one parent with the same index (0 or more) act as one radio group.</summary>
        public int RadioGroupIndex { get; set; }

        protected override void OnReadOnlyChanged()
        {
            OwnerEdit.Enabled = !ReadOnly;
        }
    }
}
