using System.Collections.Generic;
using System.Xml.Serialization;
using Shared.CCF3;
using Shared.Classes;

namespace Shared.XML
{
    /// <summary>
    /// The header of a model in format 2 (model.ccm), an XML document with root
    /// "CompactCityModel" like format 3: a square block grid of BlockSize x BlockSize segments of
    /// TileSize, the origin of the model coordinates (BlockOrigin, geo "x,y,z"; up axis Y), the
    /// blocks, the files (FileList) and further headers (CCMHashes).
    /// </summary>
    [XmlRoot("CompactCityModel")]
    public class CompactCityModel : ICompactCityModel
    {
        private static XmlSerializer _serializer;

        public string Version { get; set; }
        public string UUID { get; set; }
        public string CityModelName { get; set; }
        public string CityModelDescription { get; set; }
        public string LicenceAgreement { get; set; }

        public string BlockOrigin { get; set; }
        public int BlockSize { get; set; }
        public float TileSize { get; set; }
        public bool Textured { get; set; }

        public int BlocksMinX { get; set; }
        public int BlocksMaxX { get; set; }
        public int BlocksMinZ { get; set; }
        public int BlocksMaxZ { get; set; }

        public string StartPosition { get; set; }
        public string StartDirection { get; set; }

        public CCF3.CompactCityModel.BoundingBoxType BoundingBox { get; set; }

        [XmlArrayItem("Block")]
        public List<CompactCityModelBlock> Blocks { get; set; }

        public CompactCityModelFileList FileList { get; set; }

        [XmlArrayItem("CCMHash")]
        public List<CCMHash> CCMHashes { get; set; }

        public static XmlSerializer GetSerializer()
        {
            if (_serializer == null)
                _serializer = new XmlSerializer(typeof(CompactCityModel));
            return _serializer;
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
            return new Location(new GeoVector3(StartPosition));
        }

        /// <summary>
        /// The start view direction in model coordinates (zero when the header gives none).
        /// </summary>
        public SlimMath.Vector3 GetStartDirection()
        {
            if (string.IsNullOrEmpty(StartDirection))
                return SlimMath.Vector3.Zero;
            GeoVector3 v = new GeoVector3(StartDirection);
            return new SlimMath.Vector3((float)v.X, (float)v.Y, (float)v.Z);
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
    }
}
