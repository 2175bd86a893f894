/*
 * Provides a WinForms editor for the condition values of one street part. SetPart loads a
 * StreetPartBinding and fills the text boxes from its StreetPart. Each TextChanged handler parses
 * its box and writes the raw value to the part's Condition. Most handlers also store a score that
 * AP9Parameter computes from the value on the binding. Saved condition patterns are XML files in
 * the working directory; they can be created, deleted or applied to the boxes, and applying one
 * runs the same handlers. The _bChanging flag makes these handlers skip their work while SetPart
 * blanks the boxes in code.
 */
using MelnoNo.DesktopViewer.UI.SlowDownHighlighting;
using Microsoft.Xna.Framework.Graphics;
using Shared.UI.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
	internal class ZWWizardForm : Form, IWizardForm
	{
		/// <summary>
		/// The numeric values 0 to 5 are the scores shown in _textAUN, and the member names are
		/// what Condition.ZWAUN_text stores and Enum.Parse reads back in ClearFields.
		/// </summary>
		private enum ZWAUNEnum
		{
			nicht_bewerted,
			sehr_schwach,
			schwach,
			deutlich,
			stark,
			sehr_stark
		}

		/// <summary>
		/// The part being edited; when no binding is set, this is a fresh empty StreetPart from
		/// SetPart.
		/// </summary>
		private StreetPart _part;
		private StreetPartBinding _partbinding;
		private readonly RoadConditionForm _form;
		private readonly ColorHintTrackbar _TrackAUN;
		private readonly ColorHintTrackbar _TrackFLI;
		private readonly ColorHintTrackbar _TrackOBS;
		private readonly ColorHintTrackbar _TrackRIS;
		private readonly ColorHintTrackbar _TrackSPT;

		/// <summary>
		/// While true, the text and radio handlers return at once, so clearing the boxes in SetPart
		/// writes nothing back.
		/// </summary>
		private bool _bChanging;
		private readonly PartDetailGrid _grid;
		/// <summary>
		/// The order that Tab and Return step through in ProcessCmdKey; the last entry (_btnExit)
		/// ends editing.
		/// </summary>
		private readonly List<Control> _listFocusOrder;
		private readonly List<ConditionPattern> _listPattern;
		private RoadConditionDataManager _dataManager { get { return _form._dataManager; } }

		private IContainer components = null;
		private DataGridView _gv;
		private ErrorProvider errorProvider1;
		private CheckBox _checkAlwaysOnTop;
		private GroupBox groupBox3;
		private TextBox _textFLI;
		private Label label12;
		private GroupBox groupBox2;
		private TextBox _textRIS;
		private Label label11;
		private GroupBox groupBox1;
		private RadioButton _radioAUN5;
		private RadioButton _radioAUN4;
		private RadioButton _radioAUN3;
		private RadioButton _radioAUN2;
		private RadioButton _radioAUN1;
		private GroupBox groupBox4;
		private CheckBox _checkOBS;
		private TextBox _textOBS;
		private Label label13;
		private GroupBox groupBox5;
		private TextBox _textSPT;
		private Label label1;
		private Button _btnExit;
		private TextBox _textAUN;
		private Button _btnClear;
		private Button _btnScreenshot;
		private RadioButton _radioInvisibla;
		private GroupBox groupBox6;
		private Button _btnDelete;
		private Button _btnNewPattern;
		private Label label2;
		private TextBox _textPatternName;
		private ListBox _listBoxPattern;
		private PictureBox _picboxRIS;
		private TrackBar _trackbarRIS;
		private PictureBox _picboxFLI;
		private TrackBar _trackbarFLI;
		private PictureBox _picboxOBS;
		private TrackBar _trackbarOBS;
		private PictureBox _picboxSPT;
		private TrackBar _trackbarSPT;
		private PictureBox _picboxAUN;
		private TrackBar _trackbarAUN;
		private GroupBox Bewertung;
		private TextBox _textStreetSurface;
		private Label label3;
		private Label _labelStreetSurfaceChanged;

		/// <summary>
		/// Requires form._dataManager to be set, since pattern loading reads its working directory
		/// before anything else can fail.
		/// </summary>
		public ZWWizardForm(RoadConditionForm form)
		{
			InitializeComponent();

			_form = form;

			_grid = new PartDetailGrid(form, _gv);

			_listFocusOrder = new List<Control>();
			_listFocusOrder.Add(_textAUN);
			_listFocusOrder.Add(_textRIS);
			_listFocusOrder.Add(_textFLI);
			_listFocusOrder.Add(_textOBS);
			_listFocusOrder.Add(_checkOBS);
			_listFocusOrder.Add(_textSPT);
			_listFocusOrder.Add(_btnExit);

			_listPattern = new List<ConditionPattern>();
			if (Directory.Exists(Path.Combine(_dataManager.Config.WorkingDirectory, "ConditionPattern")))
			{
				// Files that ConditionPattern.Load returns as null are skipped, so one bad XML
				// file does not stop the rest from loading.
				string[] files = Directory.GetFiles(Path.Combine(_dataManager.Config.WorkingDirectory, "ConditionPattern"), "*.xml");
				foreach (string file in files)
				{
					ConditionPattern p = ConditionPattern.Load(file);
					if (p != null)
						_listPattern.Add(p);
				}
				if (_listPattern.Count > 0)
					_listPattern.Sort(_listPattern[0]);
				_listBoxPattern.Items.AddRange(_listPattern.ToArray());
			}

			// Each ColorHintTrackbar links a track bar, a picture box and a text box; the int
			// arrays are passed through unchanged.
			_TrackRIS = new ColorHintTrackbar(_trackbarRIS, _picboxRIS, _textRIS, new int[] { 1, 15, 25 });
			_TrackOBS = new ColorHintTrackbar(_trackbarOBS, _picboxOBS, _textOBS, new int[] { 1, 25, 40 });
			_TrackSPT = new ColorHintTrackbar(_trackbarSPT, _picboxSPT, _textSPT, new int[] { 4, 20, 30 });
			_TrackFLI = new ColorHintTrackbar(_trackbarFLI, _picboxFLI, _textFLI, new int[] { 1, 25, 40 });

			// Focus goes to _textAUN once the form is visible, because Focus has no effect before
			// the window is shown.
			Shown += (a, b) => this.SetInput(0);
			Closed += (a, b) =>
			{
				if (_TrackAUN != null) _TrackAUN.Dispose();
				_TrackOBS.Dispose();
				_TrackSPT.Dispose();
				_TrackRIS.Dispose();
				_TrackFLI.Dispose();
			};
		}

		/// <summary>
		/// Only text boxes get ScrollToCaret; the check box and button in the focus list just take
		/// focus.
		/// </summary>
		private void SetInput(int idx)
		{
			this._listFocusOrder[idx].Focus();
			if (this._listFocusOrder[idx] is TextBox)
				((TextBox)this._listFocusOrder[idx]).ScrollToCaret();
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Moves along _listFocusOrder instead of the normal tab order. For example, Return in
			// _textOBS focuses _checkOBS, and Return on _btnExit calls SetDone. Controls outside
			// the list fall through to base handling.
			if (keyData == Keys.Tab || keyData == Keys.Return)
			{
				int idx = this._listFocusOrder.IndexOf(this.ActiveControl);
				if (idx != -1)
				{
					if (idx < this._listFocusOrder.Count - 1)
						SetInput(idx + 1);
					else
						SetDone();
					return true;
				}
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void SetDone()
		{
			if (_partbinding == null)
				return;
			if ((_partbinding.Status == StreetPartWorkingStatus.TODO) && _part.Condition.ConditionValue != -1)
				_partbinding.Status = StreetPartWorkingStatus.DONE;
			Close();
		}

		protected override void OnClosed(EventArgs e)
		{
			_grid.Dispose();
			base.OnClosed(e);
		}

		/// <summary>
		/// Math.Round uses banker's rounding, so 3.5 selects stark (4) but 2.5 selects schwach (2).
		/// A value that rounds to 0 or lies outside 0 to 5 matches no case and leaves the radios as
		/// they are.
		/// </summary>
		private void SetZWAUNRadioBoxes(double zwaun)
		{
			switch ((ZWAUNEnum)Math.Round(zwaun))
			{
				case ZWAUNEnum.sehr_schwach:
					_radioAUN1.Checked = true;
					break;
				case ZWAUNEnum.schwach:
					_radioAUN2.Checked = true;
					break;
				case ZWAUNEnum.deutlich:
					_radioAUN3.Checked = true;
					break;
				case ZWAUNEnum.stark:
					_radioAUN4.Checked = true;
					break;
				case ZWAUNEnum.sehr_stark:
					_radioAUN5.Checked = true;
					break;
			}
		}

		public void SetPart(StreetPartBinding part)
		{
			// Returns early for the same binding, so the boxes keep what the user typed.
			if (part == _partbinding)
				return;
			_bChanging = true;
			foreach (Control control in _listFocusOrder)
			{
				if (control is TextBox)
					control.Text = "";
			}
			_bChanging = false;
			_partbinding = part;
			bool bHadBinding = true;
			// A null binding is replaced by a placeholder with an empty part. _partbinding stays
			// null, so later edits change only that placeholder part.
			if (part == null)
			{
				part = new StreetPartBinding(0, new StreetPart());
				bHadBinding = false;
			}
			this.Text = part.PartName;
			_part = part.GetPart();
			ClearFields(false);
			if (bHadBinding)
				_grid.Set(new List<StreetPartBinding>() { part });
			else
				_grid.Set(new List<StreetPartBinding>());
			SetInput(0);
		}

		/// <summary>
		/// Fills every control from _part. This does not set _bChanging, so the text changes run
		/// the TextChanged handlers again with the stored values.
		/// </summary>
		private void ClearFields(bool bClearStatus)
		{
			object caption = null;

			// A stored correction wins. Otherwise the surface comes from the shape's DBF row at
			// the configured column, and a negative column index leaves the box empty.
			if (!string.IsNullOrEmpty(_part.CorrectStreetSurface))
			{
				caption = _part.CorrectStreetSurface;
				_labelStreetSurfaceChanged.Text = "(geändert)";
			}
			else if (_form._dataManager.Config.ShapeStreetSurfaceTypeIndex >= 0)
			{
				caption = _form._dataManager.GetDbfRowShapeIdx(_part.ShapeIndex)[_form._dataManager.Config.ShapeStreetSurfaceTypeIndex];
				_labelStreetSurfaceChanged.Text = "(original)";
			}
			_textStreetSurface.Text = (caption != null) ? caption.ToString() : "";

			// Checking the hidden radio first clears any visible rating, so a part with no ZWAUN
			// shows no selection.
			this._radioInvisibla.Checked = true;
			if (!string.IsNullOrEmpty(_part.Condition.ZWAUN_text))
			{
				int zwaun = (int)Enum.Parse(typeof(ZWAUNEnum), _part.Condition.ZWAUN_text);
				this.SetZWAUNRadioBoxes(zwaun);
				this._textAUN.Text = zwaun.ToString();
			}
			else
			{
				this._textAUN.Text = "";
			}
			// -1 marks an unset percentage and is shown as an empty box.
			this._textFLI.Text = _part.Condition.ZWFLI_percent != -1d ? _part.Condition.ZWFLI_percent.ToString() : "";
			this._textRIS.Text = _part.Condition.ZWRIS_percent != -1d ? _part.Condition.ZWRIS_percent.ToString() : "";
			this._textOBS.Text = _part.Condition.ZWOBS_percent != -1d ? _part.Condition.ZWOBS_percent.ToString() : "";
			this._checkOBS.Checked = _part.Condition.ZWOBS_Ausbrueche;

			this._textSPT.Text = _part.Condition.ZWSPT_percent != -1d ? _part.Condition.ZWSPT_percent.ToString() : "";

			if (bClearStatus && _partbinding != null && _partbinding.Status == StreetPartWorkingStatus.DONE)
				_partbinding.Status = StreetPartWorkingStatus.TODO;
		}

		/// <summary>
		/// Runs for the radio being unchecked as well as the one being checked. If none of the
		/// first four is checked, the result is sehr_stark, but when the hidden radio is the
		/// checked one the branch below only empties the box.
		/// </summary>
		private void OnRadioAUNCheckedChanged(object sender, EventArgs e)
		{
			if (_bChanging)
				return;
			ZWAUNEnum aun;
			if (_radioAUN1.Checked)
				aun = ZWAUNEnum.sehr_schwach;
			else if (_radioAUN2.Checked)
				aun = ZWAUNEnum.schwach;
			else if (_radioAUN3.Checked)
				aun = ZWAUNEnum.deutlich;
			else if (_radioAUN4.Checked)
				aun = ZWAUNEnum.stark;
			else
				aun = ZWAUNEnum.sehr_stark;

			if (!_radioInvisibla.Checked)
			{
				_part.Condition.ZWAUN_text = aun.ToString();
				_textAUN.Text = ((int)aun).ToString();
				if (_partbinding != null)
					_partbinding.ZWAUN = _textAUN.Text;
			}
			else
				_textAUN.Text = "";
		}

		private void OnZWAUNTextChanged(object sender, EventArgs e)
		{
			if (_bChanging)
				return;

			if (string.IsNullOrEmpty(this._textAUN.Text))
			{
				_radioInvisibla.Checked = true;
				return;
			}

			double result;
			// Accepts a comma as the decimal point: "3,5" parses as 3.5.
			if (double.TryParse(this._textAUN.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
			{
				// Two-digit entries are read as tenths. For example, 35 becomes 3.5, the box is
				// rewritten, and SetZWAUNRadioBoxes rounds it to 4.
				if (result > 5.0 && result < 100.0)
				{
					result /= 10.0;
					this._textAUN.Text = result.ToString(CultureInfo.InvariantCulture);
				}
				// Values from 0 to 5 update the radios and the binding's ZWAUN. The part's
				// ZWAUN_text changes only through the radio handler.
				if (result >= 0.0 && result <= 5.0)
				{
					SetZWAUNRadioBoxes(result);
					this._textAUN.Text = result.ToString(CultureInfo.InvariantCulture);
					if (_partbinding != null)
						_partbinding.ZWAUN = result.ToString(CultureInfo.InvariantCulture);
				}
			}
		}

		private void OnZWRISTextChanged(object sender, EventArgs e)
		{
			if (_bChanging)
				return;

			if (string.IsNullOrEmpty(this._textRIS.Text))
				return;

			double result;
			// Parses with the current culture, while OnTextBoxValidating parses with the invariant
			// culture after replacing commas.
			if (!double.TryParse(this._textRIS.Text, out result))
				return;
			_part.Condition.ZWRIS_percent = result;
			if (_partbinding != null)
				_partbinding.ZWRIS = AP9Parameter.calculateZWRIS(result).ToString(CultureInfo.InvariantCulture);
		}

		private void OnZWFLITextChanged(object sender, EventArgs e)
		{
			if (_bChanging)
				return;

			if (string.IsNullOrEmpty(this._textFLI.Text))
				return;

			double result;
			if (!double.TryParse(this._textFLI.Text, out result))
				return;
			_part.Condition.ZWFLI_percent = result;
			if (_partbinding != null)
				_partbinding.ZWFLI = AP9Parameter.calculateZWFLI(result).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Has no _bChanging check. The OBS score is recomputed only when a percentage is set (not
		/// -1), because calculateZWOBS needs both inputs.
		/// </summary>
		private void OnCheckOBSCheckedChanged(object sender, EventArgs e)
		{
			_part.Condition.ZWOBS_Ausbrueche = _checkOBS.Checked;
			if (_part.Condition.ZWOBS_percent != -1 && _partbinding != null)
				_partbinding.ZWOBS = AP9Parameter.calculateZWOBS(_part.Condition.ZWOBS_percent, _part.Condition.ZWOBS_Ausbrueche).ToString(CultureInfo.InvariantCulture);
			return;
		}

		private void OnZWOBSTextChanged(object sender, EventArgs e)
		{
			if (_bChanging)
				return;

			if (string.IsNullOrEmpty(this._textOBS.Text))
				return;

			double result;
			if (!double.TryParse(this._textOBS.Text, out result))
				return;
			_part.Condition.ZWOBS_percent = result;
			if (_partbinding != null)
				_partbinding.ZWOBS = AP9Parameter.calculateZWOBS(result, _checkOBS.Checked).ToString(CultureInfo.InvariantCulture);
		}

		private void OnZWSPTTextChanged(object sender, EventArgs e)
		{
			if (_bChanging)
				return;

			if (string.IsNullOrEmpty(this._textSPT.Text))
				return;

			double result;
			if (!double.TryParse(this._textSPT.Text, out result))
				return;
			_part.Condition.ZWSPT_percent = result;
			if (_partbinding != null)
				_partbinding.ZWSPT = AP9Parameter.calculateZWSPT(result).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Setting Cancel keeps focus in the box. The text is selected and the parse error is shown
		/// next to the box until OnTextBoxValidated clears it.
		/// </summary>
		private void OnTextBoxValidating(object sender, CancelEventArgs e)
		{
			TextBox box = (TextBox)sender;

			if (string.IsNullOrEmpty(box.Text))
				return;

			try
			{
				double.Parse(box.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture);
			}
			catch (Exception x)
			{
				e.Cancel = true;
				box.Select(0, box.Text.Length);
				this.errorProvider1.SetError(box, x.Message);
			}
		}

		private void OnTextBoxValidated(object sender, EventArgs e)
		{
			TextBox box = (TextBox)sender;
			this.errorProvider1.SetError(box, "");
		}

		private void OnZWAUNBoxValidating(object sender, CancelEventArgs e)
		{
			TextBox box = (TextBox)sender;

			if (string.IsNullOrEmpty(box.Text))
				return;

			try
			{
				// Uses the same tenths scaling as OnZWAUNTextChanged, but accepts only 1 to 5. An
				// entry of 0 therefore fails here even though the text handler accepts it.
				double result = double.Parse(box.Text.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture);

				if (result > 5.0 && result < 100.0)
					result /= 10.0;
				if (result < 1.0 || result > 5.0)
					throw new Exception("ZWAUN < 1 || ZWAUN > 5");
				SetZWAUNRadioBoxes(result);
			}
			catch (Exception x)
			{
				e.Cancel = true;
				box.Select(0, box.Text.Length);
				this.errorProvider1.SetError(box, x.Message);
			}
		}

		private void OnAlwaysOnTopCheckedChanged(object sender, EventArgs e)
		{
			this.TopMost = this._checkAlwaysOnTop.Checked;
		}

		private void OnBtnExitClick(object sender, EventArgs e)
		{
			SetDone();
		}

		private void OnBtnClearClick(object sender, EventArgs e)
		{
			if (_partbinding != null)
				_partbinding.ClearValues();
			ClearFields(true);
		}

		/// <summary>
		/// The screenshot is saved as a JPEG in the Screenshots folder, which is created if needed.
		/// The name is added to the part and the binding only after the save succeeds.
		/// </summary>
		private void OnBtnScreenshotClick(object sender, EventArgs e)
		{
			string screenshotname = StreetPartBinding.GetNextScreenShotName(_part);
			string sDir = Path.Combine(_form._dataManager.Config.WorkingDirectory, "Screenshots");
			if (!Directory.Exists(sDir))
				Directory.CreateDirectory(sDir);

			bool success = _form.Runtime.SaveScreenshot(Path.Combine(sDir, screenshotname), ImageFileFormat.Jpg);
			if (!success)
			{
				TemplateMessageBox.ShowDialog(this, "Screenshot failed", screenshotname, SystemIcons.Error);
				return;
			}

			if (_part.ScreenShots == null)
				_part.ScreenShots = new List<string>();
			_part.ScreenShots.Add(screenshotname);

			if (_partbinding != null)
				_partbinding.SetScreenShots(_part.ScreenShots);

			_grid.RefreshGridValues();
		}

		private void OnBtnNewPatternClick(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(this._textPatternName.Text))
			{
				ConditionPattern newPattern = null;
				// A pattern with the same name is removed and replaced, so names stay unique in
				// the list.
				newPattern = _listPattern.Find(pp => { return pp.Name == _textPatternName.Text; });
				string msg;
				if (newPattern != null)
				{
					_listPattern.Remove(newPattern);
					msg = "Muster " + _textPatternName.Text + " wurde überschrieben";
				}
				else
				{
					msg = "Muster " + _textPatternName.Text + " wurde neu angelegt";
				}
				newPattern = new ConditionPattern(this._textPatternName.Text, this._part.UserComment, this._part.Condition, this._part.CorrectStreetSurface);
				_listPattern.Add(newPattern);
				// Writes the new pattern into the ConditionPattern folder; the list box is then
				// rebuilt from the sorted list.
				newPattern.Save(Path.Combine(_dataManager.Config.WorkingDirectory, "ConditionPattern"));
				_listPattern.Sort(newPattern);
				this._listBoxPattern.Items.Clear();
				this._listBoxPattern.Items.AddRange(this._listPattern.ToArray());
				TemplateMessageBox.ShowDialog(_form, "Musterbearbeitung", msg, SystemIcons.Information);
			}
			return;
		}

		/// <summary>
		/// Because of the return inside the loop, only the first selected pattern is removed from
		/// the list, the list box and disk.
		/// </summary>
		private void OnBtnDeleteClick(object sender, EventArgs e)
		{
			foreach (ConditionPattern p in this._listBoxPattern.SelectedItems)
			{
				_listPattern.Remove(p);
				// The file path is the folder, a backslash, the pattern name and ".xml".
				var pfile = Path.Combine(_dataManager.Config.WorkingDirectory, "ConditionPattern") + "\\" + p.Name + ".xml";
				if (File.Exists(pfile))
				{
					File.Delete(pfile);
				}
				this._listBoxPattern.Items.Remove(p);
				return;
			}
		}

		private void OnListViewPatternSelectedIndexChanged(object sender, EventArgs e)
		{
			_btnDelete.Enabled = _listBoxPattern.SelectedItems.Count > 0;
			// Applies only the first selected pattern.
			foreach (ConditionPattern p in this._listBoxPattern.SelectedItems)
			{
				this.ApplyPattern(p);
				return;
			}
		}

		/// <summary>
		/// Writing the boxes runs their TextChanged handlers, which carry the values into _part and
		/// the binding. The street surface is overwritten only when the pattern has one.
		/// </summary>
		public void ApplyPattern(ConditionPattern p)
		{
			_bChanging = false;
			if (p.ZWAUN != -1)
				this._textAUN.Text = p.ZWAUN.ToString();
			else
				this._textAUN.Text = "";
			if (p.ZWFLI_percent != -1)
				this._textFLI.Text = p.ZWFLI_percent.ToString(CultureInfo.CurrentCulture);
			else
				this._textFLI.Text = "";
			if (p.ZWOBS_percent != -1)
				this._textOBS.Text = p.ZWOBS_percent.ToString(CultureInfo.CurrentCulture);
			else
				this._textOBS.Text = "";
			if (p.ZWSPT_percent != -1)
				this._textSPT.Text = p.ZWSPT_percent.ToString(CultureInfo.CurrentCulture);
			else
				this._textSPT.Text = "";
			if (p.ZWRIS_percent != -1)
				this._textRIS.Text = p.ZWRIS_percent.ToString(CultureInfo.CurrentCulture);
			else
				this._textRIS.Text = "";
			if (!string.IsNullOrEmpty(p.CorrectStreetSurface))
				this._textStreetSurface.Text = p.CorrectStreetSurface;

			this._checkOBS.Checked = p.ZWOBS_Ausbrueche;
			if (this._partbinding != null)
				this._partbinding.Comment = string.IsNullOrEmpty(p.Comment) ? null : p.Comment;

			_bChanging = false;
			// Resets the grid so that it shows the binding's new values.
			if (_partbinding != null)
				_grid.Set(new List<StreetPartBinding>() { _partbinding });
			else
				_grid.Set(new List<StreetPartBinding>());
		}

		/// <summary>
		/// Compares the box with the original DBF value. A match, or both being empty, clears the
		/// correction. An empty box with a non-empty original puts the original text back, which
		/// runs this handler again.
		/// </summary>
		private void _textStreetSurface_TextChanged(object sender, EventArgs e)
		{
			if (_form._dataManager.Config.ShapeStreetSurfaceTypeIndex < 0)
				return;
			var row = _form._dataManager.GetDbfRowShapeIdx(_part.ShapeIndex);
			string val = row[_form._dataManager.Config.ShapeStreetSurfaceTypeIndex] != null ? row[_form._dataManager.Config.ShapeStreetSurfaceTypeIndex].ToString() : null;
			if (string.IsNullOrEmpty(val) && string.IsNullOrEmpty(_textStreetSurface.Text))
			{
				_part.CorrectStreetSurface = null;
			}
			else
			{
				if (_textStreetSurface.Text == val)
					_part.CorrectStreetSurface = null;
				else
				{
					if (string.IsNullOrEmpty(_textStreetSurface.Text))
					{
						_part.CorrectStreetSurface = null;
						_textStreetSurface.Text = val;
					}
					else
						_part.CorrectStreetSurface = _textStreetSurface.Text;
				}
			}
			_labelStreetSurfaceChanged.Text = val != _part.CorrectStreetSurface && !string.IsNullOrEmpty(_part.CorrectStreetSurface) ? "(geändert)" : "(original)";
			if (_partbinding != null)
				_partbinding.FirePropertyChanged("Shape");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the designer layout and wires the event handlers for the text boxes, radios,
		/// check boxes, buttons and pattern list.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this._gv = new DataGridView();
			this.errorProvider1 = new ErrorProvider(this.components);
			this._checkAlwaysOnTop = new CheckBox();
			this.groupBox1 = new GroupBox();
			this._picboxAUN = new PictureBox();
			this._textAUN = new TextBox();
			this._trackbarAUN = new TrackBar();
			this._radioInvisibla = new RadioButton();
			this._radioAUN5 = new RadioButton();
			this._radioAUN4 = new RadioButton();
			this._radioAUN3 = new RadioButton();
			this._radioAUN2 = new RadioButton();
			this._radioAUN1 = new RadioButton();
			this.groupBox2 = new GroupBox();
			this._picboxRIS = new PictureBox();
			this._trackbarRIS = new TrackBar();
			this._textRIS = new TextBox();
			this.label11 = new Label();
			this.groupBox3 = new GroupBox();
			this._picboxFLI = new PictureBox();
			this._textFLI = new TextBox();
			this.label12 = new Label();
			this._trackbarFLI = new TrackBar();
			this.groupBox4 = new GroupBox();
			this._picboxOBS = new PictureBox();
			this._checkOBS = new CheckBox();
			this._textOBS = new TextBox();
			this.label13 = new Label();
			this._trackbarOBS = new TrackBar();
			this.groupBox5 = new GroupBox();
			this._picboxSPT = new PictureBox();
			this._textSPT = new TextBox();
			this.label1 = new Label();
			this._trackbarSPT = new TrackBar();
			this._btnExit = new Button();
			this._btnScreenshot = new Button();
			this._btnClear = new Button();
			this._textPatternName = new TextBox();
			this.label2 = new Label();
			this._btnNewPattern = new Button();
			this.groupBox6 = new GroupBox();
			this._listBoxPattern = new ListBox();
			this._btnDelete = new Button();
			this.Bewertung = new GroupBox();
			this._labelStreetSurfaceChanged = new Label();
			this._textStreetSurface = new TextBox();
			this.label3 = new Label();
			((ISupportInitialize)(this._gv)).BeginInit();
			((ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.groupBox1.SuspendLayout();
			((ISupportInitialize)(this._picboxAUN)).BeginInit();
			((ISupportInitialize)(this._trackbarAUN)).BeginInit();
			this.groupBox2.SuspendLayout();
			((ISupportInitialize)(this._picboxRIS)).BeginInit();
			((ISupportInitialize)(this._trackbarRIS)).BeginInit();
			this.groupBox3.SuspendLayout();
			((ISupportInitialize)(this._picboxFLI)).BeginInit();
			((ISupportInitialize)(this._trackbarFLI)).BeginInit();
			this.groupBox4.SuspendLayout();
			((ISupportInitialize)(this._picboxOBS)).BeginInit();
			((ISupportInitialize)(this._trackbarOBS)).BeginInit();
			this.groupBox5.SuspendLayout();
			((ISupportInitialize)(this._picboxSPT)).BeginInit();
			((ISupportInitialize)(this._trackbarSPT)).BeginInit();
			this.groupBox6.SuspendLayout();
			this.Bewertung.SuspendLayout();
			this.SuspendLayout();
			// 
			// _gv
			// 
			this._gv.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._gv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this._gv.Location = new Point(12, 26);
			this._gv.Name = "_gv";
			this._gv.Size = new Size(859, 68);
			this._gv.TabIndex = 0;
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// _checkAlwaysOnTop
			// 
			this._checkAlwaysOnTop.AutoSize = true;
			this._checkAlwaysOnTop.Location = new Point(2, 3);
			this._checkAlwaysOnTop.Name = "_checkAlwaysOnTop";
			this._checkAlwaysOnTop.Size = new Size(92, 17);
			this._checkAlwaysOnTop.TabIndex = 2;
			this._checkAlwaysOnTop.Text = "Always on top";
			this._checkAlwaysOnTop.UseVisualStyleBackColor = true;
			this._checkAlwaysOnTop.CheckedChanged += new EventHandler(this.OnAlwaysOnTopCheckedChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.groupBox1.Controls.Add(this._picboxAUN);
			this.groupBox1.Controls.Add(this._textAUN);
			this.groupBox1.Controls.Add(this._trackbarAUN);
			this.groupBox1.Controls.Add(this._radioInvisibla);
			this.groupBox1.Controls.Add(this._radioAUN5);
			this.groupBox1.Controls.Add(this._radioAUN4);
			this.groupBox1.Controls.Add(this._radioAUN3);
			this.groupBox1.Controls.Add(this._radioAUN2);
			this.groupBox1.Controls.Add(this._radioAUN1);
			this.groupBox1.Location = new Point(12, 154);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new Size(859, 51);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Allgemeine Unebenheiten ZWAUN";
			// 
			// _picboxAUN
			// 
			this._picboxAUN.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._picboxAUN.Location = new Point(202, 33);
			this._picboxAUN.Name = "_picboxAUN";
			this._picboxAUN.Size = new Size(91, 13);
			this._picboxAUN.SizeMode = PictureBoxSizeMode.StretchImage;
			this._picboxAUN.TabIndex = 7;
			this._picboxAUN.TabStop = false;
			this._picboxAUN.Visible = false;
			// 
			// _textAUN
			// 
			this._textAUN.Location = new Point(6, 19);
			this._textAUN.Name = "_textAUN";
			this._textAUN.Size = new Size(30, 20);
			this._textAUN.TabIndex = 6;
			this._textAUN.TextChanged += new EventHandler(this.OnZWAUNTextChanged);
			this._textAUN.Validating += new CancelEventHandler(this.OnZWAUNBoxValidating);
			this._textAUN.Validated += new EventHandler(this.OnTextBoxValidated);
			// 
			// _trackbarAUN
			// 
			this._trackbarAUN.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._trackbarAUN.ImeMode = ImeMode.NoControl;
			this._trackbarAUN.LargeChange = 10;
			this._trackbarAUN.Location = new Point(192, 6);
			this._trackbarAUN.Maximum = 100;
			this._trackbarAUN.Name = "_trackbarAUN";
			this._trackbarAUN.RightToLeft = RightToLeft.No;
			this._trackbarAUN.Size = new Size(70, 45);
			this._trackbarAUN.TabIndex = 26;
			this._trackbarAUN.TickFrequency = 10;
			this._trackbarAUN.TickStyle = TickStyle.TopLeft;
			this._trackbarAUN.Visible = false;
			// 
			// _radioInvisibla
			// 
			this._radioInvisibla.AutoSize = true;
			this._radioInvisibla.Location = new Point(50, 22);
			this._radioInvisibla.Name = "_radioInvisibla";
			this._radioInvisibla.Size = new Size(62, 17);
			this._radioInvisibla.TabIndex = 0;
			this._radioInvisibla.TabStop = true;
			this._radioInvisibla.Text = "invisible";
			this._radioInvisibla.UseVisualStyleBackColor = true;
			this._radioInvisibla.Visible = false;
			this._radioInvisibla.CheckedChanged += new EventHandler(this.OnRadioAUNCheckedChanged);
			// 
			// _radioAUN5
			// 
			this._radioAUN5.AutoSize = true;
			this._radioAUN5.Location = new Point(641, 22);
			this._radioAUN5.Name = "_radioAUN5";
			this._radioAUN5.Size = new Size(71, 17);
			this._radioAUN5.TabIndex = 0;
			this._radioAUN5.TabStop = true;
			this._radioAUN5.Text = "sehr stark";
			this._radioAUN5.UseVisualStyleBackColor = true;
			this._radioAUN5.CheckedChanged += new EventHandler(this.OnRadioAUNCheckedChanged);
			// 
			// _radioAUN4
			// 
			this._radioAUN4.AutoSize = true;
			this._radioAUN4.Location = new Point(550, 22);
			this._radioAUN4.Name = "_radioAUN4";
			this._radioAUN4.Size = new Size(48, 17);
			this._radioAUN4.TabIndex = 0;
			this._radioAUN4.TabStop = true;
			this._radioAUN4.Text = "stark";
			this._radioAUN4.UseVisualStyleBackColor = true;
			this._radioAUN4.CheckedChanged += new EventHandler(this.OnRadioAUNCheckedChanged);
			// 
			// _radioAUN3
			// 
			this._radioAUN3.AutoSize = true;
			this._radioAUN3.Location = new Point(459, 22);
			this._radioAUN3.Name = "_radioAUN3";
			this._radioAUN3.Size = new Size(62, 17);
			this._radioAUN3.TabIndex = 0;
			this._radioAUN3.TabStop = true;
			this._radioAUN3.Text = "deutlich";
			this._radioAUN3.UseVisualStyleBackColor = true;
			this._radioAUN3.CheckedChanged += new EventHandler(this.OnRadioAUNCheckedChanged);
			// 
			// _radioAUN2
			// 
			this._radioAUN2.AutoSize = true;
			this._radioAUN2.Location = new Point(368, 22);
			this._radioAUN2.Name = "_radioAUN2";
			this._radioAUN2.Size = new Size(68, 17);
			this._radioAUN2.TabIndex = 0;
			this._radioAUN2.TabStop = true;
			this._radioAUN2.Text = "schwach";
			this._radioAUN2.UseVisualStyleBackColor = true;
			this._radioAUN2.CheckedChanged += new EventHandler(this.OnRadioAUNCheckedChanged);
			// 
			// _radioAUN1
			// 
			this._radioAUN1.AutoSize = true;
			this._radioAUN1.Location = new Point(277, 22);
			this._radioAUN1.Name = "_radioAUN1";
			this._radioAUN1.Size = new Size(91, 17);
			this._radioAUN1.TabIndex = 0;
			this._radioAUN1.TabStop = true;
			this._radioAUN1.Text = "sehr schwach";
			this._radioAUN1.UseVisualStyleBackColor = true;
			this._radioAUN1.CheckedChanged += new EventHandler(this.OnRadioAUNCheckedChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.groupBox2.Controls.Add(this._picboxRIS);
			this.groupBox2.Controls.Add(this._trackbarRIS);
			this.groupBox2.Controls.Add(this._textRIS);
			this.groupBox2.Controls.Add(this.label11);
			this.groupBox2.Location = new Point(12, 211);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new Size(859, 51);
			this.groupBox2.TabIndex = 3;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Risse ZWRIS";
			// 
			// _picboxRIS
			// 
			this._picboxRIS.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._picboxRIS.Location = new Point(279, 32);
			this._picboxRIS.Name = "_picboxRIS";
			this._picboxRIS.Size = new Size(567, 13);
			this._picboxRIS.SizeMode = PictureBoxSizeMode.StretchImage;
			this._picboxRIS.TabIndex = 7;
			this._picboxRIS.TabStop = false;
			// 
			// _trackbarRIS
			// 
			this._trackbarRIS.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._trackbarRIS.ImeMode = ImeMode.NoControl;
			this._trackbarRIS.LargeChange = 1;
			this._trackbarRIS.Location = new Point(268, 6);
			this._trackbarRIS.Maximum = 20;
			this._trackbarRIS.Name = "_trackbarRIS";
			this._trackbarRIS.RightToLeft = RightToLeft.No;
			this._trackbarRIS.Size = new Size(585, 45);
			this._trackbarRIS.TabIndex = 26;
			this._trackbarRIS.TickStyle = TickStyle.TopLeft;
			// 
			// _textRIS
			// 
			this._textRIS.Location = new Point(6, 19);
			this._textRIS.Name = "_textRIS";
			this._textRIS.Size = new Size(30, 20);
			this._textRIS.TabIndex = 6;
			this._textRIS.TextChanged += new EventHandler(this.OnZWRISTextChanged);
			this._textRIS.Validating += new CancelEventHandler(this.OnTextBoxValidating);
			this._textRIS.Validated += new EventHandler(this.OnTextBoxValidated);
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new Point(42, 22);
			this.label11.Name = "label11";
			this.label11.Size = new Size(44, 13);
			this.label11.TabIndex = 5;
			this.label11.Text = "% Risse";
			// 
			// groupBox3
			// 
			this.groupBox3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.groupBox3.Controls.Add(this._picboxFLI);
			this.groupBox3.Controls.Add(this._textFLI);
			this.groupBox3.Controls.Add(this.label12);
			this.groupBox3.Controls.Add(this._trackbarFLI);
			this.groupBox3.Location = new Point(12, 268);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new Size(859, 51);
			this.groupBox3.TabIndex = 3;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Flickstellen ZWFLI";
			// 
			// _picboxFLI
			// 
			this._picboxFLI.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._picboxFLI.Location = new Point(279, 32);
			this._picboxFLI.Name = "_picboxFLI";
			this._picboxFLI.Size = new Size(567, 13);
			this._picboxFLI.SizeMode = PictureBoxSizeMode.StretchImage;
			this._picboxFLI.TabIndex = 7;
			this._picboxFLI.TabStop = false;
			// 
			// _textFLI
			// 
			this._textFLI.Location = new Point(6, 19);
			this._textFLI.Name = "_textFLI";
			this._textFLI.Size = new Size(30, 20);
			this._textFLI.TabIndex = 6;
			this._textFLI.TextChanged += new EventHandler(this.OnZWFLITextChanged);
			this._textFLI.Validating += new CancelEventHandler(this.OnTextBoxValidating);
			this._textFLI.Validated += new EventHandler(this.OnTextBoxValidated);
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new Point(42, 22);
			this.label12.Name = "label12";
			this.label12.Size = new Size(70, 13);
			this.label12.TabIndex = 5;
			this.label12.Text = "% Flickstellen";
			// 
			// _trackbarFLI
			// 
			this._trackbarFLI.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._trackbarFLI.ImeMode = ImeMode.NoControl;
			this._trackbarFLI.LargeChange = 1;
			this._trackbarFLI.Location = new Point(268, 6);
			this._trackbarFLI.Maximum = 20;
			this._trackbarFLI.Name = "_trackbarFLI";
			this._trackbarFLI.RightToLeft = RightToLeft.No;
			this._trackbarFLI.Size = new Size(585, 45);
			this._trackbarFLI.TabIndex = 26;
			this._trackbarFLI.TickStyle = TickStyle.TopLeft;
			// 
			// groupBox4
			// 
			this.groupBox4.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.groupBox4.Controls.Add(this._picboxOBS);
			this.groupBox4.Controls.Add(this._checkOBS);
			this.groupBox4.Controls.Add(this._textOBS);
			this.groupBox4.Controls.Add(this.label13);
			this.groupBox4.Controls.Add(this._trackbarOBS);
			this.groupBox4.Location = new Point(12, 325);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new Size(859, 51);
			this.groupBox4.TabIndex = 3;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Oberflächenschäden ZWOBS";
			// 
			// _picboxOBS
			// 
			this._picboxOBS.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._picboxOBS.Location = new Point(279, 32);
			this._picboxOBS.Name = "_picboxOBS";
			this._picboxOBS.Size = new Size(567, 13);
			this._picboxOBS.SizeMode = PictureBoxSizeMode.StretchImage;
			this._picboxOBS.TabIndex = 7;
			this._picboxOBS.TabStop = false;
			// 
			// _checkOBS
			// 
			this._checkOBS.AutoSize = true;
			this._checkOBS.Location = new Point(166, 21);
			this._checkOBS.Name = "_checkOBS";
			this._checkOBS.Size = new Size(99, 17);
			this._checkOBS.TabIndex = 7;
			this._checkOBS.Text = "mit Ausbrüchen";
			this._checkOBS.UseVisualStyleBackColor = true;
			this._checkOBS.CheckedChanged += new EventHandler(this.OnCheckOBSCheckedChanged);
			// 
			// _textOBS
			// 
			this._textOBS.Location = new Point(6, 19);
			this._textOBS.Name = "_textOBS";
			this._textOBS.Size = new Size(30, 20);
			this._textOBS.TabIndex = 6;
			this._textOBS.TextChanged += new EventHandler(this.OnZWOBSTextChanged);
			this._textOBS.Validating += new CancelEventHandler(this.OnTextBoxValidating);
			this._textOBS.Validated += new EventHandler(this.OnTextBoxValidated);
			// 
			// label13
			// 
			this.label13.AutoSize = true;
			this.label13.Location = new Point(42, 22);
			this.label13.Name = "label13";
			this.label13.Size = new Size(117, 13);
			this.label13.TabIndex = 5;
			this.label13.Text = "% Oberflächenschäden";
			// 
			// _trackbarOBS
			// 
			this._trackbarOBS.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._trackbarOBS.ImeMode = ImeMode.NoControl;
			this._trackbarOBS.LargeChange = 1;
			this._trackbarOBS.Location = new Point(268, 6);
			this._trackbarOBS.Maximum = 20;
			this._trackbarOBS.Name = "_trackbarOBS";
			this._trackbarOBS.RightToLeft = RightToLeft.No;
			this._trackbarOBS.Size = new Size(585, 45);
			this._trackbarOBS.TabIndex = 26;
			this._trackbarOBS.TickStyle = TickStyle.TopLeft;
			// 
			// groupBox5
			// 
			this.groupBox5.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.groupBox5.Controls.Add(this._picboxSPT);
			this.groupBox5.Controls.Add(this._textSPT);
			this.groupBox5.Controls.Add(this.label1);
			this.groupBox5.Controls.Add(this._trackbarSPT);
			this.groupBox5.Location = new Point(12, 382);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new Size(859, 51);
			this.groupBox5.TabIndex = 3;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Spurrinnentiefe ZWSPT";
			// 
			// _picboxSPT
			// 
			this._picboxSPT.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._picboxSPT.Location = new Point(279, 32);
			this._picboxSPT.Name = "_picboxSPT";
			this._picboxSPT.Size = new Size(567, 13);
			this._picboxSPT.SizeMode = PictureBoxSizeMode.StretchImage;
			this._picboxSPT.TabIndex = 7;
			this._picboxSPT.TabStop = false;
			// 
			// _textSPT
			// 
			this._textSPT.Location = new Point(6, 19);
			this._textSPT.Name = "_textSPT";
			this._textSPT.Size = new Size(30, 20);
			this._textSPT.TabIndex = 6;
			this._textSPT.TextChanged += new EventHandler(this.OnZWSPTTextChanged);
			this._textSPT.Validating += new CancelEventHandler(this.OnTextBoxValidating);
			this._textSPT.Validated += new EventHandler(this.OnTextBoxValidated);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(42, 22);
			this.label1.Name = "label1";
			this.label1.Size = new Size(144, 13);
			this.label1.TabIndex = 5;
			this.label1.Text = "mm Maximale Spurrinnentiefe";
			// 
			// _trackbarSPT
			// 
			this._trackbarSPT.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._trackbarSPT.ImeMode = ImeMode.NoControl;
			this._trackbarSPT.LargeChange = 1;
			this._trackbarSPT.Location = new Point(268, 6);
			this._trackbarSPT.Maximum = 20;
			this._trackbarSPT.Name = "_trackbarSPT";
			this._trackbarSPT.RightToLeft = RightToLeft.No;
			this._trackbarSPT.Size = new Size(585, 45);
			this._trackbarSPT.TabIndex = 26;
			this._trackbarSPT.TickStyle = TickStyle.TopLeft;
			// 
			// _btnExit
			// 
			this._btnExit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this._btnExit.Location = new Point(735, 513);
			this._btnExit.Name = "_btnExit";
			this._btnExit.Size = new Size(136, 23);
			this._btnExit.TabIndex = 4;
			this._btnExit.Text = "Exit";
			this._btnExit.UseVisualStyleBackColor = true;
			this._btnExit.Click += new EventHandler(this.OnBtnExitClick);
			// 
			// _btnScreenshot
			// 
			this._btnScreenshot.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this._btnScreenshot.Location = new Point(735, 453);
			this._btnScreenshot.Name = "_btnScreenshot";
			this._btnScreenshot.Size = new Size(136, 23);
			this._btnScreenshot.TabIndex = 4;
			this._btnScreenshot.Text = "Screenshot";
			this._btnScreenshot.UseVisualStyleBackColor = true;
			this._btnScreenshot.Click += new EventHandler(this.OnBtnScreenshotClick);
			// 
			// _btnClear
			// 
			this._btnClear.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this._btnClear.Location = new Point(735, 484);
			this._btnClear.Name = "_btnClear";
			this._btnClear.Size = new Size(136, 23);
			this._btnClear.TabIndex = 4;
			this._btnClear.Text = "Clear";
			this._btnClear.UseVisualStyleBackColor = true;
			this._btnClear.Click += new EventHandler(this.OnBtnClearClick);
			// 
			// _textPatternName
			// 
			this._textPatternName.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this._textPatternName.Location = new Point(538, 21);
			this._textPatternName.Name = "_textPatternName";
			this._textPatternName.Size = new Size(92, 20);
			this._textPatternName.TabIndex = 6;
			this._textPatternName.TextChanged += new EventHandler(this.OnZWSPTTextChanged);
			// 
			// label2
			// 
			this.label2.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.label2.AutoSize = true;
			this.label2.Location = new Point(499, 24);
			this.label2.Name = "label2";
			this.label2.Size = new Size(35, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "Name";
			// 
			// _btnNewPattern
			// 
			this._btnNewPattern.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this._btnNewPattern.Location = new Point(636, 19);
			this._btnNewPattern.Name = "_btnNewPattern";
			this._btnNewPattern.Size = new Size(75, 23);
			this._btnNewPattern.TabIndex = 7;
			this._btnNewPattern.Text = "Hinzufügen";
			this._btnNewPattern.UseVisualStyleBackColor = true;
			this._btnNewPattern.Click += new EventHandler(this.OnBtnNewPatternClick);
			// 
			// groupBox6
			// 
			this.groupBox6.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.groupBox6.Controls.Add(this._listBoxPattern);
			this.groupBox6.Controls.Add(this._btnDelete);
			this.groupBox6.Controls.Add(this._btnNewPattern);
			this.groupBox6.Controls.Add(this.label2);
			this.groupBox6.Controls.Add(this._textPatternName);
			this.groupBox6.Location = new Point(12, 446);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new Size(717, 126);
			this.groupBox6.TabIndex = 8;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "Zustandsmuster";
			// 
			// _listBoxPattern
			// 
			this._listBoxPattern.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this._listBoxPattern.FormattingEnabled = true;
			this._listBoxPattern.Location = new Point(6, 19);
			this._listBoxPattern.Name = "_listBoxPattern";
			this._listBoxPattern.Size = new Size(474, 95);
			this._listBoxPattern.TabIndex = 8;
			this._listBoxPattern.SelectedIndexChanged += new EventHandler(this.OnListViewPatternSelectedIndexChanged);
			// 
			// _btnDelete
			// 
			this._btnDelete.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this._btnDelete.Location = new Point(636, 48);
			this._btnDelete.Name = "_btnDelete";
			this._btnDelete.Size = new Size(75, 23);
			this._btnDelete.TabIndex = 7;
			this._btnDelete.Text = "Entfernen";
			this._btnDelete.UseVisualStyleBackColor = true;
			this._btnDelete.Click += new EventHandler(this.OnBtnDeleteClick);
			// 
			// Bewertung
			// 
			this.Bewertung.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.Bewertung.Controls.Add(this._labelStreetSurfaceChanged);
			this.Bewertung.Controls.Add(this._textStreetSurface);
			this.Bewertung.Controls.Add(this.label3);
			this.Bewertung.Location = new Point(12, 100);
			this.Bewertung.Name = "Bewertung";
			this.Bewertung.Size = new Size(859, 48);
			this.Bewertung.TabIndex = 12;
			this.Bewertung.TabStop = false;
			this.Bewertung.Text = "Bewertung";
			// 
			// _labelStreetSurfaceChanged
			// 
			this._labelStreetSurfaceChanged.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this._labelStreetSurfaceChanged.AutoSize = true;
			this._labelStreetSurfaceChanged.Location = new Point(791, 14);
			this._labelStreetSurfaceChanged.Name = "_labelStreetSurfaceChanged";
			this._labelStreetSurfaceChanged.Size = new Size(55, 13);
			this._labelStreetSurfaceChanged.TabIndex = 12;
			this._labelStreetSurfaceChanged.Text = "(geändert)";
			// 
			// _textStreetSurface
			// 
			this._textStreetSurface.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._textStreetSurface.Location = new Point(162, 14);
			this._textStreetSurface.Name = "_textStreetSurface";
			this._textStreetSurface.Size = new Size(623, 20);
			this._textStreetSurface.TabIndex = 9;
			this._textStreetSurface.TextChanged += new EventHandler(this._textStreetSurface_TextChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new Point(3, 16);
			this.label3.Name = "label3";
			this.label3.Size = new Size(153, 13);
			this.label3.TabIndex = 10;
			this.label3.Text = "Ausgewiesener Fahrbahnbelag";
			// 
			// ZWWizardForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(883, 584);
			this.Controls.Add(this.Bewertung);
			this.Controls.Add(this.groupBox6);
			this.Controls.Add(this._btnClear);
			this.Controls.Add(this._btnScreenshot);
			this.Controls.Add(this._btnExit);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.groupBox5);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this._checkAlwaysOnTop);
			this.Controls.Add(this._gv);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new Size(850, 622);
			this.Name = "ZWWizardForm";
			this.Text = "ZWWizardForm";
			((ISupportInitialize)(this._gv)).EndInit();
			((ISupportInitialize)(this.errorProvider1)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((ISupportInitialize)(this._picboxAUN)).EndInit();
			((ISupportInitialize)(this._trackbarAUN)).EndInit();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			((ISupportInitialize)(this._picboxRIS)).EndInit();
			((ISupportInitialize)(this._trackbarRIS)).EndInit();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			((ISupportInitialize)(this._picboxFLI)).EndInit();
			((ISupportInitialize)(this._trackbarFLI)).EndInit();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			((ISupportInitialize)(this._picboxOBS)).EndInit();
			((ISupportInitialize)(this._trackbarOBS)).EndInit();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			((ISupportInitialize)(this._picboxSPT)).EndInit();
			((ISupportInitialize)(this._trackbarSPT)).EndInit();
			this.groupBox6.ResumeLayout(false);
			this.groupBox6.PerformLayout();
			this.Bewertung.ResumeLayout(false);
			this.Bewertung.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
