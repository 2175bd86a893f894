using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MelnoNo.BasicRuntime.Overlays;
using SlimMath;
using MelnoNo.BasicRuntime.Services;
using Shared.XML.CompactCityFeature;
using Xunit;

namespace Tests.DesktopRuntime
{
    /// <summary>
    /// User overlays saved as .cco through the overlay service, as the overlay form's Save does,
    /// and loaded back as its Load does: the geometry parts are found again and the saved sizes
    /// and angles give back the overlay's scale and turn.
    /// </summary>
    public class OverlaySaveLoadTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "p003-ccosave-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try
            {
                Directory.Delete(_dir, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Saves the prototype's overlays as the overlay form's Save names the file (after the
        /// prototype), removes them as its Remove does, and loads the file back (on the loader's
        /// thread): the prototype is read again from the file.
        /// </summary>
        private static Overlay SaveAndLoad(OverlayService svc, OverlayPrototype prototype, string dir)
        {
            Directory.CreateDirectory(dir);
            string cco = Path.Combine(dir, prototype.Name + ".cco");
            svc.SaveUserCco(prototype, cco);
            Assert.True(File.Exists(cco));
            foreach (Overlay overlay in svc.Overlays[prototype].ToList())
                overlay.Dispose();
            Assert.Empty(svc.Overlays);

            svc.LoadUserCco(cco);
            var watch = Stopwatch.StartNew();
            while (svc.Overlays.Count == 0 && watch.ElapsedMilliseconds < 20000)
                Thread.Sleep(100);
            Overlay loaded = svc.Overlays.Values.SelectMany(l => l).Single();
            Assert.NotSame(prototype, loaded.Prototype);
            return loaded;
        }

        private void Run(Action<OverlayService, Overlay> check, string strUpDirection)
        {
            string shp = OverlayShapefileImportTests.WriteShapefile(_dir);
            OpenedDesktopModel.Run(_dir, new[] { ModelPermission.OVERLAY }, runtime =>
            {
                var svc = runtime.ServiceManager.ActivateService<OverlayService>();
                check(svc, OverlayShapefileImportTests.Import(svc, shp, "parcels").Overlays.Single());
            }, strUpDirection);
        }

        /// <summary>
        /// An overlay scaled unevenly (2, 3, 0.5) and turned by 30° is saved and loaded twice, on
        /// a Y-up and a Z-up model: the parts are found again, and both loads give back the scale
        /// and the turn.
        /// </summary>
        [Theory]
        [InlineData("0,1,0")]
        [InlineData("0,0,1")]
        public void ScaleAndTurnComeBackAfterSaveLoadSaveLoad(string strUpDirection)
        {
            Run((svc, imported) =>
            {
                int iParts = imported.Prototype.Parts.Values.Single().Count;
                imported.Scaling = new Vector3(2f, 3f, 0.5f);
                imported.Orientation = new Vector3((float)(Math.PI / 6), 0f, 0f);
                // A bare file name saves into the current folder.
                string strCwd = Environment.CurrentDirectory;
                Environment.CurrentDirectory = _dir;
                try { svc.SaveUserCco(imported.Prototype, "bare.cco"); }
                finally { Environment.CurrentDirectory = strCwd; }
                Assert.True(File.Exists(Path.Combine(_dir, "bare.cco")));
                Overlay first = SaveAndLoad(svc, imported.Prototype, Path.Combine(_dir, "first"));
                Overlay second = SaveAndLoad(svc, first.Prototype, Path.Combine(_dir, "second"));
                Assert.Equal(iParts, second.Prototype.Parts.Values.Single().Count);
                foreach (Overlay loaded in new[] { first, second })
                {
                    Assert.Equal(2f, loaded.Scaling.X, 3);
                    Assert.Equal(3f, loaded.Scaling.Y, 3);
                    Assert.Equal(0.5f, loaded.Scaling.Z, 3);
                    Assert.Equal((float)(Math.PI / 6), loaded.Orientation.X, 3);
                }
            }, strUpDirection);
        }
    }
}
