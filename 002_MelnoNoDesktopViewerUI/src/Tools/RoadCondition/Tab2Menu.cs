/*
 * Provides the context menu of the streets grid on the form's second tab; each row carries a
 * Street in its Tag and a checkbox in column 0. Show, hide and invert write the checkbox, then
 * pass the same Show value down through the street, its sections and their parts, updating each
 * part's overlay through the highlighter. Afterwards the sections grid is refreshed for the
 * current street and the viewer renders once. Add all gathers the overlays of every part under the
 * selected streets and adds them as highlights.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    partial class Tab2Menu : ContextMenuStrip
    {
        private readonly ICityViewer _ctrlViewer;
        private readonly RoadConditionForm _form;
        private readonly RoadConditionParts _formParts;


        internal Tab2Menu(ICityViewer ctrlViewer, RoadConditionForm form, RoadConditionParts formParts)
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
        /// Looked up through the form on each access, so the menu works on whatever grid the second
        /// tab holds at that moment.
        /// </summary>
        private DataGridView _gv
        {
            get { return _form._tab2._gvStreets; }
        }


        private void OnShowAllClick(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in _gv.Rows)
            {
                ((DataGridViewCheckBoxCell)row.Cells[0]).Value = true;

                SetRowValue(row, true);
            }

            // The sections grid is refreshed after the loop so the third tab shows the Show values
            // that SetRowValue just changed. Render runs once for all rows rather than once per
            // row.
            _form._tab3.RefreshGridView(_form._tab2.CurrentStreet);
            _form.Runtime.Render();
        }

        private void OnHideAllClick(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in _gv.Rows)
            {
                ((DataGridViewCheckBoxCell)row.Cells[0]).Value = false;

                SetRowValue(row, false);
            }

            _form._tab3.RefreshGridView(_form._tab2.CurrentStreet);
            _form.Runtime.Render();
        }

        private void OnInvertSelectionClick(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in _gv.Rows)
            {
                var cell = (DataGridViewCheckBoxCell)row.Cells[0];
                // The cast needs each checkbox value to hold a bool. An unchecked row becomes
                // true, and its street, sections and parts are then all shown.
                var bValue = !(bool)cell.Value;
                cell.Value = bValue;

                SetRowValue(row, bValue);
            }

            _form._tab3.RefreshGridView(_form._tab2.CurrentStreet);
            _form.Runtime.Render();
        }

        private void OnAddAllClick(object sender, EventArgs eventArgs)
        {
            var overlays = new List<IOverlay>();
            // Only selected rows are read. A selected street with two sections of three and four
            // parts adds seven overlays, which go to the highlighter in one call.
            foreach (DataGridViewRow row in _gv.SelectedRows)
            {
                var street = (Street)row.Tag;
                foreach (var section in street )
                {
                    foreach (var part in section.StreetParts)
                    {
                        overlays.Add(part.Overlay);
                    }
                }
            }
            _form._highlighter.AddHighLight(overlays);
        }


        /// <summary>
        /// The street is enumerated to get its sections, so one row touches every part under that
        /// street. Each part's overlay visibility is updated right after its Show flag is set.
        /// </summary>
        private void SetRowValue(DataGridViewRow row, bool bValue)
        {
            // zet de waarde van overlay en section op dezelfde waarde als de street
            var street = (Street)row.Tag;
            street.Show = bValue;

            foreach (var section in street)
            {
                section.Show = bValue;
                foreach (var part in section.StreetParts)
                {
                    part.Show = bValue;
                    _form._highlighter.SetPartOverlayVisibility(part);
                }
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
