using System.Collections.Generic;
using System.IO;
using System.Text;
using MelnoNo.BasicRuntime.Streaming;
using Shared.CCF3;
using Shared.XML.CompactCityFeature;
using Feature = Shared.XML.CompactCityFeature.CompactCityFeature;

namespace Tests.MelnoNoBasicRuntime.Model
{
    /// <summary>
    /// Writes a small model in format 3: the model file (test.ccf) naming the hash of the header
    /// and the application that may open it (ApplicationId), and in its folder "model" the header
    /// (model.ccm) and, for block 1_1, the geometry (1_1.ccg) and buffers (1_1.ccb) of one
    /// variant: segment 0_0 with one square (two triangles from (0,0,0) to (10,0,10), up axis Y)
    /// belonging to object "house-1".
    /// </summary>
    internal static class SmallModelWriter
    {
        public const string ObjectId = "house-1";
        public const string ApplicationId = "Tests";

        private static CompactCityModel Header()
        {
            return new CompactCityModel
            {
                Version = "3.0",
                UUID = "0c6b1b8e-5d2f-4f0e-9a43-2f1d7b1e9c01",
                CityModelName = "Test model",
                SRID = 25832,
                BlockDimension = 100m,
                SegmentsPerBlock = 4,
                TilesPerBlock = 2,
                BlocksMinX = 1,
                BlocksMaxX = 1,
                BlocksMinZ = 1,
                BlocksMaxZ = 1,
                ModelTransformation = new CompactCityModel.ModelTransformationType { OriginTranslation = "350000,5600000,0", UpDirection = "0,1,0" },
                BoundingBox = new CompactCityModel.BoundingBoxType { Center = "50,5,50", Width = 100m, Height = 10m, Depth = 100m },
                GeometryVariants = new CompactCityModelModelVariant { new CompactCityModelModelVariant.Variant { Name = "COMMON", UsedObjectTypes = ObjectTypeBits.Polygon } },
                Blocks = new List<CompactCityModelBlock> { new CompactCityModelBlock { IndexX = 1, IndexY = 1, BlockMinY = 0f, BlockMaxY = 10f } }
            };
        }

        /// <summary>
        /// Writes the model below folder, granted to strApplicationId, with its up direction
        /// ("0,0,1": Z up), and returns the path of its model file.
        /// </summary>
        public static string Write(string folder, string strApplicationId = ApplicationId, string strUpDirection = "0,1,0")
        {
            string modelFolder = Path.Combine(folder, "model");
            Directory.CreateDirectory(modelFolder);
            WriteContainer(Path.Combine(modelFolder, "1_1.ccg"), Geometry());
            WriteContainer(Path.Combine(modelFolder, "1_1.ccb"), Buffers());

            CompactCityModel header = Header();
            header.ModelTransformation.UpDirection = strUpDirection;
            header.EntryList = new CompactCityModelEntryList
            {
                ZCPList = new List<CompactCityModelEntry> { Entry(modelFolder, "1_1.ccg"), Entry(modelFolder, "1_1.ccb") }
            };
            string ccmPath = Path.Combine(modelFolder, "model.ccm");
            using (FileStream fs = File.Create(ccmPath))
                CompactCityModel.GetSerializer().Serialize(fs, header);

            string ccfPath = Path.Combine(folder, "test.ccf");
            // the model may be opened by the application (by default "Tests")
            var feature = new Feature { CCMHash = Md5(ccmPath) };
            feature.ApplicationRecords.Add(new ApplicationFeatureRecord { Id = strApplicationId });
            using (FileStream fs = File.Create(ccfPath))
                Feature.GetSerializer().Serialize(fs, feature);
            return ccfPath;
        }

        private static CompactCityModelEntry Entry(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            // the hash that the streaming path checks a downloaded file's content against
            string hash;
            using (FileStream fs = File.OpenRead(path))
                hash = Shared.Classes.Tools.GetMD5HashAsString(fs);
            return new CompactCityModelEntry { name = name.Replace(".cc", ".zc"), cchash = hash, size = new FileInfo(path).Length };
        }

        private static string Md5(string path)
        {
            using (FileStream fs = File.OpenRead(path))
                return StreamingQueue.GetMd5Hash(fs);
        }

        private static byte[] Geometry()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms, Encoding.ASCII);
            w.Write("CCG3".ToCharArray());
            w.Write(0);                     // block bits: 16-bit indices
            w.Write(1); w.Write(ObjectId);  // string table
            w.Write(0);                     // no tiles
            w.Write(1);                     // one segment
            w.Write(0); w.Write(0);         // segment 0_0
            w.Write(0f); w.Write(0f); w.Write(0f); w.Write(10f); w.Write(0f); w.Write(10f);
            w.Write(1);                     // one primitive
            w.Write((long)ObjectTypeBits.Polygon);
            w.Write((int)(PrimitiveBitMask.Triangle | PrimitiveBitMask.Vertices));
            w.Write(-1); w.Write(-1); w.Write(-1f);      // no texture, material, opacity
            w.Write(0); w.Write(2); w.Write(0); w.Write(4); // start index, triangles, min index, vertices
            w.Write(-1); w.Write(-1);                      // no object type group
            w.Write(0);                     // no own overlaps
            w.Write(0);                     // no overlaps into other blocks
            w.Write(1); w.Write(0); w.Write(0); // one id marker: triangles from 0 are string 0
            w.Flush();
            return ms.ToArray();
        }

        private static byte[] Buffers()
        {
            float[][] positions = { new[] { 0f, 0f, 0f }, new[] { 10f, 0f, 0f }, new[] { 10f, 0f, 10f }, new[] { 0f, 0f, 10f } };
            ushort[] indices = { 0, 1, 2, 0, 2, 3 };
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(positions.Length * 32);
            w.Write(indices.Length * 2);
            foreach (float[] p in positions)
            {
                w.Write(p[0] / 10f); w.Write(p[2] / 10f); // texture coordinate
                w.Write(0f); w.Write(1f); w.Write(0f);    // normal
                w.Write(p[0]); w.Write(p[1]); w.Write(p[2]);
            }
            foreach (ushort i in indices)
                w.Write(i);
            w.Flush();
            return ms.ToArray();
        }

        /// <summary>
        /// A container holding one variant stream.
        /// </summary>
        private static void WriteContainer(string path, byte[] variant0)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(path), Encoding.ASCII))
            {
                w.Write("CCF3".ToCharArray());
                w.Write(0);                 // no variants after the first
                w.Write(4L + 4L + 16L);     // offset of variant 0
                w.Write((long)variant0.Length);
                w.Write(variant0);
            }
        }
    }
}
