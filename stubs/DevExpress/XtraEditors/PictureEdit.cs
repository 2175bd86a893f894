// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class PictureEdit : PictureBox
    {
        public PictureEdit()
        {
            SizeMode = PictureBoxSizeMode.Zoom;
            Properties = new RepositoryItemPictureEdit { OwnerEdit = this };
            Properties.Appearance.Changed += delegate { Properties.Appearance.ApplyTo(this); };
        }

        public RepositoryItemPictureEdit Properties { get; private set; }

        public object EditValue
        {
            get { return Image; }
            set { Image = value as System.Drawing.Image; }
        }
    }
}
