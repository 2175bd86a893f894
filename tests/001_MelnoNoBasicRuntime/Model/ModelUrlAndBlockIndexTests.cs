using System;
using System.Collections.Generic;
using System.IO;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Streaming;
using Shared.CCF3;
using SlimMath;
using Xunit;
using Runtime = MelnoNo.BasicRuntime.BasicRuntime;

namespace Tests.MelnoNoBasicRuntime.Model
{
    // The model's files are named after their block ("X_Y.ccg"), the streamer reads the index back
    // from the name, and the loader looks blocks up by index; a serialized object id finds its
    // model part again by the address text and its segment by the index text.
    public class ModelUrlAndBlockIndexTests
    {
        [Theory]
        [InlineData(-3, 12)]
        public void BlockFileNameLeadsBackToItsBlock(int x, int y)
        {
            BlockIdx idx = new BlockIdx(x, y);
            var loaded = new Dictionary<BlockIdx, string> { { idx, "block" } };

            foreach (string ext in new[] { ".ccg", ".ccb" })
            {
                string name = idx + ext;
                BlockIdx parsed = new BlockIdx(name);
                var descr = new StreamingManager.CcfFileDescription(StreamingManager.GetCcfFileTypeFromName(name), parsed, ModelUrl.MainURL);

                Assert.Equal(ext == ".ccg" ? StreamingManager.CCFFileType.CCG : StreamingManager.CCFFileType.CCB, descr.Type);
                Assert.True(loaded.ContainsKey(new BlockIdx(descr.BlockIndexX, descr.BlockIndexZ)));
            }
        }

        [Fact]
        public void TextureNameOfASegmentNamesItsBlockAndCell()
        {
            var idx = new BlockSegmentIdx(new BlockIdx(-2, 5), 3, 0);
            string name = idx + ".segment.cct";
            var descr = new StreamingManager.CcfFileDescription(StreamingManager.GetCcfFileTypeFromName(name), -2, 5, 3, 0, ModelUrl.MainURL);

            Assert.Equal("-2_5_3_0.segment.cct", name);
            Assert.Equal(StreamingManager.CCFFileType.CCTSegment, descr.Type);
            Assert.Equal(new BlockIdx(-2, 5), new BlockIdx(name));
            Assert.Equal(idx, new BlockSegmentIdx(new BlockIdx(descr.BlockIndexX, descr.BlockIndexZ), new LocalSegmentIdx(descr.IndexX, descr.IndexZ)));
        }

        [Fact]
        public void PickedObjectIdRoundTripsThroughItsText()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ccf3-id-" + Guid.NewGuid().ToString("N"));
            BlockGeometry block = null;
            Exception failure;
            Runtime runtime = OpenedModel.Open(SmallModelWriter.Write(dir), r =>
            {
                var loaded = r.Model.BlockManager.ModelLoader.LoadedBlocksByIndex;
                lock (loaded)
                    loaded.TryGetValue(new BlockIdx(1, 1), out block);
                return block != null && block.CollisionLoaded;
            }, out failure);
            try
            {
                Assert.Null(failure);
                CityModel model = runtime.Model;
                float fDist;
                var hit = (SegmentTriangleId)model.BlockManager.CollisionManager.Collision(
                    new Ray(new Vector3(4, 20, 6), new Vector3(0, -1, 0)), new CollisionParam(true, false, false), out fDist);

                // as a hidden object is kept in a project: the model part by its address text, the
                // segment by its index text
                var back = (BuildingId)model.DeserializeIObjectId("id", model.SerializeIObjectId(hit));

                Assert.Same(ModelUrl.MainURL, back.ParentId.Url);
                Assert.Equal(hit.ParentSegmentIndex, back.ParentId.ParentSegmentIndex);
                Assert.Equal(hit.Index, back.ParentId.Index);
            }
            finally
            {
                if (runtime != null)
                    runtime.Dispose();
                try
                {
                    Directory.Delete(dir, true);
                }
                catch (IOException)
                {
                    // the cache may still hold a file open for a moment
                }
            }
        }
    }
}
