using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Shared.Classes;

namespace Shared.CCF3
{
    /// <summary>
    /// The header of a model in format 3 (model.ccm, and model_N.ccm for further heaps and
    /// distributed parts), an XML document with root "CompactCityModel". It gives the block grid
    /// (BlockDimension, SegmentsPerBlock, TilesPerBlock, the block range and the blocks), the
    /// geometry and terrain texture variants, the transformation to geo coordinates, the start
    /// view and the list of the model's files with their hashes.
    /// Coordinates in text (origin, up direction, start position and direction) are "x,y,z" in
    /// invariant culture.
    /// </summary>
    [XmlRoot("CompactCityModel")]
    public class CompactCityModel : ICompactCityModel
    {
        private static XmlSerializer _serializer;

        public string Version { get; set; }
        public string UUID { get; set; }
        public string CityModelName { get; set; }
        public string CityModelDescription { get; set; }
        public int SRID { get; set; }

        public decimal BlockDimension { get; set; }
        public int SegmentsPerBlock { get; set; }
        public int TilesPerBlock { get; set; }

        public int BlocksMinX { get; set; }
        public int BlocksMaxX { get; set; }
        public int BlocksMinZ { get; set; }
        public int BlocksMaxZ { get; set; }

        public bool HasTextures { get; set; }
        public bool HasMaterials { get; set; }
        public bool RequestSemanticOnLoad { get; set; }

        public string StartPosition { get; set; }
        public string StartDirection { get; set; }

        public ModelTransformationType ModelTransformation { get; set; }
        public BoundingBoxType BoundingBox { get; set; }

        [XmlArrayItem("Variant")]
        public CompactCityModelModelVariant GeometryVariants { get; set; }

        [XmlArrayItem("Variant")]
        public CompactCityModelModelVariant TerrainTextureVariants { get; set; }

        [XmlArrayItem("VariantType")]
        public VariantType[] VariantTypes { get; set; }

        [XmlArrayItem("Block")]
        public List<CompactCityModelBlock> Blocks { get; set; }

        [XmlArrayItem("Overlay")]
        public List<string> Overlays { get; set; }

        [XmlArrayItem("CCMHash")]
        public List<CCMHash> CCMHashes { get; set; }

        public CompactCityModelEntryList EntryList { get; set; }

        /// <summary>
        /// Origin of the model coordinates in geo coordinates of SRID, and the up axis of the
        /// model coordinates ("0,0,1" or "0,1,0").
        /// </summary>
        public class ModelTransformationType
        {
            public string OriginTranslation { get; set; }
            public string UpDirection { get; set; }
        }

        /// <summary>
        /// The model's box: its center (model coordinates, "x,y,z") and extent.
        /// </summary>
        public class BoundingBoxType
        {
            public string Center { get; set; }
            public decimal Width { get; set; }
            public decimal Height { get; set; }
            public decimal Depth { get; set; }

            [XmlIgnore]
            public SlimMath.Vector3 CenterPoint
            {
                get
                {
                    float[] xyz = ParseVector(Center);
                    return new SlimMath.Vector3(xyz[0], xyz[1], xyz[2]);
                }
            }
        }

        public static XmlSerializer GetSerializer()
        {
            if (_serializer == null)
                _serializer = new XmlSerializer(typeof(CompactCityModel));
            return _serializer;
        }

        /// <summary>
        /// Reads a header from stream. A header of an older format version yields its Version (and
        /// whatever else matches); callers check Version before using the rest.
        /// </summary>
        public static CompactCityModel GetInstance(Stream stream)
        {
            return (CompactCityModel)GetSerializer().Deserialize(stream);
        }

        public void Save(Stream stream)
        {
            GetSerializer().Serialize(stream, this);
        }

        /// <summary>
        /// The overlay files (names without ".cco") that belong to the model.
        /// </summary>
        public List<string> GetOverlays()
        {
            return Overlays;
        }

        public bool HasStartLocation()
        {
            return !string.IsNullOrEmpty(StartPosition);
        }

        /// <summary>
        /// The start position, given in geo coordinates.
        /// </summary>
        public Location GetStartPosition()
        {
            GeoVector3 pos = new GeoVector3(StartPosition);
            return new Location(pos.X, pos.Y, pos.Z);
        }

        /// <summary>
        /// The start view direction in model coordinates (zero when the header gives none).
        /// </summary>
        public SlimMath.Vector3 GetStartDirection()
        {
            if (string.IsNullOrEmpty(StartDirection))
                return SlimMath.Vector3.Zero;
            float[] xyz = ParseVector(StartDirection);
            return new SlimMath.Vector3(xyz[0], xyz[1], xyz[2]);
        }

        public bool HasCCMHeaps()
        {
            return CCMHashes != null && CCMHashes.Count > 0;
        }

        public IEnumerable<ICCMHash> GetCCMHeaps()
        {
            if (CCMHashes == null)
                yield break;
            foreach (CCMHash hash in CCMHashes)
                yield return hash;
        }

        private static float[] ParseVector(string text)
        {
            if (text == null)
                throw new FormatException("Missing coordinate");
            string[] parts = text.Split(new[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
                throw new FormatException("Not a coordinate: " + text);
            float[] xyz = new float[3];
            for (int i = 0; i < 3; i++)
                xyz[i] = float.Parse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture);
            return xyz;
        }
    }
}
