/*
 * Builds a small 3DS file byte by byte from nested chunks, reads it with ThreeDeeEssReader and
 * checks the counts, the single prototype's parts and the vertex data. Chunk, Str, Bytes and
 * Material compose the chunk tree that WriteSquare saves. The test then needs a hardware
 * GraphicsDevice so the vertex buffer can be read back.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Overlays.Import;
using MelnoNo.DesktopRuntime.Overlays.Import;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests.DesktopRuntime
{
    public class ThreeDeeEssReaderTests
    {
        /// <summary>
        /// A chunk is a two-byte id and then a four-byte length, followed by the parts joined in
        /// order. The length counts the six header bytes as well as the body, so a body of 4 bytes
        /// gives a length of 10. Nested chunks are therefore built from the inside out.
        /// </summary>
        private static byte[] Chunk(ushort id, params byte[][] parts)
        {
            var body = parts.SelectMany(p => p).ToArray();
            return BitConverter.GetBytes(id).Concat(BitConverter.GetBytes(6 + body.Length)).Concat(body).ToArray();
        }

        /// <summary>
        /// Strings are stored as ASCII with a closing zero byte, so "red" takes four bytes.
        /// </summary>
        private static byte[] Str(string s) { return Encoding.ASCII.GetBytes(s + "\0"); }

        /// <summary>
        /// Collects the binary fields that the callback writes and returns them as one byte array.
        /// </summary>
        private static byte[] Bytes(Action<BinaryWriter> write)
        {
            var ms = new MemoryStream();
            write(new BinaryWriter(ms));
            return ms.ToArray();
        }

        /// <summary>
        /// A material chunk nests a name chunk and a colour chunk, whose inner chunk carries the
        /// three colour bytes in r, g, b order.
        /// </summary>
        private static byte[] Material(string name, byte r, byte g, byte b)
        {
            return Chunk(0xAFFF, Chunk(0xA000, Str(name)), Chunk(0xA020, Chunk(0x0011, new[] { r, g, b })));
        }

        // A unit square in the 3DS x/y plane, split into two triangles with one material each.
        private static void WriteSquare(string path)
        {
            // Vertex list: a count of 4, then twelve floats for the corners (0,0,0), (1,0,0),
            // (1,1,0) and (0,1,0).
            var vertices = Chunk(0x4110, Bytes(w => { w.Write((ushort)4); foreach (float f in new float[] { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0 }) w.Write(f); }));
            // Face list: a count of 2, then for each face three indices and a fourth word written
            // as 0, giving triangles 0-1-2 and 0-2-3. The two sub-chunks then assign face 0 to
            // "red" and face 1 to "blue" by name, each as a count of 1 and a face index.
            var faces = Chunk(0x4120,
                Bytes(w => { w.Write((ushort)2); foreach (ushort i in new ushort[] { 0, 1, 2, 0, 0, 2, 3, 0 }) w.Write(i); }),
                Chunk(0x4130, Str("red"), Bytes(w => { w.Write((ushort)1); w.Write((ushort)0); })),
                Chunk(0x4130, Str("blue"), Bytes(w => { w.Write((ushort)1); w.Write((ushort)1); })));
            var mesh = Chunk(0x4000, Str("square"), Chunk(0x4100, vertices, faces));
            // Both materials are written into the same parent chunk ahead of the mesh whose faces
            // name them.
            File.WriteAllBytes(path, Chunk(0x4D4D, Chunk(0x3D3D, Material("red", 255, 0, 0), Material("blue", 0, 0, 255), mesh)));
        }

        [Fact]
        public void ImportsMeshesAndMaterialsOfA3dsFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "p003-square.3ds");
            WriteSquare(path);
            // A real device is needed because the test reads the vertices back from the
            // prototype's GPU buffer with GetData.
            var device = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, DeviceType.Hardware, IntPtr.Zero, new PresentationParameters());
            // the reader only takes the model's overlay manager, which 3DS import does not use
            var model = (CityModel)FormatterServices.GetUninitializedObject(typeof(CityModel));
            var reader = new ThreeDeeEssReader(model, null);

            OverlayImportInfo info = reader.Read(device, path);

            Assert.Null(info.Exception);
            // Two triangles give 2 faces and 6 indices.
            Assert.Equal(2, info.FaceCount);
            Assert.Equal(6, info.IndexCount);
            Assert.Equal(2, info.MaterialCount);
            // one part per material, each with its own three vertices
            Assert.Equal(6, info.VertexCount);
            var prototype = info.Prototypes.Single();
            // The one part list holds one entry per material, so red and blue give 2.
            Assert.Equal(2, prototype.Parts.Values.Single().Count);

            var buffer = prototype.Buffers.Values.Single();
            var vertices = new VertexPositionNormalTexture[6];
            buffer.Vertices.GetData(vertices);
            // 3DS (x, y, z) becomes (-x, z, y); the square's normal (0, 0, 1) becomes (0, 1, 0)
            Assert.Equal(new Vector3(-1, 0, 1), vertices[2].Position);
            Assert.All(vertices, v => Assert.Equal(new Vector3(0, 1, 0), v.Normal));
        }
    }
}
