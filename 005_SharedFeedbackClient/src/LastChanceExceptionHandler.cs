using System;
using System.Collections;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Shared.Assembly;
using Shared.FeedbackClient.Forms;


namespace Shared.FeedbackClient
{
    /// <summary>
    /// Exception handler used to process all unhandled exceptions.
    /// </summary>
    public static class LastChanceExceptionHandler
    {
        #region member variables

        /// <summary>
        /// Product data set by UpdateProductInfo; until that runs they stay null and 0 and are
        /// passed that way to every FeedbackForm.
        /// </summary>
        private static string   _strProduct;
        private static string   _strVersion;
        private static int      _iProductBuild;
        private static bool     _bInBrowser;
        private static bool     _bFirefoxMode;
        private static Control  _wndMain;
        /// <summary>
        /// Exception of the modeless dialog, read later by OnExceptionFormClosing; a second error
        /// shown before that dialog closes replaces it.
        /// </summary>
        private static Exception _exStored;
        /// <summary>
        /// Guards against attaching the handlers twice, which would show two dialogs for one error
        /// when Initialize is called again.
        /// </summary>
        private static bool _bInitialized;

        #endregion

        #region initializing / flattening

        //************************************************************************
        /// <summary>
        /// Initialize the last chance exception handler. All unhandled exceptions
        /// will then be handled by the handler provided here.
        /// </summary>
        /// <seealso cref="Shared.FeedbackClient.LastChanceExceptionHandler.ProcessException"/>
        //************************************************************************
        public static void Initialize()
        {
            Initialize(false, false);
        }

        //************************************************************************
        /// <summary>
        /// Initialize the last chance exception handler. All unhandled exceptions
        /// will then be handled by the handler provided here.
        /// </summary>
        /// <param name="bInBrowser">TRUE if the application is hosted in a web browser, FALSE otherwise</param>
        /// <param name="bInFirefox">TRUE if running in Firefox, FALSE in Internet Explorer</param>
        /// <seealso cref="Shared.FeedbackClient.LastChanceExceptionHandler.ProcessException"/>
        //************************************************************************
        public static void Initialize(bool bInBrowser, bool bInFirefox)
        {
            _bInBrowser = bInBrowser;
            _bFirefoxMode = bInFirefox;

            // SetUnhandledExceptionMode throws once a window has been created, so a late call here
            // must not stop the handlers from being registered below.
            try
            {
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            }
            catch (Exception)
            {
                // on binaries created with VisualStudio 2015 the thread exception handling no
                // longer works: https://msdn.microsoft.com/en-us/library/system.windows.forms.control.checkforillegalcrossthreadcalls.aspx
            }

            // register the handlers only once
            if (!_bInitialized)
            {
                Application.ThreadException += OnThreadException;
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
                _bInitialized = true;
            }
        }

        //************************************************************************
        /// <summary>
        /// OnUnhandledException callback for unhandled exceptions.
        /// </summary>
        /// <seealso cref="Shared.FeedbackClient.LastChanceExceptionHandler.ProcessException"/>
        //************************************************************************
        static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed object; a thrown value that is not an Exception fails this
            // cast inside the handler.
            ProcessException((Exception)e.ExceptionObject);
        }

        //************************************************************************
        /// <summary>
        /// OnThreadException callback to handle unhandled exceptions on a thread.
        /// </summary>
        /// <seealso cref="Shared.FeedbackClient.LastChanceExceptionHandler.ProcessException"/>
        //************************************************************************
        static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ProcessException(e.Exception);
        }

        //************************************************************************
        /// <summary>
        /// Flatten an exception contents into a string. All aggregated
        /// exceptions will be processed too.
        /// </summary>
        /// <param name="exception">Exception to be flattened</param>
        /// <returns>Flattened string representation of exception and all aggregated exceptions</returns>
        /// <seealso cref="Shared.FeedbackClient.LastChanceExceptionHandler.ProcessException"/>
        //************************************************************************
        public static string FlattenException(Exception exception)
        {
            StringBuilder sb = new StringBuilder();
            FlattenException(sb, exception, 0);
            return sb.ToString();
        }

        //************************************************************************
        /// <summary>
        /// Flatten an exception contents into a string builder. All aggregated
        /// exceptions will be processed too.
        /// </summary>
        /// <param name="sb">StringBuilder to be used</param>
        /// <param name="exception">Exception to be flattened</param>
        /// <param name="count">Indentation level</param>
        /// <seealso cref="Shared.FeedbackClient.LastChanceExceptionHandler.ProcessException"/>
        //************************************************************************
        private static void FlattenException(StringBuilder sb, Exception exception, int count)
        {
            // Each nesting level adds one tab, e.g. the second inner exception is written with
            // count 2 and two tabs.
            StringBuilder indStr = new StringBuilder();

            for (int i = 0; i < count; i++)
            {
                indStr.Append("\t");
            }
            string indent = indStr.ToString();

            sb.Append(indent).AppendLine(exception.GetType() + ": " + exception.Message);
            if( exception.StackTrace != null )
            {
                sb.Append( indent ).AppendLine( "---------------------" );
                // Only '\n' is split on, so a trailing '\r' stays on each line, and AppendLine
                // adds a new line break after it.
                foreach( string stackLine in exception.StackTrace.Split( '\n' ))
                {
                    sb.Append( indent ).AppendLine( stackLine );
                }
            }
            if (!String.IsNullOrEmpty(exception.Source))
            {
                sb.Append(indent).AppendLine();
                sb.Append(indent).Append("Source: ").AppendLine(exception.Source);
            }
            if (exception.TargetSite != null)
            {
                sb.Append(indent).AppendLine();
                sb.Append(indent).Append("TargetSite: ").AppendLine(exception.TargetSite.ToString());
            }
            if (exception.Data != null && exception.Data.Count > 0)
            {
                sb.Append(indent).AppendLine();
                sb.Append(indent).AppendLine("Data:");
                // some of the exceptions found in the field are readonly hash tables without enumerator
                try
                {
                    // Enumeration can fail for some Data dictionaries; the catch keeps the lines
                    // already written and goes on with the rest of the report.
                    foreach (DictionaryEntry obj in exception.Data)
                    {
                        // A null Value throws here and ends the Data block through the catch
                        // above.
                        sb.Append(indent).Append('[').Append(obj.Key).Append("] ").AppendLine(obj.Value.ToString());
                    }
                }
                catch (Exception)
                {
                }
            }
            if (!String.IsNullOrEmpty(exception.HelpLink))
            {
                sb.Append(indent).AppendLine();
                sb.Append(indent).Append("HelpLink: ").AppendLine(exception.HelpLink);
            }
            if (exception.InnerException != null)
            {
                // Raised before the header so the first inner exception is labelled 1 and is
                // indented one tab deeper than its parent.
                count += 1;
                sb.Append(indent).Append("\t").AppendLine();
                sb.Append(indent).Append("\t").Append("InnerException ").Append(count).AppendLine();
                sb.Append(indent).Append("\t").AppendLine("==========================================");
                FlattenException(sb, exception.InnerException, count);
            }
        }

        #endregion

        #region processing

        //************************************************************************
        /// <summary>
        /// Update the product version. It will be send and attached to bug reports generated.
        /// </summary>
        /// <param name="wndMain">Main user interface host</param>
        /// <param name="assembly">Assembly of the main entry-point</param>
        /// <param name="iProductBuild">product build number</param>
        //************************************************************************
        public static void UpdateProductInfo(Control wndMain, System.Reflection.Assembly assembly, int iProductBuild)
        {
            // The control is used later for thread marshalling and as dialog owner, so it has to
            // live as long as errors can occur.
            _wndMain = wndMain;
            _strProduct = Paths.GetAssemblyProduct(assembly);
            _strVersion = Paths.GetAssemblyVersion(assembly, false);
            _iProductBuild = iProductBuild;
        }

        //************************************************************************
        /// <summary>
        /// Process an exception that has not been handled anywhere else.
        /// </summary>
        /// <param name="ex">Exception to be processed</param>
        //************************************************************************
        public static void ProcessException(Exception ex)
        {
            ProcessException(null, ex, true);
        }

        //************************************************************************
        /// <summary>
        /// Process an exception that has not been handled anywhere else.
        /// </summary>
        /// <param name="strError">User readable error description</param>
        /// <param name="ex">Exception to be processed</param>
        /// <param name="bIgnoreOutOfMemoryExceptions">TRUE to ignore out of memory exceptions</param>
        //************************************************************************
        public static void ProcessException(string strError, Exception ex, bool bIgnoreOutOfMemoryExceptions = true)
        {
            // Dialogs must be created on the UI thread; an error from another thread is re-posted
            // to the main control and this call returns at once.
            if (_wndMain != null && _wndMain.InvokeRequired)
            {
                try
                {
                    // If BeginInvoke throws, e.g. the handle is gone, the error falls through and
                    // is shown on the current thread.
                    _wndMain.BeginInvoke(new MethodInvoker(() => ProcessException(strError, ex, bIgnoreOutOfMemoryExceptions)));
                    return;
                }
                catch (Exception)
                {
                }
            }

			// ignore out of memory exceptions, we should stay silent since
			// the user cannot do anything anyway
			if( bIgnoreOutOfMemoryExceptions )
			{
				// The whole InnerException chain is checked, so an out of memory error wrapped in
				// any other exception is also dropped.
				for (Exception exception = ex; exception != null; exception = exception.InnerException)
				{
	                if (exception is OutOfMemoryException)
	                {
	                    return;
	                } 
				}
			}

            // ignore thread abort exceptions
            for (Exception exception = ex; exception != null; exception = exception.InnerException)
            {
                if (exception is ThreadAbortException)
                {
                    return;
                }
            }

            try
            {
                // Suppresses a repeat of the error shown last, so one fault raised in a loop
                // produces a single dialog.
                if (!ExceptionForm.IsSameAsLastError(strError, ex))
                {
                    // In this mode the dialog is modeless; the feedback form is opened later from
                    // OnExceptionFormClosing instead of right after ShowDialog.
                    if (_bFirefoxMode)
                    {
                        _exStored = ex;
                        ExceptionForm exceptionForm = new ExceptionForm(strError, ex);
                        exceptionForm.TopMost = _bInBrowser;
                        exceptionForm.FormClosing += OnExceptionFormClosing;
                        try
                        {
                            exceptionForm.Show(_wndMain);
                        }
                        catch (ObjectDisposedException)
                        {
                            // The owner window is already disposed, so the dialog is shown without
                            // an owner.
                            exceptionForm.Show();
                        }
                    }
                    else
                    {
                        try
                        {
                            ExceptionForm exceptionForm = new ExceptionForm(strError, ex);
                            exceptionForm.TopMost = _bInBrowser;
                            // OK from the error dialog means the user asked to send feedback.
                            if (exceptionForm.ShowDialog(_wndMain) == DialogResult.OK)
                            {
                                FeedbackForm form = new FeedbackForm(_strProduct, _strVersion, _iProductBuild, false, strError, ex) { TopMost = _bInBrowser };
                                form.ShowDialog(_wndMain);
                            }
                        }
                        catch (ObjectDisposedException)
                        {
                            // Retry without an owner when the main window is disposed; the
                            // feedback form is also shown without an owner.
                            Form exceptionForm = new ExceptionForm(strError, ex) { TopMost = _bInBrowser };
                            if (exceptionForm.ShowDialog() == DialogResult.OK)
                            {
                                FeedbackForm form = new FeedbackForm(_strProduct, _strVersion, _iProductBuild, false, strError, ex) { TopMost = _bInBrowser };
                                form.ShowDialog();
                            }
                        }
                        catch (Exception)
                        {
                            Form exceptionForm = new ExceptionForm(strError, ex) { TopMost = _bInBrowser };
                            if (exceptionForm.ShowDialog() == DialogResult.OK)
                            {
                                FeedbackForm form = new FeedbackForm(_strProduct, _strVersion, _iProductBuild, false, strError, ex) { TopMost = _bInBrowser };
                                form.ShowDialog(_wndMain);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // processing exceptions needs to stay silent ...
            }
        }

        //************************************************************************
        /// <summary>
        /// Callback for the exception form being closed.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameters</param>
        //************************************************************************
        private static void OnExceptionFormClosing(object sender, FormClosingEventArgs e)
        {
            // Only subscribed for the modeless ExceptionForm, so the cast holds.
            ExceptionForm form = (ExceptionForm)sender;

            // needed to catch closing the form by the ALT+F4 key combination
            e.Cancel = false;

            // Any result other than OK closes the dialog for good, so the handler is taken off and
            // does not run on a later close.
            if (form.DialogResult != DialogResult.OK)
            {
                // we need to detach from the form event, because the cancel flag
                // stops the user from closing the dialog
                form.FormClosing -= OnExceptionFormClosing;
            }
            else
            {
                // the form was closed via one of the buttons, display the
                // feedback window, if not done so already
                if (form.Tag == null)
                {
                    FeedbackForm feedbackForm = new FeedbackForm(_strProduct, _strVersion, _iProductBuild, true, _exStored) { TopMost = _bInBrowser };
                    feedbackForm.Tag = form;
                    form.Tag = feedbackForm;
                    try
                    {
                        feedbackForm.Show(_wndMain);
                    }
                    catch (ObjectDisposedException)
                    {
                        // The owner window is already disposed, so the feedback form is shown
                        // without an owner.
                        feedbackForm.Show();
                    }
                    feedbackForm.Closed += OnFeedBackClosed;
                }
                // The error dialog stays open while feedback is given; OnFeedBackClosed closes it
                // afterwards.
                e.Cancel = true;
            }

            // Reset so a later close by Alt+F4 or the close box is not taken as OK again.
            form.DialogResult = DialogResult.None;
        }

        //************************************************************************
        /// <summary>
        /// Callback for the feedback form closed. It closes its owner - the exception form and
        /// detaches all callbacks.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="eventArgs">Event parameters</param>
        //************************************************************************
        private static void OnFeedBackClosed(object sender, EventArgs eventArgs)
        {
            // Detach first, so Close below, which triggers FormClosing with Tag cleared and
            // DialogResult None, ends by removing the other handler.
            FeedbackForm feedbackForm = (FeedbackForm)sender;
            feedbackForm.Closed -= OnFeedBackClosed;

            ExceptionForm form = (ExceptionForm)feedbackForm.Tag;
            form.Tag = null;

            form.Close();
        }

        #endregion
    }
}
