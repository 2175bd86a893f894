// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemTextEdit : RepositoryItem
    {
        private bool _useSystemPasswordChar;

        public RepositoryItemTextEdit()
        {
            Mask = new MaskProperties();
            Buttons = new EditorButtonCollection();
        }

        public MaskProperties Mask { get; private set; }
        public EditorButtonCollection Buttons { get; private set; }
        /// <summary>
        /// This text is only stored and is never drawn here. The real editor shows it when the
        /// value is null, and also for an empty value when the flag below is set.
        /// </summary>
        public string NullValuePrompt { get; set; }
        public bool NullValuePromptShowForEmptyValue { get; set; }
        public TextEditStyles TextEditStyle { get; set; }

        public bool UseSystemPasswordChar
        {
            get { return _useSystemPasswordChar; }
            set
            {
                _useSystemPasswordChar = value;
                var edit = OwnerEdit as TextEdit;
                if (edit != null) edit.MaskBox.UseSystemPasswordChar = value;
            }
        }

        protected override void OnReadOnlyChanged()
        {
            var edit = OwnerEdit as TextEdit;
            if (edit != null) edit.MaskBox.ReadOnly = ReadOnly;
        }
    }
}
