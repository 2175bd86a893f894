/*
 * Provides the context menu of the sections grid on the third tab; each row's Tag is a
 * StreetSection and column 0 is a checkbox. Show, hide and invert set the checkbox and give the
 * section and each of its parts the same Show value. Each part's overlay is updated through the
 * highlighter, then the viewer renders once. Add all collects the overlays of all parts in the
 * selected sections and adds them as highlights in one call.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    partial class Tab3Menu : ContextMenuStrip
    {
        private readonly ICityViewer _ctrlViewer;
        private readonly RoadConditionForm _form;
        private readonly RoadConditionParts _formParts;


        internal Tab3Menu(ICityViewer ctrlViewer, RoadConditionForm form, RoadConditionParts formParts)
        {
            InitializeComponent();

            _ctrlViewer = ctrlViewer;
            _form = form;
            _formParts = formParts;

            _tsiShowAll.Click += OnShowAllClick;
            _tsiHideAll.Click += OnHideAllClick;
            _tsiInvertSelection.Click += OnInvertSelectionClick;
            _tsiAddAll.Click += OnAddAllClick;
        }


        /// <summary>
        /// Read through the form on each access, so it is the sections grid the third tab holds at
        /// that moment.
        /// </summary>
        private DataGridView _gv
        {
            get { return _form._tab3._gvSections; }
        }


        private void OnShowAllClick(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in _gv.Rows)
            {
                ((DataGridViewCheckBoxCell)row.Cells[0]).Value = true;

                SetRowValue(row, true);
            }
            // Render runs once after every row has been updated, not per row.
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
                // Each checkbox value must hold a bool for this cast. A checked row turns false
                // and hides the section together with all its parts.
                var bValue = !(bool)cell.Value;
                cell.Value = bValue;

                SetRowValue(row, bValue);
            }

            _form.Runtime.Render();
        }

        private void OnAddAllClick(object sender, EventArgs eventArgs)
        {
            var overlays = new List<IOverlay>();
            // Only selected rows count: two selected sections with two and five parts give seven
            // overlays.
            foreach (DataGridViewRow row in _gv.SelectedRows)
            {
                var section = (StreetSection)row.Tag;
                foreach (var part in section.StreetParts)
                {
                    overlays.Add(part.Overlay);
                }
            }
            _form._highlighter.AddHighLight(overlays);
        }


        /// <summary>
        /// The street that owns the section is left unchanged; only the section and its parts get
        /// the new Show value.
        /// </summary>
        private void SetRowValue(DataGridViewRow row, bool bValue)
        {
            // zet de waarde van alle overlays op dezelfde waarde als de section
            var section = (StreetSection)row.Tag;
            section.Show = bValue;
            foreach (var part in section.StreetParts)
            {
                part.Show = bValue;
                _form._highlighter.SetPartOverlayVisibility(part);
            }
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
