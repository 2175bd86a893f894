// Stand-in for DevExpress (not served by any registry): a thin Windows Forms control with the members the project calls.
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
    /// <summary>A label that sizes itself to its text and takes its look from Appearance.</summary>
    public class LabelControl : Label
    {
        private BorderStyles _borderStyle;
        private readonly ToolTip _toolTip = new ToolTip();
        private string _strToolTip;

        public LabelControl()
        {
            AutoSize = true;
            Appearance = new AppearanceObject();
            Appearance.Changed += delegate { ApplyAppearance(); };
        }

        public AppearanceObject Appearance { get; private set; }

        public new BorderStyles BorderStyle
        {
            get { return _borderStyle; }
            set
            {
                _borderStyle = value;
                base.BorderStyle = value == BorderStyles.Style3D ? System.Windows.Forms.BorderStyle.Fixed3D
                    : value == BorderStyles.NoBorder || value == BorderStyles.Default ? System.Windows.Forms.BorderStyle.None
                    : System.Windows.Forms.BorderStyle.FixedSingle;
            }
        }

        /// <summary>
        /// The text is shown through a plain WinForms ToolTip that this label holds, not through
        /// the DevExpress tooltip controller that the real control uses.
        /// </summary>
        public string ToolTip
        {
            get { return _strToolTip; }
            set { _strToolTip = value; _toolTip.SetToolTip(this, value); }
        }

        private void ApplyAppearance()
        {
            Appearance.ApplyTo(this);
            var h = Appearance.TextOptions.HAlignment;
            var v = Appearance.TextOptions.VAlignment;
            int col = h == HorzAlignment.Center ? 1 : h == HorzAlignment.Far ? 2 : 0;
            int row = v == VertAlignment.Top ? 0 : v == VertAlignment.Bottom ? 2 : 1;
            TextAlign = (ContentAlignment)(1 << (row * 4 + col));
        }
    }
}
