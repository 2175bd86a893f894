/*
 * A form whose white, docked picture box is the render target, with an address panel placed inside
 * it and kept at its top-right corner when the form resizes. Depending on the Image mode, the
 * picture box shows the logo, a locked logo picked by culture, or nothing. When FocusOnMouseHover
 * is set, hovering over it moves native focus to it.
 */
using System.Drawing;
using System.Windows.Forms;
using Shared.Classes;

namespace MelnoNo.WebViewer.UI.General {

  [System.Runtime.InteropServices.ComVisible(false)]
  public class RenderTargetControl : Form {
    public Control RenderTarget {
      get { return _pictureBox; }
    }
    public AddressInfoPanel AddressInfo {
      get { return _addressInfo; }
    }

    /// <summary>
    /// True only while the SetFocus call in OnMouseHover runs, and false at all other times.
    /// </summary>
    public bool Focussing { get; protected set; }
    public bool FocusOnMouseHover { get; set; }

    public enum ImageMode { None, Logo, LogoLocked }

    public ImageMode Image {
      get { return _imageMode; }
      set {
        // An unchanged mode returns early and leaves the current picture alone.
        if(_imageMode == value) return;

        _imageMode = value;
        switch(value) {
          case ImageMode.None:
            _pictureBox.Image = null;
            break;

          case ImageMode.Logo:
            _pictureBox.Image = _imageLogo;
            break;

          case ImageMode.LogoLocked:
            // The locked image is loaded on first use and then cached. A culture whose English
            // name contains "german", such as "German (Germany)", gets the German variant, and any
            // other culture gets the English one.
            if(_imageLogoLocked == null) {
              if(System.Globalization.CultureInfo.CurrentCulture.EnglishName.ToLower().Contains("german"))
                _imageLogoLocked = Properties.Resources.imgWebViewer_locked_de;
              else
                _imageLogoLocked = Properties.Resources.imgWebViewer_locked_en;
            }
            _pictureBox.Image = _imageLogoLocked;
            break;
        }
      }
    }

    private readonly Image _imageLogo;
    private Image _imageLogoLocked;
    private ImageMode _imageMode;

    public RenderTargetControl() {
      InitializeComponent();

      RenderTarget.SuspendLayout();
      // The panel is a child of the picture box, not of the form, so it is drawn over the image.
      RenderTarget.Controls.Add(_addressInfo);
      RenderTarget.ResumeLayout();

      // Saves the image set in the designer, so Logo mode can put it back after None has cleared
      // it.
      _imageLogo = _pictureBox.Image;
      _imageMode = ImageMode.Logo;
      FocusOnMouseHover = false;
    }

    private void OnFormResize(object sender, System.EventArgs e) {
      // Right-aligns the panel: a client width of 810 and a panel width of 323 give Left = 487.
      _addressInfo.Left = RenderTarget.ClientSize.Width - _addressInfo.Width;
      _addressInfo.Top = 0;
    }

    private void OnMouseHover(object sender, System.EventArgs e) {
      if(FocusOnMouseHover) {
        Focussing = true;
        Native.SetFocus(RenderTarget.Handle);
        Focussing = false;
      }
    }

    #region auto-generated...
    protected override void Dispose(bool disposing) {
      if(disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this._pictureBox = new System.Windows.Forms.PictureBox();
      this._addressInfo = new MelnoNo.WebViewer.UI.General.AddressInfoPanel();
      ((System.ComponentModel.ISupportInitialize)(this._pictureBox)).BeginInit();
      this.SuspendLayout();
      // 
      // _pictureBox
      // 
      this._pictureBox.BackColor = System.Drawing.Color.White;
      this._pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this._pictureBox.Image = global::MelnoNo.WebViewer.Properties.Resources.imgWebViewer;
      this._pictureBox.Location = new System.Drawing.Point(0, 0);
      this._pictureBox.Name = "_pictureBox";
      this._pictureBox.Size = new System.Drawing.Size(810, 525);
      this._pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      this._pictureBox.TabIndex = 2;
      this._pictureBox.TabStop = false;
      this._pictureBox.MouseHover += new System.EventHandler(this.OnMouseHover);
      // 
      // _addressInfo
      //
      this._addressInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
      this._addressInfo.Enabled = false;
      this._addressInfo.Location = new System.Drawing.Point(487, 0);
      this._addressInfo.Name = "_addressInfo";
      this._addressInfo.Size = new System.Drawing.Size(323, 50);
      this._addressInfo.TabIndex = 3;
      this._addressInfo.Visible = false;
      // 
      // RenderTargetControl
      // 
      this.ClientSize = new System.Drawing.Size(810, 525);
      this.Controls.Add(this._pictureBox);
      this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.Name = "RenderTargetControl";
      this.Resize += new System.EventHandler(this.OnFormResize);
      ((System.ComponentModel.ISupportInitialize)(this._pictureBox)).EndInit();
      this.ResumeLayout(false);

    }
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.PictureBox _pictureBox;
    private AddressInfoPanel _addressInfo;
    #endregion
  }
}
