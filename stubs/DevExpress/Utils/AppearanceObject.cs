// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DevExpress.Utils
{
    /// <summary>Look of a control (font, colours, text layout); Changed tells the owner to apply it.</summary>
    public class AppearanceObject
    {
        private Font _font;
        private Color _backColor = Color.Empty;
        private Color _foreColor = Color.Empty;

        public AppearanceObject()
        {
            TextOptions = new TextOptions(this);
            Options = new AppearanceOptions();
        }

        public event EventHandler Changed;

        public Font Font { get { return _font; } set { _font = value; OnChanged(); } }
        public Color BackColor { get { return _backColor; } set { _backColor = value; OnChanged(); } }
        public Color ForeColor { get { return _foreColor; } set { _foreColor = value; OnChanged(); } }
        public int FontSizeDelta { get; set; }
        public FontStyle FontStyleDelta { get; set; }
        public LinearGradientMode GradientMode { get; set; }
        public Image Image { get; set; }
        public Image DisabledImage { get; set; }
        public Image HoverImage { get; set; }
        public Image PressedImage { get; set; }
        public TextOptions TextOptions { get; private set; }
        public AppearanceOptions Options { get; private set; }

        public void OnChanged()
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
        }

        /// <summary>Applies font and colours that are set to the control.</summary>
        public void ApplyTo(System.Windows.Forms.Control control)
        {
            if (_font != null) control.Font = _font;
            if (!_backColor.IsEmpty) control.BackColor = _backColor;
            if (!_foreColor.IsEmpty) control.ForeColor = _foreColor;
        }
    }
}
