// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>A one-line editor: a control that holds an inner TextBox, as the real editor does.</summary>
    public class TextEdit : Control
    {
        public TextEdit() : this(new RepositoryItemTextEdit(), false) { }

        protected TextEdit(RepositoryItemTextEdit properties, bool bMultiline)
        {
            MaskBox = new TextBox { Multiline = bMultiline, BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle };
            if (bMultiline)
            {
                MaskBox.ScrollBars = ScrollBars.Vertical;
                MaskBox.AcceptsReturn = true;
            }
            MaskBox.TextChanged += delegate(object sender, EventArgs e) { OnTextChanged(e); OnEditValueChanged(e); };
            Controls.Add(MaskBox);
            Properties = properties;
            properties.OwnerEdit = this;
            properties.Appearance.Changed += delegate { properties.Appearance.ApplyTo(MaskBox); };
        }

        protected override Size DefaultSize { get { return new Size(100, 20); } }

        /// <summary>The inner box fills the editor.</summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            MaskBox.Bounds = ClientRectangle;
        }

        /// <summary>The inner text box.</summary>
        public TextBox MaskBox { get; private set; }

        public RepositoryItemTextEdit Properties { get; private set; }

        public override string Text
        {
            // Mono's Control constructor reads Text before the inner box exists.
            get { return MaskBox != null ? MaskBox.Text : string.Empty; }
            set { if (MaskBox != null) MaskBox.Text = value; }
        }

        public object EditValue
        {
            get { return Text; }
            set { Text = value == null ? null : value.ToString(); }
        }

        public string[] Lines
        {
            get { return MaskBox.Lines; }
            set { MaskBox.Lines = value; }
        }

        public event EventHandler EditValueChanged;

        protected virtual void OnEditValueChanged(EventArgs e)
        {
            if (EditValueChanged != null) EditValueChanged(this, e);
        }
    }
}
