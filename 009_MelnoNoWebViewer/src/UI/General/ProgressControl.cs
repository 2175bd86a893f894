/*
 * Shows a marquee progress bar and a caption in a panel that stays centred inside a parent-filling
 * user control, which starts hidden. The control's Text property reads and writes the caption
 * label directly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MelnoNo.WebViewer.UI.General {

  [System.Runtime.InteropServices.ComVisible(false)]
  public class ProgressControl : UserControl {
    public ProgressControl() {
      InitializeComponent();

      // default
      Visible = false;
      Dock = DockStyle.Fill;
      // The panel is re-centred whenever the control is shown or hidden, so it sits at the right
      // place before it appears.
      VisibleChanged += OnControlSizeChanged;
    }

    #region props...
    public override string Text {
      get { return m_lblCache.Text; }
      set { m_lblCache.Text = value; }
    }
    #endregion

    protected override void OnParentChanged(EventArgs e) {
      base.OnParentChanged(e);
      // Size tracking is hooked up here, once the control has a parent, rather than in the
      // constructor.
      SizeChanged += OnControlSizeChanged;
    }

    private void OnControlSizeChanged(object sender, EventArgs e) {
      Size sz = Size;
      // Integer halves: a 300-wide control with a 100-wide panel gives Left = 150 - 50 = 100.
      _pnlProgress.Left = sz.Width / 2 - _pnlProgress.Width / 2;
      _pnlProgress.Top = sz.Height / 2 - _pnlProgress.Height / 2;
    }

    #region auto-generated...
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressControl));
      this.m_lblCache = new System.Windows.Forms.Label();
      this.m_progressCache = new System.Windows.Forms.ProgressBar();
      this._pnlProgress = new System.Windows.Forms.Panel();
      this._pnlProgress.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_lblCache
      // 
      resources.ApplyResources(this.m_lblCache, "m_lblCache");
      this.m_lblCache.Name = "m_lblCache";
      // 
      // m_progressCache
      // 
      resources.ApplyResources(this.m_progressCache, "m_progressCache");
      this.m_progressCache.Name = "m_progressCache";
      this.m_progressCache.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
      // 
      // _pnlProgress
      // 
      this._pnlProgress.Controls.Add(this.m_progressCache);
      this._pnlProgress.Controls.Add(this.m_lblCache);
      resources.ApplyResources(this._pnlProgress, "_pnlProgress");
      this._pnlProgress.Name = "_pnlProgress";
      // 
      // ProgressControl
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this._pnlProgress);
      this.Name = "ProgressControl";
      this._pnlProgress.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label m_lblCache;
    private System.Windows.Forms.ProgressBar m_progressCache;
    private Panel _pnlProgress;
    #endregion
  }
}
