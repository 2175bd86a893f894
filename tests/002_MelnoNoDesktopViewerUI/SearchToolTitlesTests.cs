using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MelnoNo.DesktopViewer.UI.General;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>The main window's Tools > Search tools menu names the object and address searches plainly.</summary>
    public class SearchToolTitlesTests
    {
        [Fact]
        public void SearchToolsMenuNamesTheSearches()
        {
            CityViewerForm main = null;
            try
            {
                main = MainWindowTests.OpenMainWindow();
                var control = Ui.Get<CityViewerControl>(main, "_ctrlViewer");
                var menu = Ui.Get<MenuStrip>(control, "_stripMainMenu");
                var texts = menu.Items.OfType<ToolStripMenuItem>().SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>())
                    .SelectMany(m => m.DropDownItems.OfType<ToolStripItem>()).Select(i => i.Text).ToList();
                Assert.Contains("Object search", texts);
                Assert.Contains("Address search", texts);
                Assert.DoesNotContain(texts, t => t != null && t.EndsWith(" search form"));
            }
            finally
            {
                MainWindowTests.CloseMainWindow(main);
            }
        }
    }
}
