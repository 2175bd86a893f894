// Stand-in for NetTopologySuite.IO.SpatiaLite's GaiaGeoReader (that package is not served): reads
// a geometry stored in SpatiaLite's own BLOB format (start byte 0x00, byte order, SRID, MBR, 0x7C,
// class type, the body as WKB without byte-order marks, collection members marked 0x69, end byte
// 0xFE), in XY, XYZ, XYM and XYZM. SpatiaLite's compressed geometry types are not read.
using System;
using System.IO;
using System.Linq;
using NetTopologySuite.Geometries;

namespace NetTopologySuite.IO
{
    public class GaiaGeoReader
    {
        private readonly GeometryFactory _factory = NtsGeometryServices.Instance.CreateGeometryFactory();

        /// <summary>The ordinates kept: with Z, a geometry without Z gets NaN heights.</summary>
        public Ordinates HandleOrdinates { get; set; } = Ordinates.XY;

        public Geometry Read(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return Read(ms.ToArray());
            }
        }

        public Geometry Read(byte[] blob)
        {
            if (blob == null || blob.Length < 45 || blob[0] != 0x00 || blob[38] != 0x7C || blob[blob.Length - 1] != 0xFE)
                throw new ArgumentException("Not a SpatiaLite geometry BLOB.");
            var reader = new BlobReader(blob, blob[1] == 0x01);
            int srid = reader.Int(2);
            reader.Position = 39;
            Geometry geometry = ReadGeometry(reader, reader.Int());
            geometry.SRID = srid;
            return geometry;
        }

        private Geometry ReadGeometry(BlobReader reader, int classType)
        {
            if (classType > 1000000)
                throw new NotSupportedException("Compressed SpatiaLite geometries are not supported.");
            int dims = classType / 1000;      // 0 XY, 1 XYZ, 2 XYM, 3 XYZM
            switch (classType % 1000)
            {
                case 1: return _factory.CreatePoint(ReadCoordinate(reader, dims));
                case 2: return _factory.CreateLineString(ReadCoordinates(reader, dims));
                case 3:
                    var rings = new LinearRing[reader.Int()];
                    for (int i = 0; i < rings.Length; i++)
                        rings[i] = _factory.CreateLinearRing(ReadCoordinates(reader, dims));
                    return _factory.CreatePolygon(rings[0], rings.Skip(1).ToArray());
                case 4: return _factory.CreateMultiPoint(Array.ConvertAll(ReadMembers(reader), g => (Point)g));
                case 5: return _factory.CreateMultiLineString(Array.ConvertAll(ReadMembers(reader), g => (LineString)g));
                case 6: return _factory.CreateMultiPolygon(Array.ConvertAll(ReadMembers(reader), g => (Polygon)g));
                case 7: return _factory.CreateGeometryCollection(ReadMembers(reader));
                default: throw new NotSupportedException("SpatiaLite geometry class " + classType + " is not supported.");
            }
        }

        private Geometry[] ReadMembers(BlobReader reader)
        {
            var members = new Geometry[reader.Int()];
            for (int i = 0; i < members.Length; i++)
            {
                if (reader.Byte() != 0x69)
                    throw new ArgumentException("Broken SpatiaLite geometry BLOB.");
                members[i] = ReadGeometry(reader, reader.Int());
            }
            return members;
        }

        private Coordinate[] ReadCoordinates(BlobReader reader, int dims)
        {
            var coordinates = new Coordinate[reader.Int()];
            for (int i = 0; i < coordinates.Length; i++)
                coordinates[i] = ReadCoordinate(reader, dims);
            return coordinates;
        }

        private Coordinate ReadCoordinate(BlobReader reader, int dims)
        {
            double x = reader.Double(), y = reader.Double();
            double z = dims == 1 || dims == 3 ? reader.Double() : Coordinate.NullOrdinate;
            if (dims >= 2)
                reader.Double();              // M is not kept
            // Only the Z flag of HandleOrdinates counts here, so M is dropped even when asked for;
            // the NetTopologySuite reader keeps M when HandleOrdinates includes it.
            return HandleOrdinates.HasFlag(Ordinates.Z) ? new CoordinateZ(x, y, z) : new Coordinate(x, y);
        }

        private sealed class BlobReader
        {
            private readonly byte[] _blob;
            private readonly bool _littleEndian;
            internal int Position;

            internal BlobReader(byte[] blob, bool littleEndian)
            {
                _blob = blob;
                _littleEndian = littleEndian;
            }

            internal byte Byte() { return _blob[Position++]; }

            internal int Int(int at = -1) { return BitConverter.ToInt32(Take(at, 4), 0); }

            internal double Double() { return BitConverter.ToDouble(Take(-1, 8), 0); }

            private byte[] Take(int at, int count)
            {
                if (at < 0) { at = Position; Position += count; }
                var bytes = new byte[count];
                Array.Copy(_blob, at, bytes, 0, count);
                if (_littleEndian != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);
                return bytes;
            }
        }
    }
}
