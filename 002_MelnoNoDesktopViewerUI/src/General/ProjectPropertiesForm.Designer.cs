using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MelnoNo.WebViewer.UI.General;
using CityViewer.XML.Projects;
using Shared.UI.Forms;

namespace MelnoNo.DesktopViewer.UI.General
{
	[ComVisible(false)]
	public class ProjectPropertiesForm : TemplateDialogForm
	{
		private readonly CityViewerProject _project;
		private IContainer components;
		private Label label1;
		private TextBox _textProjectPath;
		private Label label2;
		private TextBox _textPath;
		private Button _btnBrowse;
		private Label label3;

		public bool ModelModified { get; private set; }

		public ProjectPropertiesForm(CityViewerProject project)
		{
			InitializeComponent();
			_project = project;
			_textProjectPath.Text = project.Filename;
			Text = project.Name;
			_textPath.Text = project.ModelContext.Model;
		}

		private void OnBrowseBtnClick(object sender, EventArgs e)
		{
			OpenModelForm openModelForm = new OpenModelForm();
			if (openModelForm.ShowDialog(this) == DialogResult.OK)
			{
				_textPath.Text = openModelForm.FileName;
			}
		}

		private void OnFormClosing(object sender, FormClosingEventArgs e)
		{
			if (string.IsNullOrEmpty(_textProjectPath.Text))
			{
				TemplateMessageBox.ShowDialog(this, Properties.Resources.strInputError, Properties.Resources.strMissingProjectName, SystemIcons.Error, MessageBoxButtons.OK, null, null, true);
				e.Cancel = true;
				return;
			}
			if (!string.IsNullOrEmpty(_textPath.Text))
			{
				ModelModified = !string.Equals(_project.ModelContext.Model, _textPath.Text);
				_project.ModelContext.Model = _textPath.Text;
			}
			else
			{
				ModelModified = _project.ModelContext.Model != null;
				_project.ModelContext.Model = null;
			}
			if (ModelModified)
			{
				_project.ModelContext.Location = null;
				_project.ModelContext.Direction = null;
			}
			_project.IsDirty |= ModelModified;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ProjectPropertiesForm));
			label1 = new Label();
			_textProjectPath = new TextBox();
			label2 = new Label();
			_textPath = new TextBox();
			_btnBrowse = new Button();
			label3 = new Label();
			SuspendLayout();
			_hlpProvider.SetShowHelp(_lblDescription, (bool)resources.GetObject("_lblDescription.ShowHelp"));
			resources.ApplyResources(_lblDescription, "_lblDescription");
			_hlpProvider.SetShowHelp(_lblTitle, (bool)resources.GetObject("_lblTitle.ShowHelp"));
			resources.ApplyResources(_lblTitle, "_lblTitle");
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			_hlpProvider.SetShowHelp(label1, (bool)resources.GetObject("label1.ShowHelp"));
			resources.ApplyResources(_textProjectPath, "_textProjectPath");
			_textProjectPath.Name = "_textProjectPath";
			_textProjectPath.ReadOnly = true;
			_hlpProvider.SetShowHelp(_textProjectPath, (bool)resources.GetObject("_textProjectPath.ShowHelp"));
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			_hlpProvider.SetShowHelp(label2, (bool)resources.GetObject("label2.ShowHelp"));
			resources.ApplyResources(_textPath, "_textPath");
			_textPath.Name = "_textPath";
			_hlpProvider.SetShowHelp(_textPath, (bool)resources.GetObject("_textPath.ShowHelp"));
			resources.ApplyResources(_btnBrowse, "_btnBrowse");
			_btnBrowse.Name = "_btnBrowse";
			_hlpProvider.SetShowHelp(_btnBrowse, (bool)resources.GetObject("_btnBrowse.ShowHelp"));
			_btnBrowse.UseVisualStyleBackColor = true;
			_btnBrowse.Click += OnBrowseBtnClick;
			resources.ApplyResources(label3, "label3");
			label3.Name = "label3";
			_hlpProvider.SetShowHelp(label3, (bool)resources.GetObject("label3.ShowHelp"));
			resources.ApplyResources(this, "$this");
			Controls.Add(_textProjectPath);
			Controls.Add(label1);
			Controls.Add(label3);
			Controls.Add(_btnBrowse);
			Controls.Add(_textPath);
			Controls.Add(label2);
			Name = "ProjectPropertiesForm";
			_hlpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			FormClosing += OnFormClosing;
			Controls.SetChildIndex(label2, 0);
			Controls.SetChildIndex(_textPath, 0);
			Controls.SetChildIndex(_btnBrowse, 0);
			Controls.SetChildIndex(label3, 0);
			Controls.SetChildIndex(label1, 0);
			Controls.SetChildIndex(_textProjectPath, 0);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
