using System;
using System.IO;
using System.Windows.Forms;

namespace Shared.UI.Forms
{
    /// <summary>
    /// A progress window for a download: Download copies a stream and reports the bytes done
    /// (when the length is known; otherwise the bar keeps running) and closes the window at the end.
    /// </summary>
    public class DownloadProgressForm : ProgressForm
    {
        public DownloadProgressForm(string strText, ProgressBarStyle style, bool bCancelable)
            : base(strText, style, bCancelable)
        {
        }

        /// <summary>Copies iLength bytes (or to the end when iLength is not positive) from source to target.</summary>
        public void Download(Stream source, int iLength, Stream target)
        {
            var buffer = new byte[81920];
            long lDone = 0;
            int iRead;
            while ((iRead = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                target.Write(buffer, 0, iRead);
                lDone += iRead;
                if (iLength > 0)
                    ProgressValue = (int)Math.Min(100, lDone * 100 / iLength);
                if (IsClosed)
                    break;
            }
            Close();
        }
    }
}
