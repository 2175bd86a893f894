using System;
using System.IO;
using System.Runtime.InteropServices;
using MelnoNo.WebViewer.Properties;
using log4net;
using Shared.UI.Forms;

namespace MelnoNo.WebViewer.Utils
{
    [ComVisible(false)]
    public class Tools
    {
        /// <summary>
        /// True while the control is hosted by a forms designer (then no runtime is started).
        /// </summary>
        public static bool IsDesignMode(System.Windows.Forms.Control control)
        {
            // This covers the constructor, where Site is not yet assigned.
            if (System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime)
                return true;
            // A nested control may be unsited itself while one of its parents is sited by the
            // designer.
            for (var c = control; c != null; c = c.Parent)
                if (c.Site != null && c.Site.DesignMode)
                    return true;
            return false;
        }

        /// <summary>
        /// Öffnet Links aus der Vertexproperty "Link"
        /// </summary>
        /// <param name="strUrl"></param>
        public static void OpenLink(string strUrl, string strModelUrl)
        {
            string strRealUrl = strUrl;
            string strRealAdditional = null;
            try
            {
                // 1) checks whether the link is absolue or relative
                // 2) handles startinformations

                bool bGotFileException = false;
                // A string that does not parse as a URI, or a file URI, is treated as a local
                // path. Any other scheme goes to Process.Start unchanged.
                try
                {
                    Uri uri = new Uri(strUrl);
                    if (uri.Scheme == "file")
                    {
                        bGotFileException = true;
                    }
                }
                catch (Exception)
                {
                    bGotFileException = true;
                }

                if (bGotFileException)
                {
                    // process is not able to handle starting with ", therefore uri should not be relative
                    // hence handling this case here
                    if (strUrl.StartsWith("\""))
                    {
                        // A leading quoted path is split from its arguments, e.g. "\"a b.pdf\" /p"
                        // gives a b.pdf and " /p". Without a closing quote the string stays whole.
                        int iFinish = strUrl.IndexOf("\"", 1);
                        if (iFinish > 0)
                        {
                            strRealUrl = strUrl.Substring(1, iFinish - 1);
                            strRealAdditional = strUrl.Substring(iFinish + 1);
                        }
                    }

                    // relative to the model directory
                    if (!Path.IsPathRooted(strRealUrl))
                    {
                        // The combined path is used only if the file exists there; otherwise the
                        // relative path is resolved against the working directory. A null model
                        // URL makes Path.Combine throw, which ends in the error dialog.
                        string strTestPath = Path.Combine(Path.GetDirectoryName(strModelUrl), strRealUrl);
                        if (File.Exists(strTestPath))
                            strRealUrl = strTestPath;
                    }
                }

                System.Diagnostics.Process.Start(strRealUrl, strRealAdditional);
            }
            catch (Exception exc)
            {
                LogManager.GetLogger(typeof(RegistryHelper)).Error(exc.Message, exc);
                TemplateMessageBox.ShowDialog(null, Resources.strError, exc.Message + Environment.NewLine + strRealUrl + " " + strRealAdditional, exc, true);
            }
        }
    }
}
