/*
 * Extends a native window so that its message procedure serves as a cross-thread call queue and as
 * the source of paint, size and mouse-move events. Initialize must run first: it sends a private
 * init message, and the window procedure records the managed id of the thread it runs on, which
 * InvokeRequired then compares against. Invoke and BeginInvoke called from other threads store the
 * delegate and its arguments under a numbered ticket, then send or post a private invoke message
 * that carries the ticket. The window procedure removes that entry under the same lock and runs it
 * on the window thread. Calls made on the window thread itself run at once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace MelnoNo.BasicRuntime
{
    public class RenderWindowWrapper : NativeWindow
    {
        #region Private Members

        /// <summary>
        /// Win32 message numbers and the PeekMessage remove flag; WmInit and WmInvoke are private
        /// messages in the range above WM_USER that the platform leaves to window classes.
        /// </summary>
        private const int WmPaint = 15;
        private const int WmSize = 5;
        private const int WmTimer = 275;
        private const int WmUser = 1024;
        private const int WmInit = WmUser + 1;
        private const int WmInvoke = WmUser + 2;
        private const int WmMouseMove = 512;
        private const int PmRemove = 1;

        /// <summary>
        /// Pending cross-thread calls, keyed by the ticket number handed out by _nextTicket. Both
        /// dictionaries always share the same keys and are only touched under the lock on
        /// _dicDelegates.
        /// </summary>
        private readonly IDictionary<int, Delegate> _dicDelegates = new Dictionary<int, Delegate>();
        private readonly IDictionary<int, object[]> _dicParams = new Dictionary<int, object[]>();

        /// <summary>
        /// Next ticket to hand out; Initialize starts it at Int32.MinValue, and it wraps back there
        /// before it can be used at Int32.MaxValue, so Int32.MaxValue is never a ticket.
        /// </summary>
        private int _nextTicket;
        /// <summary>
        /// Managed id of the thread that handled the init message; it holds its default 0 until
        /// Initialize has run.
        /// </summary>
        private int _iThreadId;

        #endregion

        #region Internal Members

        internal event EventHandler SizeChanged;
        internal event EventHandler Paint;
        public event EventHandler<MouseEventArgs> MouseMove;

        #endregion

        #region Public Members

        public bool InvokeRequired
        {
            // Decides whether DoInvoke queues a call through the message loop or runs it directly.
            get { return _iThreadId != Thread.CurrentThread.ManagedThreadId; }
        }

        #endregion

        internal void Initialize()
        {
            _nextTicket = Int32.MinValue;
            // SendMessage blocks until the window thread has handled WmInit, so the thread id is
            // recorded before Initialize returns.
            Shared.Classes.Native.SendMessage(Handle, WmInit, IntPtr.Zero, IntPtr.Zero);
        }

        public object Invoke(Delegate del, params object[] args)
        {
            // The result is caught by a wrapper, because the window thread runs the call.
            object result = null;
            // The wrapper takes no parameters, so null is passed as its argument array. When
            // another thread calls, SendMessage waits until the window procedure has run the
            // wrapper, so result is set before it is returned. If the call throws on that path,
            // the window procedure's handler reports the exception and Invoke returns null.
            DoInvoke(new MethodInvoker(() => result = del.DynamicInvoke(args)), null, false);
            return result;
        }

        public void BeginInvoke(Delegate del, params object[] args)
        {
            // Posting does not wait, so when this runs on another thread neither the result nor an
            // exception from the call reaches this caller.
            DoInvoke(del, args, true);
        }

        private void DoInvoke(Delegate del, object[] args, bool bAsynchronous)
        {
            if (InvokeRequired)
            {
                int iTicket;
                var bAdded = false;

                lock (_dicDelegates)
                {
                    // Example: with _nextTicket at Int32.MaxValue - 1, the call gets that ticket,
                    // the counter reaches Int32.MaxValue and is reset to Int32.MinValue.
                    iTicket = _nextTicket++;
                    if (_nextTicket == Int32.MaxValue)
                    {
                        _nextTicket = Int32.MinValue;
                    }

                    // A ticket that is still pending after a full wrap is not overwritten; in that
                    // case the call is neither stored nor sent, and nothing runs.
                    if (!_dicDelegates.ContainsKey(iTicket))
                    {
                        _dicDelegates.Add(iTicket, del);
                        // A null argument array is stored as an empty one, so the window
                        // procedure's non-null check lets the call through.
                        _dicParams.Add(iTicket, args ?? new object[0]);
                        bAdded = true;
                    }
                }

                if (bAdded)
                {
                    // The ticket travels in WParam; PostMessage returns at once, while SendMessage
                    // waits for the window procedure to finish the call.
                    if (bAsynchronous)
                    {
                        Shared.Classes.Native.PostMessage(new HandleRef(this, Handle), WmInvoke, (IntPtr)iTicket, IntPtr.Zero);
                    }
                    else
                    {
                        Shared.Classes.Native.SendMessage(Handle, WmInvoke, (IntPtr)iTicket, IntPtr.Zero);
                    }
                }
            }
            else
            {
                // On the window thread the call runs inline, and any exception propagates to the
                // caller, unlike on the queued path.
                del.DynamicInvoke(args);
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Timer messages skip all handling below and go straight to the base procedure.
            if (m.Msg != WmTimer)
            {
                try
                {
                    switch (m.Msg)
                    {
                        case WmInvoke:
                        {
                            Delegate del = null;
                            object[] args = null;

                            lock (_dicDelegates)
                            {
                                // The entry is removed under the lock before it runs, so each
                                // ticket runs at most once and the two dictionaries keep the same
                                // keys.
                                if (_dicDelegates.ContainsKey(m.WParam.ToInt32()))
                                {
                                    del = _dicDelegates[m.WParam.ToInt32()];
                                    args = _dicParams[m.WParam.ToInt32()];
                                    _dicDelegates.Remove(m.WParam.ToInt32());
                                    _dicParams.Remove(m.WParam.ToInt32());
                                }
                            }

                            if ((del != null) && (args != null))
                            {
                                // Runs outside the lock so other threads can queue calls while
                                // this one executes.
                                del.DynamicInvoke(args);
                            }
                            // Returning here keeps the private message away from the base
                            // procedure.
                            return;
                        }

                        case WmPaint:

                            #region WM_PAINT

                            // Default handling runs before subscribers are told about the paint.
                            base.WndProc(ref m);

                            lock (this)
                            {
                                if (Paint != null)
                                {
                                    // Paint handlers receive null event arguments, not
                                    // EventArgs.Empty.
                                    Paint(this, null);
                                }
                            }

                            #endregion

                            break;

                        case WmSize:

                            #region WM_SIZE

                            base.WndProc(ref m);

                            lock (this)
                            {
                                if (SizeChanged != null)
                                {
                                    SizeChanged(this, EventArgs.Empty);
                                }
                            }

                            #endregion

                            break;

                        case WmInit:
                            // This is the id that InvokeRequired compares against; the message is
                            // not passed on.
                            _iThreadId = Thread.CurrentThread.ManagedThreadId;
                            return;

                        case WmMouseMove:
                            var erg = new HandleRef(this, m.HWnd);
                            var msg = new Shared.Classes.Native.Message();

                            // Removes every further mouse-move message queued for this window and
                            // keeps the parameters of the last one, so a burst of moves raises a
                            // single event with the latest position.
                            while (Shared.Classes.Native.PeekMessage(ref msg, erg, WmMouseMove, WmMouseMove, PmRemove))
                            {
                                m.LParam = msg.lParam;
                                m.WParam = msg.wParam;
                            }

                            if (MouseMove != null)
                            {
                                // Coordinates are the signed low and high 16-bit words of LParam,
                                // so positions left of or above the client area come out negative;
                                // for LParam 0x0014000A, x is 10 and y is 20.
                                int x = (short)(long)m.LParam;
                                int y = (short)((long)m.LParam >> 16);

                                var buttons = new Shared.Classes.Tools.Enum<MouseButtons>(MouseButtons.None);
                                int wParam = m.WParam.ToInt32();

                                // WParam holds the key-state bits: 1 left, 2 right, 16 middle, and
                                // 32 and 64 for the two extra buttons.
                                if ((wParam & 1) != 0)
                                {
                                    buttons.Add(MouseButtons.Left);
                                }

                                if ((wParam & 16) != 0)
                                {
                                    buttons.Add(MouseButtons.Middle);
                                }
                                if ((wParam & 2) != 0)
                                {
                                    buttons.Add(MouseButtons.Right);
                                }
                                if ((wParam & 32) != 0)
                                {
                                    buttons.Add(MouseButtons.XButton1);
                                }
                                if ((wParam & 64) != 0)
                                {
                                    buttons.Add(MouseButtons.XButton2);
                                }

                                // The click count and the wheel delta are always 0.
                                MouseMove(this, new MouseEventArgs(buttons.E, 0, x, y, 0));
                            }

                        break;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from a handler or a queued call are reported instead of escaping
                    // the window procedure; a TargetInvocationException thrown by DynamicInvoke is
                    // unwrapped to its inner exception.
                    Shared.FeedbackClient.LastChanceExceptionHandler.ProcessException(ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex);
                }
            }
            // Every message not ended by a return above reaches the base procedure here, including
            // timer messages, mouse moves with the latest parameters, and messages whose handling
            // threw.
            base.WndProc(ref m);
        }
    }
}
