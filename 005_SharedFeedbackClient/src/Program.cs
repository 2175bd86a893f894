/*
 * Opens a standalone feedback window from the command-line arguments and shows any startup failure
 * in a message box. With an argument count other than one or three, or with a single argument that
 * is not the dev switch, no window is created and Main returns, ending the process.
 */
using System;
using System.Windows.Forms;
using Shared.FeedbackClient.Forms;


namespace Shared.FeedbackClient
{
    /// <summary>
    /// Main entry point.
    /// </summary>
    static class Program
    {
        #region program main entry point

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Form form = null;

                switch (args.Length)
                {
                    case 1:
                        // ToLower makes the switch case-insensitive, so "-DEV" also opens the
                        // window with fixed sample product values.
                        if (args[0].ToLower() == "-dev")
                        {
                            form = new FeedbackForm("CityViewer", "1.0.0", 1000, true, true);
                        }
                        break;
                    // Three arguments are read as product, version and build. The build goes
                    // through Convert.ToInt16, so a non-numeric or out-of-range value such as
                    // 40000 throws and ends up in the catch below.
                    case 3:
                        form = new FeedbackForm(args[0], args[1], Convert.ToInt16(args[2]), true, false);
                        break;
                }

                if (form != null)
                {
                    Application.Run(form);
                }
            }
            catch (Exception ex)
            {
                Shared.UI.Forms.TemplateMessageBox.ShowDialog(null, Properties.Resources.strError, ex, true);
            }
        }

        #endregion
    }
}
