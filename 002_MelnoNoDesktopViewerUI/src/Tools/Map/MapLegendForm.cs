/*
 * Shows a dialog with the legend images of a WMS layer, one column per style, with the style name
 * above its image. Loading the form starts a worker thread that downloads each style's legend URL
 * into the shared _listImages list. When the thread ends, for any reason, it calls
 * OnRequestFinished, which moves itself to the UI thread and builds the table from that list. The
 * auto-size check box then switches every image between scaling to its cell and showing at its
 * natural size inside a scrolling panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using MelnoNo.DesktopViewer.Properties;
using Shared.Classes;
using Shared.ProxyClient.XML;
using Shared.UI.Forms;
using SharpMap.Web.Wms.Client;
using WmsLayer = SharpMap.Layers.WmsLayer;

namespace MelnoNo.DesktopViewer.UI.Tools.Map
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class MapLegendForm : TemplateDialogForm
    {
        #region Fields

        /// <summary>
        /// Layer whose root layer styles supply the legend URLs and the column captions.
        /// </summary>
        private readonly WmsLayer _layer;
        /// <summary>
        /// Filled by the worker thread and read on the UI thread only after OnRequestFinished has
        /// been marshalled there, so the two never use it at the same time.
        /// </summary>
        private IList<Pair<string, Image>> _listImages;

        private IContainer components;
        private CheckBox _checkAutoSize;
        private TableLayoutPanel _tloLegends;

        #endregion

        #region Constructor

        public MapLegendForm(WmsLayer layer)
        {
            InitializeComponent();

            _layer = layer;
            _listImages = new List<Pair<string, Image>>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only panels whose first child is a PictureBox are changed, so the caption labels in row
        /// 0 are skipped. Checked makes the image zoom to fill its cell, while unchecked restores
        /// natural size and lets the panel's AutoScroll show scroll bars.
        /// </summary>
        private void OnAutoSizeCheckClick(object sender, EventArgs e)
        {
            foreach (Control control in _tloLegends.Controls)
            {
                if (control is Panel)
                {
                    Panel panel = (Panel) control;
                    if ((panel.Controls.Count > 0) && (panel.Controls[0] is PictureBox))
                    {
                        PictureBox box = (PictureBox) panel.Controls[0];
                        box.SizeMode = _checkAutoSize.Checked ? PictureBoxSizeMode.Zoom : PictureBoxSizeMode.AutoSize;
                        box.Dock = _checkAutoSize.Checked ? DockStyle.Fill : DockStyle.None;
                    }
                }
            }
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            // Downloads run off the UI thread so that slow legend servers do not freeze the dialog
            // while it opens.
            Thread thread = new Thread(LegendRequestMethod);
            thread.Start();
        }

        private void OnRequestFinished()
        {
            // The worker thread arrives here first and re-posts the call to the UI thread, because
            // WinForms controls must only be touched by the thread that created them.
            if (InvokeRequired)
            {
                try
                {
                    BeginInvoke(new MethodInvoker(OnRequestFinished));
                }
                catch (InvalidOperationException)
                {
                    // The dialog was closed before the requests finished.
                }
                return;
            }
            // The form can be closed or disposed between the post and its run, and building
            // controls then would fail.
            if (IsDisposed || !IsHandleCreated)
            {
                return;
            }

            // With no legend at all, a single placeholder image with an empty caption is shown, so
            // the table is never built with zero columns.
            if (_listImages.Count == 0)
            {
                _listImages.Add(new Pair<string, Image>(string.Empty, Resources.imgForbidden48));
            }

            _tloLegends.SuspendLayout();
            // Row 0 sizes to fit the captions, and row 1 takes all the remaining height for the
            // images.
            _tloLegends.RowCount = 2;
            _tloLegends.ColumnCount = _listImages.Count;
            _tloLegends.RowStyles.Clear();
            _tloLegends.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            _tloLegends.RowStyles.Add(new RowStyle(SizeType.Percent, 1.0f));
            _tloLegends.ColumnStyles.Clear();

            int columnIndex = 0;
            foreach (Pair<string, Image> pair in _listImages)
            {
                Label label = new Label();
                label.Text = pair.value1;
                label.Dock = DockStyle.Fill;
                label.Font = new Font(label.Font, FontStyle.Bold);
                label.TextAlign = ContentAlignment.MiddleCenter;
                _tloLegends.Controls.Add(label, columnIndex, 0);

                PictureBox box = new PictureBox();
                // Each box gets its own copy of the stored image.
                box.Image = new Bitmap(pair.value2);
                box.Dock = DockStyle.None;
                box.SizeMode = PictureBoxSizeMode.AutoSize;

                Panel panel = new Panel();
                panel.AutoScroll = true;
                panel.Dock = DockStyle.Fill;
                panel.Controls.Add(box);
                _tloLegends.Controls.Add(panel, columnIndex, 1);
                // Columns share the width equally: with 4 legends each column gets 0.25 percent
                // weight, which gives the same split as 25.
                _tloLegends.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 1.0f/_tloLegends.ColumnCount));
                ++columnIndex;
            }

            _tloLegends.ResumeLayout(true);
        }

        private void LegendRequestMethod()
        {
            try
            {
                foreach (WmsLayerStyle style in _layer.RootLayer.Style)
                {
                    try
                    {
                        // Styles without a legend URL are skipped and get no column.
                        if (!string.IsNullOrEmpty(style.LegendUrl.OnlineResource.OnlineResource))
                        {
                            WebResponse response = ProxySettings.GetInstance().GetWebRequest(style.LegendUrl.OnlineResource.OnlineResource).GetResponse();
                            HttpWebResponse httpResponse = (HttpWebResponse) response;

                            // Only a 200 response with a known, non-zero length is decoded. Other
                            // responses add nothing to the list.
                            if ((httpResponse.StatusCode == HttpStatusCode.OK) && (httpResponse.ContentLength > 0))
                            {
                                using (System.IO.Stream fileStream = httpResponse.GetResponseStream())
                                {
                                    if (fileStream != null)
                                    {
                                        Image img;
                                        using (Bitmap streamBitmap = new Bitmap(fileStream))
                                        {
                                            // A GDI+ Bitmap built from a stream needs that stream
                                            // for its whole life, so it is copied into a
                                            // standalone Bitmap before the response stream is
                                            // closed.
                                            img = new Bitmap(streamBitmap);
                                        }
                                        _listImages.Add(new Pair<string, Image>(style.Name, img));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Each style has its own try block so one failed download does not stop
                        // the others. The error is dropped, and the debugger only breaks when one
                        // is attached.
                        if (Debugger.IsAttached)
                        {
                            Debugger.Break();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Catches errors outside the per-style loop, such as reading RootLayer or its
                // styles.
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
            finally
            {
                // Runs even after an error, so the dialog always gets its table, or the
                // placeholder.
                OnRequestFinished();
            }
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MapLegendForm));
            _checkAutoSize = new CheckBox();
            _tloLegends = new TableLayoutPanel();
            SuspendLayout();
            // 
            // _lblDescription
            // 
            resources.ApplyResources(_lblDescription, "_lblDescription");
            _hlpProvider.SetHelpKeyword(_lblDescription, resources.GetString("_lblDescription.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_lblDescription, (HelpNavigator) resources.GetObject("_lblDescription.HelpNavigator"));
            _hlpProvider.SetHelpString(_lblDescription, resources.GetString("_lblDescription.HelpString"));
            _hlpProvider.SetShowHelp(_lblDescription, (bool) resources.GetObject("_lblDescription.ShowHelp"));
            // 
            // _lblTitle
            // 
            resources.ApplyResources(_lblTitle, "_lblTitle");
            _hlpProvider.SetHelpKeyword(_lblTitle, resources.GetString("_lblTitle.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_lblTitle, (HelpNavigator) resources.GetObject("_lblTitle.HelpNavigator"));
            _hlpProvider.SetHelpString(_lblTitle, resources.GetString("_lblTitle.HelpString"));
            _hlpProvider.SetShowHelp(_lblTitle, (bool) resources.GetObject("_lblTitle.ShowHelp"));
            // 
            // _hlpProvider
            // 
            resources.ApplyResources(_hlpProvider, "_hlpProvider");
            // 
            // _checkAutoSize
            // 
            resources.ApplyResources(_checkAutoSize, "_checkAutoSize");
            _hlpProvider.SetHelpKeyword(_checkAutoSize, resources.GetString("_checkAutoSize.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_checkAutoSize, (HelpNavigator) resources.GetObject("_checkAutoSize.HelpNavigator"));
            _hlpProvider.SetHelpString(_checkAutoSize, resources.GetString("_checkAutoSize.HelpString"));
            _checkAutoSize.Name = "_checkAutoSize";
            _hlpProvider.SetShowHelp(_checkAutoSize, (bool) resources.GetObject("_checkAutoSize.ShowHelp"));
            _checkAutoSize.UseVisualStyleBackColor = true;
            _checkAutoSize.Click += OnAutoSizeCheckClick;
            // 
            // _tloLegends
            // 
            resources.ApplyResources(_tloLegends, "_tloLegends");
            _hlpProvider.SetHelpKeyword(_tloLegends, resources.GetString("_tloLegends.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(_tloLegends, (HelpNavigator) resources.GetObject("_tloLegends.HelpNavigator"));
            _hlpProvider.SetHelpString(_tloLegends, resources.GetString("_tloLegends.HelpString"));
            _tloLegends.Name = "_tloLegends";
            // 
            // MapLegendForm
            // 
            resources.ApplyResources(this, "$this");
            Controls.Add(_tloLegends);
            Controls.Add(_checkAutoSize);
            FormBorderStyle = FormBorderStyle.Sizable;
            _hlpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            _hlpProvider.SetHelpNavigator(this, (HelpNavigator) resources.GetObject("$this.HelpNavigator"));
            _hlpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            Name = "MapLegendForm";
            _hlpProvider.SetShowHelp(this, (bool) resources.GetObject("$this.ShowHelp"));
            Load += OnFormLoad;
            Controls.SetChildIndex(_checkAutoSize, 0);
            Controls.SetChildIndex(_tloLegends, 0);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
