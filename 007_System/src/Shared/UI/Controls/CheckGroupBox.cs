using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Shared.UI.Controls
{
    /// <summary>
    /// A group box whose caption is a check box: the controls inside are enabled only while it is
    /// checked.
    /// </summary>
    public class CheckGroupBox : GroupBox
    {
        private readonly CheckBox _checkBox;

        public CheckGroupBox()
        {
            _checkBox = new CheckBox { AutoSize = true, Location = new Point(8, 0), Checked = true };
            _checkBox.CheckedChanged += OnCheckBoxCheckedChanged;
            Controls.Add(_checkBox);
        }

        public event EventHandler CheckedChanged;

        /// <summary>The caption of the check box (Text stays the group box's own, unshown caption).</summary>
        [Browsable(true)]
        public string CheckBoxText
        {
            get { return _checkBox.Text; }
            set { _checkBox.Text = value; }
        }

        [DefaultValue(true)]
        public bool Checked
        {
            get { return _checkBox.Checked; }
            set { _checkBox.Checked = value; }
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                // The check box draws the caption; the frame's own text would show behind it.
                base.Text = string.Empty;
                if (string.IsNullOrEmpty(_checkBox.Text)) _checkBox.Text = value;
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control != _checkBox) e.Control.Enabled = Checked;
        }

        private void OnCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            foreach (Control c in Controls)
            {
                if (c != _checkBox) c.Enabled = _checkBox.Checked;
            }
            CheckedChanged?.Invoke(this, e);
        }
    }
}
