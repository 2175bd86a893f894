/*
 * Fans keyboard events from a render control out to an ordered list of child IToolKeyboardListener
 * objects, so several tools can share one listener slot. Each event goes to the children in list
 * order, and their cancel flags are ORed together. When CancelAtFirstListenerCanceled is set, the
 * loop stops at the first child that cancels. An exception from one child does not stop the
 * others: the first one is kept and rethrown, wrapped, after the loop. SetAsFirst, AddListener and
 * RemoveListener change the order and membership that later events follow.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Shared.Interfaces.Delegates;

namespace MelnoNo.WebViewer.UI.Tools
{
    [ComVisible(false)]
    public class ForwardingToolKeyboardListener : IToolKeyboardListener
    {
        /// <summary>
        /// Order matters: index 0 gets each event first and, with early cancel on, can keep later
        /// children from seeing it.
        /// </summary>
        private readonly List<IToolKeyboardListener> _keyboardListeners = new List<IToolKeyboardListener>();

        /// <summary>
        /// Null arguments are skipped, so passing one listener and null gives a one-element list.
        /// </summary>
        public ForwardingToolKeyboardListener(bool bCancelAtFirstListenerCanceled, IToolKeyboardListener l1, IToolKeyboardListener l2)
        {
            CancelAtFirstListenerCanceled = bCancelAtFirstListenerCanceled;
            if (l1 != null) _keyboardListeners.Add(l1);
            if (l2 != null) _keyboardListeners.Add(l2);
        }

        public ForwardingToolKeyboardListener(bool bCancelAtFirstListenerCanceled)
        {
            CancelAtFirstListenerCanceled = bCancelAtFirstListenerCanceled;
        }

        public ForwardingToolKeyboardListener()
        {
            CancelAtFirstListenerCanceled = false;
        }

        #region IToolKeyboardListener Member

        public bool CancelAtFirstListenerCanceled
        {
            get;
            set;
        }

        public SimpleVoid OnUnregistered
        {
            get;
            set;
        }

        #endregion

        #region IToolKeyboardListener Members

        /// <summary>
        /// Only reorders a listener that is already present; a listener not in the list is left
        /// out, not added.
        /// </summary>
        public void SetAsFirst(IToolKeyboardListener l)
        {
            if (l != null)
            {
                bool removed = _keyboardListeners.Remove(l);
                if (removed)
                {
                    _keyboardListeners.Insert(0, l);
                }
            }
        }

        /// <summary>
        /// Null and listeners already in the list are ignored, so this path never adds a duplicate.
        /// </summary>
        public void AddListener(IToolKeyboardListener l)
        {
            if ((l != null) && (!_keyboardListeners.Contains(l)))
            {
                _keyboardListeners.Add(l);
            }
        }

        /// <summary>
        /// The unregistered notification goes only to a listener that was actually removed.
        /// </summary>
        public void RemoveListener(IToolKeyboardListener l)
        {
            if (l != null)
            {
                bool removed = _keyboardListeners.Remove(l);
                if (removed)
                {
                    l.OnKeyboardListenerUnregistered();
                }
            }
        }

        /// <summary>
        /// Every child is notified even if some throw. If any did, the first exception is rethrown
        /// and the list is not cleared, so all children stay registered.
        /// </summary>
        public void ClearListener()
        {
            Exception caughtExc = null;
            foreach (IToolKeyboardListener listener in _keyboardListeners)
            {
                try
                {
                    listener.OnKeyboardListenerUnregistered();
                }
                catch (Exception exc)
                {
                    if (caughtExc == null) caughtExc = exc;
                }
            }

            if (caughtExc != null)
            {
                // The new Exception keeps the first failure's message and carries that failure as
                // InnerException; later failures are dropped.
                throw new Exception(caughtExc.Message, caughtExc);
            }

            _keyboardListeners.Clear();
        }

        /// <summary>
        /// Example with children A, B and C where only B cancels: with
        /// CancelAtFirstListenerCanceled false, all three run and bCancel is true; with it true, C
        /// is never called.
        /// </summary>
        public void OnRenderControlProcessCmdKey(ref Message msg, Keys keyData, out bool bCancel)
        {
            Exception caughtExc = null;
            bCancel = false;
            foreach (IToolKeyboardListener listener in _keyboardListeners)
            {
                try
                {
                    bool b;
                    listener.OnRenderControlProcessCmdKey(ref msg, keyData, out b);
                    bCancel = bCancel | b;
                    if ((b) && (CancelAtFirstListenerCanceled)) break;
                }
                catch (Exception exc)
                {
                    if (caughtExc == null) caughtExc = exc;
                }
            }

            if (caughtExc != null)
            {
                throw new Exception(caughtExc.Message, caughtExc);
            }
        }

        /// <summary>
        /// Same forwarding as OnRenderControlProcessCmdKey, with the one KeyEventArgs instance
        /// passed to each child in turn.
        /// </summary>
        public void OnRenderControlKeyDown(KeyEventArgs e, out bool bCancel)
        {
            Exception caughtExc = null;
            bCancel = false;
            foreach (IToolKeyboardListener listener in _keyboardListeners)
            {
                try
                {
                    bool b;
                    listener.OnRenderControlKeyDown(e, out b);
                    bCancel = bCancel | b;
                    if ((b) && (CancelAtFirstListenerCanceled)) break;
                }
                catch (Exception exc)
                {
                    if (caughtExc == null) caughtExc = exc;
                }
            }

            if (caughtExc != null)
            {
                throw new Exception(caughtExc.Message, caughtExc);
            }
        }

        public void OnRenderControlKeyUp(KeyEventArgs e, out bool bCancel)
        {
            Exception caughtExc = null;
            bCancel = false;
            foreach (IToolKeyboardListener listener in _keyboardListeners)
            {
                try
                {
                    bool b;
                    listener.OnRenderControlKeyUp(e, out b);
                    bCancel = bCancel | b;
                    if ((b) && (CancelAtFirstListenerCanceled)) break;
                }
                catch (Exception exc)
                {
                    if (caughtExc == null) caughtExc = exc;
                }
            }

            if (caughtExc != null)
            {
                throw new Exception(caughtExc.Message, caughtExc);
            }
        }

        /// <summary>
        /// Forwards the unregistration to every child without removing any of them. OnUnregistered
        /// runs last, and only when no child threw.
        /// </summary>
        public void OnKeyboardListenerUnregistered()
        {
            Exception caughtExc = null;
            foreach (IToolKeyboardListener listener in _keyboardListeners)
            {
                try
                {
                    listener.OnKeyboardListenerUnregistered();
                }
                catch (Exception exc)
                {
                    if (caughtExc == null) caughtExc = exc;
                }
            }

            if (caughtExc != null)
            {
                throw new Exception(caughtExc.Message, caughtExc);
            }

            if (OnUnregistered != null)
            {
                OnUnregistered();
            }
        }

        #endregion
    }
}
