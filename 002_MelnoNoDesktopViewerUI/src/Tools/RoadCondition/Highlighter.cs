/*
 * Manages the road-condition tool's selection of street-part overlays in the 3D view. It tracks
 * which overlays carry a coloured highlight, which single part is super highlighted in yellow, and
 * which parts are visible. Two parallel lists hold the selection, with a highlight object and its
 * overlay at the same index, and each add or remove updates both before HighlightModified is
 * raised. Visibility is recomputed per StreetPart from its Show flags and status together with
 * ShowParts, ShowOnlySelected and HideDone. Blinking uses a thread-pool timer whose ticks are
 * marshalled back to the form's UI thread. Mouse callbacks from the render control turn clicks
 * into OverlayClicked events and left double clicks into a selection plus super highlight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.WebViewer.UI.Tools;
using Shared.Classes;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    [System.Runtime.InteropServices.ComVisible(false)]
    class Highlighter : IToolMouseListener, IToolKeyboardListener
    {
        /// <summary>
        /// Parallel to _curOverlays: entry i is the highlight drawn for _curOverlays[i]. Removals
        /// look the index up in _curOverlays and apply it to both lists.
        /// </summary>
        private readonly List<IOverlayHighlight> _curHightlights;
        private readonly List<IOverlay> _curOverlays;
        private readonly RoadConditionForm _form;
        private readonly IOverlayMaterial _ovmatSuperHighlight;
        /// <summary>
        /// Updated from the Control modifier on every key down and key up that reaches the render
        /// control.
        /// </summary>
        private bool IsControlPressed;
        private IHighlightingContext _highlightingContext;
        /// <summary>
        /// Counts blink ticks for the current timer and is reset to 0 whenever a new blink starts.
        /// </summary>
        private int _iTimerBlink;
        private IOverlay _ovSuperHighlight;
        /// <summary>
        /// Holds the part-1 material of the super-highlighted overlay as it was before the yellow
        /// material replaced it, so ResetSuperHighlight can put it back.
        /// </summary>
        private IOverlayMaterial _ovmatSuperHighlightSaved;
        private StreetPart _partSuperHighlight;
        private System.Threading.Timer _timerBlink;

        /// <summary>
        /// Subscribes to the form's Closed event so the highlighting context is released with the
        /// form. Parts are shown by default, and the yellow material is created once and reused for
        /// every super highlight.
        /// </summary>
        public Highlighter(RoadConditionForm form)
        {
            _form = form;
            _form.Closed += ParentOnClosed;
            
            _curHightlights = new List<IOverlayHighlight>();
            _curOverlays = new List<IOverlay>();

            ShowParts = true;

            _ovmatSuperHighlight = new OverlayMaterialImpl(Color.Yellow);
        }

        /// <summary>
        /// These accessors give interface views of the form's viewer. _runtime reads form.Runtime,
        /// while the other two both read _iCityViewer and therefore return the same object.
        /// </summary>
        private ICityViewer _runtime { get { return _form.Runtime; } }
        private ICityViewer _highlightingService { get { return _form._iCityViewer; } }
        private ICityViewer _objectIdService { get { return _form._iCityViewer; } }
        private RoadConditionDataManager _dataManager { get { return _form._dataManager; } }

        /// <summary>
        /// The wrapper reads the live list, so later selection changes show through an instance
        /// obtained earlier.
        /// </summary>
        public ReadOnlyCollection<IOverlay> Selected { get { return new ReadOnlyCollection<IOverlay>(_curOverlays); } }
        public int SelectedCount { get { return _curOverlays.Count; } }

        public bool ShowParts { get; set; }

        public bool ShowOnlySelected { get; set; }

        public bool HideDone { get; set; }

        public event EventHandler<EventArgs<ReadOnlyCollection<IOverlay>>> HighlightModified;
        public event EventHandler<EventArgs<Triple<IOverlay, MouseButtons, Point>>> OverlayClicked;

        /// <summary>
        /// Linear search by Equals that returns the first highlight whose overlay matches, or null.
        /// </summary>
        private static IOverlayHighlight ContainsOverlay(IEnumerable<IOverlayHighlight> list, IOverlay ov)
        {
            foreach (IOverlayHighlight ishl in list)
            {
                if (ishl.Overlay.Equals(ov))
                    return ishl;
            }
            return null;
        }

        private void FireHighlightModifiedEvent()
        {
            if (HighlightModified != null)
            {
                HighlightModified(this, new EventArgs<ReadOnlyCollection<IOverlay>>(new ReadOnlyCollection<IOverlay>(_curOverlays)));
            }
        }

        /// <summary>
        /// Overlays not in the selection are skipped for the list update, but they still end the
        /// super highlight if they are the super-highlighted overlay. The event fires once at the
        /// end whenever the input list is non-empty, even if nothing was actually removed.
        /// </summary>
        public void RemoveHighlights(List<IOverlay> removes)
        {
            foreach (IOverlay ov in removes)
            {
                int iIndexToRemove = _curOverlays.IndexOf(ov);
                if (iIndexToRemove != -1)
                {
                    _curOverlays.RemoveAt(iIndexToRemove);
                    _curHightlights[iIndexToRemove].Dispose();
                    _curHightlights.RemoveAt(iIndexToRemove);
                    if (ShowOnlySelected)
                        ov.Visible = false;
                }

                if (ov.Equals(_ovSuperHighlight))
                    ResetSuperHighlight();
            }

            if (removes.Count > 0)
                FireHighlightModifiedEvent();
        }

        /// <summary>
        /// Unlike RemoveHighlights, this raises the event only when the overlay really was
        /// selected. A null argument does nothing.
        /// </summary>
        public void RemoveHighlight(IOverlay ov)
        {
            if (ov != null)
            {
                int iIndexToRemove = _curOverlays.IndexOf(ov);
                if (iIndexToRemove != -1)
                {
                    _curOverlays.RemoveAt(iIndexToRemove);
                    
                    _curHightlights[iIndexToRemove].Dispose();
                    _curHightlights.RemoveAt(iIndexToRemove);

                    if (ShowOnlySelected)
                        ov.Visible = false;

                    FireHighlightModifiedEvent();
                }

                if (ov.Equals(_ovSuperHighlight))
                {
                    ResetSuperHighlight();
                }
            }
        }

        /// <summary>
        /// Makes the selection equal to the given list in two passes. The first pass removes
        /// selected overlays missing from the list and disposes their highlights; the second adds
        /// the new ones. Example: with {A,B} selected and {B,C} passed, A is removed and C is
        /// added, and HighlightModified is raised once, from AddHighLight.
        /// </summary>
        public void SetHighlights(List<IOverlay> overlays)
        {
            List<IOverlay> removes = new List<IOverlay>();
            foreach (IOverlay ov in _curOverlays)
            {
                if (!overlays.Contains(ov))
                    removes.Add(ov);
            }

            foreach (IOverlay ov in removes)
            {
                if (ov.Equals(_ovSuperHighlight))
                    ResetSuperHighlight();
                
                // Always found, because removes was built from _curOverlays and each entry is
                // removed only once.
                int iIndexToRemove = _curOverlays.IndexOf(ov);
                _curOverlays.RemoveAt(iIndexToRemove);
                
                _curHightlights[iIndexToRemove].Dispose();
                _curHightlights.RemoveAt(iIndexToRemove);

                if (ShowOnlySelected)
                    ov.Visible = false;
            }

            List<IOverlay> listToAdd = new List<IOverlay>();
            foreach (IOverlay ov in overlays)
            {
                if (!_curOverlays.Contains(ov))
                    listToAdd.Add(ov);
            }

            if (listToAdd.Count > 0)
            {
                // just add the new list. AddHighLight will fire the event
                AddHighLight(listToAdd);
            }
            else
            {
                // There are no new ones, but for sure we removed at least some
                if (removes.Count > 0)
                    FireHighlightModifiedEvent();
            }

        }

        /// <summary>
        /// Recomputes visibility for every street part in the configuration, then renders once
        /// instead of once per part.
        /// </summary>
        public void ResetOverlayVisibility()
        {
            foreach (StreetPart part in  _form._dataManager.Config._dicStreetParts.Values)
            {
                SetPartOverlayVisibility(part);
            }

            _form.Runtime.Render();
        }

        /// <summary>
        /// Disposes every highlight, drops the super highlight and turns ShowOnlySelected off
        /// before recomputing visibility. All parts allowed by their own flags therefore reappear.
        /// </summary>
        public void ClearHighlights()
        {
            foreach (IOverlayHighlight ov in _curHightlights)
            {
                ov.Dispose();
            }

            ResetSuperHighlight();

            _curOverlays.Clear();
            _curHightlights.Clear();
            ShowOnlySelected = false;

            ResetOverlayVisibility();

            FireHighlightModifiedEvent();
        }

        private void ResetSuperHighlight()
        {
            if (_ovSuperHighlight != null)
            {
                // Restore Transparency of the non-highlight colorpart (#0)
                IOverlayMaterial ovmat = _ovSuperHighlight.GetPartMaterial(0);
                ovmat.Alpha = 1.0f;
                _ovSuperHighlight.SetPartMaterial(0, ovmat);

                // restore highlight color of the highlight part(#1)
                _ovSuperHighlight.SetPartMaterial(1, _ovmatSuperHighlightSaved);

                // Copies are kept because the fields are cleared before the visibility pass below.
                // That pass then treats this overlay as an ordinary one, with no super overlay,
                // and shows its standard highlight again if it is selected.
                IOverlay ovCopy = _ovSuperHighlight;

                StreetPart partCopy = _partSuperHighlight;

                _partSuperHighlight = null;
                _ovSuperHighlight = null;
                _ovmatSuperHighlightSaved = null;

                foreach (IOverlayHighlight ovhl in _curHightlights)
                {
                    if (ovhl.Overlay.Equals(ovCopy))
                    {
                        SetPartOverlayVisibility(partCopy, _ovSuperHighlight);
                        ovhl.Visible = ovhl.Overlay.Visible;
                        break;
                    }
                        
                }
            }
        }

        public void SetPartOverlayVisibility(StreetPart part)
        {
            SetPartOverlayVisibility(part, _ovSuperHighlight);
        }

        /// <summary>
        /// A part is visible only when ShowParts and its own Show flag are set, and with HideDone
        /// it is hidden when its status is DONE or MARKED_extern. With ShowOnlySelected it must
        /// also be the super-highlighted overlay or be in the selection. Example: ShowParts true,
        /// part shown, status DONE and HideDone true give an invisible part.
        /// </summary>
        private void SetPartOverlayVisibility(StreetPart part, IOverlay ovSuperOverlay)
        {
            bool bProvinceStreetVisible = part.Parent.Parent.Show;
            bool bStreetVisible = part.Parent.Show;
            bool bPartVisible =
                part.Show &&
                (!HideDone || ((part.Status != StreetPartWorkingStatus.DONE) && part.Status != StreetPartWorkingStatus.MARKED_extern));

            if (ShowOnlySelected)
            {
                part.Overlay.Visible = ShowParts & bPartVisible && (part.Overlay.Equals(ovSuperOverlay) || _curOverlays.Contains(part.Overlay));
            }
            else
            {
                part.Overlay.Visible = ShowParts & bPartVisible;
            }

            if (part.Overlay.Visible)
            {
                if (part.Overlay.Equals(ovSuperOverlay))
                {
                    // in this case you want to see the original, not the colorized highlight if there is one
                    foreach (IOverlayHighlight ovhl in _curHightlights)
                    {
                        if (ovhl.Overlay.Equals(part.Overlay))
                        {
                            ovhl.Visible = false;
                        }
                    }
                }
                else
                {
                    // enable or disable the highlight according to the superoverlay
                    foreach (IOverlayHighlight ovhl in _curHightlights)
                    {
                        if (ovhl.Overlay.Equals(part.Overlay))
                        {
                            ovhl.Visible = true;
                        }
                    }
                }
            }

            // A part switched off in the data is also dropped from the selection, which raises
            // HighlightModified if the part was selected.
            if (!part.Show)
            {
                RemoveHighlight(part.Overlay);
            }
        }

        /// <summary>
        /// Compares by reference, so asking again for the current part changes nothing and does not
        /// render. Otherwise the previous super highlight is restored first, so only one part
        /// carries the yellow material at a time.
        /// </summary>
        public void SetSuperHighlight(StreetPart partSuper)
        {
            if (partSuper != _partSuperHighlight)
            {
                ResetSuperHighlight();

                _partSuperHighlight = partSuper;
                _ovSuperHighlight = partSuper.Overlay;

                // make non-highlight part of the overlay transparent

                IOverlayMaterial ovmat = _ovSuperHighlight.GetPartMaterial(0);
                ovmat.Alpha = 0.0f;
                _ovSuperHighlight.SetPartMaterial(0, ovmat);

                // set overlay highlight color
                _ovmatSuperHighlightSaved = _ovSuperHighlight.GetPartMaterial(1);
                _ovSuperHighlight.SetPartMaterial(1, _ovmatSuperHighlight);

                _ovSuperHighlight.Visible = true;

                // In Super Highlight mode we never show the standard highlight
                foreach (IOverlayHighlight ovhl in _curHightlights)
                {
                    if (ovhl.Overlay.Equals(_ovSuperHighlight))
                    {
                        ovhl.Visible = false;
                    }
                }

                _runtime.Render();
            }
        }

        /// <summary>
        /// All public AddHighLight overloads add to the selection. Only Blink passes bAdd false,
        /// which gives temporary highlights that are not kept in the selection.
        /// </summary>
        public void AddHighLight(List<IOverlay> listOv)
        {
            AddHighLight(listOv, false);
        }

        public void AddHighLight(IOverlay ov)
        {
            AddHighLight(new List<IOverlay>() { ov });
        }
        public void AddHighLight(IOverlay ov, bool bBlink)
        {
            AddHighLight(new List<IOverlay>() { ov }, bBlink);
        }

        public void AddHighLight(List<IOverlay> listOv, bool bBlink)
        {
            AddHighLight(listOv, bBlink, true);
        }

        public void Blink(List<IOverlay> listOv)
        {
            AddHighLight(listOv, true, false);
        }
        /// <summary>
        /// Creates the highlighting context on first use. Overlays that are already highlighted are
        /// removed from the caller's list, so the passed list is modified, and when blinking, their
        /// existing highlights join the blink list. Each remaining overlay gets a new highlight in
        /// the complementary colour of its OverlayTag colour. When bAdd is set, that highlight is
        /// appended to both parallel lists.
        /// </summary>
        private void AddHighLight(List<IOverlay> listOv, bool bBlink, bool bAdd)
        {
            if (_highlightingContext == null)
                _highlightingContext = _highlightingService.GetContext("RoadConditionOverlayHighLights");

            // Allocated only when blinking, and each use below is guarded by bBlink.
            List<IOverlayHighlight> listBlink = bBlink ? new List<IOverlayHighlight>(listOv.Count) : null;

            List<IOverlay> listAlreadyContained = new List<IOverlay>();
            if (_curHightlights.Count > 0)
            {
                // if some of the overlays are already highlighted, 
                // do not readd them and put them into the list of blinkers and already contained
                foreach (IOverlay ov in listOv)
                {
                    foreach (IOverlayHighlight hl in _curHightlights)
                    {
                        if (hl.Overlay.Equals(ov))
                        {
                            if (bBlink)
                                listBlink.Add(hl);

                            listAlreadyContained.Add(ov);
                        }
                    }
                }

                // remove the overlays which are already contained from the overlaylist
                foreach (IOverlay ov in listAlreadyContained)
                {
                    listOv.Remove(ov);
                }
            }

            if (listOv.Count > 0)
            {
                foreach (IOverlay ov in listOv)
                {
                    // The cast requires each overlay's Tag to be an OverlayTag; any other tag
                    // throws here.
                    Color color = Shared.Classes.Tools.ColorComplementaryColor(((OverlayTag)ov.Tag).Color);
                    IOverlayHighlight ovhl = _highlightingContext.AddOverlay(ov, color, 0.25f);
                    if (bBlink)
                        listBlink.Add(ovhl);

                    if (bAdd || listAlreadyContained.Contains(ovhl.Overlay))
                    {
                        _curHightlights.Add(ovhl);
                        _curOverlays.Add(ovhl.Overlay);
                        bAdd = true;
                    }
                } 

                // Visibility is recomputed for all parts after adding, and the event fires only if
                // something joined the selection.
                ResetOverlayVisibility();
                if (bAdd)
                    FireHighlightModifiedEvent();
            }

            // if we're in blink mode, start the timer for that
            if (bBlink && listBlink.Count > 0)
            {
                // just in case
                if (_timerBlink != null)
                    _timerBlink.Dispose();

                _timerBlink = null;
                _iTimerBlink = 0;

                // With due time 0 and a 100 ms period, the first tick comes immediately. Eight
                // toggles therefore take about 0.8 s before the ninth tick ends the blink.
                _timerBlink = new System.Threading.Timer(Blink, listBlink, 0, 100);
            }
 
        }

        /// <summary>
        /// Re-posts itself from the pool thread so the work runs on the UI thread. If the form is
        /// already disposed, the tick is dropped.
        /// </summary>
        private void Blink(object state)
        {
            // The timer ticks on a pool thread; the work itself runs on the UI thread.
            if (_form.InvokeRequired)
            {
                if (!_form.IsDisposed)
                    _form.BeginInvoke(new Action<object>(Blink), state);
                return;
            }

            List<IOverlayHighlight> listBlink = state as List<IOverlayHighlight>;
            if (listBlink != null && listBlink.Count > 0)
            {
                // Because of the post-increment, ticks that see 0 to 7 proceed and leave the
                // counter at 1 to 8. Highlights show on odd counts (1, 3, 5, 7) and hide on even
                // ones, so they end hidden after the eighth toggle.
                if (_iTimerBlink++ < 8)
                {
                    bool bShow = (_iTimerBlink % 2) == 1;

                    foreach (IOverlayHighlight ovhl in listBlink)
                    {
                        ovhl.Visible = bShow;
                    }

                    _runtime.Render();
                    return;
                }
            }

            // On the ninth tick the timer is detached before disposal, so a tick that was already
            // queued finds _timerBlink null and only renders. Each blinked overlay's part gets its
            // visibility recomputed, and highlights made only for blinking, which are not in the
            // selection, are disposed.
            if (_timerBlink != null)
            {
                System.Threading.Timer tmpTimer = _timerBlink;

                _timerBlink = null;
                tmpTimer?.Dispose();

                if (listBlink != null)
                {
                    foreach (IOverlayHighlight ovhl in listBlink)
                    {
                        SetPartOverlayVisibility(_dataManager.GetPartFromOverlay(ovhl.Overlay));

                        if (!_curHightlights.Contains(ovhl))
                            ovhl.Dispose();
                    }

                    listBlink.Clear();
                }
            }

            _runtime.Render();
        }

        /// <summary>
        /// Empties the selection lists without disposing the highlight objects, then disposes the
        /// context, so the next AddHighLight creates a fresh one.
        /// </summary>
        public void OnLoggedOut()
        {
            _curOverlays.Clear();
            _curHightlights.Clear();
            FireHighlightModifiedEvent();

            _partSuperHighlight = null;
            _ovSuperHighlight = null;
            _ovmatSuperHighlightSaved = null;

            if (_highlightingContext != null)
            {
                _highlightingContext.Dispose();
                _highlightingContext = null;
            }
        }

        /// <summary>
        /// Unsubscribes first so the handler runs once per form. The context is disposed and the
        /// lists are emptied without raising HighlightModified.
        /// </summary>
        private void ParentOnClosed(object sender, System.EventArgs eventArgs)
        {
            _form.Closed -= ParentOnClosed;
            if (_highlightingContext != null)
            {
                _highlightingContext.Dispose();
                _highlightingContext = null;
            }

            _curHightlights.Clear();
            _curOverlays.Clear();
        }

        public void OnRenderControlProcessCmdKey(ref Message msg, Keys keyData, out bool bCancel)
        {
            bCancel = false;
        }

        public void OnRenderControlKeyDown(KeyEventArgs e, out bool bCancel)
        {
            IsControlPressed = e.Control;
            bCancel = false;
        }

        public void OnRenderControlKeyUp(KeyEventArgs e, out bool bCancel)
        {
            IsControlPressed = e.Control;
            bCancel = false;
        }

        public void OnKeyboardListenerUnregistered()
        {
        }

        public void OnRenderControlMouseDown(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        public void OnRenderControlMouseMove(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        /// <summary>
        /// A press followed by movement counts as a drag and is ignored. An overlay the data
        /// manager cannot map to a data index is reported as null, so subscribers also hear about
        /// clicks on empty space or on other overlays. Only when there is a subscriber is the event
        /// cancelled and the render control given focus and mouse capture.
        /// </summary>
        public void OnRenderControlMouseUp(MouseEventArgs args, bool bMouseMovedAfterDown, out bool bCancelEvent)
        {
            bCancelEvent = false;
            if (bMouseMovedAfterDown)
                return;

            IOverlay labelOv = _form._iCityViewer.GetOverlayAtPosition(args.X, args.Y);

            int iDataIndex = -1;
            if (labelOv != null)
            {
                if (-1 == (iDataIndex = _dataManager.GetDataIndexFromOverlay(labelOv)))
                {
                    labelOv = null;
                }
            }

            if (OverlayClicked != null)
            {
                OverlayClicked(this, new EventArgs<Triple<IOverlay, MouseButtons, Point>>(new Triple<IOverlay, MouseButtons, Point>(labelOv, args.Button, new Point(args.X, args.Y))));
                bCancelEvent = true;
                Native.SetFocus(_runtime.RenderControlHandle);
                Native.SetCapture(_runtime.RenderControlHandle);
            }
        }

        public void OnRenderControlMouseMoveIntermittent(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        public void OnRenderControlMouseWheel(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
        }

        /// <summary>
        /// Handles left double clicks only. An overlay under the cursor that maps to road-condition
        /// data is added to the selection and made the super highlight; with bShowmenu false, the
        /// else branch is the one taken. HighlightModified is then raised here as well, after any
        /// raise from AddHighLight, and the view is rendered.
        /// </summary>
        public void OnRenderControlMouseDoubleClick(MouseEventArgs args, out bool bCancelEvent)
        {
            bCancelEvent = false;
            if (args.Button != MouseButtons.Left)
                return;

            bool bRender = false;
            IOverlay ov;
            if ((ov = _objectIdService.GetObjectId(args.X, args.Y) as IOverlay) != null)
            {
                int iDataIndex;
                if (-1 != (iDataIndex = _dataManager.GetDataIndexFromOverlay(ov)))
                {
                    IOverlayHighlight hl = ContainsOverlay(_curHightlights, ov);

                    bool bShowmenu = false;


                    if (hl != null && bShowmenu)
                    {
                        _curOverlays.Remove(hl.Overlay);
                        _curHightlights.Remove(hl);
                        hl.Dispose();
                    }
                    else
                    {
                        if (bShowmenu && (!IsControlPressed && _curHightlights.Count > 0))
                        {
                            foreach (IOverlayHighlight o in _curHightlights)
                            {
                                o.Dispose();
                            }

                            _curOverlays.Clear();
                            _curHightlights.Clear();
                        }

                        AddHighLight(ov);
                        SetSuperHighlight(_dataManager.GetPartFromOverlay(ov));

                        bCancelEvent = true;
                    }

                    FireHighlightModifiedEvent();
                    
                    bRender = true;
                }
            }

            if (bRender)
                _runtime.Render();
        }

        public void OnMouseListenerUnregistered()
        {

        }
    }
}
