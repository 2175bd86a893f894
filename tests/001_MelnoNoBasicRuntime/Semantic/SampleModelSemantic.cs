using System;
using System.IO;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Geometry;
using Shared.CCF3;
using Shared.Classes;
using SlimMath;
using Runtime = MelnoNo.BasicRuntime.BasicRuntime;

namespace Tests.MelnoNoBasicRuntime.Semantic
{
    /// <summary>
    /// Opens examples/sample-model as the desktop program does (application id CityViewer, which the
    /// model grants) and runs the message loop, calling step on each tick once the block's collision
    /// is loaded, until step returns true (or a minute has passed). Its semantic database
    /// (semantic/semantic_eDatabase/basic.ccq, semantic.ccq) names the four boxes house-1, house-2,
    /// house-3 and tower-4; house-1 is the town hall, Lindenstrasse 1.
    /// </summary>
    internal static class SampleModelSemantic
    {
        public static readonly ModelUrl Url = ModelUrl.MainURL;

        /// <summary>house-1 in model coordinates, as the collision data holds it.</summary>
        public static readonly BoundingBox3D House1 = new BoundingBox3D(new Vector3(30, 50, 30), new Vector3(45, 62, 45));

        public static string CcfPath
        {
            get { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(SampleModelSemantic).Assembly.Location), "..", "examples", "sample-model", "sample.ccf")); }
        }

        public static void Run(Func<Runtime, bool> step)
        {
            Runtime runtime = null;
            Exception fail = null;
            DateTime end = DateTime.Now.AddSeconds(60);
            try
            {
                using (var form = new Form { Width = 320, Height = 240 })
                using (var timer = new Timer { Interval = 50 })
                {
                    form.Shown += (s, e) =>
                    {
                        Runtime.Instance?.Dispose();
                        Runtime.Instance = null;
                        runtime = Runtime.GetInstance("CityViewer", form.Handle, 0);
                        runtime.ModelLoadingFailed += (s2, e2) => fail = e2.Value.value2;
                        runtime.StreamModel(CcfPath);
                        timer.Start();
                    };
                    timer.Tick += (s, e) =>
                    {
                        if (fail != null || DateTime.Now > end
                            || (runtime.IsModelLoaded && Model.OpenedModel.LoadedBlock(runtime, new BlockIdx(1, 1))?.CollisionLoaded == true && step(runtime)))
                        {
                            timer.Stop();
                            form.Close();
                        }
                    };
                    Application.Run(form);
                }
                if (fail != null)
                    throw new Exception("sample model not loaded", fail);
            }
            finally
            {
                if (runtime != null)
                    runtime.Dispose();
            }
        }
    }
}
