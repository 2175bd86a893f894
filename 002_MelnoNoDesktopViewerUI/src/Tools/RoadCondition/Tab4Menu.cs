/*
 * Provides the context menu of the parts grid on the fourth tab; each row's Tag is a StreetPart
 * and column 0 is a checkbox. Show, hide and invert set the checkbox and the part's Show flag,
 * then update its overlay through the highlighter before one render. Add highlights the overlays
 * of the selected rows, and add all does the same for every row. Jump hands the first selected
 * part to RoadConditionParts.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    partial class Tab4Menu : ContextMenuStrip
    {
        private readonly ICityViewer _ctrlViewer;
        private readonly RoadConditionForm _form;
        private readonly RoadConditionParts _formParts;


        internal Tab4Menu(ICityViewer ctrlViewer, RoadConditionForm form, RoadConditionParts formParts)
        {
            InitializeComponent();

            _ctrlViewer = ctrlViewer;
            _form = form;
            _formParts = formParts;

            _tsiShowAll.Click += OnShowAllClick;
            _tsiHideAll.Click += OnHideAllClick;
            _tsiInvertSelection.Click += OnInvertSelectionClick;
            _tsiAddAll.Click += OnAddAllClick;
            _tsiAdd.Click += OnAddClick;
            _tsiJump.Click += OnJumpClick;
        }


        private DataGridView _gv
        {
            get { return _form._tab4._gvParts; }
        }


        private void OnShowAllClick(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in _gv.Rows)
            {
                ((DataGridViewCheckBoxCell)row.Cells[0]).Value = true;

                SetRowValue(row, true);
            }
            _form.Runtime.Render();
        }

        private void OnHideAllClick(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in _gv.Rows)
            {
                ((DataGridViewCheckBoxCell)row.Cells[0]).Value = false;

                SetRowValue(row, false);
            }
            _form.Runtime.Render();
        }


        private void OnInvertSelectionClick(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in _gv.Rows)
            {
                var cell = (DataGridViewCheckBoxCell)row.Cells[0];
                // Each checkbox must hold a bool for this cast. Rows that are checked, unchecked,
                // checked become unchecked, checked, unchecked, and their parts are hidden, shown,
                // hidden.
                var bValue = !(bool)cell.Value;
                cell.Value = bValue;

                SetRowValue(row, bValue);
            }

            _form.Runtime.Render();
        }

        private void OnAddClick(object sender, EventArgs eventArgs)
        {
            var overlays = new List<IOverlay>();
            // Reads only the selected rows, whereas OnAddAllClick below reads every row.
            foreach (DataGridViewRow row in _gv.SelectedRows)
            {
                var part = (StreetPart)row.Tag;
                overlays.Add(part.Overlay);
            }
            _form._highlighter.AddHighLight(overlays);
        }

        private void OnAddAllClick(object sender, EventArgs eventArgs)
        {
            var overlays = new List<IOverlay>();
            // Every row counts here, selected or not, so a grid of five parts adds five overlays.
            foreach (DataGridViewRow row in _gv.Rows)
            {
                var part = (StreetPart)row.Tag;
                overlays.Add(part.Overlay);
            }
            _form._highlighter.AddHighLight(overlays);
        }

        private void OnJumpClick(object sender, EventArgs eventArgs)
        { 
            // The break stops after the first row that SelectedRows yields, so at most one part is
            // jumped to. With no selection, nothing happens.
            foreach (DataGridViewRow row in _gv.SelectedRows)
            {
                var part = (StreetPart)row.Tag;
                _formParts.JumpToPart(part);
                break;
            }
        }


        /// <summary>
        /// Changes only this part's flag. Unlike the street and section menus, no parent or child
        /// objects are touched.
        /// </summary>
        private void SetRowValue(DataGridViewRow row, bool bValue)
        {
            var part = (StreetPart)row.Tag;
            part.Show = bValue;
            _form._highlighter.SetPartOverlayVisibility(part);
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
