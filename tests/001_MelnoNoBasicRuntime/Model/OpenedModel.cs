using System;
using System.IO;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.CCF;
using Shared.CCF3;
using Runtime = MelnoNo.BasicRuntime.BasicRuntime;

namespace Tests.MelnoNoBasicRuntime.Model
{
    /// <summary>
    /// Opens a model file as the program does: a window, the runtime on its handle, and the
    /// message loop running until bDone reports what the test waits for (or a minute has passed).
    /// The caller disposes the runtime.
    /// </summary>
    internal static class OpenedModel
    {
        public static Runtime Open(string strCcfFile, Func<Runtime, bool> bDone, out Exception failure)
        {
            Runtime runtime = null;
            Exception fail = null;
            DateTime end = DateTime.Now.AddSeconds(60);
            using (var form = new Form { Width = 320, Height = 240 })
            using (var timer = new Timer { Interval = 50 })
            {
                form.Shown += (s, e) =>
                {
                    // the runtime is one per process: a runtime that an earlier test left open
                    // would be handed out instead of a new one on this window
                    Runtime.Instance?.Dispose();
                    Runtime.Instance = null;
                    runtime = Runtime.GetInstance(SmallModelWriter.ApplicationId, form.Handle, 0);
                    runtime.ModelLoadingFailed += (s2, e2) => fail = e2.Value.value2;
                    runtime.StreamModel(strCcfFile);
                    timer.Start();
                };
                timer.Tick += (s, e) =>
                {
                    if (fail != null || DateTime.Now > end || (runtime.IsModelLoaded && runtime.Model.BlockManager != null && bDone(runtime)))
                        form.Close();
                };
                Application.Run(form);
            }
            failure = fail;
            return runtime;
        }

        /// <summary>The loaded geometry of the block, or null while it is not loaded.</summary>
        public static BlockGeometry LoadedBlock(Runtime runtime, BlockIdx idx)
        {
            BlockGeometry block;
            if (runtime == null || runtime.Model == null || runtime.Model.BlockManager == null)
                return null;
            var loaded = runtime.Model.BlockManager.ModelLoader.LoadedBlocksByIndex;
            lock (loaded)
                loaded.TryGetValue(idx, out block);
            return block;
        }
    }

    /// <summary>A test with its own model folder, removed afterwards.</summary>
    public abstract class ModelFolderTest : IDisposable
    {
        protected readonly string _dir = Path.Combine(Path.GetTempPath(), "model-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try
            {
                Directory.Delete(_dir, true);
            }
            catch (IOException)
            {
                // the cache may still hold a file open for a moment
            }
        }
    }
}
