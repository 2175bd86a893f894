/*
 * Lets the user pick a symbol image either from the built-in set or from an image file, and hands
 * it back as a stream. OnFormLoad fills the image list and tile view from GetSymbols, selects the
 * built-in source and syncs which group is enabled. OnOkBtnClick closes the dialog only when the
 * chosen source has a value, after which callers read Symbol.
 */
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using MelnoNo.DesktopViewer.Properties;

using Shared.UI.Forms;

using MelnoNo.DesktopViewer.UI;

namespace MelnoNo.DesktopViewer.UI.Tools.VectorData
{
    public partial class SymbolChooserForm : TemplateDialogForm
    {
        #region Constructor

        public SymbolChooserForm()
        {
            InitializeComponent();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Returns null when the active source has no selection. Each read opens a new stream,
        /// which the reader owns.
        /// </summary>
        public Stream Symbol
        {
            get
            {
                Stream aSymbol = null;

                if (_radioIntegrated.Checked)
                {
                    if (_lvSymbol.SelectedItems.Count > 0)
                    {
                        // The list item index equals the resource index, because OnFormLoad adds
                        // items in the same order as the images.
                        aSymbol = MelnoNo.DesktopViewer.EmbeddedResources.ResourceManager.GetSymbolStream(_lvSymbol.SelectedItems[0].Index);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(_textExternalSymbol.Text))
                    {
                        aSymbol = new FileStream(_textExternalSymbol.Text, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }
                }

                return aSymbol;
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// An early return leaves DialogResult unset, so the dialog stays open after the warning.
        /// </summary>
        private void OnOkBtnClick(object sender, System.EventArgs e)
        {            
            if (_radioIntegrated.Checked)
            {
                if (_lvSymbol.SelectedItems.Count == 0)
                {
                    TemplateMessageBox.ShowDialog(this, Properties.Resources.strWarning, Properties.Resources.strNoSymbolSelected, SystemIcons.Warning);

                    return;
                }                
            }
            else
            {
                if (string.IsNullOrEmpty(_textExternalSymbol.Text))
                {
                    TemplateMessageBox.ShowDialog(this, Properties.Resources.strWarning, Properties.Resources.strNoSymbolSelected, SystemIcons.Warning);

                    return;
                }
            }

            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Shared by both radio buttons, so only the group of the checked source accepts input.
        /// </summary>
        private void OnSymbolSourceRadioClick(object sender, System.EventArgs e)
        {
            _grpIntegrated.Enabled = _radioIntegrated.Checked;
            _grpExternal.Enabled = _radioExternal.Checked;
        }

        private void OnBrowseBtnClick(object sender, System.EventArgs e)
        {
            OpenFileDialog aOpenDialog = new OpenFileDialog();

            aOpenDialog.Filter = Properties.Resources.strImageFilefilter;

            if (aOpenDialog.ShowDialog(this) == DialogResult.OK)
            {
                _textExternalSymbol.Text = aOpenDialog.FileName;
            }
        }

        private void OnFormLoad(object sender, System.EventArgs e)
        {
            var aSymbols = MelnoNo.DesktopViewer.EmbeddedResources.ResourceManager.GetSymbols();

            foreach (var aImage in aSymbols)
            {
                _ilSymbols.Images.Add(aImage);
            }

            // The running index is both the item key and its image index, so item 2 shows image 2
            // and Symbol maps it back to GetSymbolStream(2).
            int anIndex = 0;

            foreach (var anImage in aSymbols)
            {
                _lvSymbol.Items.Add(anIndex.ToString(), string.Empty, anIndex);

                anIndex++;
            }

            // Setting Checked in code does not raise Click, so the handler is called directly to
            // enable the right group.
            _radioIntegrated.Checked = true;

            OnSymbolSourceRadioClick(this, System.EventArgs.Empty);
        }

        #endregion
    }
}
