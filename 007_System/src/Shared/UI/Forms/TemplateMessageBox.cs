/*
 * Builds and shows a DevExpress dialog that mirrors the standard message box, with a title, a
 * read-only description, an icon and one to three buttons whose results follow a MessageBoxButtons
 * value. The static Show and ShowDialog overloads all go through a constructor that assigns button
 * roles and texts and widens the form for long titles; OnLoad then grows the height to fit the
 * description, and OnShown centers the form. The modal path moves onto the owner's thread and
 * returns the pressed result. When FireFoxMode is set, it instead shows a top-most modeless box
 * that reports only through the closed callback, and it skips a box equal to one still open,
 * tracked in the static _lastBrowserBox. For error boxes that have an owner, it can load a
 * feedback form by reflection and turn the middle button into a feedback button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Shared.UI.Properties;

namespace Shared.UI.Forms
{
    /// <summary>
    /// Form whose layout comes from InitializeComponent; the public surface is the static
    /// Show/ShowDialog methods, while the protected constructors let derived boxes show the confirm
    /// checkbox or reach the buttons.
    /// </summary>
    public class TemplateMessageBox : XtraForm
    {
        #region BrowserMode
        /// <summary>
        /// Process-wide switch that makes every box created by ShowDialog top-most, in both the
        /// modal and the FireFoxMode path.
        /// </summary>
        public static bool BrowserMode { get; set; }

        /// <summary>
        /// Process-wide switch that turns ShowDialog into a modeless, top-most box, returning null
        /// at once, and keeps closed feedback forms hidden instead of closed.
        /// </summary>
        public static bool FireFoxMode { get; set; }

        /// <summary>
        /// Box most recently shown in FireFoxMode, kept until its Closed event clears it; a new box
        /// that Equals it is not shown.
        /// </summary>
        private static TemplateMessageBox _lastBrowserBox;

        #endregion

        #region static methodes to create the message box

        /// <summary>
        /// Shows the messagebox as modeless window
        /// </summary>
        /// <param name="owner">Window owner</param>
        /// <param name="strTitle">Title of the messagebox</param>
        /// <param name="strDescription">Description of the messagebox</param>
        /// <param name="icon">Icon of the messagebox</param>
        /// <param name="buttons">Button</param>
        /// <param name="delOnClosed">Callback</param>
        /// <param name="arrButtonsText">Text of the buttons</param>
        /// <param name="bAutoTextSize">Size of the messagebox will be updated to show the whole description</param>
        public static void Show(IWin32Window owner, string strTitle, string strDescription, Icon icon = null,
            MessageBoxButtons buttons = MessageBoxButtons.OK, OnMessageBoxClosed delOnClosed = null, string[] arrButtonsText = null, bool bAutoTextSize = true)
        {
            // A null icon falls back to the information icon, the same default ShowDialog applies.
            if (icon == null)
            {
                icon = SystemIcons.Information;
            }
            // The modeless box never shows the confirm checkbox and carries no exception, so it
            // never gets a feedback button.
            var msg = new TemplateMessageBox(
                owner,
                strTitle,
                strDescription,
                icon,
                buttons,
                delOnClosed,
                arrButtonsText,
                false,
                bAutoTextSize, null);


            // Without an owner the box is shown unowned and, as set in the constructor, appears in
            // the taskbar.
            if (owner == null)
            {
                msg.Show();
            }
            else
            {
                var control = owner as Control;
                // If the owner belongs to another thread, the show is posted to that thread with
                // BeginInvoke, and this method returns before the box appears.
                if (control != null && control.InvokeRequired)
                {
                    control.BeginInvoke((MethodInvoker)
                        (() => msg.Show(owner)));
                    return;
                }
                msg.Show(owner);
            }
        }

        /// <summary>
        /// Shows the messagebox as modal window with access to the assembly "Shared.FeedbackClient"
        /// </summary>
        /// <param name="owner">Window owner</param>
        /// <param name="strTitle">Title of the messagebox</param>
        /// <param name="ex">Exception witch is catched. Field "Message" contains the description of the messagebox</param>
        /// <param name="bShowErrorReportButton">Set to false to conceal the error report button</param>
        public static DialogResult? ShowDialog(IWin32Window owner, string strTitle, string strDescription, Exception ex, bool bShowErrorReportButton = true)
        {
            // The exception is forwarded only when the report button is wanted, and the
            // constructor uses it only for OK boxes, so passing false gives a plain error box with
            // the given description.
            return ShowDialog(owner, strTitle, strDescription, SystemIcons.Error, MessageBoxButtons.OK, null, null, true, bShowErrorReportButton ? ex : null);
        }

        /// <summary>
        /// Shows the messagebox as modal window with access to the assembly "Shared.FeedbackClient" 
        /// </summary>
        /// <param name="owner">Window owner</param>
        /// <param name="strTitle">Title of the messagebox</param>
        /// <param name="ex">Exception witch is catched. Field "Message" contains the description of the messagebox</param>
        /// <param name="bShowErrorReportButton">Set to false to conceal the error report button</param>
        public static DialogResult? ShowDialog(IWin32Window owner, string strTitle, Exception ex, bool bShowErrorReportButton = true)
        {
            // The exception's message becomes the description; with a null exception the
            // description is null and the constructor turns it into an empty string.
            return ShowDialog(owner, strTitle, ex != null ? ex.Message : null, SystemIcons.Error, MessageBoxButtons.OK, null, null, true, bShowErrorReportButton ? ex : null);
        }

        /// <summary>
        /// Shows the messagebox as modal window
        /// </summary>
        /// <param name="owner">Window owner</param>
        /// <param name="strTitle">Title of the messagebox</param>
        /// <param name="strDescription">Description of the messagebox</param>
        /// <param name="icon">Icon of the messagebox</param>
        /// <param name="buttons">Button</param>
        /// <param name="delOnClosed">Callback</param>
        /// <param name="arrButtonsText">Text of the buttons</param>
        /// <param name="bAutoTextSize">Size of the messagebox will be updated to show the whole description</param>
        public static DialogResult? ShowDialog(IWin32Window owner, string strTitle, string strDescription, Icon icon = null,
            MessageBoxButtons buttons = MessageBoxButtons.OK, OnMessageBoxClosed delOnClosed = null, string[] arrButtonsText = null, bool bAutoTextSize = true)
        {
            // Forwards with no exception, so boxes made through this overload never offer a
            // feedback button.
            return ShowDialog(owner, strTitle, strDescription, icon, buttons, delOnClosed, arrButtonsText, bAutoTextSize, null);
        }

        /// <summary>
        /// Central path for every ShowDialog overload: it drops an owner that has no window handle
        /// yet, runs itself again on the owner's thread when needed, then shows either a modeless
        /// FireFoxMode box or a modal dialog.
        /// </summary>
        private static DialogResult? ShowDialog(IWin32Window owner, string strTitle, string strDescription, Icon icon,
         MessageBoxButtons buttons, OnMessageBoxClosed delOnClosed, string[] arrButtonsText, bool bAutoTextSize, Exception ex)
        {
            // Can be a form too but when a form is owner it is possible that on show the controls are not initialized
            // Therefor an owner without a created handle is not used
            // http://stackoverflow.com/questions/733297/what-is-different-about-a-forms-handle-vs-a-controls-handle
            // "currently the first thing the form does when the handle is created is to force all of its children to also have their handles
            // created, because it's much easier to work with all of those handles from a single thread"
            if (owner is Control)
            {
                // An owner whose handle is not created yet is replaced by null, so the box is
                // shown unowned and the constructor puts it in the taskbar.
                owner = ((Control)owner).IsHandleCreated ? owner : null;
            }
            else if (owner is Form)
            {
                owner = ((Form)owner).IsHandleCreated ? owner : null;
            }

            if (icon == null)
            {
                icon = SystemIcons.Information;
            }

            // In this mode the result is always null; the answer can only be learned through the
            // delOnClosed callback.
            if (FireFoxMode)
            {
                // Invoke blocks until the nested call has run on the owner's thread, but its null
                // result is discarded, matching the null this path always returns.
                if (owner is Control && ((Control)owner).InvokeRequired)
                {
                    ((Control)owner).Invoke((MethodInvoker)
                        (() => ShowDialog(owner, strTitle, strDescription, icon, buttons, delOnClosed, arrButtonsText,
                                          bAutoTextSize, ex)));
                    return null;
                }
                var fMsg = new TemplateMessageBox(owner, strTitle, strDescription, icon, buttons, delOnClosed, arrButtonsText, false, bAutoTextSize, ex);
                // Equal means the same title, description, icon, buttons and auto-size flag, so
                // repeating an identical message while the earlier one is still open shows
                // nothing.
                if (_lastBrowserBox != null && _lastBrowserBox.Equals(fMsg))
                {
                    return null;
                }
                if (BrowserMode)
                {
                    fMsg.TopMost = true;
                }
                _lastBrowserBox = fMsg;
                // The handler clears _lastBrowserBox once this box closes, so the same message can
                // be shown again afterwards.
                fMsg.Closed += OnBoxOnClosed;
                fMsg.TopMost = true;
                if (owner == null)
                {
                    fMsg.Show();
                }
                else
                {
                    fMsg.Show(owner);
                }
                return null;
            }

            // For a cross-thread owner, the dialog runs synchronously on the owner's thread; the
            // result and any exception are captured in locals because Invoke cannot return them
            // directly.
            if (owner is Control && ((Control)owner).InvokeRequired)
            {
                DialogResult? res = null;
                Exception exInner = null;
                ((Control)owner).Invoke((MethodInvoker)
                    (() =>
                    {
                        try
                        {
                            res = ShowDialog(owner, strTitle, strDescription, icon, buttons, delOnClosed, arrButtonsText,
                                            bAutoTextSize, ex);
                        }
                        catch (Exception e)
                        {
                            exInner = e;
                        }
                    }));
                if (exInner != null)
                {
                    // An exception raised on the owner's thread is thrown again here, so the
                    // caller sees it on its own thread.
                    throw exInner;
                }
                return res;
            }
            var msg = new TemplateMessageBox(owner, strTitle, strDescription, icon, buttons, delOnClosed, arrButtonsText, false, bAutoTextSize, ex);
            if (BrowserMode)
            {
                msg.TopMost = true;
            }
            if (owner == null)
            {
                // ShowDialog blocks until the box closes and returns the DialogResult set by
                // OnDialogBtnClick.
                return msg.ShowDialog();
            }

            return msg.ShowDialog(owner);
        }

        #endregion

        #region Equals / GetHashCode

        public override bool Equals(object obj)
        {
            // Routes through the typed overload; any object that is not a TemplateMessageBox
            // compares unequal.
            return Equals(obj as TemplateMessageBox);
        }

        public bool Equals(TemplateMessageBox other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Compares content rather than identity, which is what lets FireFoxMode recognise a
            // repeated message as the box already open.
            return other._bAutoTextSize.Equals(_bAutoTextSize) && Equals(other._buttons, _buttons)
                   && Equals(other.Description, Description) && Equals(other.Text, Text) && Equals(other.Icon, Icon);
        }

        public override int GetHashCode()
        {
            // Hashes only the auto-size flag, buttons and description, a subset of what Equals
            // compares, so equal boxes always get equal hash codes.
            var hashCode = _bAutoTextSize.GetHashCode();
            hashCode = (hashCode * 397) ^ _buttons.GetHashCode();
            hashCode = (hashCode * 397) ^ (Description != null ? Description.GetHashCode() : 0);
            return hashCode;
        }

        #endregion

        /// <summary>
        /// Releases the last browser box when it gets closed
        /// </summary>
        private static void OnBoxOnClosed(object sender, EventArgs eventArgs)
        {
            // The handler detaches itself so the closed box keeps no subscription to this static
            // method.
            var box = sender as TemplateMessageBox;
            if (box != null)
            {
                box.Closed -= OnBoxOnClosed;
            }
            // Uses content equality, so a box equal to the tracked one also clears it when it
            // closes.
            if (sender != null && sender.Equals(_lastBrowserBox))
            {
                _lastBrowserBox = null;
            }
        }
        
        /// <summary>
        /// Callback
        /// </summary>
        public delegate void OnMessageBoxClosed(object sender, DialogResultArgs result);

        /// <summary>
        /// Needed to fire the callback method
        /// </summary>
        private readonly OnMessageBoxClosed _delOnClosed;

        /// <summary>
        /// Owning Window
        /// </summary>
        private readonly IWin32Window _owner;

        /// <summary>
        /// Description of this messagebox
        /// </summary>
        [Category("Appearance"), Localizable(true), DefaultValue(null), Browsable(true)]
        public string Description { get; set; }

        /// <summary>
        /// Determines if messagebox shall fit his size to the description
        /// </summary>
        private readonly bool _bAutoTextSize;

        /// <summary>
        /// Reads and writes the confirm checkbox; the static Show/ShowDialog methods always pass
        /// false for its visibility, so only derived boxes can show it.
        /// </summary>
        [Category("Behavior"), Localizable(true), DefaultValue(false), Browsable(true)]
        public bool AutoConfirmChecked
        {
            get { return _checkConfirm.Checked; }
            set { _checkConfirm.Checked = value; }
        }

        /// <summary>
        /// Feedback form of the dynamically loaded assembly
        /// </summary>
        private Form _FeedBackForm;

        /// <summary>
        /// Determines which buttons are drawn
        /// </summary>
        private readonly MessageBoxButtons _buttons;

        /// <summary>
        /// Initializes an instance of the Messagebox
        /// </summary>
        protected TemplateMessageBox()
        {
            // Creates all child controls; the other constructors chain here, so the controls exist
            // before they are sized or labelled.
            InitializeComponent();
        }

        /// <summary>
        /// Same as the full constructor, with the default button texts from the resources.
        /// </summary>
        protected TemplateMessageBox(IWin32Window owner, string strTitle, string strDescription, Icon icon, 
            MessageBoxButtons buttons, OnMessageBoxClosed delOnClosed, 
            bool bAutoConfirmVisible, bool bAutoTextSize, Exception exception)
            : this(owner, strTitle, strDescription, icon, buttons, delOnClosed, null, bAutoConfirmVisible, bAutoTextSize, exception) { }
        
        protected TemplateMessageBox(IWin32Window owner, string strTitle, string strDescription, Icon icon, MessageBoxButtons buttons, 
            OnMessageBoxClosed delOnClosed, string[] arrButtonsText, bool bAutoConfirmVisible, bool bAutoTextSize, Exception exception)
            : this()
        {
            // Kept for the feedback form, for centering on the owner's screen, and for the taskbar
            // decision below.
            _owner = owner;
            if (_owner == null)
            {
                // An unowned box appears in the taskbar so it can still be found behind other
                // windows.
                ShowInTaskbar = true;
            }

            // The form widens by as much as the title overflows the label: with a label 200 px
            // wide and a title measuring 260 px, Width grows by 60.
            var lblWidth = _lblTitle.Width;
            var stringSize = TextRenderer.MeasureText(strTitle, _lblTitle.Font);
            if (stringSize.Width > lblWidth)
            {
                Width += stringSize.Width - lblWidth;
            }
            Text = strTitle;
            // A null or empty description becomes string.Empty, because OnLoad calls TrimEnd and
            // Substring on it.
            Description = string.IsNullOrEmpty(strDescription) ? string.Empty : strDescription;
            Icon = icon;
            _buttons = buttons;
            _bAutoTextSize = bAutoTextSize;
            _delOnClosed = delOnClosed;

            // OnClosed is wired only when a callback exists, so boxes without a callback raise
            // nothing on close.
            if (delOnClosed != null)
            {
                Closed += OnClosed;
            }

            _checkConfirm.Visible = bAutoConfirmVisible;
            // With the checkbox hidden, the description grows down over its space and the form
            // shrinks by the same gap, e.g. a 30 px gap adds 30 px to the text and removes 30 px
            // from the form.
            if (!bAutoConfirmVisible)
            {
                var nDiff = _checkConfirm.Bottom - _textDescription.Bottom;
                _textDescription.Height += nDiff;
                Height -= nDiff;
            }

            bool bRight = false;
            bool bMiddle = false;
            bool bLeft = false;
            // Custom texts are read from left to right among the visible buttons: index 0 is the
            // leftmost, and the last index is always the right button; the array must hold at
            // least as many entries as there are visible buttons. The b flags record which buttons
            // are visible for the resize step below.
            switch (buttons)
            {
                case MessageBoxButtons.OK:
                    _btnRight.Visible = bRight = true;
                    if (arrButtonsText == null)
                    {
                        _btnRight.Text = Resources.strOk;
                    }
                    else
                    {
                        _btnRight.Text = arrButtonsText[0];
                    }
                    _btnRight.DialogResult = DialogResult.OK;
                    _btnMiddle.Visible = bMiddle = false;
                    _btnLeft.Visible = bLeft = false;

                    // Only OK boxes that carry an exception try to add a feedback button, which
                    // reuses the otherwise hidden middle button.
                    if (exception != null)
                    {
                        InitFeedbackButton(exception);
                    }

                    break;
                // The right button always takes the cancelling or last choice, and it is the
                // form's CancelButton, so Escape gives Cancel here.
                case MessageBoxButtons.OKCancel:
                    _btnRight.Visible = bRight = true;
                    _btnRight.DialogResult = DialogResult.Cancel;
                    _btnMiddle.Visible = bMiddle = true;
                    _btnMiddle.DialogResult = DialogResult.OK;
                    if (arrButtonsText == null)
                    {
                        _btnRight.Text = Resources.strCancel;
                        _btnMiddle.Text = Resources.strOk;
                    }
                    else
                    {
                        _btnRight.Text = arrButtonsText[1];
                        _btnMiddle.Text = arrButtonsText[0];
                    }
                    _btnLeft.Visible = bLeft = false;
                    break;
                case MessageBoxButtons.YesNo:
                    _btnMiddle.Visible = bMiddle = true;
                    _btnMiddle.DialogResult = DialogResult.Yes;
                    _btnRight.Visible = bRight = true;
                    _btnRight.DialogResult = DialogResult.No;
                    if (arrButtonsText == null)
                    {
                        _btnRight.Text = Resources.strNo;
                        _btnMiddle.Text = Resources.strYes;
                    }
                    else
                    {
                        _btnRight.Text = arrButtonsText[1];
                        _btnMiddle.Text = arrButtonsText[0];
                    }
                    _btnLeft.Visible = bLeft = false;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    _btnRight.Visible = bRight = true;
                    _btnRight.DialogResult = DialogResult.Cancel;
                    _btnMiddle.Visible = bMiddle = true;
                    _btnMiddle.DialogResult = DialogResult.No;
                    _btnLeft.Visible = bLeft = true;
                    _btnLeft.DialogResult = DialogResult.Yes;
                    if (arrButtonsText == null)
                    {
                        _btnRight.Text = Resources.strCancel;
                        _btnMiddle.Text = Resources.strNo;
                        _btnLeft.Text = Resources.strYes;
                    }
                    else
                    {
                        _btnRight.Text = arrButtonsText[2];
                        _btnMiddle.Text = arrButtonsText[1];
                        _btnLeft.Text = arrButtonsText[0];
                    }
                    break;
                case MessageBoxButtons.RetryCancel:
                    _btnMiddle.Visible = bMiddle = true;
                    _btnMiddle.DialogResult = DialogResult.Retry;
                    _btnRight.Visible = bRight = true;
                    _btnRight.DialogResult = DialogResult.Cancel;
                    if (arrButtonsText == null)
                    {
                        _btnRight.Text = Resources.strCancel;
                        _btnMiddle.Text = Resources.strRetry;
                    }
                    else
                    {
                        _btnRight.Text = arrButtonsText[1];
                        _btnMiddle.Text = arrButtonsText[0];
                    }
                    _btnLeft.Visible = bLeft = false;
                    break;
                case MessageBoxButtons.AbortRetryIgnore:
                    _btnRight.Visible = bRight = true;
                    _btnRight.DialogResult = DialogResult.Ignore;
                    _btnMiddle.Visible = bMiddle = true;
                    _btnMiddle.DialogResult = DialogResult.Retry;
                    _btnLeft.Visible = bLeft = true;
                    _btnLeft.DialogResult = DialogResult.Abort;
                    if (arrButtonsText == null)
                    {
                        _btnRight.Text = Resources.strIgnore;
                        _btnMiddle.Text = Resources.strRetry;
                        _btnLeft.Text = Resources.strAbort;
                    }
                    else
                    {
                        _btnRight.Text = arrButtonsText[2];
                        _btnMiddle.Text = arrButtonsText[1];
                        _btnLeft.Text = arrButtonsText[0];
                    }
                    break;
                // Any other button value breaks into an attached debugger and leaves the buttons
                // as the designer set them; all flags stay false, so no resizing follows.
                default:
                    if (System.Diagnostics.Debugger.IsAttached)
                        System.Diagnostics.Debugger.Break();
                    break;
            }
            // Resizing runs only for custom texts with at least two buttons; widening a button
            // pushes the buttons to its left further left, so the right button is resized first
            // and the left one last.
            if (arrButtonsText != null && (bLeft || bMiddle))
            {
                var changed = false;
                using (Graphics g = this.CreateGraphics())
                {
                    changed |= ResizeButton(g, _btnRight, new[] { _btnMiddle, _btnLeft });
                    changed |= ResizeButton(g, _btnMiddle, bLeft ? new[] { _btnLeft } : null);
                    changed |= ResizeButton(g, _btnLeft, null);
                }
            }
        }

        /// <summary>
        /// Widens btn to fit its text plus 16 px and shifts each control in listOther left by the
        /// same amount, returning whether anything changed.
        /// </summary>
        private bool ResizeButton(Graphics cg, SimpleButton btn, System.Collections.Generic.IList<Control> listOther)
        {
            // Example: text measuring 70 px on a 75 px button gives ceil(-5) = -5, plus 16 = 11,
            // so the button grows 11 px and the others move 11 px left; only text at least 16 px
            // narrower than the button leaves it unchanged.
            SizeF textSize = cg.MeasureString(btn.Text, btn.Font);

            // overlap
            var overlapright = (int)Math.Ceiling(textSize.Width - btn.Width);

            // super pauschal zur sicherheit nochmals 16 pixel :]
            overlapright += 16;
            if (overlapright > 0)
            {
                btn.Width += overlapright;
                if (listOther != null)
                {
                    foreach (Control other in listOther)
                    {
                        other.Left -= overlapright;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Searching for a way to open the feedbackform of a different assembly
        /// </summary>
        /// <param name="ex"></param>
        private void InitFeedbackButton(Exception ex)
        {
            try
            {
                // The feedback form needs an owner, both to read its assembly's product data and
                // to be passed to the form.
                if (_owner != null)
                {
                    // Both helper assemblies must sit in the same folder as this assembly; if
                    // either is missing, the box keeps its plain OK button.
                    var strAssemblyLocationPath = Path.GetDirectoryName(GetType().Assembly.Location);
                    var strFeedbackClient = Path.Combine(strAssemblyLocationPath, "Shared.FeedbackClient.dll");
                    var strAssemblyPath = Path.Combine(strAssemblyLocationPath, "Shared.Assembly.dll");
                    if (File.Exists(strFeedbackClient) && File.Exists(strAssemblyPath))
                    {
                        var typePaths = Assembly.Load("Shared.Assembly").GetType("Shared.Assembly.Paths");
                        var assemblyOther = _owner.GetType().Assembly;
                        // Product, version and revision of the owner's assembly are read through
                        // static methods found by reflection, and the results are cast to string
                        // and int.
                        var strOtherVersion = (string)typePaths.GetMethod(
                            "GetAssemblyVersion").Invoke(null, new object[] { assemblyOther, false });
                        var strOtherProduct = (string)typePaths.GetMethod(
                            "GetAssemblyProduct").Invoke(null, new object[] { assemblyOther });
                        var nOtherRevision = (int)typePaths.GetMethod(
                            "GetAssemblyRevision").Invoke(null, new object[] { assemblyOther });
                        var bSendScreen = false;

                        var typFeedbackForm = Assembly.Load("Shared.FeedbackClient").GetType(
                            "Shared.FeedbackClient.Forms.FeedbackForm");

                        var ctor = typFeedbackForm.GetConstructors();
                        Form form = null;
                        // Each public constructor is tried with the same six arguments; the first
                        // one that accepts them builds the form, and any mismatch is swallowed so
                        // the next one is tried.
                        foreach (var c in ctor)
                        {
                            try
                            {
                                var param = new object[] { strOtherProduct, strOtherVersion, nOtherRevision,
                                    bSendScreen, ex, _owner };

                                form = (Form)c.Invoke(param);
                                break;
                            }
                            catch
                            {
                            }
                        }
                        // The middle button becomes a feedback button with DialogResult None, so
                        // clicking it opens the form and OnDialogBtnClick does not close the box.
                        if (form != null)
                        {
                            _FeedBackForm = form;
                            _btnMiddle.Visible = true;
                            _btnMiddle.Text = Resources.strFeedback;
                            _btnMiddle.AutoSize = true;
                            _btnMiddle.DialogResult = DialogResult.None;
                            _btnMiddle.Click += OpenFeedbackForm;
                            form.FormClosing += OnFeedbackFormClosing;
                        }

                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Keeps the modeless feedback form alive so it can be shown again
        /// </summary>
        private void OnFeedbackFormClosing(object sender, FormClosingEventArgs e)
        {
            // In FireFoxMode a user close only hides the feedback form, so _FeedBackForm stays
            // usable and the button can open it again.
            if (FireFoxMode && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                ((Form)sender).Hide();
            }
        }

        /// <summary>
        /// Opens the feedbackdialog
        /// </summary>
        private void OpenFeedbackForm(object sender, EventArgs eventArgs)
        {
            if (_FeedBackForm != null)
            {
                // In FireFoxMode the feedback form is modeless and top-most; otherwise it opens as
                // a modal dialog over the owner while the message box stays open behind it.
                if (FireFoxMode)
                {
                    _FeedBackForm.TopMost = true;
                    if (_owner != null)
                    {
                        _FeedBackForm.Show(_owner);
                    }
                    else
                    {
                        _FeedBackForm.Show();
                    }
                }
                else
                {
                    if (_owner != null)
                    {
                        _FeedBackForm.ShowDialog(_owner);
                    }
                    else
                    {
                        _FeedBackForm.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Private event handler to fire the "callback"
        /// </summary>
        private void OnClosed(object sender, EventArgs eventArgs)
        {
            // The callback receives this box and the DialogResult that OnDialogBtnClick set before
            // closing.
            if (_delOnClosed != null)
            {
                _delOnClosed.Invoke(this, new DialogResultArgs(DialogResult));
            }
        }

        #region window eventhandler

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Title and description are copied to their controls here, after the constructor has
            // stored them in Text and Description.
            _lblTitle.Text = Text;
            _textDescription.Text = Description;

            #region auto sizing

            if (_bAutoTextSize)
            {
                var nrReturn = 0;
                // Counts trailing line breaks, which the text measuring below does not show as
                // height: "Hi\r\n\r\n" trims to "Hi", and the rest "\r\n\r\n" splits on '\n' into
                // 3 parts, giving 2.
                var strTrimm = Description.TrimEnd(Environment.NewLine.ToCharArray());
                if (strTrimm.Length != Description.Length)
                {
                    nrReturn = Description.Substring(strTrimm.Length).Split('\n').Length - 1;
                }
                using (Graphics g = CreateGraphics())
                {
                    // Height of one text row at the description's width, added as spare room so
                    // the last line is not cut off.
                    var sizeRow = g.MeasureString("A", _textDescription.Font, _textDescription.Width);
                    var sizeDescription = g.MeasureString(_textDescription.Text, _textDescription.Font,
                                                          _textDescription.Width);

                    // first adjustment
                    var nDiff = (int)(sizeDescription.Height - _textDescription.Height + sizeRow.Height + nrReturn * _textDescription.Font.Size);
                    // Extra height is the measured text minus the current box height, plus one
                    // row, plus the font size for each trailing break; e.g. 120 - 80 + 15 + 2 * 9
                    // = 73 px more.
                    if (nDiff > 0)
                    {
                        // The growth is capped at three quarters of the primary screen height (810
                        // px on a 1080 px screen), but a form already taller than that never
                        // shrinks.
                        var maxHeight = Math.Max(3 * SystemInformation.PrimaryMonitorSize.Height / 4, Height);
                        Height = Math.Min(maxHeight, Height + nDiff);
                    }
                }
            }

            #endregion

            // The icon is shown as a bitmap in the picture box, because ShowIcon is off and the
            // title bar shows none.
            if(Icon != null)
                _pbImage.Image = Icon.ToBitmap();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // can't use StartPosition since Owner property is always null
            if ((Left == 0 && Top == 0))
            {
                // Centering uses the screen that holds the owner's window, or the primary screen
                // when there is no owner.
                Rectangle r;
                if (_owner != null)
                {
                    r = Screen.FromHandle(_owner.Handle).Bounds;
                }
                else
                {
                    r = Screen.PrimaryScreen.Bounds;
                }
                // Only the screen's size is used, not its offset: a 400x200 box on a 1920x1080
                // screen goes to Left 760 and Top 440.
                Left = r.Width / 2 - Width / 2;
                Top = r.Height / 2 - Height / 2;
            }
        }

        /// <summary>
        /// If dialogbutton gets clicked the dialog will be closed
        /// </summary>
        private void OnDialogBtnClick(object sender, EventArgs e)
        {
            // Each dialog button carries the result it stands for, as assigned in the constructor.
            var b = (SimpleButton)sender;
            DialogResult = b.DialogResult;
            
            // Setting a result other than None already ends a modal dialog; Close covers the
            // modeless case. The feedback button is left out so the box stays open while feedback
            // is given.
            if(!(_FeedBackForm != null && _btnMiddle == sender))
                Close();
        }

        #endregion

        #region Member

        /// <summary>
        /// Releases all resources used by this <see cref="T:System.Windows.Forms.Form"/>.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here; base.Dispose disposes the child
            // controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.PanelControl _pnlIcon;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private DevExpress.XtraEditors.PictureEdit _pbImage;
        /// <summary>
        /// The buttons are protected so derived boxes can change them; the middle one is the form's
        /// AcceptButton and the right one its CancelButton.
        /// </summary>
        protected DevExpress.XtraEditors.SimpleButton _btnRight;
        protected DevExpress.XtraEditors.SimpleButton _btnMiddle;
        private DevExpress.XtraEditors.MemoEdit _textDescription;
        private DevExpress.XtraEditors.PanelControl _pnlTop;
        private DevExpress.XtraEditors.PanelControl _pnlMiddle;
        protected DevExpress.XtraEditors.SimpleButton _btnLeft;
        private DevExpress.XtraEditors.CheckEdit _checkConfirm;
        private DevExpress.XtraEditors.LabelControl _lblTitle;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TemplateMessageBox));
            this._pnlIcon = new DevExpress.XtraEditors.PanelControl();
            this._pbImage = new DevExpress.XtraEditors.PictureEdit();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this._btnRight = new DevExpress.XtraEditors.SimpleButton();
            this._btnMiddle = new DevExpress.XtraEditors.SimpleButton();
            this._btnLeft = new DevExpress.XtraEditors.SimpleButton();
            this._textDescription = new DevExpress.XtraEditors.MemoEdit();
            this._pnlTop = new DevExpress.XtraEditors.PanelControl();
            this._lblTitle = new DevExpress.XtraEditors.LabelControl();
            this._pnlMiddle = new DevExpress.XtraEditors.PanelControl();
            this._checkConfirm = new DevExpress.XtraEditors.CheckEdit();
            ((System.ComponentModel.ISupportInitialize)(this._pnlIcon)).BeginInit();
            this._pnlIcon.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pbImage.Properties)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._textDescription.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._pnlTop)).BeginInit();
            this._pnlTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._pnlMiddle)).BeginInit();
            this._pnlMiddle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._checkConfirm.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // _pnlIcon
            // 
            this._pnlIcon.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this._pnlIcon.Controls.Add(this._pbImage);
            resources.ApplyResources(this._pnlIcon, "_pnlIcon");
            this._pnlIcon.Name = "_pnlIcon";
            // 
            // _pbImage
            // 
            resources.ApplyResources(this._pbImage, "_pbImage");
            this._pbImage.Name = "_pbImage";
            this._pbImage.Properties.AllowFocused = false;
            this._pbImage.Properties.Appearance.BackColor = ((System.Drawing.Color)(resources.GetObject("_pbImage.Properties.Appearance.BackColor")));
            this._pbImage.Properties.Appearance.Options.UseBackColor = true;
            this._pbImage.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this._pbImage.Properties.ReadOnly = true;
            this._pbImage.Properties.ShowMenu = false;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this._btnRight);
            this.flowLayoutPanel1.Controls.Add(this._btnMiddle);
            this.flowLayoutPanel1.Controls.Add(this._btnLeft);
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // _btnRight
            // 
            this._btnRight.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._btnRight, "_btnRight");
            this._btnRight.Name = "_btnRight";
            this._btnRight.Click += new System.EventHandler(this.OnDialogBtnClick);
            // 
            // _btnMiddle
            // 
            resources.ApplyResources(this._btnMiddle, "_btnMiddle");
            this._btnMiddle.Name = "_btnMiddle";
            this._btnMiddle.Click += new System.EventHandler(this.OnDialogBtnClick);
            // 
            // _btnLeft
            // 
            resources.ApplyResources(this._btnLeft, "_btnLeft");
            this._btnLeft.Name = "_btnLeft";
            this._btnLeft.Click += new System.EventHandler(this.OnDialogBtnClick);
            // 
            // _textDescription
            // 
            resources.ApplyResources(this._textDescription, "_textDescription");
            this._textDescription.Name = "_textDescription";
            this._textDescription.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this._textDescription.Properties.ReadOnly = true;
            // 
            // _pnlTop
            // 
            this._pnlTop.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this._pnlTop.Controls.Add(this._lblTitle);
            resources.ApplyResources(this._pnlTop, "_pnlTop");
            this._pnlTop.Name = "_pnlTop";
            // 
            // _lblTitle
            // 
            this._lblTitle.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("_lblTitle.Appearance.Font")));
            resources.ApplyResources(this._lblTitle, "_lblTitle");
            this._lblTitle.Name = "_lblTitle";
            // 
            // _pnlMiddle
            // 
            this._pnlMiddle.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this._pnlMiddle.Controls.Add(this._checkConfirm);
            this._pnlMiddle.Controls.Add(this._textDescription);
            resources.ApplyResources(this._pnlMiddle, "_pnlMiddle");
            this._pnlMiddle.Name = "_pnlMiddle";
            // 
            // _checkConfirm
            // 
            resources.ApplyResources(this._checkConfirm, "_checkConfirm");
            this._checkConfirm.Name = "_checkConfirm";
            this._checkConfirm.Properties.Caption = resources.GetString("_checkConfirm.Properties.Caption");
            // 
            // TemplateMessageBox
            // 
            this.AcceptButton = this._btnMiddle;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btnRight;
            this.ControlBox = false;
            this.Controls.Add(this._pnlMiddle);
            this.Controls.Add(this._pnlTop);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this._pnlIcon);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TemplateMessageBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this._pnlIcon)).EndInit();
            this._pnlIcon.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._pbImage.Properties)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._textDescription.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._pnlTop)).EndInit();
            this._pnlTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._pnlMiddle)).EndInit();
            this._pnlMiddle.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._checkConfirm.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
