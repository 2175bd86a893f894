/*
 * Supplies the right-click menu for a grid of street parts, where each row's Tag holds a
 * StreetPart. Every click acts on the row of the grid's current cell. Remove and clear go to the
 * form's highlighter. Copy, paste, screenshot editing and jumping go to the RoadConditionParts
 * object. The select items map the part's overlay back to a part and select it, its parent section
 * or its grandparent street on the form's tabs.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    [ComVisible(false)]
    partial class RoadConditionPartsMenu : ContextMenuStrip
    {
        private readonly ICityViewer _ctrlViewer;
        private readonly RoadConditionForm _form;
        private readonly RoadConditionParts _formParts;
        private readonly DataGridView _gvLeft;


        /// <summary>
        /// InitializeComponent runs first because it creates the menu items that the handlers below
        /// are attached to.
        /// </summary>
        internal RoadConditionPartsMenu(ICityViewer ctrlViewer, RoadConditionForm form, RoadConditionParts formParts, DataGridView gvLeft)
        {
            InitializeComponent();

            _ctrlViewer = ctrlViewer;
            _form = form;
            _formParts = formParts;
            _gvLeft = gvLeft;

            _tsiRemove.Click  += OnRemoveClick;
            _tsiClearAll.Click  += OnClearAllClick;
            _tsiCopy.Click  += OnCopyClick;
            _tsiPaste.Click += OnPasteClick;
            _tsiJumpToPart.Click += OnJumpToPartClick;
            _tsiSelectPart.Click += OnSelectPartClick;
            _tsiSelectSection.Click += OnSelectSectionClick;
            _tsiSelectStreet.Click += OnSelectStreetClick;
            _tsiEditScreenshot.Click += OnEditScreenshotOnClick;
        }


        /// <summary>
        /// Resolves the part from the row that holds the grid's current cell, so a current cell
        /// must exist and that row's Tag must be a StreetPart. The part is read again on every
        /// access and is not cached.
        /// </summary>
        private StreetPart StreetPart
        {
            get
            {
                var currentCell = _gvLeft.CurrentCell;
                return (StreetPart)_gvLeft.Rows[currentCell.RowIndex].Tag;
            }
        }

        /// <summary>
        /// Uses the same current-cell lookup as StreetPart, then returns that part's overlay.
        /// </summary>
        private IOverlay Overlay
        {
            get
            {
                var currentCell = _gvLeft.CurrentCell;
                var streetPart = (StreetPart)_gvLeft.Rows[currentCell.RowIndex].Tag;
                return streetPart.Overlay;
            }
        }

        private Highlighter _highlighter
        {
            get { return _form._highlighter; }
        }


                

        private void OnEditScreenshotOnClick(object sender, EventArgs eventArgs)
        {
            _formParts.OpenEditScreenshotDialog();
        }

        private void OnPasteClick(object sender, EventArgs eventArgs)
        {
            _formParts.ClipboardPasteSelected();
        }

        private void OnCopyClick(object sender, EventArgs eventArgs)
        {
            _formParts.ClipboardCopySelected();
        }

        private void OnClearAllClick(object sender, EventArgs eventArgs)
        {
            _form._highlighter.ClearHighlights();
        }

        private void OnRemoveClick(object sender, EventArgs eventArgs)
        {
            _form._highlighter.RemoveHighlight(Overlay);
        }

        /// <summary>
        /// Passes the part of the current-cell row, not the grid's selected rows.
        /// </summary>
        private void OnJumpToPartClick(object sender, EventArgs eventArgs)
        {
            _formParts.JumpToPartAndAdd(StreetPart);
        }

        private void OnSelectPartClick(object sender, EventArgs e)
        {
            if (Overlay == null) return;

            // The overlay is read again and mapped back to a part through the form's data manager,
            // and true is passed on to the tab's SelectPart.
            var part = _form._dataManager.GetPartFromOverlay(Overlay);
            _form._tab4.SelectPart(part, true);
            
        }

        private void OnSelectSectionClick(object sender, EventArgs e)
        {
            if (Overlay == null) return;

            var part =  _form._dataManager.GetPartFromOverlay(Overlay);
            // part.Parent is the section that owns the part.
            _form._tab3.SelectSection(part.Parent, true);
        }

        private void OnSelectStreetClick(object sender, EventArgs e)
        {
            if (Overlay == null) return;
            
            var part = _form._dataManager.GetPartFromOverlay(Overlay);
            // part.Parent.Parent climbs from part to section to street, so the street tab is asked
            // for the street that contains the clicked part.
            _form._tab2.SelectStreet(part.Parent.Parent, true);
        }

        private void OnContextMenuOpening(object sender, CancelEventArgs e)
        {
        }

        private void OnContextMenuClosed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            if ( Tag != null )
                switch ( e.CloseReason )
                {
                }
        }
    }
}
