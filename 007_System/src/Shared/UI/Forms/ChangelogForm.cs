using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Shared.UI.Forms
{
    /// <summary>
    /// Shows the changes of the running program's versions: the given changelog file, by default
    /// changelog.txt beside the program, or a note that there is none.
    /// </summary>
    public class ChangelogForm : Form
    {
        public const string ChangelogFile = "changelog.txt";

        public ChangelogForm()
            : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ChangelogFile))
        {
        }

        public ChangelogForm(string strChangelogFile)
        {
            var entry = Assembly.GetEntryAssembly();
            var name = entry != null ? entry.GetName() : null;
            Text = "Changelog" + (name != null ? " - " + name.Name + " " + name.Version : string.Empty);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(520, 380);
            var text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Text = ReadChangelog(strChangelogFile) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom, Height = 28 };
            Controls.Add(text);
            Controls.Add(ok);
            // shown modeless too (Show(owner)), where DialogResult alone does not close the form
            ok.Click += delegate { if (!Modal) Close(); };
            AcceptButton = CancelButton = ok;
        }

        private static string ReadChangelog(string strFile)
        {
            return !string.IsNullOrEmpty(strFile) && File.Exists(strFile) ? File.ReadAllText(strFile) : "No changes are listed for this version.";
        }
    }
}
