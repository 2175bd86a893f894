/*
 * Lists the street parts behind the currently highlighted overlays and shows their condition
 * details beside them. The highlighter's HighlightModified event reaches OnHighlightModified,
 * which is moved onto the UI thread, maps each overlay to its part and drops duplicates. ShowParts
 * then rebuilds the left grid, keeping each part in its row's Tag, and passes the same list to the
 * PartDetailGrid. The public methods act on the left grid's current row or selected rows and read
 * the part from that Tag. The screenshot dialog edits the part's ScreenShots list directly and
 * only afterwards hands the list to the part's binding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using Shared.UI.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    /// <summary>
    /// The road condition parts window: on the left the street parts whose overlays are
    /// highlighted, on the right their condition details (a PartDetailGrid), below the panorama
    /// that the model view shows. The left grid's context menu jumps to, selects, copies and
    /// pastes parts and edits their screenshots.
    /// </summary>
    [ComVisible(false)]
    internal class RoadConditionParts : TemplateToolWindow
    {
        /// <summary>
        /// The form supplies the highlighter, the data manager and the viewer that every handler
        /// below uses.
        /// </summary>
        private readonly RoadConditionForm _form;
        private readonly PartDetailGrid _grid;
        private readonly DataGridView _gvLeft;
        internal readonly DataGridView _gvRight;
        internal readonly Label _labelCurrentPanorama;

        public RoadConditionParts(RoadConditionForm form)
            : base(form.ControlViewer, ToolCategory.AnalysisSimulation)
        {
            _form = form;
            Text = "Road condition parts";
            HideOnClose = true;
            DockAreas = DockAreas.Float | DockAreas.DockLeft | DockAreas.DockRight | DockAreas.DockBottom;

            var split = new SplitContainer { Dock = DockStyle.Fill, SplitterDistance = 220 };
            _gvLeft = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                ReadOnly = true,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            // The columns are filled by position from part.GetRowValues() in ShowParts, so their
            // order and count must match the array that method returns.
            _gvLeft.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Show", HeaderText = "", FillWeight = 20 });
            _gvLeft.Columns.Add(new DataGridViewTextBoxColumn { Name = "PartName", HeaderText = "Part" });
            _gvLeft.Columns.Add(new DataGridViewTextBoxColumn { Name = "Status", HeaderText = "Status", FillWeight = 60 });
            _gvLeft.CellMouseDown += OnLeftCellMouseDown;
            _gvLeft.CellDoubleClick += OnLeftCellDoubleClick;
            // PartDetailGrid sizes the grid to its cells (AutoSize); docked to fill, Mono's grid resizes and repaints without end
            _gvRight = new DataGridView { AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };
            // The right grid is not docked, so this panel scrolls when the auto-sized grid grows
            // larger than the panel.
            split.Panel2.AutoScroll = true;
            split.Panel1.Controls.Add(_gvLeft);
            split.Panel2.Controls.Add(_gvRight);
            _labelCurrentPanorama = new Label { Dock = DockStyle.Bottom, Height = 20, AutoEllipsis = true };
            // WinForms docks children from the last one added to the first, so the bottom label
            // claims its strip first and the split then fills what is left. Swapping these two
            // adds would let the split cover the label.
            _pnlContent.Controls.Add(split);
            _pnlContent.Controls.Add(_labelCurrentPanorama);

            // The detail grid fills _gvRight and receives its parts from ShowParts through Set.
            _grid = new PartDetailGrid(form, _gvRight);
            // The menu gets this window and the left grid, so its actions can work with the rows
            // and call the public methods below.
            _gvLeft.ContextMenuStrip = new RoadConditionPartsMenu(form._iCityViewer, form, this, _gvLeft);
            _form._highlighter.HighlightModified += OnHighlightModified;
            // the detail grid binds only once shown: parts highlighted while the window was hidden are listed again
            VisibleChanged += (s, e) => { if (Visible) OnHighlightModified(this, new EventArgs<ReadOnlyCollection<IOverlay>>(_form._highlighter.Selected)); };
        }

        /// <summary>The parts of the rows selected in the left grid.</summary>
        private List<StreetPart> SelectedParts
        {
            // Every row's Tag is set in ShowParts, so the cast holds. The order follows
            // SelectedRows, not the order the rows are shown in.
            get { return _gvLeft.SelectedRows.Cast<DataGridViewRow>().Select(r => (StreetPart)r.Tag).ToList(); }
        }

        private StreetPart CurrentPart
        {
            // This is null when the grid has no current cell, for example after ShowParts has
            // cleared it or when no part is highlighted.
            get { return _gvLeft.CurrentCell != null ? (StreetPart)_gvLeft.Rows[_gvLeft.CurrentCell.RowIndex].Tag : null; }
        }

        private void OnHighlightModified(object sender, EventArgs<ReadOnlyCollection<IOverlay>> e)
        {
            // The event can be raised off the UI thread. BeginInvoke queues the same sender and
            // arguments for the UI thread and returns at once.
            if (InvokeRequired)
            {
                BeginInvoke(new EventHandler<EventArgs<ReadOnlyCollection<IOverlay>>>(OnHighlightModified), sender, e);
                return;
            }
            var parts = new List<StreetPart>();
            // Several overlays can belong to one part, so Contains keeps each part once. Overlays
            // that map to no part are skipped. For example, overlays A, B and C mapping to P1, P1
            // and null give the list [P1].
            foreach (var overlay in e.Value)
            {
                var part = _form._dataManager.GetPartFromOverlay(overlay);
                if (part != null && !parts.Contains(part))
                    parts.Add(part);
            }
            ShowParts(parts);
        }

        private void ShowParts(IList<StreetPart> parts)
        {
            // Clearing the rows also drops the selection and the current cell, so CurrentPart and
            // SelectedParts start empty after every highlight change.
            _gvLeft.Rows.Clear();
            foreach (var part in parts)
            {
                int i = _gvLeft.Rows.Add(part.GetRowValues());
                _gvLeft.Rows[i].Tag = part;
            }
            _grid.Set(parts);
        }

        private void OnLeftCellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // The context menu works on the current cell: a right click makes its cell current.
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                // A right click on a row that is already selected keeps the whole multi-selection,
                // so the menu acts on all selected rows. A click on any other row replaces the
                // selection with that row.
                if (!_gvLeft.Rows[e.RowIndex].Selected)
                    _gvLeft.ClearSelection();
                _gvLeft.CurrentCell = _gvLeft.Rows[e.RowIndex].Cells[e.ColumnIndex];
                _gvLeft.Rows[e.RowIndex].Selected = true;
            }
        }

        private void OnLeftCellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // RowIndex is -1 when the header is double-clicked, and there is no part there.
            if (e.RowIndex >= 0)
                JumpToPart((StreetPart)_gvLeft.Rows[e.RowIndex].Tag);
        }

        /// <summary>Flies the camera to the part's overlay and marks it as the super highlight.</summary>
        public void JumpToPart(StreetPart part)
        {
            if (part == null || part.Overlay == null)
                return;
            // The part is marked as the super highlight before the camera moves to its overlay's
            // bounding box.
            _form._highlighter.SetSuperHighlight(part);
            _form._iCityViewer.NavigateTo(part.Overlay.BoundingBox, null);
        }

        /// <summary>Adds the part's overlay to the highlighted ones, then jumps to it.</summary>
        public void JumpToPartAndAdd(StreetPart part)
        {
            if (part == null || part.Overlay == null)
                return;
            // This check keeps an overlay that is already highlighted from being added a second
            // time.
            if (!_form._highlighter.Selected.Contains(part.Overlay))
                _form._highlighter.AddHighLight(part.Overlay);
            JumpToPart(part);
        }

        /// <summary>Puts the current part's values on the clipboard as text.</summary>
        public void ClipboardCopySelected()
        {
            // Only the current part is copied, even when several rows are selected.
            var binding = _grid.GetBinding(CurrentPart);
            if (binding != null)
                Clipboard.SetText(StreetPartBinding.GetCopyClipBoardValues(binding));
        }

        /// <summary>Sets the values on the clipboard to every selected part.</summary>
        public void ClipboardPasteSelected()
        {
            if (!Clipboard.ContainsText())
                return;
            // Parts that have no binding in the detail grid are left out. The grid is refreshed
            // only when the paste reports a change.
            var bindings = SelectedParts.Select(p => _grid.GetBinding(p)).Where(b => b != null).ToList();
            if (StreetPartBinding.SetCopyClipBoardValues(Clipboard.GetText(), bindings))
                _grid.RefreshGridValues();
        }

        /// <summary>Lists the current part's screenshots: open, remove, or take a new one.</summary>
        public void OpenEditScreenshotDialog()
        {
            var part = CurrentPart;
            // The screenshot folder is derived from the configuration's folder, so nothing happens
            // until a configuration is loaded.
            if (part == null || !_form._dataManager.ConfigurationLoaded)
                return;
            // Screenshots are kept in a Screenshots folder next to config.xml. The part stores
            // only their file names.
            string strFolder = Path.Combine(_form._dataManager.Config.WorkingDirectory, "Screenshots");
            using (var dlg = new Form { Text = part.Name, ClientSize = new Size(360, 240), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            {
                var list = new ListBox { Location = new Point(8, 8), Size = new Size(256, 224) };
                var btnAdd = new Button { Text = "New", Location = new Point(272, 8), Size = new Size(80, 26) };
                var btnOpen = new Button { Text = "Open", Location = new Point(272, 40), Size = new Size(80, 26) };
                var btnRemove = new Button { Text = "Remove", Location = new Point(272, 72), Size = new Size(80, 26) };
                var btnClose = new Button { Text = "Close", DialogResult = DialogResult.OK, Location = new Point(272, 206), Size = new Size(80, 26) };
                // The list box is always rebuilt from part.ScreenShots, which is the only record,
                // after each change.
                Action fill = () =>
                {
                    list.Items.Clear();
                    if (part.ScreenShots != null)
                        list.Items.AddRange(part.ScreenShots.Cast<object>().ToArray());
                };
                btnAdd.Click += (s, e) =>
                {
                    string fn = StreetPartBinding.GetNextScreenShotName(part);
                    // The folder is created only when a screenshot is actually taken.
                    Directory.CreateDirectory(strFolder);
                    string strPath = Path.Combine(strFolder, fn);
                    // If the save fails, the name is not recorded, so the list names only files
                    // the viewer reported as saved.
                    if (!_form._iCityViewer.SaveScreenshot(strPath, ImageFileFormat.Jpg))
                    {
                        TemplateMessageBox.ShowDialog(dlg, "Screenshot failed", fn, SystemIcons.Error, MessageBoxButtons.OK, null, null, true);
                        return;
                    }
                    if (part.ScreenShots == null)
                        part.ScreenShots = new List<string>();
                    part.ScreenShots.Add(fn);
                    fill();
                };
                btnOpen.Click += (s, e) =>
                {
                    if (list.SelectedItem == null)
                        return;
                    // The path is rebuilt from the stored file name. Process.Start opens it with
                    // the program the shell associates with the file, and a missing file is
                    // ignored without a message.
                    string strPath = Path.Combine(strFolder, (string)list.SelectedItem);
                    if (File.Exists(strPath))
                        Process.Start(strPath);
                };
                btnRemove.Click += (s, e) =>
                {
                    if (list.SelectedItem == null)
                        return;
                    // ScreenShots cannot be null here, because the list box items come from it.
                    // Only the name is removed; the image file stays on disk.
                    part.ScreenShots.Remove((string)list.SelectedItem);
                    fill();
                };
                dlg.Controls.AddRange(new Control[] { list, btnAdd, btnOpen, btnRemove, btnClose });
                dlg.AcceptButton = btnClose;
                fill();
                dlg.ShowDialog(this);
            }
            // This step runs after the modal dialog closes, whatever happened in it. The binding
            // receives the possibly changed list, and the grid is refreshed.
            var binding = _grid.GetBinding(part);
            if (binding != null)
                binding.SetScreenShots(part.ScreenShots);
            _grid.RefreshGridValues();
        }
    }
}
