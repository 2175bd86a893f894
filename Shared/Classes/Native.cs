using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Shared.Classes
{
    /// <summary>
    /// The window functions the viewer calls by handle (user32 style). There is no user32 under
    /// Mono, so each is done with Windows Forms on the control that owns the handle: a message
    /// that is sent runs the control's WndProc on its thread (Invoke; posted: BeginInvoke).
    /// Functions without a Windows Forms counterpart (scroll positions, flashing, FPU reset) do
    /// nothing and report so; see PeekMessage for the message queue.
    /// </summary>
    public static class Native
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public int Width
            {
                get { return Right - Left; }
            }

            public int Height
            {
                get { return Bottom - Top; }
            }

            public Rectangle ToRectangle()
            {
                return Rectangle.FromLTRB(Left, Top, Right, Bottom);
            }

            internal static Rect FromRectangle(Rectangle r)
            {
                return new Rect { Left = r.Left, Top = r.Top, Right = r.Right, Bottom = r.Bottom };
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct Message
        {
            public IntPtr hwnd;
            public int message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public Point pt;
        }

        private static readonly MethodInfo WndProcMethod =
            typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(System.Windows.Forms.Message).MakeByRefType() }, null);

        private static Control _captured;

        // Mono keeps every NativeWindow of a handle (the control's own and, e.g., one that
        // AssignHandle'd it) in NativeWindow.window_collection; its static WndProc hands a message
        // to them as the message loop does.
        private static readonly MethodInfo MonoDispatch = typeof(NativeWindow)
            .GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
            .FirstOrDefault(m => m.Name == "WndProc" && m.GetParameters().Length == 4);

        private static Control Find(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                return null;
            try
            {
                return Control.FromHandle(handle);
            }
            catch (InvalidCastException)
            {
                // Mono, several windows on the handle: the table holds a list; take its control.
                Hashtable windows = WindowCollectionField == null ? null : WindowCollectionField.GetValue(null) as Hashtable;
                IEnumerable list = windows == null ? null : windows[handle] as IEnumerable;
                if (list == null)
                    return null;
                foreach (object window in list)
                {
                    FieldInfo owner = window == null ? null : window.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic);
                    Control c = owner == null ? null : owner.GetValue(window) as Control;
                    if (c != null)
                        return c;
                }
                return null;
            }
        }

        private static readonly FieldInfo WindowCollectionField =
            typeof(NativeWindow).GetField("window_collection", BindingFlags.Static | BindingFlags.NonPublic);

        private static IntPtr Dispatch(Control c, IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            if (MonoDispatch != null)
            {
                object message = Enum.ToObject(MonoDispatch.GetParameters()[1].ParameterType, msg);
                return (IntPtr)MonoDispatch.Invoke(null, new object[] { hwnd, message, wParam, lParam });
            }
            object[] args = { System.Windows.Forms.Message.Create(hwnd, msg, wParam, lParam) };
            WndProcMethod.Invoke(c, args);
            return ((System.Windows.Forms.Message)args[0]).Result;
        }

        /// <summary>Runs the message through the window's WndProc on its thread and waits for it.</summary>
        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            Control c = Find(hWnd);
            if (c == null)
                return IntPtr.Zero;
            if (c.InvokeRequired)
                return (IntPtr)c.Invoke(new Func<IntPtr>(() => Dispatch(c, hWnd, msg, wParam, lParam)));
            return Dispatch(c, hWnd, msg, wParam, lParam);
        }

        /// <summary>Queues the message for the window's WndProc on its thread.</summary>
        public static bool PostMessage(HandleRef hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            Control c = Find(hWnd.Handle);
            if (c == null || !c.IsHandleCreated)
                return false;
            IntPtr h = hWnd.Handle;
            c.BeginInvoke(new Action(() => Dispatch(c, h, msg, wParam, lParam)));
            return true;
        }

        private const int PmRemove = 1;

        /// <summary>
        /// The message queue cannot be looked into here. Asked to remove a message (PM_REMOVE),
        /// none is given (false); asked only whether one waits, the answer is yes, so a loop that
        /// runs until input arrives hands control back to the message loop after each pass.
        /// </summary>
        public static bool PeekMessage(ref Message msg, HandleRef hWnd, int filterMin, int filterMax, int remove)
        {
            return PeekMessage(ref msg, hWnd.Handle, filterMin, filterMax, remove);
        }

        public static bool PeekMessage(ref Message msg, IntPtr hWnd, int filterMin, int filterMax, int remove)
        {
            return (remove & PmRemove) == 0;
        }

        public static bool GetClientRect(IntPtr hWnd, ref Rect rect)
        {
            Control c = Find(hWnd);
            if (c == null)
                return false;
            rect = Rect.FromRectangle(c.ClientRectangle);
            return true;
        }

        public static bool GetWindowRect(IntPtr hWnd, ref Rect rect)
        {
            Control c = Find(hWnd);
            if (c == null)
                return false;
            rect = Rect.FromRectangle(c.Parent != null ? c.Parent.RectangleToScreen(c.Bounds) : c.Bounds);
            return true;
        }

        public static bool InvalidateRect(IntPtr hWnd, ref Rect rect, int erase)
        {
            Control c = Find(hWnd);
            if (c == null)
                return false;
            c.Invalidate(rect.ToRectangle());
            return true;
        }

        /// <summary>The parent window, IntPtr.Zero for a top-level window.</summary>
        public static IntPtr GetParent(IntPtr hWnd)
        {
            Control c = Find(hWnd);
            return c != null && c.Parent != null ? c.Parent.Handle : IntPtr.Zero;
        }

        public static IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent)
        {
            Control child = Find(hWndChild);
            if (child == null)
                return IntPtr.Zero;
            IntPtr old = child.Parent != null ? child.Parent.Handle : IntPtr.Zero;
            child.Parent = Find(hWndNewParent);
            return old;
        }

        public static bool IsIconic(IntPtr hWnd)
        {
            Form f = Find(hWnd) as Form;
            return f != null && f.WindowState == FormWindowState.Minimized;
        }

        public static IntPtr SetFocus(IntPtr hWnd)
        {
            Control c = Find(hWnd);
            if (c != null)
                c.Focus();
            return IntPtr.Zero;
        }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            Form f = Find(hWnd) as Form;
            if (f == null)
                return false;
            f.Activate();
            return true;
        }

        /// <summary>Flashing the task bar button is not available: does nothing and returns false.</summary>
        public static bool FlashWindow(IntPtr hWnd, bool invert)
        {
            return false;
        }

        public static IntPtr SetCapture(IntPtr hWnd)
        {
            Control c = Find(hWnd);
            if (c != null)
            {
                c.Capture = true;
                _captured = c;
            }
            return IntPtr.Zero;
        }

        public static bool ReleaseCapture()
        {
            if (_captured != null)
            {
                _captured.Capture = false;
                _captured = null;
            }
            return true;
        }

        /// <summary>Scroll positions are not reachable through Windows Forms: always 0.</summary>
        public static int GetScrollPos(IntPtr hWnd, int bar)
        {
            return 0;
        }

        /// <summary>Scroll positions are not reachable through Windows Forms: does nothing.</summary>
        public static int SetScrollPos(IntPtr hWnd, int bar, int pos, bool redraw)
        {
            return 0;
        }

        /// <summary>Resets the floating point unit on Windows; nothing to do here.</summary>
        public static void _fpreset()
        {
        }
    }
}
