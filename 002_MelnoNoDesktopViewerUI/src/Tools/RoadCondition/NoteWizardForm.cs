/*
 * Edits the condition grade and street-surface override of one street part and manages reusable
 * condition patterns kept as XML files. SetPart loads a part binding, clears the inputs and fills
 * the detail grid, after which text changes in the grade and surface boxes write straight into the
 * part and notify the binding. Tab or Return steps through a fixed focus list, promoting the part
 * to DONE once it has a condition value, and closes the form after the last entry. Patterns are
 * read from the working directory's ConditionPattern folder at construction, and adding or
 * deleting one updates that folder, the in-memory list and the list box together.
 */
using Microsoft.Xna.Framework.Graphics;
using Shared.UI.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
    partial class NoteWizardForm : Form, IWizardForm
    {
        readonly RoadConditionForm _form;
        readonly PartDetailGrid _grid;
        readonly List<Control> _listFocusOrder;
        readonly List<ConditionPattern> _listPattern;
        /// <summary>
        /// Set while SetPart blanks the focus-list text boxes.
        /// </summary>
        bool _bChanging;
        /// <summary>
        /// Comes from the current binding, or from a blank placeholder when SetPart receives null,
        /// so after SetPart it is set even with no selection.
        /// </summary>
        StreetPart _part;
        StreetPartBinding _partbinding;
        /// <summary>
        /// Resolved through the owning form on each access rather than captured once.
        /// </summary>
        RoadConditionDataManager _dataManager { get { return _form._dataManager; } }

        private enum ZWAUNEnum
        {
            nicht_bewerted = 0,
            sehr_schwach = 1,
            schwach = 2,
            deutlich = 3,
            stark = 4,
            sehr_stark = 5
        }

        public NoteWizardForm(RoadConditionForm form)
        {
            InitializeComponent();

            this._form = form;

            _grid = new PartDetailGrid(form, this._gv);
            _listFocusOrder = new List<Control>();
            _listFocusOrder.Add(this._textNote);
            _listFocusOrder.Add(this._btnExit);
            _listPattern = new List<ConditionPattern>();

            // Without the folder the pattern list simply stays empty.
            if (System.IO.Directory.Exists(System.IO.Path.Combine(_dataManager.Config.WorkingDirectory, "ConditionPattern")))
            {
                foreach (var f in System.IO.Directory.GetFiles(System.IO.Path.Combine(_dataManager.Config.WorkingDirectory, "ConditionPattern"), "*.xml"))
                {
                    var p = ConditionPattern.Load(f);
                    // Files that fail to load as a pattern are skipped.
                    if (p != null)
                        _listPattern.Add(p);
                }
                // The first pattern serves as the comparer, so the sort is only possible when at
                // least one pattern exists.
                if (_listPattern.Count > 0)
                    _listPattern.Sort(_listPattern[0]);
                _listBoxPattern.Items.AddRange(_listPattern.ToArray());
            }

            // Focus is set once the form is shown, since a control on a hidden form cannot take
            // focus.
            this.Shown += delegate
            {
                SetInput(0);
            };
            this.Closed += delegate
            {

            };
        }

        void SetInput(int idx)
        {
            Control ctrl = _listFocusOrder[idx];
            ctrl.Focus();
            if (ctrl is TextBox)
            {
                TextBox tb = (TextBox)ctrl;
                tb.ScrollToCaret();
            }
        }

        /// <summary>
        /// Only a bare Tab or Return on a control in the focus list is handled; with the grade box
        /// (index 0) focus moves to Exit, and on Exit (the last index) the form closes. Returning
        /// true swallows the key so the default Tab navigation and Return behaviour do not also
        /// run.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Tab || keyData == Keys.Return)
            {
                int idx = _listFocusOrder.IndexOf(ActiveControl);
                if (idx != -1)
                {
                    SetDone();
                    if (idx < _listFocusOrder.Count - 1)
                        SetInput(idx + 1);
                    else
                        Close();
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        void SetDone()
        {
            if (_partbinding == null)
                return;
            if (_partbinding.Status == StreetPartWorkingStatus.TODO && _part.Condition.ConditionValue != -1)
                _partbinding.Status = StreetPartWorkingStatus.DONE;
        }

        protected override void OnClosed(EventArgs e)
        {
            _grid.Dispose();
            base.OnClosed(e);
        }

        public void SetPart(StreetPartBinding part)
        {
            // Re-selecting the current binding keeps whatever has been typed.
            if (part == _partbinding)
                return;
            _bChanging = true;
            // The focus list holds only the grade box and Exit, so the surface box is not blanked
            // here; ClearFields sets it afterwards against the new part.
            foreach (var c in _listFocusOrder)
            {
                if (c is TextBox)
                    c.Text = "";
            }
            _bChanging = false;

            _partbinding = part;
            bool bPartSet = true;
            // A placeholder binding with index 0 and an empty StreetPart gives the title and
            // ClearFields a part to read, while the grid is shown empty.
            if (part == null)
            {
                part = new StreetPartBinding(0, new StreetPart());
                bPartSet = false;
            }
            this.Text = part.PartName;
            _part = part.GetPart();
            ClearFields(false);
            if (bPartSet)
                _grid.Set(new List<StreetPartBinding>() { part });
            else
                _grid.Set(new List<StreetPartBinding>());
            SetInput(0);
        }

        /// <summary>
        /// The surface box shows the stored override when one exists, otherwise the original shape
        /// value from the configured column; with a negative column index the box is blanked and
        /// the label keeps its previous text. Writing the box runs the surface TextChanged handler
        /// against the current part.
        /// </summary>
        private void ClearFields(bool bClearStatus)
        {
            _textNote.Text = "";


            object ssVal = null;
            if (!string.IsNullOrEmpty(_part.CorrectStreetSurface))
            {
                ssVal = _part.CorrectStreetSurface;
                _labelStreetSurfaceChanged.Text = "(geändert)";
            }
            else if (_form._dataManager.Config.ShapeStreetSurfaceTypeIndex >= 0)
            {
                ssVal = _form._dataManager.GetDbfRowShapeIdx(_part.ShapeIndex)[_form._dataManager.Config.ShapeStreetSurfaceTypeIndex];
                _labelStreetSurfaceChanged.Text = "(original)";
            }
            _textStreetSurface.Text = ssVal != null ? ssVal.ToString() : "";

            // Callers pass true only when a binding exists, because the binding is dereferenced
            // here.
            if (bClearStatus && _partbinding.Status == StreetPartWorkingStatus.DONE)
                _partbinding.Status = StreetPartWorkingStatus.TODO;
        }

        private void OnTextBoxValidating(object sender, CancelEventArgs e)
        {
            TextBox textBox1 = (TextBox)sender;

            // An empty box passes validation.
            if (string.IsNullOrEmpty(textBox1.Text))
                return;

            try
            {
                double.Parse(textBox1.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                // Cancel the event and select the text to be corrected by the user.
                e.Cancel = true;
                // Cancelling keeps focus in the box until the text parses.
                textBox1.Select(0, textBox1.Text.Length);

                // Set the ErrorProvider error with the text to display. 
                this.errorProvider1.SetError(textBox1, ex.Message);
            }
        }

        private void OnTextBoxValidated(object sender, System.EventArgs e)
        {
            TextBox textBox1 = (TextBox)sender;
            // If all conditions have been met, clear the ErrorProvider of errors.
            errorProvider1.SetError(textBox1, "");
        }

        private void OnAlwaysOnTopCheckedChanged(object sender, EventArgs e)
        {
            this.TopMost = _checkAlwaysOnTop.Checked;
        }

        private void OnBtnExitClick(object sender, EventArgs e)
        {
            SetDone();
            this.Close();
        }

        private void OnBtnClearClick(object sender, EventArgs e)
        {
            if (_partbinding != null)
                _partbinding.ClearValues();
            ClearFields(_partbinding != null);
        }

        /// <summary>
        /// The file name comes from StreetPartBinding for this part and is saved under the
        /// Screenshots folder, which is created on demand.
        /// </summary>
        private void OnBtnScreenshotClick(object sender, EventArgs e)
        {
            string fn = StreetPartBinding.GetNextScreenShotName(_part);
            string dirName = System.IO.Path.Combine(_form._dataManager.Config.WorkingDirectory, "Screenshots");
            if (!System.IO.Directory.Exists(dirName))
                System.IO.Directory.CreateDirectory(dirName);
            string pathName = System.IO.Path.Combine(dirName, fn);
            // On failure the part's screenshot list is left untouched.
            if (!_form.Runtime.SaveScreenshot(pathName, ImageFileFormat.Jpg))
            {
                TemplateMessageBox.ShowDialog(this, "Screenshot failed", fn,
                                 System.Drawing.SystemIcons.Error, MessageBoxButtons.OK, null, null, true);
                return;
            }
            // The list is created on the first saved screenshot.
            if (_part.ScreenShots == null)
                _part.ScreenShots = new List<string>();
            _part.ScreenShots.Add(fn);

            if (_partbinding != null)
                _partbinding.SetScreenShots(_part.ScreenShots);
            _grid.RefreshGridValues();
            TemplateMessageBox.ShowDialog(this, "Screenshot saved", pathName,
                             System.Drawing.SystemIcons.Information, MessageBoxButtons.OK, null, null, true);
        }

        /// <summary>
        /// An empty name does nothing; an existing pattern with the same name is removed and
        /// replaced, so names stay unique in the list. The new pattern takes the part's comment,
        /// condition and surface override and is written to the ConditionPattern folder.
        /// </summary>
        private void OnBtnNewPatternClick(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_textPatternName.Text))
            {
                ConditionPattern p = null;
                p = _listPattern.Find(pp => pp.Name == _textPatternName.Text);
                string sMsg;
                if (p != null)
                {
                    _listPattern.Remove(p);
                    sMsg = "Muster " + _textPatternName.Text + " wurde überschrieben";
                }
                else
                {
                    sMsg = "Muster " + _textPatternName.Text + " wurde neu angelegt";
                }
                p = new ConditionPattern(_textPatternName.Text, _part.UserComment, _part.Condition, _part.CorrectStreetSurface);
                _listPattern.Add(p);
                p.Save(System.IO.Path.Combine(_dataManager.Config.WorkingDirectory, "ConditionPattern"));

                // resort, refresh
                _listPattern.Sort(p);
                _listBoxPattern.Items.Clear();
                _listBoxPattern.Items.AddRange(_listPattern.ToArray());

                TemplateMessageBox.ShowDialog(_form, "Musterbearbeitung", sMsg,
                        System.Drawing.SystemIcons.Information, MessageBoxButtons.OK, null, null, true);
            }
        }

        /// <summary>
        /// The return inside the loop limits the removal to the first selected pattern, which
        /// leaves the list, the list box and the file named after the pattern.
        /// </summary>
        private void OnBtnDeleteClick(object sender, EventArgs e)
        {
            foreach (ConditionPattern p in _listBoxPattern.SelectedItems)
            {
                _listPattern.Remove(p);
                var fn = System.IO.Path.Combine(_dataManager.Config.WorkingDirectory, "ConditionPattern") + @"\" + p.Name + ".xml";
                if (System.IO.File.Exists(fn))
                    System.IO.File.Delete(fn);
                _listBoxPattern.Items.Remove(p);
                return;
            }
        }

        /// <summary>
        /// The first selected pattern is applied as soon as it is selected.
        /// </summary>
        private void OnListViewPatternSelectedIndexChanged(object sender, EventArgs e)
        {
            _btnDelete.Enabled = _listBoxPattern.SelectedItems.Count > 0;
            foreach (ConditionPattern p in _listBoxPattern.SelectedItems)
            {
                ApplyPattern(p);
                return;
            }
        }

        /// <summary>
        /// An empty pattern comment clears the binding's comment to null; the surface text is
        /// replaced only when the pattern carries one, which stores it through the surface
        /// TextChanged handler.
        /// </summary>
        public void ApplyPattern(ConditionPattern p)
        {
            _bChanging = false;
            if (_partbinding != null)
                _partbinding.Comment = string.IsNullOrEmpty(p.Comment) ? null : p.Comment;

            if (!string.IsNullOrEmpty(p.CorrectStreetSurface))
                _textStreetSurface.Text = p.CorrectStreetSurface;

            _bChanging = false;
            if (_partbinding != null)
                _grid.Set(new List<StreetPartBinding>() { _partbinding });
            else
                _grid.Set(new List<StreetPartBinding>());
        }

        private void _textNote_TextChanged(object sender, EventArgs e)
        {
            double dVal;
            // Commas become dots so both decimal separators parse, including the text this handler
            // writes back itself. Unparseable text leaves the stored grade unchanged.
            if (Double.TryParse(_textNote.Text.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out dVal))
            {
                // Values above 10 are scaled by a tenth and written back, which re-runs this
                // handler with the scaled text; the return keeps the unscaled value from being
                // stored. Example: 75 becomes 7.5 and is then stored; 250 becomes 25, then 2.5.
                if (dVal > 10)
                {
                    // transform from 0..100 to 0..10
                    dVal /= 10;
                    _textNote.Text = dVal.ToString();
                    return;
                }

                _part.Condition.ConditionValueOverwrite = dVal;
                if (_partbinding != null)
                    _partbinding.FirePropertyChanged("Status");
            }
        }

        /// <summary>
        /// Nothing is tracked when no surface column is configured. An override is stored only when
        /// the text differs from the original value; matching or empty text stores null.
        /// </summary>
        private void _textStreetSurface_TextChanged(object sender, EventArgs e)
        {
            if (_form._dataManager.Config.ShapeStreetSurfaceTypeIndex < 0)
                return;
            var origValues = _form._dataManager.GetDbfRowShapeIdx(_part.ShapeIndex);
            string origVal = (origValues[_form._dataManager.Config.ShapeStreetSurfaceTypeIndex] != null) ? origValues[_form._dataManager.Config.ShapeStreetSurfaceTypeIndex].ToString() : null;
            if (string.IsNullOrEmpty(origVal) && string.IsNullOrEmpty(_textStreetSurface.Text))
            {
                _part.CorrectStreetSurface = null;
            }
            else
            {
                if (_textStreetSurface.Text == origVal)
                {
                    _part.CorrectStreetSurface = null;
                }
                else
                {
                    // Emptying the box while an original exists restores the original text, which
                    // re-runs this handler and lands in the matching case.
                    if (string.IsNullOrEmpty(_textStreetSurface.Text))
                    {
                        _part.CorrectStreetSurface = null;
                        _textStreetSurface.Text = origVal;
                    }
                    else
                    {
                        _part.CorrectStreetSurface = _textStreetSurface.Text;
                    }
                }
            }
            // Example: original "Asphalt" and typed "Pflaster" store "Pflaster" and show
            // "(geändert)"; typing "Asphalt" again shows "(original)".
            _labelStreetSurfaceChanged.Text = (origVal != _part.CorrectStreetSurface && !string.IsNullOrEmpty(_part.CorrectStreetSurface)) ? "(geändert)" : "(original)";

            if (_partbinding != null)
                _partbinding.FirePropertyChanged("Shape");
        }
    }
}
