// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemComboBox : RepositoryItem
    {
        public RepositoryItemComboBox()
        {
            Buttons = new EditorButtonCollection();
        }

        public EditorButtonCollection Buttons { get; private set; }
        public TextEditStyles TextEditStyle { get; set; }

        /// <summary>The items of the owning combo box.</summary>
        public ComboBox.ObjectCollection Items
        {
            get { return ((ComboBox)OwnerEdit).Items; }
        }

        protected override void OnReadOnlyChanged()
        {
            if (OwnerEdit != null) OwnerEdit.Enabled = !ReadOnly;
        }
    }
}
