/*
 * Callbacks a keyboard tool implements for the render control's command keys, key downs and key
 * ups, each setting an out cancel flag, plus an unregistration notice.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MelnoNo.WebViewer.UI.Tools
{
    [ComVisible(false)]
    public interface IToolKeyboardListener
    {
        void OnRenderControlProcessCmdKey(ref Message msg, Keys keyData, out bool bCancel);
        void OnRenderControlKeyDown(KeyEventArgs e, out bool bCancel);
        void OnRenderControlKeyUp(KeyEventArgs e, out bool bCancel);
        void OnKeyboardListenerUnregistered();
    }
}
