using System;
using System.Drawing;
using System.Windows.Forms;

namespace Shared.UI.Forms
{
    /// <summary>
    /// A small modal window with a text and a progress bar that a worker reports to. Close and
    /// ProgressValue may be called from any thread. With bCancelable the user may close the
    /// window (a Cancel button); IsClosed then tells the worker that it was closed.
    /// </summary>
    public class ProgressForm : Form
    {
        private readonly ProgressBar _progress;
        private readonly Label _detail;

        public ProgressForm(string strText, ProgressBarStyle style, bool bCancelable)
            : this(strText, style, 0, 100, bCancelable)
        {
        }

        public ProgressForm(string strText, ProgressBarStyle style, int iMinimum, int iMaximum, bool bCancelable)
        {
            Text = strText;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ControlBox = bCancelable;
            ClientSize = new Size(320, bCancelable ? 116 : 84);

            var label = new Label { Text = strText, Location = new Point(12, 10), AutoSize = true };
            _progress = new ProgressBar { Style = style, Minimum = iMinimum, Maximum = iMaximum, Location = new Point(12, 32), Size = new Size(296, 20), MarqueeAnimationSpeed = 30 };
            _detail = new Label { Location = new Point(12, 58), Size = new Size(296, 20), AutoEllipsis = true };
            Controls.Add(label);
            Controls.Add(_progress);
            Controls.Add(_detail);
            if (bCancelable)
            {
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(233, 84), Size = new Size(75, 24) };
                Controls.Add(cancel);
                CancelButton = cancel;
            }
        }

        /// <summary>
        /// The worker that reports to this window; it is aborted when the user closes the window
        /// before the worker has finished.
        /// </summary>
        public System.Threading.Thread ClosingThread { get; set; }

        /// <summary>A line of detail under the bar (what is being done).</summary>
        public string Detail
        {
            get { return _detail.Text; }
            set
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() => Detail = value));
                    return;
                }
                _detail.Text = value;
            }
        }

        /// <summary>Closes the window from a worker thread (the same as Close).</summary>
        public void CloseFromThread()
        {
            Close();
        }

        /// <summary>True once the window was closed, by the user or by Close.</summary>
        public bool IsClosed { get; private set; }

        public int ProgressValue
        {
            get { return _progress.Value; }
            set
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() => ProgressValue = value));
                    return;
                }
                _progress.Value = Math.Max(_progress.Minimum, Math.Min(_progress.Maximum, value));
            }
        }

        /// <summary>Closes the window from any thread; a close that comes before it is shown closes it as it opens.</summary>
        public new void Close()
        {
            if (IsClosed)
                return;
            if (!IsHandleCreated)
            {
                IsClosed = true;
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(new Action(Close));
                return;
            }
            _bClosedByCode = true;
            base.Close();
        }

        private bool _bClosedByCode;

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (IsClosed)
            {
                _bClosedByCode = true;
                base.Close();
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (!IsClosed && !_bClosedByCode && ClosingThread != null && ClosingThread.IsAlive && ClosingThread != System.Threading.Thread.CurrentThread)
                ClosingThread.Abort();
            IsClosed = true;
            base.OnFormClosed(e);
        }
    }
}
