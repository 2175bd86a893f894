using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MelnoNo.DesktopViewer.UI.General;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>The tips, shown at the start, can be opened again from the main window's Help menu.</summary>
    public class MainWindowHelpTests
    {
        [Fact]
        public void HelpMenuOpensTheTips()
        {
            CityViewerForm main = null;
            try
            {
                main = MainWindowTests.OpenMainWindow();
                var control = Ui.Get<CityViewerControl>(main, "_ctrlViewer");
                var menuHelp = Ui.Get<ToolStripMenuItem>(control, "_menuHelp");
                ToolStripItem tips = menuHelp.DropDownItems.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == "Tips");
                Assert.NotNull(tips);

                using (var watcher = new Ui.DialogWatcher())
                {
                    tips.PerformClick();
                    Ui.WaitFor(() => false, 500);
                    Assert.Contains(watcher.Seen, f => f is TipsForm);
                    foreach (Form form in watcher.Seen)
                        form.Dispose();
                }
            }
            finally
            {
                MainWindowTests.CloseMainWindow(main);
            }
        }
    }
}
