/*
 * Keeps one colour in _color and mirrors it into four channel sliders, four number boxes and a
 * preview panel. Each user action (a slider or number box, a swatch, or the system colour dialog)
 * builds a new colour and passes it to SetColor, which stores it, refreshes the controls through
 * ShowColor and raises ColorChanged. ShowColor triggers the controls' own ValueChanged events, so
 * it sets _bUpdating for their duration and OnChannelChanged ignores them; without that flag each
 * refresh would feed back into the colour. While alpha is hidden, the setter, the swatches, the
 * channel handler and the dialog path all force alpha to 255.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Shared.UI.Controls.ColorChooser
{
    /// <summary>
    /// A dialog that picks a colour: red, green, blue (and alpha, when shown) sliders, a preview,
    /// the basic colours and a palette of the caller's colours. "Add to palette" adds the current
    /// colour to the caller's palette list. ColorChanged is raised on every change, so the caller
    /// can preview the colour while the dialog is open.
    /// </summary>
    public class ColorChooser : Form
    {
        private static readonly Color[] BasicColors =
        {
            Color.Black, Color.DimGray, Color.Gray, Color.Silver, Color.White, Color.Maroon, Color.Red, Color.Orange,
            Color.Yellow, Color.Olive, Color.Lime, Color.Green, Color.Teal, Color.Cyan, Color.Blue, Color.Navy, Color.Purple, Color.Magenta
        };

        private readonly bool _bShowAlpha;
        /// <summary>
        /// The caller's own list, changed in place by Add to palette; null hides the palette and
        /// its button.
        /// </summary>
        private readonly List<Color> _listPalette;
        private readonly TrackBar[] _tracks = new TrackBar[4];
        private readonly NumericUpDown[] _numbers = new NumericUpDown[4];
        private readonly Panel _pnlPreview;
        private readonly FlowLayoutPanel _floPalette;
        private bool _bUpdating;
        private Color _color = Color.White;

        public ColorChooser() : this(false, null)
        {
        }

        public ColorChooser(bool bShowAlpha) : this(bShowAlpha, null)
        {
        }

        public ColorChooser(bool bShowAlpha, List<Color> listPalette)
        {
            _bShowAlpha = bShowAlpha;
            _listPalette = listPalette;
            Text = "Color";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(420, 330);

            var basic = new FlowLayoutPanel { Location = new Point(10, 10), Size = new Size(400, 48) };
            foreach (var c in BasicColors) basic.Controls.Add(Swatch(c));
            Controls.Add(basic);

            string[] names = { "Red", "Green", "Blue", "Alpha" };
            // All four channel rows are built even with alpha hidden, because ShowColor and
            // OnChannelChanged index _tracks and _numbers 0 to 3 as R, G, B, A.
            for (int i = 0; i < 4; i++)
            {
                int y = 66 + i * 36;
                var label = new Label { Text = names[i], Location = new Point(10, y + 4), AutoSize = true };
                _tracks[i] = new TrackBar { Minimum = 0, Maximum = 255, TickFrequency = 32, Location = new Point(60, y), Size = new Size(220, 30) };
                _numbers[i] = new NumericUpDown { Minimum = 0, Maximum = 255, Location = new Point(290, y + 2), Size = new Size(56, 22) };
                _tracks[i].ValueChanged += OnChannelChanged;
                _numbers[i].ValueChanged += OnChannelChanged;
                bool visible = i < 3 || _bShowAlpha;
                label.Visible = _tracks[i].Visible = _numbers[i].Visible = visible;
                Controls.AddRange(new Control[] { label, _tracks[i], _numbers[i] });
            }

            _pnlPreview = new Panel { Location = new Point(356, 66), Size = new Size(54, 102), BorderStyle = BorderStyle.FixedSingle };
            Controls.Add(_pnlPreview);

            _floPalette = new FlowLayoutPanel { Location = new Point(10, 214), Size = new Size(300, 70), AutoScroll = true, Visible = _listPalette != null };
            Controls.Add(_floPalette);
            var btnAdd = new Button { Text = "Add to palette", Location = new Point(316, 214), Size = new Size(94, 26), Visible = _listPalette != null };
            btnAdd.Click += OnAddToPaletteClick;
            Controls.Add(btnAdd);
            var btnMore = new Button { Text = "More...", Location = new Point(316, 246), Size = new Size(94, 26) };
            btnMore.Click += OnMoreClick;
            Controls.Add(btnMore);

            var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(250, 294), Size = new Size(75, 26) };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(335, 294), Size = new Size(75, 26) };
            Controls.AddRange(new Control[] { btnOk, btnCancel });
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            // Runs last, once every control these calls write to exists.
            FillPalette();
            ShowColor();
        }

        /// <summary>Raised whenever the chosen colour changes.</summary>
        public event EventHandler ColorChanged;

        /// <summary>The chosen colour (fully opaque unless alpha is shown).</summary>
        public Color Color
        {
            get { return _color; }
            set
            {
                _color = _bShowAlpha ? value : Color.FromArgb(255, value);
                ShowColor();
            }
        }

        private Control Swatch(Color c)
        {
            var swatch = new Panel { BackColor = c, Size = new Size(18, 18), Margin = new Padding(2), BorderStyle = BorderStyle.FixedSingle, Cursor = Cursors.Hand };
            // Keeps the current alpha when alpha is shown, so a swatch changes only the RGB: with
            // A = 100, clicking Red gives (100, 255, 0, 0).
            swatch.Click += (s, e) => SetColor(Color.FromArgb(_bShowAlpha ? _color.A : 255, c));
            return swatch;
        }

        private void FillPalette()
        {
            _floPalette.Controls.Clear();
            if (_listPalette == null) return;
            foreach (var c in _listPalette) _floPalette.Controls.Add(Swatch(c));
        }

        private void ShowColor()
        {
            _bUpdating = true;
            int[] v = { _color.R, _color.G, _color.B, _color.A };
            for (int i = 0; i < 4; i++)
            {
                _tracks[i].Value = v[i];
                _numbers[i].Value = v[i];
            }
            // The preview is drawn opaque, so a partly transparent colour shows only its RGB.
            _pnlPreview.BackColor = Color.FromArgb(255, _color);
            _bUpdating = false;
        }

        private void SetColor(Color c)
        {
            // An unchanged colour raises no event, so repeated clicks on one swatch stay silent.
            if (c == _color) return;
            _color = c;
            ShowColor();
            ColorChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnChannelChanged(object sender, EventArgs e)
        {
            if (_bUpdating) return;
            // The sender is either a slider or a number box; its value is read first, then its
            // index is found in whichever array holds it. For a Green number box set to 128 with
            // the colour at ARGB (255, 10, 20, 30): i = 1, v = {10, 20, 30, 255}, v[1] = 128,
            // giving (255, 10, 128, 30), and ShowColor then moves the Green slider to match.
            int i = Array.IndexOf(_tracks, sender);
            int value = i >= 0 ? _tracks[i].Value : (int)((NumericUpDown)sender).Value;
            if (i < 0) i = Array.IndexOf(_numbers, sender);
            int[] v = { _color.R, _color.G, _color.B, _bShowAlpha ? _color.A : 255 };
            v[i] = value;
            SetColor(Color.FromArgb(v[3], v[0], v[1], v[2]));
        }

        private void OnAddToPaletteClick(object sender, EventArgs e)
        {
            // Only reached when a list was given, since the button is hidden otherwise; a colour
            // already in the list is not added twice.
            if (_listPalette.Contains(_color)) return;
            _listPalette.Add(_color);
            FillPalette();
        }

        private void OnMoreClick(object sender, EventArgs e)
        {
            using (var dlg = new ColorDialog { Color = _color, FullOpen = true })
            {
                // The system dialog has no alpha channel, so the current alpha (or 255) is put
                // back onto its result.
                if (dlg.ShowDialog(this) == DialogResult.OK) SetColor(Color.FromArgb(_bShowAlpha ? _color.A : 255, dlg.Color));
            }
        }
    }
}
