// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>A drop-down list of Properties.Items.</summary>
    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            Properties = new RepositoryItemComboBox { OwnerEdit = this };
        }

        public RepositoryItemComboBox Properties { get; private set; }

        public object EditValue
        {
            get { return SelectedItem; }
            set { SelectedItem = value; }
        }
    }
}
