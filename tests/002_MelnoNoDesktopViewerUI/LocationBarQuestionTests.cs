using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MelnoNo.DesktopViewer.UI.General;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>
    /// Three numbers typed into the location bar's easting field ask whether to jump there: the
    /// question's title is the jump button's tool tip, its lines name each value; No keeps the easting.
    /// </summary>
    public class LocationBarQuestionTests
    {
        [Fact]
        public void TypedCoordinatesAskToJumpUnderTheJumpTitle()
        {
            CityViewerForm main = null;
            try
            {
                main = MainWindowTests.OpenMainWindow();
                var control = Ui.Get<CityViewerControl>(main, "_ctrlViewer");
                var easting = Ui.Get<ToolStripTextBox>(control, "_textEasting");

                using (var watcher = new Ui.DialogWatcher())
                {
                    easting.Text = "350150.5 5600050 90";
                    Ui.WaitFor(() => watcher.Seen.Count > 0, 3000);
                    Form question = Assert.Single(watcher.Seen);
                    Assert.Equal("Jump to location", question.Text);
                    Ui.WaitFor(() => easting.Text == "350150.5", 3000);
                }
                Assert.Equal("350150.5", easting.Text);
            }
            finally
            {
                MainWindowTests.CloseMainWindow(main);
            }
        }
    }
}
