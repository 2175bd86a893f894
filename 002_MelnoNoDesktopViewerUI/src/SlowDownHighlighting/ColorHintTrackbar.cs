using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MelnoNo.DesktopViewer.UI.SlowDownHighlighting
{
    /// <summary>
    /// Joins a track bar and a text box that both hold a percentage (0 to 100) and paints a picture
    /// box as a colour hint: the scale runs green below the first threshold, yellow up to the
    /// second, orange up to the third and red above it, with a mark at the current value. The text
    /// box takes the colour of the value it holds; text that is not a number leaves the track bar
    /// as it is.
    /// </summary>
    [ComVisible(false)]
    internal class ColorHintTrackbar : IDisposable
    {
        private static readonly Color[] HintColors = { Color.LimeGreen, Color.Gold, Color.Orange, Color.Red };

        private readonly TrackBar _trackbar;
        private readonly PictureBox _picbox;
        private readonly TextBox _text;
        private readonly int[] _aThresholds;
        private bool _bUpdating;

        public ColorHintTrackbar(TrackBar trackbar, PictureBox picbox, TextBox text, int[] aThresholds)
        {
            _trackbar = trackbar;
            _picbox = picbox;
            _text = text;
            _aThresholds = aThresholds;

            _trackbar.Minimum = 0;
            _trackbar.Maximum = 100;
            _trackbar.ValueChanged += OnTrackbarValueChanged;
            _text.TextChanged += OnTextChanged;
            _picbox.Paint += OnPictureBoxPaint;
            OnTextChanged(_text, EventArgs.Empty);
        }

        /// <summary>The colour that a value falls in.</summary>
        public Color GetHintColor(double dValue)
        {
            int i = 0;
            while (i < _aThresholds.Length && dValue >= _aThresholds[i])
                i++;
            return HintColors[Math.Min(i, HintColors.Length - 1)];
        }

        private void OnTrackbarValueChanged(object sender, EventArgs e)
        {
            if (_bUpdating)
                return;
            _bUpdating = true;
            _text.Text = _trackbar.Value.ToString(CultureInfo.CurrentCulture);
            _bUpdating = false;
            UpdateHint();
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            if (_bUpdating)
                return;
            double d;
            if (double.TryParse(_text.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out d) ||
                double.TryParse(_text.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                _bUpdating = true;
                _trackbar.Value = (int)Math.Max(_trackbar.Minimum, Math.Min(_trackbar.Maximum, Math.Round(d)));
                _bUpdating = false;
            }
            UpdateHint();
        }

        private void UpdateHint()
        {
            double d;
            bool bValue = double.TryParse(_text.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out d) ||
                          double.TryParse(_text.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            _text.BackColor = bValue ? GetHintColor(d) : SystemColors.Window;
            _picbox.Invalidate();
        }

        private void OnPictureBoxPaint(object sender, PaintEventArgs e)
        {
            var rc = _picbox.ClientRectangle;
            if (rc.Width <= 0 || rc.Height <= 0)
                return;
            int iLeft = 0;
            for (int i = 0; i <= _aThresholds.Length; i++)
            {
                int iValue = i < _aThresholds.Length ? _aThresholds[i] : 100;
                int iRight = rc.Width * Math.Max(0, Math.Min(100, iValue)) / 100;
                using (var brush = new SolidBrush(HintColors[Math.Min(i, HintColors.Length - 1)]))
                    e.Graphics.FillRectangle(brush, iLeft, 0, Math.Max(0, iRight - iLeft), rc.Height);
                iLeft = iRight;
            }
            int x = rc.Width * (_trackbar.Value - _trackbar.Minimum) / Math.Max(1, _trackbar.Maximum - _trackbar.Minimum);
            e.Graphics.FillRectangle(Brushes.Black, Math.Max(0, x - 1), 0, 3, rc.Height);
        }

        public void Dispose()
        {
            _trackbar.ValueChanged -= OnTrackbarValueChanged;
            _text.TextChanged -= OnTextChanged;
            _picbox.Paint -= OnPictureBoxPaint;
        }
    }
}
