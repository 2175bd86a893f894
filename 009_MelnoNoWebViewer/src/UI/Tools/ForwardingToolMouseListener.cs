/*
 * Merges several IToolMouseListener objects behind one, so a render control's mouse events reach
 * each child in list order. Every handler starts with no cancel and ORs in each child's cancel
 * flag. It stops early at the first canceling child when CancelAtFirstListenerCanceled is set.
 * Exceptions from children are collected rather than ending the loop; the first is rethrown,
 * wrapped in a plain Exception, once all remaining children have run. The constructors,
 * AddListener, RemoveListener, SetAsFirst and ClearListener shape the list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Shared.Interfaces.Delegates;

namespace MelnoNo.WebViewer.UI.Tools
{
    [ComVisible(false)]
    public class ForwardingToolMouseListener : IToolMouseListener
    {
        /// <summary>
        /// Event order follows list order: the child at index 0 is asked first and, with early
        /// cancel on, can hide an event from the rest.
        /// </summary>
        private readonly List<IToolMouseListener> _mouseListeners = new List<IToolMouseListener>();

        /// <summary>
        /// Either child may be null and is then left out; with both null the list starts empty.
        /// </summary>
        public ForwardingToolMouseListener(bool bCancelAtFirstListenerCanceled, IToolMouseListener l1, IToolMouseListener l2)
        {
            CancelAtFirstListenerCanceled = bCancelAtFirstListenerCanceled;
            if (l1 != null) _mouseListeners.Add(l1);
            if (l2 != null) _mouseListeners.Add(l2);
        }

        /// <summary>
        /// Starts with no children; they are added later through AddListener.
        /// </summary>
        public ForwardingToolMouseListener(bool bCancelAtFirstListenerCanceled)
        {
            CancelAtFirstListenerCanceled = bCancelAtFirstListenerCanceled;
        }

        /// <summary>
        /// Early stop is off, so each event reaches every child.
        /// </summary>
        public ForwardingToolMouseListener()
        {
            CancelAtFirstListenerCanceled = false;
        }

        #region IToolMouseListener Member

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

        #region IToolMouseListener Members

        /// <summary>
        /// Moves an already registered child to the front; for example, [A, B, C] with C becomes
        /// [C, A, B]. An unregistered listener is ignored rather than inserted.
        /// </summary>
        public void SetAsFirst(IToolMouseListener l)
        {
            if (l != null)
            {
                bool removed = _mouseListeners.Remove(l);
                if (removed)
                {
                    _mouseListeners.Insert(0, l);
                }
            }
        }

        /// <summary>
        /// Skips null and any listener already present, so a child cannot be added twice through
        /// here.
        /// </summary>
        public void AddListener(IToolMouseListener l)
        {
            if ((l != null) && (!_mouseListeners.Contains(l)))
            {
                _mouseListeners.Add(l);
            }
        }

        /// <summary>
        /// OnMouseListenerUnregistered is sent only when Remove found the listener, so removing an
        /// absent one does nothing.
        /// </summary>
        public void RemoveListener(IToolMouseListener l)
        {
            if (l != null)
            {
                bool removed = _mouseListeners.Remove(l);
                if (removed)
                {
                    l.OnMouseListenerUnregistered();
                }
            }
        }

        /// <summary>
        /// All children are told they are unregistered before the list is emptied. If any of them
        /// throws, the first exception is rethrown after the loop and Clear is never reached,
        /// leaving every child in place.
        /// </summary>
        public void ClearListener()
        {
            Exception caughtExc = null;
            foreach (IToolMouseListener listener in _mouseListeners)
            {
                try
                {
                    listener.OnMouseListenerUnregistered();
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

            _mouseListeners.Clear();
        }

        /// <summary>
        /// Example with children A and B where A cancels: with early stop off, B still gets the
        /// event and bCancelEvent is true; with it on, B is skipped.
        /// </summary>
        public void OnRenderControlMouseDown(MouseEventArgs args, out bool bCancelEvent)
        {
            Exception caughtExc = null;
            bCancelEvent = false;
            foreach (IToolMouseListener listener in _mouseListeners)
            {
                try
                {
                    bool bCancel;
                    listener.OnRenderControlMouseDown(args, out bCancel);
                    bCancelEvent = bCancelEvent | bCancel;
                    // The break comes after the OR, so the canceling child's flag is already
                    // counted.
                    if ((bCancel) && (CancelAtFirstListenerCanceled)) break;
                }
                catch (Exception exc)
                {
                    if (caughtExc == null) caughtExc = exc;
                }
            }

            // Rethrowing only after the loop lets the other children handle the event even when
            // one throws. Callers see only the first failure, as the InnerException.
            if (caughtExc != null)
            {
                throw new Exception(caughtExc.Message, caughtExc);
            }
        }

        /// <summary>
        /// Move events follow the same order, OR and early-stop rules as mouse-down.
        /// </summary>
        public void OnRenderControlMouseMove(MouseEventArgs args, out bool bCancelEvent)
        {
            Exception caughtExc = null;
            bCancelEvent = false;
            foreach (IToolMouseListener listener in _mouseListeners)
            {
                try
                {
                    bool bCancel;
                    listener.OnRenderControlMouseMove(args, out bCancel);
                    bCancelEvent = bCancelEvent | bCancel;
                    if ((bCancel) && (CancelAtFirstListenerCanceled)) break;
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
        /// Every child receives the same bMouseMovedAfterDown value, passed through unchanged.
        /// </summary>
        public void OnRenderControlMouseUp(MouseEventArgs args, bool bMouseMovedAfterDown, out bool bCancelEvent)
        {
            Exception caughtExc = null;
            bCancelEvent = false;
            foreach (IToolMouseListener listener in _mouseListeners)
            {
                try
                {
                    bool bCancel;
                    listener.OnRenderControlMouseUp(args, bMouseMovedAfterDown, out bCancel);
                    bCancelEvent = bCancelEvent | bCancel;
                    if ((bCancel) && (CancelAtFirstListenerCanceled)) break;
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
        /// Same collection rules as OnRenderControlMouseMove, applied to the intermittent move
        /// notification.
        /// </summary>
        public void OnRenderControlMouseMoveIntermittent(MouseEventArgs args, out bool bCancelEvent)
        {
            Exception caughtExc = null;
            bCancelEvent = false;
            foreach (IToolMouseListener listener in _mouseListeners)
            {
                try
                {
                    bool bCancel;
                    listener.OnRenderControlMouseMoveIntermittent(args, out bCancel);
                    bCancelEvent = bCancelEvent | bCancel;
                    if ((bCancel) && (CancelAtFirstListenerCanceled)) break;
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
        /// Wheel events follow the same order, OR and early-stop rules; a cancel from any child
        /// that ran reaches the caller.
        /// </summary>
        public void OnRenderControlMouseWheel(MouseEventArgs args, out bool bCancelEvent)
        {
            Exception caughtExc = null;
            bCancelEvent = false;
            foreach (IToolMouseListener listener in _mouseListeners)
            {
                try
                {
                    bool bCancel;
                    listener.OnRenderControlMouseWheel(args, out bCancel);
                    bCancelEvent = bCancelEvent | bCancel;
                    if ((bCancel) && (CancelAtFirstListenerCanceled)) break;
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
        /// Double-clicks are forwarded the same way.
        /// </summary>
        public void OnRenderControlMouseDoubleClick(MouseEventArgs args, out bool bCancelEvent)
        {
            Exception caughtExc = null;
            bCancelEvent = false;
            foreach (IToolMouseListener listener in _mouseListeners)
            {
                try
                {
                    bool bCancel;
                    listener.OnRenderControlMouseDoubleClick(args, out bCancel);
                    bCancelEvent = bCancelEvent | bCancel;
                    if ((bCancel) && (CancelAtFirstListenerCanceled)) break;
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
        /// Passes the unregistration on to every child while keeping them in the list; unlike
        /// ClearListener, it does not empty it.
        /// </summary>
        public void OnMouseListenerUnregistered()
        {
            Exception caughtExc = null;
            foreach (IToolMouseListener listener in _mouseListeners)
            {
                try
                {
                    listener.OnMouseListenerUnregistered();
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

        #endregion
    }
}
