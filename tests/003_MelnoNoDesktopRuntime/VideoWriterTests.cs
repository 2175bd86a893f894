/*
 * Checks the AVI writer byte by byte. Three 8x6 frames are written, and then the RIFF header, the
 * main and stream headers, the frame chunks after "movi" and the index chunk after them are found
 * at fixed or searched offsets. A second test converts a 32-bit bitmap of odd width to 24 bits,
 * and a third requires AddFrame to refuse a frame of another size.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using MelnoNo.DesktopRuntime.Video.Formats;
using Xunit;

namespace Tests.DesktopRuntime
{
    public class VideoWriterTests
    {
        /// <summary>
        /// Each frame is white with one coloured top-left pixel, so the three frames can be told
        /// apart in the written bytes.
        /// </summary>
        private static Bitmap Frame(Color corner)
        {
            var bmp = new Bitmap(8, 6, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(bmp)) g.Clear(Color.White);
            bmp.SetPixel(0, 0, corner);
            return bmp;
        }

        [Fact]
        public void AviWriterWritesAnUncompressedAviWithEveryFrame()
        {
            string path = Path.Combine(Path.GetTempPath(), "p003-clip.avi");
            var writer = new AviWriter();
            writer.Initialize(path, 8, 6);
            foreach (var color in new[] { Color.Red, Color.Green, Color.Blue })
                using (var bmp = Frame(color)) writer.AddFrame(bmp);
            writer.Dispose();

            byte[] avi = File.ReadAllBytes(path);
            string Tag(int at) => Encoding.ASCII.GetString(avi, at, 4);
            int Int(int at) => BitConverter.ToInt32(avi, at);
            Assert.Equal("RIFF", Tag(0));
            // The RIFF size leaves out the eight bytes of the "RIFF" tag and the size field
            // itself.
            Assert.Equal(avi.Length - 8, Int(4));
            Assert.Equal("AVI ", Tag(8));
            Assert.Equal("avih", Tag(24));
            // The "avih" tag sits at 24 and its size at 28, so its data starts at 32; the frame
            // count is 16 bytes into it, width 32 and height 36.
            Assert.Equal(3, Int(32 + 16));      // total frames
            Assert.Equal(8, Int(32 + 32));      // width
            Assert.Equal(6, Int(32 + 36));      // height
            // The stream header is found by searching the file as text; its data starts 8 bytes
            // after the tag.
            int strh = Encoding.ASCII.GetString(avi).IndexOf("strh", StringComparison.Ordinal);
            Assert.Equal("vids", Tag(strh + 8));
            // Rate divided by scale gives the frame rate, here 30 frames per second.
            Assert.Equal(30, Int(strh + 8 + 24) / Int(strh + 8 + 20));   // rate / scale
            Assert.Equal(3, Int(strh + 8 + 32)); // length in frames

            // the frames follow "movi" as "00db" chunks of bottom-up rows padded to 4 bytes
            int movi = Encoding.ASCII.GetString(avi).IndexOf("movi", StringComparison.Ordinal);
            // A row is 8 pixels times 3 bytes, which is 24 and already a multiple of 4, so each
            // frame is 24 * 6 = 144 bytes with no padding.
            int frameSize = 24 * 6;
            for (int i = 0; i < 3; i++)
            {
                // The chunks follow the 4-byte list type after "movi" back to back, each an 8-byte
                // header plus 144 data bytes.
                int chunk = movi + 4 + i * (8 + frameSize);
                Assert.Equal("00db", Tag(chunk));
                Assert.Equal(frameSize, Int(chunk + 4));
            }
            // top-left pixel of frame 2 (blue) is the first pixel of the last row, as B, G, R
            int lastRow = movi + 4 + 2 * (8 + frameSize) + 8 + 5 * 24;
            // The offset skips frames 0 and 1, the 8-byte header of frame 2 and five rows of 24
            // bytes. Because rows are stored bottom-up, this is the image's top row, and blue
            // written as B, G, R is 255, 0, 0.
            Assert.Equal(new byte[] { 255, 0, 0 }, new[] { avi[lastRow], avi[lastRow + 1], avi[lastRow + 2] });
            // The index chunk must start right after the third frame.
            Assert.Equal("idx1", Tag(movi + 4 + 3 * (8 + frameSize)));
        }

        [Fact]
        public void A32BitFrameOfOddWidthConvertsRowByRow()
        {
            // Width 5 makes the 32-bit row 20 bytes and the 24-bit row 15 bytes, padded to a
            // stride of 16. Checking pixels in the last row shows that every row lands in its own
            // place despite the different strides.
            using (var bmp = new Bitmap(5, 3, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.White);
                bmp.SetPixel(0, 2, Color.Blue);
                using (Bitmap converted = MelnoNo.DesktopRuntime.Video.VideoUtils.CreateCompatibleBitmap(bmp, PixelFormat.Format24bppRgb))
                {
                    Assert.Equal(Color.Blue.ToArgb(), converted.GetPixel(0, 2).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), converted.GetPixel(4, 2).ToArgb());
                }
            }
        }

        [Fact]
        public void AviWriterRefusesAFrameOfAnotherSize()
        {
            string path = Path.Combine(Path.GetTempPath(), "p003-size.avi");
            var writer = new AviWriter();
            writer.Initialize(path, 8, 6);
            using (var bmp = Frame(Color.Red)) writer.AddFrame(bmp);
            using (var other = new Bitmap(4, 4, PixelFormat.Format24bppRgb))
                Assert.Throws<Exception>(() => writer.AddFrame(other));
            writer.Dispose();
        }
    }
}
