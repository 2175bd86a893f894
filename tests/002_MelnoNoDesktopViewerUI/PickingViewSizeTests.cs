using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MelnoNo.DesktopViewer.UI.General;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>
    /// Picking in an enlarged main window: the 3D area's new size reaches the runtime, so a click
    /// below the area's first size (row 450) gets its own ray instead of the clamped one.
    /// </summary>
    public class PickingViewSizeTests
    {
        [Fact]
        public void AClickBelowRow450InALargeWindowGetsItsOwnRay()
        {
            CityViewerForm main = null;
            try
            {
                main = MainWindowTests.OpenMainWindow();
                var control = Ui.Get<CityViewerControl>(main, "_ctrlViewer");
                // the perspective view, whatever camera mode earlier runs left in the settings
                Ui.Call(control, "OnCameraModeClick", Ui.Get<ToolStripMenuItem>(control, "_itemPlanePerspective"), EventArgs.Empty);
                MainWindowTests.LoadModelAndWait(control, MainWindowTests.SampleModel);

                main.Size = new Size(1300, 900);
                Control area = Ui.Get<RenderTargetControl>(control, "_wndRender").RenderTarget;
                Ui.WaitFor(() => false, 1000);
                Assert.True(area.ClientSize.Height > 600, "3D area " + area.ClientSize);

                int x = area.ClientSize.Width / 2;
                var rayAt450 = control.Runtime.Model.GetPickRay(x, 450);
                var rayBelow = control.Runtime.Model.GetPickRay(x, area.ClientSize.Height - 20);
                Assert.NotEqual(rayAt450.Direction, rayBelow.Direction);
                // the area's middle row looks along the camera's direction
                var rayMiddle = control.Runtime.Model.GetPickRay(x, area.ClientSize.Height / 2);
                Assert.True(SlimMath.Vector3.Dot(rayMiddle.Direction, control.Runtime.Camera.Direction) > 0.999f,
                    "middle ray " + rayMiddle.Direction + ", camera " + control.Runtime.Camera.Direction);
            }
            finally
            {
                MainWindowTests.CloseMainWindow(main);
            }
        }
    }
}
