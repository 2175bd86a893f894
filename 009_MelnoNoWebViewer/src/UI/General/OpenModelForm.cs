using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Shared.UI.Forms;
using CityViewer.XML.Settings;
using CityViewer.XML.Tools;

namespace MelnoNo.WebViewer.UI.General
{
	/// <summary>
	/// Open file dialog with file drag and drop
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
    public partial class OpenModelForm : TemplateDialogForm
    {
        /// <summary>
        /// Constructor
        /// </summary>
		public OpenModelForm()
        {
			InitializeComponent();
			// Cancel is the result unless the OK button, whose DialogResult is OK, closes the
			// form, so closing by other means reports no choice.
			DialogResult = DialogResult.Cancel;
        }

		#region Properties
		/// <summary>
		/// Gets the file name
		/// </summary>
		public string FileName
		{
			// The combo text is returned as typed, browsed or dropped; it may be empty or not name
			// an existing file.
			get { return m_comboSource.Text; }
		}
		#endregion Properties

		#region EventHandler
		/// <summary>
		/// Handles click event of m_btnBrowse control
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event args</param>
		private void OnBrowseClick(object sender, EventArgs e)
		{
			var openFileDlg = new OpenFileDialog
				                  {
					                  Filter = Properties.Resources.strModelFileFilter
				                  };
			if (openFileDlg.ShowDialog() == DialogResult.OK)
			{
				m_comboSource.Text = openFileDlg.FileName;
			}
		}

		/// <summary>
		/// Handles load event of form control
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event args</param>
		private void OnLoad(object sender, EventArgs e)
        {
			var settings = ViewerSettings.GetDefaultInstance(false, null);
			// The list is copied before the combo box is filled, and the first entry is
			// preselected when there is at least one.
			var mruList = new List<string>(settings.ModelMruList);
			foreach (var mruElement in mruList)
                m_comboSource.Items.Add(mruElement);
			
			if (m_comboSource.Items.Count>0)
                m_comboSource.SelectedIndex = 0;
        }
		#endregion EventHandler

		/// <summary>
		/// Closes the dialog
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event args</param>
		private void OnBtnOkClick(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Handles drag enter event of form control
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event args</param>
		private void OnDragEnter(object sender, DragEventArgs e)
		{
			string strData = null;

			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				var objTmp = (Array)e.Data.GetData(DataFormats.FileDrop);
				// Only a single dropped file is accepted; dropping several files is refused.
				if (objTmp != null && objTmp.Length == 1)
				{
					// Dropped file paths are lower-cased before being shown as the chosen file
					// name.
					strData = objTmp.GetValue(0).ToString().ToLower();
				}
			}
			else if (e.Data.GetDataPresent(DataFormats.Text))
			{
				object objTmp = e.Data.GetData(DataFormats.Text);
				if (objTmp != null)
				{
					strData = objTmp.ToString();
				}
			}

			if (strData != null)
			{
				// Project files with the .cvp extension are accepted for the drag cursor here, but
				// the drop handler does not take them.
				if (strData.EndsWith(".ccf", StringComparison.InvariantCultureIgnoreCase)
					|| strData.EndsWith(".zcf", StringComparison.InvariantCultureIgnoreCase)
					|| strData.EndsWith(".cvp", StringComparison.InvariantCultureIgnoreCase))
				{
					e.Effect = DragDropEffects.Link;
					return;
				}
			}

			// Any other data, several files or an unmatched extension shows the no-drop cursor.
			e.Effect = DragDropEffects.None;
		}

		/// <summary>
		/// Handles drag drop event of form control
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event args</param>
		private void OnDragDrop(object sender, DragEventArgs e)
        {
            string strData = null;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var objTmp = (Array)e.Data.GetData(DataFormats.FileDrop);
				// Only the first file of the drop is used.
				strData = objTmp.GetValue(0).ToString().ToLower();
            }
            else if (e.Data.GetDataPresent(DataFormats.Text))
            {
                object objTmp = e.Data.GetData(DataFormats.Text);
                
                if (objTmp != null)
                {
                    strData = objTmp.ToString();
                }
            }

            if (strData != null)
            {
                // Only .ccf and .zcf are copied into the combo box; other dropped names leave the
                // current text unchanged.
                if (strData.EndsWith(".ccf", StringComparison.InvariantCultureIgnoreCase) ||
					strData.EndsWith(".zcf", StringComparison.InvariantCultureIgnoreCase))
                {
                    m_comboSource.Text = strData;
                }
            }
        }
    }
}
