// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemSpinEdit : RepositoryItem
    {
        private bool _isFloatValue = true;

        public RepositoryItemSpinEdit()
        {
            Mask = new MaskProperties();
            Buttons = new EditorButtonCollection();
        }

        private NumericUpDown Spin { get { return (NumericUpDown)OwnerEdit; } }

        public MaskProperties Mask { get; private set; }
        public EditorButtonCollection Buttons { get; private set; }
        public string NullValuePrompt { get; set; }
        public bool NullValuePromptShowForEmptyValue { get; set; }

        /// <summary>
        /// These limits go straight to NumericUpDown, which allows 0 to 100 by default. The real
        /// editor treats MinValue and MaxValue both 0 as no limit.
        /// </summary>
        public decimal MinValue { get { return Spin.Minimum; } set { Spin.Minimum = value; } }
        public decimal MaxValue { get { return Spin.Maximum; } set { Spin.Maximum = value; } }

        public bool IsFloatValue
        {
            get { return _isFloatValue; }
            set { _isFloatValue = value; Spin.DecimalPlaces = value ? 2 : 0; }
        }

        protected override void OnReadOnlyChanged()
        {
            Spin.ReadOnly = ReadOnly;
        }
    }
}
