// Stand-in for GFramework.WinForm's GMarkupLabel (not served): a label that draws text with a small
// markup: <b>, <i>, <u>, <br/>, <p>, <font size="pt" color="name|#rrggbb">; other tags are skipped and
// entities (&lt; &gt; &amp; &quot; &nbsp;) decoded. Words wrap at the control's width.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace GFramework.WinForm
{
    public class GMarkupLabel : Control
    {
        private static readonly Regex Tokens = new Regex(@"<(/?)(\w+)([^>]*)>|[^<]+", RegexOptions.Compiled);
        private static readonly Regex Attributes = new Regex(@"(\w+)\s*=\s*[""']?([^""'\s>]*)", RegexOptions.Compiled);

        public GMarkupLabel()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint, true);
        }

        [Browsable(true)]
        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                Invalidate();
            }
        }

        // Typographic measuring without dropping a word's trailing space, so words keep their gaps.
        private static readonly StringFormat Measuring = new StringFormat(StringFormat.GenericTypographic) { FormatFlags = StringFormat.GenericTypographic.FormatFlags | StringFormatFlags.MeasureTrailingSpaces };

        private sealed class Run
        {
            public string Text;
            public Font Font;
            public Color Color;
            public PointF Location;
        }

        private sealed class State
        {
            public FontStyle Style;
            public float Size;
            public Color Color;
        }

        /// <summary>Breaks the markup into positioned runs (graphics null: no measuring).</summary>
        private List<Run> Layout(Graphics g, int width)
        {
            var runs = new List<Run>();
            var stack = new Stack<State>();
            var state = new State { Style = Font.Style, Size = Font.Size, Color = ForeColor };
            float x = Padding.Left, y = Padding.Top, lineHeight = 0;
            string text = Text ?? string.Empty;
            foreach (Match m in Tokens.Matches(text))
            {
                if (m.Groups[2].Success && m.Groups[2].Length > 0)
                {
                    bool close = m.Groups[1].Value == "/";
                    string tag = m.Groups[2].Value.ToLowerInvariant();
                    if (tag == "br" || (tag == "p" && close))
                    {
                        if (g == null) runs.Add(new Run { Text = "\n" });
                        x = Padding.Left;
                        y += lineHeight > 0 ? lineHeight : Font.Height;
                        lineHeight = 0;
                        continue;
                    }
                    if (tag != "b" && tag != "i" && tag != "u" && tag != "font") continue;
                    if (close)
                    {
                        if (stack.Count > 0) state = stack.Pop();
                        continue;
                    }
                    stack.Push(state);
                    state = new State { Style = state.Style, Size = state.Size, Color = state.Color };
                    if (tag == "b") state.Style |= FontStyle.Bold;
                    else if (tag == "i") state.Style |= FontStyle.Italic;
                    else if (tag == "u") state.Style |= FontStyle.Underline;
                    else
                    {
                        foreach (Match a in Attributes.Matches(m.Groups[3].Value))
                        {
                            string name = a.Groups[1].Value.ToLowerInvariant();
                            float size;
                            if (name == "size" && float.TryParse(a.Groups[2].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out size) && size > 0)
                                state.Size = size;
                            else if (name == "color")
                            {
                                try { state.Color = ColorTranslator.FromHtml(a.Groups[2].Value); }
                                catch (Exception) { }
                            }
                        }
                    }
                    continue;
                }
                string words = WebUtility.HtmlDecode(Regex.Replace(m.Value, @"\s+", " "));
                var font = new Font(Font.FontFamily, state.Size, state.Style);
                if (g == null)
                {
                    runs.Add(new Run { Text = words, Font = font, Color = state.Color });
                    continue;
                }
                foreach (var word in Regex.Split(words, @"(?<= )"))
                {
                    if (word.Length == 0) continue;
                    var size = g.MeasureString(word, font, PointF.Empty, Measuring);
                    if (x + size.Width > width - Padding.Right && x > Padding.Left)
                    {
                        x = Padding.Left;
                        y += lineHeight;
                        lineHeight = 0;
                        if (word == " ") continue;
                    }
                    runs.Add(new Run { Text = word, Font = font, Color = state.Color, Location = new PointF(x, y) });
                    x += size.Width;
                    lineHeight = Math.Max(lineHeight, font.GetHeight(g));
                }
            }
            return runs;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var runs = Layout(e.Graphics, ClientSize.Width);
            foreach (var run in runs)
            {
                using (var brush = new SolidBrush(run.Color))
                {
                    e.Graphics.DrawString(run.Text, run.Font, brush, run.Location, StringFormat.GenericTypographic);
                }
            }
            // Words of one text share a font.
            foreach (var font in new HashSet<Font>(runs.ConvertAll(r => r.Font))) font.Dispose();
        }
    }
}
