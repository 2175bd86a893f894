using System;
using System.Drawing;
using System.Windows.Forms;
using CityViewer.XML.Settings;
using Shared.UI.Forms;

namespace MelnoNo.WebViewer.UI.General
{
    /// <summary>
    /// The camera controls dialog: lists the keys and mouse actions that move the camera and
    /// sets the look and walk sensitivity (1 to 100 %) that the control's navigation reads from
    /// the viewer settings.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ControlsForm : TemplateDialogForm
    {
        private readonly BasicRuntime.BasicRuntime _runtime;
        private readonly TrackBar _trackLook;
        private readonly TrackBar _trackWalk;

        public ControlsForm(BasicRuntime.BasicRuntime runtime)
        {
            _runtime = runtime;
            Text = "Camera controls";
            _lblTitle.Text = "Camera controls";
            Description = "Keys, mouse and navigation speed";
            ClientSize = new Size(420, 330);

            var lblKeys = new Label
            {
                Location = new Point(12, HeaderHeight + 8),
                Size = new Size(396, 120),
                Text = "W / S, Up / Down: forward / back" + Environment.NewLine +
                       "A / D: sideways" + Environment.NewLine +
                       "Left / Right: turn" + Environment.NewLine +
                       "Page up / Page down, + / -: up / down" + Environment.NewLine +
                       "Shift: faster, Ctrl: slower" + Environment.NewLine +
                       "Left mouse button: look around, right: move, middle: up / down, wheel: zoom"
            };
            var settings = ViewerSettings.GetInstance();
            // The handlers are attached only after both sliders exist, so the clamped start value
            // is not written back to the settings.
            _trackLook = CreateTrack("Look sensitivity", settings.SensitivityLook, HeaderHeight + 136);
            _trackWalk = CreateTrack("Walk sensitivity", settings.SensitivityWalk, HeaderHeight + 190);
            // Settings are written on every slider move, so changes apply at once and OK does not
            // commit or revert them. Example: slider at 35 stores 0.35f.
            _trackLook.ValueChanged += (s, e) => ViewerSettings.GetInstance().SensitivityLook = _trackLook.Value / 100f;
            _trackWalk.ValueChanged += (s, e) => ViewerSettings.GetInstance().SensitivityWalk = _trackWalk.Value / 100f;

            var btnClose = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(333, 296) };
            Controls.Add(lblKeys);
            Controls.Add(btnClose);
            AcceptButton = btnClose;
        }

        /// <summary>
        /// Percent from 1 to 100, not the 0.01 to 1.0 factor stored in the settings.
        /// </summary>
        public int SensitivityLook
        {
            get { return _trackLook.Value; }
        }

        public int SensitivityWalk
        {
            get { return _trackWalk.Value; }
        }

        private TrackBar CreateTrack(string strLabel, float fValue, int iTop)
        {
            Controls.Add(new Label { Text = strLabel, Location = new Point(12, iTop + 6), Size = new Size(120, 20) });
            // The initializer assigns Minimum and Maximum before Value; TrackBar throws
            // ArgumentOutOfRangeException for a value outside its range. Example: 0.004 rounds to
            // 0 and becomes 1, and 1.5 becomes 150 and then 100.
            var track = new TrackBar
            {
                Minimum = 1,
                Maximum = 100,
                TickFrequency = 10,
                Location = new Point(140, iTop),
                Size = new Size(268, 45),
                Value = Math.Max(1, Math.Min(100, (int)Math.Round(fValue * 100f)))
            };
            Controls.Add(track);
            return track;
        }
    }
}
