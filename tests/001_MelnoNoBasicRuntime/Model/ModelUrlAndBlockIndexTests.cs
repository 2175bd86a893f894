using System.Collections.Generic;
using MelnoNo.BasicRuntime.Streaming;
using Shared.CCF3;
using Xunit;

namespace Tests.MelnoNoBasicRuntime.Model
{
    // The model's files are named after their block ("X_Y.ccg"), the streamer reads the index back
    // from the name, and the loader looks blocks up by index; model parts are found again from the
    // address text a serialized object id holds.
    public class ModelUrlAndBlockIndexTests
    {
        [Theory]
        [InlineData(1, 1)]
        [InlineData(-3, 12)]
        [InlineData(7, -1)]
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
            string name = idx + ".cct";
            var descr = new StreamingManager.CcfFileDescription(StreamingManager.GetCcfFileTypeFromName(name), -2, 5, 3, 0, ModelUrl.MainURL);

            Assert.Equal("-2_5_3_0.cct", name);
            Assert.Equal(StreamingManager.CCFFileType.CCTSegment, descr.Type);
            Assert.Equal(new BlockIdx(-2, 5), new BlockIdx(name));
            Assert.Equal(idx, new BlockSegmentIdx(new BlockIdx(descr.BlockIndexX, descr.BlockIndexZ), new LocalSegmentIdx(descr.IndexX, descr.IndexZ)));
        }

        [Fact]
        public void ModelPartIsFoundAgainFromItsAddressText()
        {
            ModelUrl part = ModelUrl.GetInstance("http://127.0.0.1/models/part2/model.ccf");
            var urls = new List<ModelUrl> { ModelUrl.MainURL, part };

            foreach (ModelUrl url in urls)
            {
                string text = "" + url.Url;   // as an object id stores it
                ModelUrl found = null;
                foreach (ModelUrl candidate in urls)
                    if (candidate.Equals(text))
                        found = candidate;
                Assert.Same(url, found);
            }
            Assert.Same(part, ModelUrl.GetInstance(part.Url));
            Assert.Same(ModelUrl.MainURL, ModelUrl.GetInstance(null));
        }

        [Fact]
        public void SegmentIndexTextRoundTrips()
        {
            var idx = new GlobalSegmentIdx(-17, 4);
            Assert.Equal(idx, new GlobalSegmentIdx(idx.ToString()));
            Assert.NotEqual(new GlobalGridIdx(1, 1, 0), new GlobalGridIdx(1, 1, GlobalGridIdx.NoVariant));
        }
    }
}
