/*
 * Runs the update client only when exactly three command-line arguments are given: it initializes
 * the client from them and opens the update window. Any other count exits without output.
 */
using Shared.UpdateClient.Client;
using Shared.UpdateClient.Forms;
using Shared.UI.Forms;
using System;
using System.Windows.Forms;

namespace Shared.UpdateClient
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(String[] args)
        {
            try
            {
                if (args.Length == 3)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    
                    // Convert.ToInt16 throws on a third argument that is not a 16-bit integer.
                    // That exception lands in the catch below and is shown in an error dialog.
                    Client.UpdateClient.Initialize(args[0], args[1], Convert.ToInt16(args[2]), null, true, false, true, false, true, null);

                    Application.Run(new UpdateForm(true, args[0], false, false, false));
                }
            }
            catch (System.Exception ex)
            {
                TemplateMessageBox.ShowDialog(null, Properties.Resources.strError, ex, true);
            }
        }
    }
}
