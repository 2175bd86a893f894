/*
 * Imports tables from a SpatiaLite file as new vector layers. Browsing reads the file's spatial
 * tables and lists each one checked. OK is enabled only while at least one table is checked. On
 * OK, the file is copied into the vector data folder and a LayerWrapper is created for each
 * checked table that the feature service does not already have. The caller reads ImportedLayers
 * after the dialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MelnoNo.DesktopRuntime.Services.Feature;
using CityViewer.XML.Tools;
using Shared.UI.Forms;
using SharpMap.Data.Providers;

namespace MelnoNo.DesktopViewer.UI.Tools.VectorData
{
    /// <summary>
    /// Adds the spatial tables of a SpatiaLite database as vector data layers: the chosen tables
    /// become ImportedLayers, and the database file is copied into the project's vector data
    /// folder, where the layers read it from.
    /// </summary>
    [ComVisible(false)]
    internal class NewDbLayerForm : Form
    {
        private readonly FeatureService _svcFeature;
        private readonly VectorLayerTool _tool;
        /// <summary>
        /// The copied database lands in this folder. Each layer's Source holds only the file name,
        /// which is resolved against this folder.
        /// </summary>
        private readonly string _strVectorDataPath;
        private readonly TextBox _textFile;
        private readonly CheckedListBox _listTables;
        private readonly Button _btnOk;

        public NewDbLayerForm(FeatureService svcFeature, VectorLayerTool tool, string strVectorDataPath)
        {
            _svcFeature = svcFeature;
            _tool = tool;
            _strVectorDataPath = strVectorDataPath;
            // The list starts empty, so after Cancel it stays empty.
            ImportedLayers = new List<VectorDataSettings.LayerWrapper>();

            Text = "New database layer";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(420, 300);

            Controls.Add(new Label { Text = "SpatiaLite database", Location = new Point(10, 12), AutoSize = true });
            _textFile = new TextBox { Location = new Point(10, 32), Size = new Size(320, 22), ReadOnly = true };
            var btnBrowse = new Button { Text = "...", Location = new Point(336, 31), Size = new Size(74, 24) };
            btnBrowse.Click += OnBrowseClick;
            Controls.Add(new Label { Text = "Tables", Location = new Point(10, 64), AutoSize = true });
            _listTables = new CheckedListBox { Location = new Point(10, 84), Size = new Size(400, 170), CheckOnClick = true };
            // ItemCheck fires before CheckedItems changes. UpdateOk is therefore queued with
            // BeginInvoke so that it sees the new check state.
            _listTables.ItemCheck += (s, e) => BeginInvoke(new MethodInvoker(UpdateOk));
            _btnOk = new Button { Text = "OK", Location = new Point(254, 266), Size = new Size(75, 24), Enabled = false };
            _btnOk.Click += OnOkClick;
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(335, 266), Size = new Size(75, 24) };
            Controls.AddRange(new Control[] { _textFile, btnBrowse, _listTables, _btnOk, btnCancel });
            AcceptButton = _btnOk;
            CancelButton = btnCancel;
        }

        /// <summary>The layers chosen, valid after the dialog closed with OK.</summary>
        public List<VectorDataSettings.LayerWrapper> ImportedLayers { get; private set; }

        private void UpdateOk()
        {
            _btnOk.Enabled = _listTables.CheckedItems.Count > 0;
        }

        private void OnBrowseClick(object sender, EventArgs e)
        {
            using (var dlg = new OpenFileDialog { Filter = "SpatiaLite (*.sqlite;*.db)|*.sqlite;*.db|All files (*.*)|*.*" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                // The list is cleared before the file is read, so a failed read leaves it empty
                // and OK disabled.
                _listTables.Items.Clear();
                try
                {
                    // The connection string is built from the chosen path. Each spatial table is
                    // added already checked.
                    foreach (var table in SpatiaLite.GetSpatialTables("Data Source=" + dlg.FileName + ";Version=3"))
                        _listTables.Items.Add(table.Table, true);
                    // The path is shown only after every table has been read, so the text box
                    // never names a file whose tables failed to load.
                    _textFile.Text = dlg.FileName;
                }
                catch (Exception ex)
                {
                    _textFile.Text = string.Empty;
                    TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
                }
                // This re-evaluates the OK button after the list has been replaced, whether or not
                // the read succeeded.
                UpdateOk();
            }
        }

        private void OnOkClick(object sender, EventArgs e)
        {
            try
            {
                // The layers read the copy in the project; a file already there is kept.
                Directory.CreateDirectory(_strVectorDataPath);
                string strFileName = Path.GetFileName(_textFile.Text);
                string strTarget = Path.Combine(_strVectorDataPath, strFileName);
                // If a file with the same name is already in the folder, it is not replaced. For
                // example, picking D:\x\roads.sqlite when the folder already holds roads.sqlite
                // gives Source "roads.sqlite", which points at the file already there.
                if (!File.Exists(strTarget))
                    File.Copy(_textFile.Text, strTarget);

                foreach (string strTable in _listTables.CheckedItems.Cast<string>())
                {
                    // A table whose name is already a feature layer is skipped. If every checked
                    // table is skipped, the dialog still returns OK with an empty ImportedLayers.
                    if (_svcFeature.GetLayerIndex(strTable) >= 0)
                        continue;
                    ImportedLayers.Add(new VectorDataSettings.LayerWrapper
                    {
                        Name = strTable,
                        Title = strTable,
                        Source = strFileName,
                        Type = FEATURE_SOURCE_TYPE.DATABASE
                    });
                }
                // On a modal dialog, setting DialogResult already ends ShowDialog, and Close does
                // the same.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                // On any failure, the error is shown and the dialog stays open without a
                // DialogResult.
                TemplateMessageBox.ShowDialog(this, Properties.Resources.strError, ex, true);
            }
        }
    }
}
