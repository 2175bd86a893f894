using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Loader;
using Shared.CCF3;
using Xunit;
using Runtime = MelnoNo.BasicRuntime.BasicRuntime;

namespace Tests.MelnoNoBasicRuntime.Model
{
    // Opening a model: the runtime reads the model file and its header, registers the blocks, and
    // the loader reads a block's geometry and buffers when the block comes into view.
    public class SmallModelLoadTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ccf3-model-" + Guid.NewGuid().ToString("N"));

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

        [Fact]
        public void WrittenModelOpensAndItsBlockLoads()
        {
            string ccf = SmallModelWriter.Write(_dir);
            using (var form = new Form { Width = 320, Height = 240 })
            {
                form.Show();
                Runtime runtime = Runtime.GetInstance(SmallModelWriter.ApplicationId, form.Handle, 0);
                try
                {
                    Exception failure = null;
                    runtime.ModelLoadingFailed += (s, e) => failure = e.Value.value2;
                    runtime.StreamModel(ccf);

                    BlockIdx idx = new BlockIdx(1, 1);
                    BlockGeometry block = null;
                    DateTime end = DateTime.Now.AddSeconds(60);
                    while (block == null && failure == null && DateTime.Now < end)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                        if (runtime.IsModelLoaded && runtime.Model.BlockManager != null)
                        {
                            var loaded = runtime.Model.BlockManager.ModelLoader.LoadedBlocksByIndex;
                            lock (loaded)
                                loaded.TryGetValue(idx, out block);
                        }
                    }
                    Assert.Null(failure);
                    Assert.NotNull(block);

                    CityModel model = runtime.Model;
                    Assert.Equal("Test model", model.ModelName);
                    Assert.True(model.IsCcf3);
                    Segment segment = block.GetSegment(0, new LocalSegmentIdx(0, 0), ModelUrl.MainURL);
                    Assert.NotNull(segment);
                    Assert.Equal(4, segment.VertexCount);
                    Assert.Equal(2, segment.FaceCount);
                    Assert.Equal(new[] { SmallModelWriter.ObjectId }, segment.BuildingIDs);
                    Assert.True(block.HasGeometry);
                }
                finally
                {
                    runtime.Dispose();
                }
            }
        }
    }
}
