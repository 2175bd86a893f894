using System;
using System.Windows.Forms;

namespace Shared.UI.Forms
{
    /// <summary>
    /// The answer of a closed TemplateMessageBox, handed to its OnMessageBoxClosed callback.
    /// </summary>
    public class DialogResultArgs : EventArgs
    {
        public DialogResultArgs(DialogResult result)
        {
            Result = result;
        }

        public DialogResult Result { get; private set; }
    }
}
