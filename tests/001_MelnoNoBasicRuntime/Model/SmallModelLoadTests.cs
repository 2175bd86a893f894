using System;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Loader;
using Shared.CCF3;
using Xunit;
using Runtime = MelnoNo.BasicRuntime.BasicRuntime;

namespace Tests.MelnoNoBasicRuntime.Model
{
    // Opening a model as the program does: the runtime reads the model file and its header and
    // registers the blocks; while the window's message loop runs, the loader reads the geometry
    // and buffers of the block in view.
    public class SmallModelLoadTests : ModelFolderTest
    {
        [Fact]
        public void WrittenModelOpensAndItsBlockLoads()
        {
            Exception failure;
            Runtime runtime = OpenedModel.Open(SmallModelWriter.Write(_dir), r => OpenedModel.LoadedBlock(r, new BlockIdx(1, 1)) != null, out failure);
            BlockGeometry block = OpenedModel.LoadedBlock(runtime, new BlockIdx(1, 1));
            try
            {
                Assert.Null(failure);
                Assert.NotNull(block);

                CityModel model = runtime.Model;
                Assert.Equal("Test model", model.ModelName);
                Assert.True(model.IsCcf3);
                Assert.True(block.HasGeometry);
                Segment segment = block.GetSegment(0, new LocalSegmentIdx(0, 0), ModelUrl.MainURL);
                Assert.NotNull(segment);
                Assert.Equal(4, segment.VertexCount);
                Assert.Equal(2, segment.FaceCount);
                Assert.Equal(new[] { SmallModelWriter.ObjectId }, segment.BuildingIDs);
                // the square lies inside its own cell, which its box therefore overlaps
                Assert.Equal("1_1_0_0", Assert.Single(segment.OverlappedSegments).ToString());
            }
            finally
            {
                if (runtime != null)
                    runtime.Dispose();
            }
        }
    }
}
