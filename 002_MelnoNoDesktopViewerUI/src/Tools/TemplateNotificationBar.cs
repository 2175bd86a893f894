/*
 * Builds a 600 by 60 notification strip on the system info background, with a logo picture box at
 * its top left; subclasses inherit it and may override an empty hook that receives a replacing
 * bar.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools {
    [ComVisible(false)]
    public class TemplateNotificationBar : UserControl {
        public TemplateNotificationBar() {
            InitializeComponent();
            // Anchoring is set only outside design mode, so at run time the bar stretches with its
            // parent's width.
            if (!Shared.Classes.Tools.IsDesignMode(this)) {
                this.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            }
        }
        public TemplateNotificationBar(Image imgLogo) : this() {
            // The picture box centers the image at its own size in a 42 by 54 area, cropping
            // anything larger.
            _pbLogo.Image = imgLogo;
        }
        public virtual void OnNotificationBarReplaced(TemplateNotificationBar barReplacedBy) {
        }
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent() {
            _pbLogo = new PictureBox();
            ((ISupportInitialize)_pbLogo).BeginInit();
            this.SuspendLayout();
            _pbLogo.Location = new Point(3, 3);
            _pbLogo.Name = "_pbLogo";
            _pbLogo.Size = new Size(42, 54);
            _pbLogo.SizeMode = PictureBoxSizeMode.CenterImage;
            _pbLogo.TabIndex = 0;
            _pbLogo.TabStop = false;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Info;
            this.Controls.Add(_pbLogo);
            this.Name = "TemplateNotificationBar";
            this.Size = new Size(600, 60);
            ((ISupportInitialize)_pbLogo).EndInit();
            this.ResumeLayout(false);
        }
        protected const int FontSize = 10;
        private IContainer components;
        private PictureBox _pbLogo;
    }
}
