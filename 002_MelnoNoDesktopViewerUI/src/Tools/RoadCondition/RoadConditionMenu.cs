/*
 * Serves as the context menu for road-condition overlays, taking the overlay from its Tag and
 * routing clicks to the form's highlighter and tabs. Each time it opens, it copies check states
 * from the highlighter and enables items depending on whether an overlay is set and already
 * selected. The three visibility items share one handler that writes all checks back and resets
 * overlay visibility. The select items map the overlay to a part through the data manager, then
 * walk Parent links up to section and street.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition {
    [System.Runtime.InteropServices.ComVisible(false)]
    internal partial class RoadConditionMenu : ContextMenuStrip {
        private readonly ICityViewer _ctrlViewer;
        private readonly RoadConditionForm _form;
        private readonly RoadConditionParts _formParts;

        internal RoadConditionMenu(ICityViewer ctrlViewer, RoadConditionForm form, RoadConditionParts formParts) {
            InitializeComponent();

            _ctrlViewer = ctrlViewer;
            _form = form;
            _formParts = formParts;

            _tsiAdd.Click += OnAddClick;

            _tsiShowParts.Click += OnUpdatePartVisibility;
            _tsiHideNonSelected.Click += OnUpdatePartVisibility;
            _tsiHideDone.Click += OnUpdatePartVisibility;

            _tsiSelectPart.Click += OnSelectPartClick;
            _tsiSelectSection.Click += OnSelectSectionClick;
            _tsiSelectStreet.Click += OnSelectStreetClick;
        }

        /// <summary>
        /// The caller sets Tag before showing the menu; a Tag that is not an IOverlay yields null
        /// here, and every click handler then does nothing.
        /// </summary>
        private IOverlay Overlay {
            get { return Tag as IOverlay; }
        }

        private Highlighter _highlighter {
            get { return _form._highlighter; }
        }

        #region HighLight

        private void OnAddClick(object sender, System.EventArgs e) {
            if (Overlay != null) {
                _highlighter.AddHighLight(Overlay);
            }
        }

        /// <summary>
        /// All three checks are pushed together, so clicking any one of the items resyncs the full
        /// state before visibility is recomputed.
        /// </summary>
        private void OnUpdatePartVisibility(object sender, System.EventArgs e) {
            _highlighter.ShowParts = this._tsiShowParts.Checked;
            _highlighter.ShowOnlySelected = this._tsiHideNonSelected.Checked;
            _highlighter.HideDone = _tsiHideDone.Checked;
            _highlighter.ResetOverlayVisibility();
        }
        #endregion


        private void OnSelectPartClick(object sender, System.EventArgs e) {
            if (Overlay != null) {
                var part = _form._dataManager.GetPartFromOverlay(Overlay);
                _form._tab4.SelectPart(part, true);
            }
        }

        private void OnSelectSectionClick(object sender, System.EventArgs e) {
            if (Overlay != null) {
                var part = _form._dataManager.GetPartFromOverlay(Overlay);
                // The part's Parent is passed as the section to select on the third tab.
                _form._tab3.SelectSection(part.Parent, true);
            }
        }

        private void OnSelectStreetClick(object sender, System.EventArgs e) {
            if (Overlay != null) {
                var part = _form._dataManager.GetPartFromOverlay(Overlay);
                // Two Parent steps up from the part gives the street selected on the second tab.
                _form._tab2.SelectStreet(part.Parent.Parent, true);
            }
        }

        #region Event processing

        private void OnContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e) {
            var hasFace = Tag != null;

            _tsiSelectSection.Enabled = _tsiSelectStreet.Enabled = _tsiSelectPart.Enabled = hasFace;

            ReadOnlyCollection<IOverlay> selected = _highlighter.Selected;

            // Check states are refreshed from the highlighter first, so the enabling below uses
            // its current values.
            _tsiShowParts.Checked = _form._highlighter.ShowParts;
            _tsiHideDone.Checked = _highlighter.HideDone;
            _tsiHideNonSelected.Checked = _highlighter.ShowOnlySelected;

            var faceSelected = Overlay != null && selected.Contains(Overlay);

            // Add is offered only when the overlay is not already in the highlighter's selection.
            _tsiAdd.Enabled = hasFace && !faceSelected;

            _tsiHideNonSelected.Enabled = _tsiShowParts.Checked;
            _tsiHideDone.Enabled = _tsiShowParts.Checked;
        }

        private void OnContextMenuClosed(object sender, ToolStripDropDownClosedEventArgs e) {
        }

        #endregion
    }
}
