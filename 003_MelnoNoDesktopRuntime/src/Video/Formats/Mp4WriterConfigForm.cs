/*
 * A small modal dialog that offers the nine x264 preset names in a drop-down list and stores the
 * chosen one in Preset only when it is closed with OK.
 */
using System;
using System.Windows.Forms;

namespace MelnoNo.DesktopRuntime.Video.Formats
{
    /// <summary>
    /// Lets the user pick the x264 speed preset of the MP4, FLV and MKV writers. Preset holds the
    /// choice after the dialog closes with OK, and the preset it was opened with otherwise.
    /// </summary>
    internal class Mp4WriterConfigForm : Form
    {
        /// <summary>
        /// Ordered from the fastest encoding to the best compression, and the combo box lists them
        /// in this order.
        /// </summary>
        private static readonly string[] Presets = { "ultrafast", "superfast", "veryfast", "faster", "fast", "medium", "slow", "slower", "veryslow" };

        private readonly ComboBox _comboPreset;

        internal string Preset { get; private set; }

        internal Mp4WriterConfigForm(string strPreset)
        {
            Preset = strPreset;

            Text = "Encoder";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(260, 90);

            Label label = new Label { Text = "Preset:", Left = 12, Top = 16, Width = 60 };
            _comboPreset = new ComboBox { Left = 80, Top = 12, Width = 168, DropDownStyle = ComboBoxStyle.DropDownList };
            _comboPreset.Items.AddRange(Presets);
            // An unknown preset selects "medium" while Preset keeps the value passed in: opened
            // with "turbo", Cancel leaves "turbo" and OK stores "medium".
            _comboPreset.SelectedItem = Array.IndexOf(Presets, strPreset) >= 0 ? strPreset : "medium";

            Button buttonOk = new Button { Text = "OK", Left = 92, Top = 52, Width = 75, DialogResult = DialogResult.OK };
            Button buttonCancel = new Button { Text = "Abbrechen", Left = 173, Top = 52, Width = 75, DialogResult = DialogResult.Cancel };
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
            Controls.AddRange(new Control[] { label, _comboPreset, buttonOk, buttonCancel });

            // Runs however the dialog closes, including the title bar's close box, but only an OK
            // result copies the selection into Preset.
            FormClosed += (sender, e) =>
            {
                if (DialogResult == DialogResult.OK)
                {
                    Preset = (string)_comboPreset.SelectedItem;
                }
            };
        }
    }
}
