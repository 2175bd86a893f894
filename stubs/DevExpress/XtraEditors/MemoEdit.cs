// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using System.Drawing;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>A multi-line editor with a vertical scroll bar.</summary>
    public class MemoEdit : TextEdit
    {
        public MemoEdit() : base(new RepositoryItemMemoEdit(), true) { }

        protected override Size DefaultSize { get { return new Size(100, 96); } }

        public new RepositoryItemMemoEdit Properties { get { return (RepositoryItemMemoEdit)base.Properties; } }
    }
}
