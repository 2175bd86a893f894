using System;
using System.IO;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Services;
using Xunit;
using Runtime = MelnoNo.BasicRuntime.BasicRuntime;

namespace Tests.MelnoNoBasicRuntime
{
    /// <summary>Stereo view: activating it on the sample model (which grants it) loads its combining effect.</summary>
    public class StereoActivationTests
    {
        [Fact]
        public void StereoTurnsOnForTheSampleModel()
        {
            string strModel = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(StereoActivationTests).Assembly.Location), "../examples/sample-model/sample.ccf"));
            Runtime runtime = null;
            Exception failure = null;
            bool bActive = false;
            DateTime end = DateTime.Now.AddSeconds(60);
            using (var form = new Form { Width = 320, Height = 240 })
            using (var timer = new Timer { Interval = 50 })
            {
                form.Shown += (s, e) =>
                {
                    Runtime.Instance?.Dispose();
                    Runtime.Instance = null;
                    runtime = Runtime.GetInstance("CityViewer", form.Handle, 0);
                    runtime.ModelLoadingFailed += (s2, e2) => failure = e2.Value.value2;
                    runtime.StreamModel(strModel);
                    timer.Start();
                };
                timer.Tick += (s, e) =>
                {
                    if (failure == null && DateTime.Now < end && !(runtime.IsModelLoaded && runtime.Model.BlockManager != null))
                        return;
                    timer.Stop();
                    try
                    {
                        if (failure == null)
                        {
                            StereoService stereo = runtime.Model.ServiceManager.ActivateService<StereoService>();
                            stereo.Active = true;
                            bActive = stereo.Active;
                        }
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                    }
                    form.Close();
                };
                Application.Run(form);
            }
            runtime.Dispose();
            Runtime.Instance = null;
            Assert.Null(failure);
            Assert.True(bActive);
        }
    }
}
