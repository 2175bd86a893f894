/*
 * Dialog that edits the RequestHqImageTiles flag of a MapSettings object. On load the check box
 * shows the current value, and each click writes the new value straight into the settings and
 * marks the dialog dirty. On closing, the dialog result reports OK if any click happened and
 * Cancel otherwise, so the caller learns only whether the settings were touched. Changes are
 * already applied by then, and a Cancel result does not undo them.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MelnoNo.DesktopViewer.Properties;
using CityViewer.XML.Tools;
using Shared.UI.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.Map
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MapToolPropertiesForm : TemplateDialogForm
    {
        #region Fields

        /// <summary>
        /// Set by the first successful click and never cleared. It decides the dialog result on
        /// close.
        /// </summary>
        private bool _bDirty;
        /// <summary>
        /// Shared with the caller and changed in place, not copied.
        /// </summary>
        private readonly MapSettings _settings;

        private IContainer components;
        private CheckBox _checkRequestHqTiles;

        #endregion

        #region Constructor

        public MapToolPropertiesForm(MapSettings settings)
        {
            InitializeComponent();

            _settings = settings;
            _bDirty = false;
        }

        #endregion

        #region Private Methods

        private void OnRequestHqTilesCheckClick(object sender, EventArgs e)
        {
            try
            {
                // The value is written at once, not when the dialog closes. A failure shows the
                // error box and leaves the dirty flag unchanged.
                _settings.RequestHqImageTiles = _checkRequestHqTiles.Checked;
                _bDirty = true;
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        private void OnLoad(object sender, EventArgs e)
        {
            try
            {
                _checkRequestHqTiles.Checked = _settings.RequestHqImageTiles;
            }
            catch (Exception ex)
            {
                TemplateMessageBox.ShowDialog(this, Resources.strError, ex, true);
            }
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            // Overrides whatever result the close came with. Clicking the box twice still gives
            // OK, even when the value ends up as it started.
            DialogResult = _bDirty ? DialogResult.OK : DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MapToolPropertiesForm));
            _checkRequestHqTiles = new CheckBox();
            SuspendLayout();
            // 
            // _lblDescription
            // 
            _hlpProvider.SetShowHelp(_lblDescription, (bool) resources.GetObject("_lblDescription.ShowHelp"));
            resources.ApplyResources(_lblDescription, "_lblDescription");
            // 
            // _lblTitle
            // 
            _hlpProvider.SetShowHelp(_lblTitle, (bool) resources.GetObject("_lblTitle.ShowHelp"));
            resources.ApplyResources(_lblTitle, "_lblTitle");
            // 
            // _checkRequestHqTiles
            // 
            resources.ApplyResources(_checkRequestHqTiles, "_checkRequestHqTiles");
            _checkRequestHqTiles.Name = "_checkRequestHqTiles";
            _hlpProvider.SetShowHelp(_checkRequestHqTiles, (bool) resources.GetObject("_checkRequestHqTiles.ShowHelp"));
            _checkRequestHqTiles.UseVisualStyleBackColor = true;
            _checkRequestHqTiles.Click += OnRequestHqTilesCheckClick;
            // 
            // MapToolPropertiesForm
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(_checkRequestHqTiles);
            Name = "MapToolPropertiesForm";
            _hlpProvider.SetShowHelp(this, (bool) resources.GetObject("$this.ShowHelp"));
            FormClosing += OnClosing;
            Load += OnLoad;
            Controls.SetChildIndex(_checkRequestHqTiles, 0);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
