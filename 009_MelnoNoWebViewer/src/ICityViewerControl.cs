/*
 * Describes the host control that tools and forms work against: it exposes the runtime, the render
 * control and model load and close events. It lets mouse and keyboard tools register as permanent
 * or ordinary listeners, and ordinary mouse listeners also supply a cursor. Because it extends
 * IWin32Window, it can be passed wherever a window owner is expected.
 */
using System;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.WebViewer.UI.General;
using MelnoNo.WebViewer.UI.Tools;
using Shared.Classes;

namespace MelnoNo.WebViewer
{
    public interface ICityViewerControl : IWin32Window
    {
        event EventHandler<EventArgs<CityModel>> ModelLoaded;
        event EventHandler ModelClosed;

        BasicRuntime.BasicRuntime Runtime { get; }
        bool InvokeRequired { get; }
        Control RenderControl { get; }
        KeyEventHandler<string, object> ToolInteropEvents { get; }

        void RegisterPermanentToolListener(IToolMouseListener listener);
        void UnregisterPermanentToolListener(IToolMouseListener listener);
        void RegisterToolListener(IToolMouseListener listener, Cursor cursor);
        void UnregisterToolListener(IToolMouseListener listener);

        void RegisterPermanentToolListener(IToolKeyboardListener listener);
        void UnregisterPermanentToolListener(IToolKeyboardListener listener);
        void RegisterToolListener(IToolKeyboardListener listener);
        void UnregisterToolListener(IToolKeyboardListener listener);

        ProgressController GetProgressController(object objOwner);
        void CheckCollisionHint(object sender);
        void StartDelayedRenderTimer();

        /// <summary>
        /// A single argument binds to this overload unless it is itself an object[], which goes to
        /// the params overload as the whole array.
        /// </summary>
        void BeginControlInvoke(Delegate del, object o);
        void BeginControlInvoke(Delegate del, params object[] o);

        ISetSelectionForm ShowPropertiesTool();
    }
}
