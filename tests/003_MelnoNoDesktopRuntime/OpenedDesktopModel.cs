using System;
using System.IO;
using System.Windows.Forms;
using Shared.XML.CompactCityFeature;
using Tests.MelnoNoBasicRuntime.Model;
using Xunit;
using Runtime = MelnoNo.DesktopRuntime.DesktopRuntime;

namespace Tests.DesktopRuntime
{
    /// <summary>
    /// Opens the small test model in the desktop runtime, on a window, with the given permissions
    /// granted to the test application, and runs a check while the model is open.
    /// </summary>
    internal static class OpenedDesktopModel
    {
        public static void Run(string folder, ModelPermission[] grants, Action<Runtime> check, string strUpDirection = "0,1,0")
        {
            string ccf = SmallModelWriter.Write(folder, SmallModelWriter.ApplicationId, strUpDirection);
            var serializer = CompactCityFeature.GetSerializer();
            CompactCityFeature feature;
            using (FileStream fs = File.OpenRead(ccf))
                feature = (CompactCityFeature)serializer.Deserialize(fs);
            foreach (ModelPermission grant in grants)
                feature.ApplicationRecords[0].Grant.Add(grant.ToString());
            using (FileStream fs = File.Create(ccf))
                serializer.Serialize(fs, feature);

            Runtime runtime = null;
            bool bLoaded = false;
            using (var form = new Form { Width = 320, Height = 240 })
            using (var timer = new Timer { Interval = 60000 })
            {
                form.Shown += (s, e) =>
                {
                    // the runtime is a singleton: one that an earlier test left open would be returned
                    MelnoNo.BasicRuntime.BasicRuntime.Instance?.Dispose();
                    MelnoNo.BasicRuntime.BasicRuntime.Instance = null;
                    runtime = Runtime.GetInstance(SmallModelWriter.ApplicationId, form.Handle, 0);
                    runtime.ModelLoaded += (o, a) => { bLoaded = true; form.Close(); };
                    runtime.ModelLoadingFailed += (o, a) => form.Close();
                    runtime.StreamModel(ccf);
                    timer.Start();
                };
                timer.Tick += (s, e) => form.Close();
                Application.Run(form);
            }
            try
            {
                Assert.True(bLoaded);
                check(runtime);
            }
            finally
            {
                runtime.Dispose();
            }
        }
    }
}
