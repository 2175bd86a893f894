using System;
using System.IO;
using System.Windows.Forms;

namespace Shared.Classes
{
    /// <summary>
    /// File access of a control hosted in a browser. Internet Explorer's protected mode (where
    /// writes go through a temporary file and the browser's save dialog) does not exist here:
    /// the control is never in protected mode, paths are not virtualised and files are saved
    /// through a plain save dialog.
    /// </summary>
    public static class InternetExplorer
    {
        /// <summary>Always false: there is no protected mode here.</summary>
        public static bool IsInProtecteMode
        {
            get { return false; }
        }

        /// <summary>Declares that the control is not hosted by Internet Explorer (desktop program,
        /// other browser); as there is no protected mode here, nothing depends on it.</summary>
        public static void SetNotRunningInInternetExplorer()
        {
        }

        /// <summary>The browser's version; null, as no Internet Explorer is installed.</summary>
        public static string GetVersion()
        {
            return null;
        }

        public static string GetTempPath()
        {
            return Path.GetTempPath();
        }

        /// <summary>A new file name in the temp folder with the given extension (".png" or "png").</summary>
        public static string GetTempFileName(string extension)
        {
            if (!string.IsNullOrEmpty(extension) && !extension.StartsWith("."))
                extension = "." + extension;
            return Path.Combine(GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        public static string GetUnvirtualizedPath(string path)
        {
            return path;
        }

        /// <summary>Writes the file at the path through the callback.</summary>
        public static void SaveFile(IWin32Window owner, string path, string filter, string defaultExtension, Func writeFile)
        {
            writeFile();
        }

        /// <summary>
        /// First step of saving a file that was written to tempFile: asks for the destination
        /// (save dialog). The state is handed to <see cref="SaveFileIE_2"/>.
        /// </summary>
        public static DialogResult SaveFileIE_1(IWin32Window owner, string tempFile, string filter, string extension, out object state, out string destFile)
        {
            state = null;
            destFile = null;
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = filter;
                dlg.DefaultExt = extension;
                dlg.AddExtension = true;
                DialogResult result = dlg.ShowDialog(owner);
                if (result == DialogResult.OK)
                {
                    destFile = dlg.FileName;
                    state = tempFile;
                }
                return result;
            }
        }

        /// <summary>Second step: with OK the temp file is copied to the destination; the temp file is removed.</summary>
        public static void SaveFileIE_2(DialogResult result, string tempFile, object state, string destFile)
        {
            try
            {
                if (result == DialogResult.OK && state != null && !string.IsNullOrEmpty(destFile) && File.Exists(tempFile))
                    File.Copy(tempFile, destFile, true);
            }
            finally
            {
                Tools.SaveDeleteFile(tempFile);
            }
        }
    }
}
