// Stand-in for SharpMap.Data.Providers.SpatiaLite (not served): reads the geometry column of a SpatiaLite
// table with Mono.Data.Sqlite and decodes SpatiaLite's geometry blobs (uncompressed XY, XYZ, XYM, XYZM
// classes) through WKB into NetTopologySuite geometries. See ../../Map.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace SharpMap.Data.Providers
{
    public class SpatiaLite : IProvider
    {
        private readonly string _connectionString;
        private List<Geometry> _geometries;

        public SpatiaLite(string connectionString, string table, string geometryColumn, string oidColumn)
        {
            _connectionString = connectionString;
            Table = table;
            GeometryColumn = geometryColumn;
            ObjectIdColumn = oidColumn;
        }

        public string Table { get; private set; }
        public string GeometryColumn { get; private set; }
        public string ObjectIdColumn { get; private set; }
        public int SRID { get; set; }

        /// <summary>The tables listed in geometry_columns.</summary>
        public static List<SpatiaLite> GetSpatialTables(string connectionString)
        {
            var list = new List<SpatiaLite>();
            using (var cn = new SqliteConnection(connectionString))
            {
                cn.Open();
                using (var cmd = new SqliteCommand("SELECT f_table_name, f_geometry_column, srid FROM geometry_columns", cn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new SpatiaLite(connectionString, reader.GetString(0), reader.GetString(1), "ROWID") { SRID = Convert.ToInt32(reader.GetValue(2)) });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Reads the whole table once and keeps the geometries in memory; every later
        /// GetGeometriesInView or GetExtents call filters this cached list, unlike SharpMap's
        /// provider, which queries the database on each request.
        /// </summary>
        private List<Geometry> Load()
        {
            if (_geometries != null) return _geometries;
            var list = new List<Geometry>();
            var wkb = new WKBReader();
            using (var cn = new SqliteConnection(_connectionString))
            {
                cn.Open();
                using (var cmd = new SqliteCommand("SELECT \"" + GeometryColumn.Replace("\"", "\"\"") + "\" FROM \"" + Table.Replace("\"", "\"\"") + "\"", cn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader.IsDBNull(0)) continue;
                        var blob = new byte[reader.GetBytes(0, 0, null, 0, 0)];
                        reader.GetBytes(0, 0, blob, 0, blob.Length);
                        var g = wkb.Read(ToWkb(blob));
                        g.SRID = SRID;
                        list.Add(g);
                    }
                }
            }
            return _geometries = list;
        }

        public IEnumerable<Geometry> GetGeometriesInView(Envelope box)
        {
            return Load().Where(g => box == null || box.Intersects(g.EnvelopeInternal)).ToList();
        }

        public Envelope GetExtents()
        {
            var env = new Envelope();
            foreach (var g in Load()) env.ExpandToInclude(g.EnvelopeInternal);
            return env;
        }

        public void Dispose()
        {
            // Dispose only drops the cache here, so a later call reads the table again.
            _geometries = null;
        }

        /// <summary>SpatiaLite blob: 0x00, endian, srid, mbr (4 doubles), 0x7C, class, body, 0xFE.</summary>
        internal static byte[] ToWkb(byte[] blob)
        {
            if (blob.Length < 44 || blob[0] != 0x00 || blob[38] != 0x7C || blob[blob.Length - 1] != 0xFE)
                throw new InvalidDataException("Not a SpatiaLite geometry blob.");
            bool little = blob[1] == 0x01;
            var input = new BinaryReader(new MemoryStream(blob, 39, blob.Length - 40));
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            CopyGeometry(input, writer, little, ReadInt(input, little));
            return output.ToArray();
        }

        private static void CopyGeometry(BinaryReader input, BinaryWriter output, bool little, int type)
        {
            if (type > 1000000) throw new NotSupportedException("Compressed SpatiaLite geometries are not read.");
            output.Write(little ? (byte)1 : (byte)0);
            WriteInt(output, little, type);
            int baseType = type % 1000;
            int dims = type >= 3000 ? 4 : type >= 1000 ? 3 : 2;
            switch (baseType)
            {
                case 1:
                    output.Write(input.ReadBytes(8 * dims));
                    break;
                case 2:
                    CopyPoints(input, output, little, dims);
                    break;
                case 3:
                    int rings = ReadInt(input, little);
                    WriteInt(output, little, rings);
                    for (int i = 0; i < rings; i++) CopyPoints(input, output, little, dims);
                    break;
                case 4:
                case 5:
                case 6:
                case 7:
                    int count = ReadInt(input, little);
                    WriteInt(output, little, count);
                    for (int i = 0; i < count; i++)
                    {
                        if (input.ReadByte() != 0x69) throw new InvalidDataException("Bad SpatiaLite collection entity.");
                        CopyGeometry(input, output, little, ReadInt(input, little));
                    }
                    break;
                default:
                    throw new NotSupportedException("SpatiaLite geometry class " + type);
            }
        }

        private static void CopyPoints(BinaryReader input, BinaryWriter output, bool little, int dims)
        {
            int n = ReadInt(input, little);
            WriteInt(output, little, n);
            output.Write(input.ReadBytes(8 * dims * n));
        }

        private static int ReadInt(BinaryReader r, bool little)
        {
            var b = r.ReadBytes(4);
            if (little != BitConverter.IsLittleEndian) Array.Reverse(b);
            return BitConverter.ToInt32(b, 0);
        }

        private static void WriteInt(BinaryWriter w, bool little, int v)
        {
            var b = BitConverter.GetBytes(v);
            if (little != BitConverter.IsLittleEndian) Array.Reverse(b);
            w.Write(b);
        }
    }
}
