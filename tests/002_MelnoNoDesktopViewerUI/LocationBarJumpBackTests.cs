using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using MelnoNo.DesktopViewer.UI.General;
using Shared.Classes;
using Tests.MelnoNoBasicRuntime.Model;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>
    /// After a jump has written the location bar (as at a flight's end), a camera moved back to the
    /// earlier place, e.g. by Reset camera or a last location, shows that place in the bar again.
    /// </summary>
    public class LocationBarJumpBackTests
    {
        [Fact]
        public void BarShowsTheCameraAfterAJumpBack()
        {
            string strModel = SmallModelWriter.Write(Ui.NewFolder(), "CityViewer");
            CityViewerForm main = null;
            try
            {
                main = MainWindowTests.OpenMainWindow();
                var control = Ui.Get<CityViewerControl>(main, "_ctrlViewer");
                // the perspective view, whatever camera mode earlier runs left in the settings
                Ui.Call(control, "OnCameraModeClick", Ui.Get<ToolStripMenuItem>(control, "_itemPlanePerspective"), System.EventArgs.Empty);
                MainWindowTests.LoadModelAndWait(control, strModel);
                if (!Ui.Get<ToolStrip>(control, "_stripLocation").Visible)
                    Ui.Get<ToolStripMenuItem>(control, "_itemLocationBar").PerformClick();
                Ui.WaitFor(() => false, 500);

                var easting = Ui.Get<ToolStripTextBox>(control, "_textEasting");
                Location camera = control.Runtime.Camera.Position;
                var start = new Location(camera.Geo.X + 5, camera.Geo.Y, camera.Geo.Z);
                control.Runtime.Camera.Position = start; // the bar follows the camera
                string strStart = start.Geo.X.ToString("0.00", CultureInfo.InvariantCulture);
                Assert.True(Ui.WaitFor(() => easting.Text == strStart, 1000), "bar at " + easting.Text);
                Ui.WaitFor(() => false, 300);

                // a jump typed into the bar: the field keeps the focus while the camera moves,
                // the jump's end writes the bar; then the camera goes back to the start
                var target = new Location(start.Geo.X + 20, start.Geo.Y, start.Geo.Z);
                easting.Focus();
                Assert.True(Ui.WaitFor(() => easting.Focused, 1000), "easting field not focused");
                control.Runtime.Camera.Position = target;
                Ui.WaitFor(() => false, 300);
                Ui.Call(control, "SetLocationBarTexts", target);
                control.RenderControl.Focus();
                Assert.True(Ui.WaitFor(() => !easting.Focused, 1000), "easting field keeps the focus");
                Ui.WaitFor(() => false, 300);
                control.Runtime.Camera.Position = start;
                Ui.WaitFor(() => easting.Text == strStart, 1000);
                Assert.Equal(strStart, easting.Text);
            }
            finally
            {
                MainWindowTests.CloseMainWindow(main);
            }
        }
    }
}
