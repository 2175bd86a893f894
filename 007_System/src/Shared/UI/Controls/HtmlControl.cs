using System;
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Shared.UI.Controls
{
    /// <summary>
    /// Shows an HTML fragment as text: block tags (br, p, div, li, tr, h1-h6) break lines, list items
    /// get a bullet, the other tags are dropped and entities decoded. Links show their address,
    /// which opens in the system's browser on a click.
    /// </summary>
    public class HtmlControl : UserControl
    {
        private readonly RichTextBox _text;
        private string _content;

        public HtmlControl()
        {
            _text = new RichTextBox
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                BorderStyle = BorderStyle.None,
                DetectUrls = true,
                BackColor = System.Drawing.SystemColors.Window
            };
            _text.LinkClicked += OnLinkClicked;
            Controls.Add(_text);
        }

        /// <summary>The HTML shown.</summary>
        public string Content
        {
            get { return _content; }
            set
            {
                _content = value;
                _text.Text = ToText(value);
            }
        }

        /// <summary>The text that an HTML fragment shows.</summary>
        public static string ToText(string html)
        {
            if (string.IsNullOrEmpty(html)) return string.Empty;
            string s = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\s+", " ");
            s = Regex.Replace(s, @"<a\s[^>]*href\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a\s*>", m =>
                m.Groups[2].Value.Trim() == m.Groups[1].Value ? m.Groups[1].Value : m.Groups[2].Value + " (" + m.Groups[1].Value + ")", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<li[^>]*>", "\n• ", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<(br|/p|p|/div|div|/tr|/h[1-6]|/ul|/ol|/table)(\s[^>]*)?/?>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"</t[dh]\s*>", "\t", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<[^>]*>", "");
            s = WebUtility.HtmlDecode(s);
            s = Regex.Replace(s, @"[ \t]*\n[ \t]*", "\n");
            s = Regex.Replace(s, @"\n{3,}", "\n\n");
            return s.Trim();
        }

        private void OnLinkClicked(object sender, LinkClickedEventArgs e)
        {
            try
            {
                Process.Start(e.LinkText);
            }
            catch (Exception)
            {
                // no browser to hand the link to
            }
        }
    }
}
