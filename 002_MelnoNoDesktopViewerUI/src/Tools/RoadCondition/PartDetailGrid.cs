/*
 * Shows street parts in a DataGridView, one row per part, through a BindingList of
 * StreetPartBinding objects, and builds the fixed columns on the first Set call only. Each
 * binding's PropertyChanged is hooked, so every edit stamps the part's last-edited time and user,
 * refreshes that row's tooltips and recolours the row and the part's 3D overlay. Each row's Tag
 * holds its StreetPart, which is how OnPartPropertyChanged and RefreshGridValues find rows again.
 * ClearGrid, run by both Set overloads and Dispose, unhooks the old bindings before the list is
 * emptied.
 */
#define Trace

using MelnoNo.BasicRuntime.Overlays;
using Shared.UI.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.RoadCondition
{
	/// <summary>
	/// Handles PartDetailsGrid
	/// </summary>
	[ComVisible(false)]
	internal class PartDetailGrid : IDisposable
	{
		readonly RoadConditionForm _form;
		readonly DataGridView _gv;
		/// <summary>
		/// Never assigned, so it holds default(DateTime); GetToolTipText treats a LastEdited equal
		/// to it as "never edited".
		/// </summary>
		static readonly DateTime empty;
		BindingList<StreetPartBinding> _bindingSource;
		/// <summary>
		/// Set uses this flag so that later calls keep the existing columns.
		/// </summary>
		bool bColumnsInitiated;

		public PartDetailGrid(RoadConditionForm form, DataGridView gv)
		{
			_form = form;
			_gv = gv;
			_gv.Validating += GvOnValidating;
			_gv.EditingControlShowing += GvOnEditingControlShowing;
			_gv.DataError += GVOnDataError;
		}

		public void Dispose()
		{
			ClearGrid();
		}

		void GVOnDataError(object sender, DataGridViewDataErrorEventArgs e)
		{
			// Handling DataError replaces the grid's default exception dialog with the shared
			// message box.
			TemplateMessageBox.ShowDialog(_form, "Error", e.Exception, true);
		}

		void GvOnEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
		{
			ComboBox cb = e.Control as ComboBox;
			if (cb != null)
			{
				// The grid can reuse one editing control, so removing before adding keeps a single
				// handler attached.
				cb.SelectedIndexChanged -= cb_SelectedIndexChanged;
				cb.SelectedIndexChanged += cb_SelectedIndexChanged;
			}
		}

		void cb_SelectedIndexChanged(object sender, EventArgs e)
		{
		}


		void GvOnValidating(object sender, CancelEventArgs cancelEventArgs)
		{
		}

		void ClearGrid()
		{
			// Clear binding source
			if (_bindingSource != null)
			{
				foreach (StreetPartBinding part in _bindingSource)
				{
					// Unhooking stops replaced bindings from stamping edits and recolouring rows
					// in this grid.
					part.PropertyChanged -= OnPartPropertyChanged;
				}
				_bindingSource.Clear();
			}
		}

		void InitColums()
		{
			_gv.Columns.Clear();
			// Important: AutoGenerateColumns is very slow
			_gv.AutoGenerateColumns = false;
			_gv.AutoSize = true;
			_gv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			_gv.ShowCellToolTips = true;
			// UpdateColor picks cell colours by column index: 3–7 are the ZW values, 8 and 9
			// follow, and 10 gets the consistency check. Inserting or reordering columns here
			// shifts which rule hits which column.
			_gv.Columns.Add(CreateTextBox("PartName", true));
			_gv.Columns.Add(CreateComboBoxWithEnums(typeof(StreetPartWorkingStatus),"Status", "Status (F2-F4)"));
			_gv.Columns.Add(CreateTextBox("Screenshots", false));

			_gv.Columns.Add(CreateTextBox("ZWAUN", "ZWAUN", "Allgemeine Unebenheiten", true));
			_gv.Columns.Add(CreateTextBox("ZWRIS", "ZWRIS", "Netzrisse", true));
			_gv.Columns.Add(CreateTextBox("ZWFLI", "ZWFLI", "Flickstellen", true));
			_gv.Columns.Add(CreateTextBox("ZWOBS", "ZWOBS", "Oberflächenschäden", true));
			_gv.Columns.Add(CreateTextBox("ZWSPT", "ZWSPT", "Spurrinnentiefe", true));

			_gv.Columns.Add(CreateTextBox("Condition1", "Cond1", "Alter Zustand", true));
			_gv.Columns.Add(CreateTextBox("Condition2", "Cond2", "Neuer Zustand", false));

			_gv.Columns.Add(CreateCheckBox("Renovated", true));
			_gv.Columns.Add(CreateTextBox("Comment", false));
		}

		/// <summary>
		/// Linear search by reference; returns null when no list exists yet or no binding wraps
		/// this part.
		/// </summary>
		public StreetPartBinding GetBinding(StreetPart part)
		{
			// Get corersponding binding
			if (_bindingSource != null)
			{
				foreach (StreetPartBinding pb in _bindingSource)
				{
					if (pb.GetPart() == part)
					{
						return pb;
					}
				}
			}
			return null;
		}

		public void Set(IList<StreetPartBinding> parts)
		{
			ClearGrid();
			if (!bColumnsInitiated)
			{
				InitColums();
				bColumnsInitiated = true;
			}
			InitBindingSource(parts);
			_gv.DataSource = _bindingSource;
			int i = 0;
			// Rows are paired with parts by position; the columns are NotSortable, so the row
			// order follows the list.
			foreach (DataGridViewRow row in _gv.Rows)
			{
				StreetPart part = parts[i++].GetPart();
				UpdateColor(row, part);
				// OnPartPropertyChanged and RefreshGridValues rely on this Tag to map a row back
				// to its part.
				row.Tag = part;
				string text = GetToolTipText(part);
				foreach (DataGridViewCell cell in row.Cells)
				{
					cell.ToolTipText = text;
				}
			}
			if (_gv.Rows.Count > 0 && _gv.ColumnCount > 2)
			{
				// Clears the selection the grid puts on the first cell after binding.
				_gv.Rows[0].Cells[0].Selected = false;
			}
			if (parts.Count > 0)
				_form._highlighter.SetSuperHighlight(parts[0].GetPart());
		}

		void InitBindingSource(IList<StreetPartBinding> parts)
		{
			_bindingSource = new BindingList<StreetPartBinding>();
			foreach (StreetPartBinding part in parts)
			{
				part.PropertyChanged += OnPartPropertyChanged;
				_bindingSource.Add(part);
			}
		}


		/// <summary>
		/// Wraps raw parts in new bindings numbered 0, 1, 2… in input order.
		/// </summary>
		void InitBindingSource(IList<StreetPart> parts)
		{
			_bindingSource = new BindingList<StreetPartBinding>();
			int counter = 0;
			foreach (StreetPart part in parts)
			{
				StreetPartBinding spb = new StreetPartBinding(counter++, part);
				spb.PropertyChanged += OnPartPropertyChanged;
				_bindingSource.Add(spb);
			}
		}


		public void Set(IList<StreetPart> parts)
		{
			ClearGrid();
			if (!bColumnsInitiated)
			{
				InitColums();
				bColumnsInitiated = true;
			}
			InitBindingSource(parts);
			_gv.DataSource = _bindingSource;
			int i = 0;
			foreach (DataGridViewRow row in _gv.Rows)
			{
				StreetPart part = parts[i++];
				UpdateColor(row, part);
				row.Tag = part;
				string text = GetToolTipText(part);
				foreach (DataGridViewCell cell in row.Cells)
				{
					cell.ToolTipText = text;
				}
			}
			if (parts.Count > 0)
				_form._highlighter.SetSuperHighlight(parts[0]);
		}

		string GetToolTipText(StreetPart part)
		{
			StringBuilder sb = new StringBuilder();
			// Street name comes from the part's grandparent. Example: "Main St (Shape=4)", a blank
			// line, then the last-edited date and time (blank if never edited), then the last
			// user.
			sb.Append(part.Parent.Parent.StreetName).Append(" (Shape=").Append(part.ShapeIndex).AppendLine(")");
			sb.AppendLine();
			sb.Append("Last edited: ").Append(empty != part.LastEdited ? part.LastEdited.ToShortDateString() + " " + part.LastEdited.ToShortTimeString() : "").AppendLine();
			sb.Append("Last user: ").Append(part.LastEditedUser).AppendLine();
			return sb.ToString();
		}

		void UpdateColor(DataGridViewRow row, StreetPart part)
		{
			// Frequent objects
			IOverlay overlay = part.Overlay;
			// The overlay keeps its own tag colour unless the status is DONE, which replaces it
			// with the done colour.
			Color color = ((OverlayTag)overlay.Tag).Color;

			float alpha = _form._dataManager.StreetAlpha;

			int col = 0;
			// White stays for any status not listed below.
			Color targetColor = Color.White;
			switch (part.Status)
			{
				case StreetPartWorkingStatus.TODO:
					targetColor = RoadConditionForm.DefaultTodoColor;
					break;
				case StreetPartWorkingStatus.DONE:
					targetColor = RoadConditionForm.DefaultDoneColor;
					color = RoadConditionForm.DefaultDoneColor;
					break;
				case StreetPartWorkingStatus.MARKED_intern:
					targetColor = RoadConditionForm.DefaultMarkedColor_i;
					break;
				case StreetPartWorkingStatus.MARKED_extern:
					targetColor = RoadConditionForm.DefaultMarkedColor_e;
					break;
			}
			// Cell wise
			foreach (DataGridViewCell cell in row.Cells)
			{
				if (col >= 3 && col <= 7)
				{
					// In the ZW columns, a shown value of "-1" marks a missing measurement and
					// gets the missing-value colour.
					cell.Style.BackColor = cell.FormattedValue.ToString() == "-1"?RoadConditionForm.DefaultMissingValueColor : targetColor;
				}
				else
					if (col == 10)
				{ // only cond2
					cell.Style.BackColor = part.Condition.IsConsistent() ? targetColor : RoadConditionForm.DefaultMissingValueColor;
				}
				else
					if (col == 8) // avg: not editable
				{
					// A null value is passed as -1, which falls in the lowest band (DodgerBlue).
					// Example: 2.7 gives YellowGreen.
					cell.Style.BackColor = GetGWColor(cell.Value != null ? double.Parse(cell.Value.ToString()):-1);
				}
				else
					if (col == 9) // min: not editable
				{
					cell.Style.BackColor = cell.FormattedValue.ToString() == "-1" ? RoadConditionForm.DefaultMissingValueColor : GetGWColor(double.Parse(cell.Value.ToString()));
				}
				else
				{
					cell.Style.BackColor = targetColor;
				}
				col++;
			}
			// STREET: FILL CELLS IN STREET COLOR
			OverlayTag gvt = (OverlayTag)part.Overlay.Tag;
			// This runs after the loop, so the first cell shows the street colour over the status
			// colour.
			row.Cells[0].Style.BackColor = gvt.Color;

			IOverlayMaterial material = new OverlayMaterialImpl(color, alpha);
			material = overlay.GetPartMaterial(0);
			// Sets all three material colours and writes part 0 back so the 3D model matches the
			// row status.
			material.DiffuseColor = material.SpecularColor = material.AmbientColor = color;
			overlay.SetPartMaterial(0, material);

			// Show color in 3D model
			_form.Runtime.Render();
		}

		/// <summary>
		/// Maps a grade to a colour: below 1.5 DodgerBlue, 1.5 to below 3.5 YellowGreen, 3.5 to
		/// below 4.5 Yellow, otherwise Red. NaN fails every comparison and ends as Red.
		/// </summary>
		static Color GetGWColor(double dGW)
		{
			int nState;
			if (dGW < 1.5) nState = 1;
			else
				if (dGW >= 1.5 && dGW < 2) nState = 2;
			else
				if (dGW >= 2 && dGW < 2.5) nState = 3;
			else
				if (dGW >= 2.5 && dGW < 3) nState = 4;
			else
				if (dGW >= 3 && dGW < 3.5) nState = 5;
			else
				if (dGW >= 3.5 && dGW < 4) nState = 6;
			else
				if (dGW >= 4 && dGW < 4.5) nState = 7;
			else
				nState = 8;

			switch (nState)
			{
				case 1:
					return Color.DodgerBlue;
				case 2:
				case 3:
				case 4:
				case 5:
					return Color.YellowGreen;
				case 6:
				case 7:
					return Color.Yellow;
				default:
					return Color.Red;
			}

		}

		void OnPartPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			StreetPart part = ((StreetPartBinding)sender).GetPart();
			// Every property change stamps the part, whatever the property.
			part.LastEdited = DateTime.Now;
			part.LastEditedUser = _form.User;
			// Get corresponding row
			DataGridViewRow targetRow = null;
			foreach (DataGridViewRow row in _gv.Rows)
			{
				if (row.Tag == part)
				{
					targetRow = row;
					break;
				}
			}
			// If the part has no row in this grid, only the stamp is applied.
			if (targetRow != null)
			{
				string text = GetToolTipText(part);
				int index = 0;
				foreach (DataGridViewCell cell in targetRow.Cells)
				{
					cell.ToolTipText = text;
					index++;
				}

				bool bRefresh = false;
				if (e.PropertyName == "Status")
				{
					StreetPartBinding pb = (StreetPartBinding)sender;
					if (pb.Status == StreetPartWorkingStatus.DONE && pb.Condition2 == "-1")
					{
						pb.Status = StreetPartWorkingStatus.TODO;
					}


					// Important: only repaint
					_form._tab3.UpdateSectionStatus(part);
					_form._tab4.UpdatePartStatus(part);
					// Only this row is recoloured for a status change. A ZW or Comment change
					// instead refreshes and recolours every row.
					UpdateColor(targetRow, part);

				} else if(e.PropertyName.StartsWith("ZW"))
				{
					UpdateColor(targetRow, part);
					bRefresh = true;
				} else if (e.PropertyName == "Comment")
				{
					bRefresh = true;
				} else if (e.PropertyName == "Shape")
				{
					// A Shape change only repaints the right-hand grid of the parts form.
					_form._formParts._gvRight.Refresh();
				}
				if (bRefresh)
				{
					RefreshGridValues();
				}
				// Changing other parameters does not affect anything
			}
		}

		public void RefreshGridValues()
		{
			// Commits any pending cell edit first, so the recolouring below reads committed
			// values.
			_gv.EndEdit();
			_gv.Refresh();
			_gv.Parent.Refresh();
			foreach (DataGridViewRow row in _gv.Rows)
			{
				// Expects every row's Tag to be a StreetPart, as set by Set.
				UpdateColor(row, (StreetPart)row.Tag);
			}
		}

		DataGridViewTextBoxColumn CreateTextBox(string name, bool bReadOnly)
		{
			// Uses the property name as the column name and adds no tooltip.
			return CreateTextBox(name, name, null, bReadOnly);
		}

		DataGridViewTextBoxColumn CreateTextBox(string propname, string name, string tooltip, bool bReadOnly)
		{
			DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
			col.ReadOnly = bReadOnly;
			col.DataPropertyName = propname;
			col.Name = name;
			if (!string.IsNullOrEmpty(tooltip)) col.ToolTipText = tooltip;
			col.SortMode = DataGridViewColumnSortMode.NotSortable;
			return col;
		}

		DataGridViewComboBoxColumn CreateComboBoxWithEnums(Type type, string propname, string name)
		{
			DataGridViewComboBoxColumn col = new DataGridViewComboBoxColumn();
			col.DataSource = Enum.GetValues(type);
			// Setting ValueType to the enum lets the cell values match the binding's enum
			// property.
			col.ValueType = type;
			col.DataPropertyName = propname;
			col.Name = name;
			col.SortMode = DataGridViewColumnSortMode.NotSortable;
			return col;
		}

		DataGridViewCheckBoxColumn CreateCheckBox(string name, bool bReadOnly)
		{
			DataGridViewCheckBoxColumn col = new DataGridViewCheckBoxColumn();
			col.ReadOnly = bReadOnly;
			col.DataPropertyName = name;
			col.Name = name;
			col.SortMode = DataGridViewColumnSortMode.NotSortable;
			return col;
		}
	}
}
