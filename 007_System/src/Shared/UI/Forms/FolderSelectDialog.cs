/*
 * Wraps FolderBrowserDialog: each call copies the settings into a new dialog, shows it, and stores
 * the chosen path back in SelectedPath.
 */
using System.Windows.Forms;

namespace Shared.UI.Forms
{
    /// <summary>
    /// Lets the user pick a folder (the system's folder browser).
    /// </summary>
    public class FolderSelectDialog
    {
        public string Description { get; set; }

        public string SelectedPath { get; set; }

        public bool ShowNewFolderButton { get; set; } = true;

        public DialogResult ShowDialog()
        {
            return ShowDialog(null);
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            // Null Description and SelectedPath are passed on as empty strings.
            using (var dlg = new FolderBrowserDialog { Description = Description ?? string.Empty, SelectedPath = SelectedPath ?? string.Empty, ShowNewFolderButton = ShowNewFolderButton })
            {
                DialogResult result = owner != null ? dlg.ShowDialog(owner) : dlg.ShowDialog();
                // SelectedPath changes only on OK, so after a cancel it still holds its earlier
                // value.
                if (result == DialogResult.OK)
                    SelectedPath = dlg.SelectedPath;
                return result;
            }
        }
    }
}
