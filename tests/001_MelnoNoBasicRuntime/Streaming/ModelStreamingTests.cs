using System;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Loader;
using Shared.CCF3;
using Stubs.Servers;
using Tests.MelnoNoBasicRuntime.Model;
using Xunit;
using Runtime = MelnoNo.BasicRuntime.BasicRuntime;

namespace Tests.MelnoNoBasicRuntime.Streaming
{
    // Opening a model by its web address: the streaming path downloads the model file and the
    // header, puts them in the cache, and fetches the block's files in ranges as the view needs them.
    public class ModelStreamingTests : ModelFolderTest
    {
        [Fact]
        public void ModelServedOverHttpStreamsItsBlock()
        {
            SmallModelWriter.Write(_dir);
            var server = new ModelServer(0, _dir);
            server.Start();
            Runtime runtime = null;
            try
            {
                Exception failure;
                runtime = OpenedModel.Open("http://127.0.0.1:" + server.Port + "/test.ccf", r => OpenedModel.LoadedBlock(r, new BlockIdx(1, 1)) != null, out failure);
                BlockGeometry block = OpenedModel.LoadedBlock(runtime, new BlockIdx(1, 1));
                Assert.Null(failure);
                Assert.NotNull(block);
                Assert.Equal("Test model", runtime.Model.ModelName);
                Segment segment = block.GetSegment(0, new LocalSegmentIdx(0, 0), ModelUrl.MainURL);
                Assert.Equal(2, segment.FaceCount);
                Assert.Equal(new[] { SmallModelWriter.ObjectId }, segment.BuildingIDs);
            }
            finally
            {
                if (runtime != null)
                    runtime.Dispose();
                server.Stop();
            }
        }
    }
}
