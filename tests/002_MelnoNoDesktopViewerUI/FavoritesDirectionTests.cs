/*
 * Opens the main window with the sample model, switches to the plane perspective and turns the
 * camera. It then adds a favorite through the button handler and checks the direction stored in
 * the marker's tag. Next it saves, clears and reloads the favorites shapefile and checks again.
 * Finally it saves a project twice, clearing the markers in between, to check that the favorites
 * file is removed.
 */
using System;
using System.IO;
using System.Linq;
using MelnoNo.BasicRuntime.Billboards;
using MelnoNo.DesktopViewer.UI.General;
using MelnoNo.DesktopViewer.UI.Tools;
using Shared.Classes;
using SlimMath;
using Xunit;

namespace Tests.DesktopViewer
{
    /// <summary>
    /// Favorites: a viewpoint added in the plane perspective after the camera turned keeps the
    /// camera's direction, also through the favorites file.
    /// </summary>
    public class FavoritesDirectionTests
    {
        [Fact]
        public void AFavoriteKeepsTheCamerasDirection()
        {
            CityViewerForm main = null;
            try
            {
                main = MainWindowTests.OpenMainWindow();
                var control = Ui.Get<CityViewerControl>(main, "_ctrlViewer");
                MainWindowTests.LoadModelAndWait(control, MainWindowTests.SampleModel);

                // Camera > Plane, then turn the camera as a mouse drag does
                Ui.Call(control, "OnCameraModeClick", Ui.Get<System.Windows.Forms.ToolStripMenuItem>(control, "_itemPlanePerspective"), EventArgs.Empty);
                control.Runtime.Camera.Modify(0, 0, 0, 0.5f, -0.2f);
                Vector3 dir = control.Runtime.Camera.Direction;
                // Makes sure the camera turned by a measurable amount before its direction is
                // compared.
                Assert.True(Math.Abs(dir.X) > 0.1f, "camera direction " + dir);

                object favorites = Ui.Get<object>(control, "_formFavorites");
                Ui.Call(favorites, "OnAddBtnClick", null, EventArgs.Empty);
                var markers = Ui.Get<Billboard>(favorites, "_bbFavorites");
                // A lambda, so each call reads the marker again after the reload; Single throws
                // unless exactly one marker exists, and value2 of the tag is the direction.
                Func<Vector3> saved = () => ((Pair<string, Vector3>)markers.Instances.Cast<Billboard.BillboardInstance>().Single().Tag).value2;
                Assert.True((saved() - dir).Length < 1e-4f, "added " + saved() + ", camera " + dir);

                string strFile = Path.Combine(Ui.NewFolder(), "favorites.shp");
                Ui.Call(favorites, "SaveFavorites", strFile);
                // Clears the markers before loading, so the loaded one is the only one.
                markers.ClearInstances();
                Ui.Call(favorites, "LoadFavorites", strFile);
                Assert.True((saved() - dir).Length < 1e-4f, "loaded " + saved() + ", camera " + dir);

                // saved with a project, then all cleared and the project saved again: no favorites file is left to load
                string strProject = Path.Combine(Ui.NewFolder(), "favorites.cvp");
                // The project is set on the static property, and GetProjectPath(false) gives the
                // folder where the project's favorites.shp is expected.
                TemplateToolWindow.Project = new CityViewer.XML.Projects.CityViewerProject { Filename = strProject };
                TemplateToolWindow.Project.ModelContext.Model = control.Runtime.Model.Url;
                string strProjectFile = Path.Combine(TemplateToolWindow.GetProjectPath(false), "favorites.shp");
                Assert.True((bool)Ui.Call(control, "SaveProject", strProject, false, null), "project not saved");
                Assert.True(File.Exists(strProjectFile), "favorites not saved with the project");
                markers.ClearInstances();
                Assert.True((bool)Ui.Call(control, "SaveProject", strProject, false, null), "project not saved again");
                Assert.False(File.Exists(strProjectFile), "cleared favorites still in the project");
            }
            finally
            {
                // Runs even when an assertion fails, so no window is left open for later tests.
                MainWindowTests.CloseMainWindow(main);
            }
        }
    }
}
