/*
 * Callbacks a mouse tool implements for the render control's button, move, wheel and double-click
 * events; each must assign its out cancel flag before returning. Mouse up also receives whether
 * the pointer moved since the down.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MelnoNo.WebViewer.UI.Tools
{
    [ComVisible(false)]
    public interface IToolMouseListener
    {
        void OnRenderControlMouseDown(MouseEventArgs args, out bool bCancelEvent);
        void OnRenderControlMouseMove(MouseEventArgs args, out bool bCancelEvent);
        void OnRenderControlMouseMoveIntermittent(MouseEventArgs args, out bool bCancelEvent);
        void OnRenderControlMouseUp(MouseEventArgs args, bool bMouseMovedAfterDown, out bool bCancelEvent);
        void OnRenderControlMouseWheel(MouseEventArgs args, out bool bCancelEvent);
        void OnRenderControlMouseDoubleClick(MouseEventArgs args, out bool bCancelEvent);
        void OnMouseListenerUnregistered();
    }
}
