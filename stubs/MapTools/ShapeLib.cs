// Stand-in for MapTools.ShapeLib (a P/Invoke wrapper of the native shapelib library), with the
// members that the project calls. It really reads and writes ESRI shapefiles: the .shp/.shx
// geometry records are read and written here, the .dbf attribute table is handed on to
// NetTopologySuite.IO.Esri.Shapefile. Handles are IntPtr values as with the native library;
// an SHPObject lives in unmanaged memory, so callers copy it out with Marshal.PtrToStructure and
// free it with SHPDestroyObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;

namespace MapTools
{
    public static class ShapeLib
    {
        /// <summary>Shape types with the codes of the shapefile format.</summary>
        public enum ShapeType
        {
            Null = 0,
            Point = 1,
            Arc = 3,
            Polygon = 5,
            MultiPoint = 8,
            PointZ = 11,
            ArcZ = 13,
            PolygonZ = 15,
            NPoint = 18,
            PointM = 21,
            ArcM = 23,
            PolygonM = 25,
            NPointM = 28,
            NMultiPatch = 31,
            /// <summary>Not a shapefile code; never read from a file.</summary>
            MiscPoint = -1
        }

        public enum DBFFieldType
        {
            String = 0,
            Integer = 1,
            Double = 2,
            Logical = 3,
            Invalid = 4,
            Date = 5,
            FTString = String,
            FTInteger = Integer,
            FTDouble = Double,
            FTLogical = Logical,
            FTInvalid = Invalid,
            FTDate = Date
        }

        [StructLayout(LayoutKind.Sequential)]
        public class SHPObject
        {
            public ShapeType nSHPType;
            public int nShapeId;
            public int nParts;
            public IntPtr paPartStart;
            public IntPtr paPartType;
            public int nVertices;
            public IntPtr padfX;
            public IntPtr padfY;
            public IntPtr padfZ;
            public IntPtr padfM;
            public double dfXMin;
            public double dfYMin;
            public double dfZMin;
            public double dfMMin;
            public double dfXMax;
            public double dfYMax;
            public double dfZMax;
            public double dfMMax;
        }

        #region Handles

        private class Shape
        {
            public ShapeType Type;
            public int[] Parts = new int[0];
            public int[] PartTypes = new int[0];
            public double[] X = new double[0], Y = new double[0], Z = new double[0], M = new double[0];
        }

        private class ShpFile
        {
            public string BasePath;
            public bool Writable;
            public ShapeType Type;
            public List<Shape> Shapes = new List<Shape>();
        }

        private class DbfFile
        {
            public string Path;
            public bool Writable;
            public List<Tuple<string, char, int, int>> Fields = new List<Tuple<string, char, int, int>>();
            public List<object[]> Records = new List<object[]>();
        }

        private static IntPtr Alloc(object o) { return GCHandle.ToIntPtr(GCHandle.Alloc(o)); }

        private static T Get<T>(IntPtr h) where T : class { return h == IntPtr.Zero ? null : GCHandle.FromIntPtr(h).Target as T; }

        private static void Free(IntPtr h) { if (h != IntPtr.Zero) GCHandle.FromIntPtr(h).Free(); }

        private static string Local(string path)
        {
            return System.IO.Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        private static string WithExtension(string path, string ext)
        {
            path = Local(path);
            string e = System.IO.Path.GetExtension(path).ToLowerInvariant();
            if (e == ".shp" || e == ".shx" || e == ".dbf")
                path = path.Substring(0, path.Length - 4);
            string lower = path + ext, upper = path + ext.ToUpperInvariant();
            return !File.Exists(lower) && File.Exists(upper) ? upper : lower;
        }

        private static bool HasZ(ShapeType t) { return t == ShapeType.PointZ || t == ShapeType.ArcZ || t == ShapeType.PolygonZ || t == ShapeType.NPoint || t == ShapeType.NMultiPatch; }

        private static bool HasM(ShapeType t) { return HasZ(t) || t == ShapeType.PointM || t == ShapeType.ArcM || t == ShapeType.PolygonM || t == ShapeType.NPointM; }

        private static bool IsPoint(ShapeType t) { return t == ShapeType.Point || t == ShapeType.PointZ || t == ShapeType.PointM; }

        private static bool IsMultiPoint(ShapeType t) { return t == ShapeType.MultiPoint || t == ShapeType.NPoint || t == ShapeType.NPointM; }

        #endregion
        #region SHP

        public static IntPtr SHPOpen(string szShapeFile, string szAccess)
        {
            string shp = WithExtension(szShapeFile, ".shp"), shx = WithExtension(szShapeFile, ".shx");
            if (!File.Exists(shp) || !File.Exists(shx))
                return IntPtr.Zero;
            try
            {
                var file = new ShpFile { BasePath = shp.Substring(0, shp.Length - 4), Writable = szAccess.Contains("+") };
                byte[] data = File.ReadAllBytes(shp);
                byte[] index = File.ReadAllBytes(shx);
                file.Type = (ShapeType)BitConverter.ToInt32(data, 32);
                for (int pos = 100; pos + 8 <= index.Length; pos += 8)
                {
                    int offset = BigEndian(index, pos) * 2;
                    file.Shapes.Add(ReadShape(data, offset + 8));
                }
                return Alloc(file);
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        public static IntPtr SHPCreate(string szShapeFile, ShapeType shpType)
        {
            string shp = WithExtension(szShapeFile, ".shp");
            var file = new ShpFile { BasePath = shp.Substring(0, shp.Length - 4), Writable = true, Type = shpType };
            try
            {
                WriteShp(file);
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
            return Alloc(file);
        }

        public static void SHPGetInfo(IntPtr hSHP, ref int pnEntities, ref ShapeType pshpType, double[] adfMinBound, double[] adfMaxBound)
        {
            var file = Get<ShpFile>(hSHP);
            if (file == null)
                return;
            pnEntities = file.Shapes.Count;
            pshpType = file.Type;
            double[] min, max;
            Bounds(file.Shapes, out min, out max);
            if (adfMinBound != null) Array.Copy(min, adfMinBound, Math.Min(4, adfMinBound.Length));
            if (adfMaxBound != null) Array.Copy(max, adfMaxBound, Math.Min(4, adfMaxBound.Length));
        }

        public static IntPtr SHPReadObject(IntPtr hSHP, int iShape)
        {
            var file = Get<ShpFile>(hSHP);
            if (file == null || iShape < 0 || iShape >= file.Shapes.Count)
                return IntPtr.Zero;
            return ToNative(file.Shapes[iShape], iShape);
        }

        public static IntPtr SHPCreateSimpleObject(ShapeType shpType, int nVertices, double[] adfX, double[] adfY, double[] adfZ)
        {
            var s = new Shape
            {
                Type = shpType,
                X = adfX.Take(nVertices).ToArray(),
                Y = adfY.Take(nVertices).ToArray(),
                Z = adfZ != null ? adfZ.Take(nVertices).ToArray() : new double[nVertices],
                M = new double[nVertices]
            };
            if (!IsPoint(shpType) && !IsMultiPoint(shpType) && shpType != ShapeType.Null)
            {
                s.Parts = new[] { 0 };
                s.PartTypes = new[] { 5 };
            }
            return ToNative(s, -1);
        }

        public static int SHPWriteObject(IntPtr hSHP, int iShape, IntPtr psObject)
        {
            var file = Get<ShpFile>(hSHP);
            if (file == null || !file.Writable || psObject == IntPtr.Zero)
                return -1;
            Shape s = FromNative(psObject);
            if (iShape < 0 || iShape >= file.Shapes.Count)
            {
                // Any index outside 0..count-1 appends here, and an object of any shape type is
                // accepted. Native shapelib asserts two things: that the object's type matches the
                // file's type or is Null, and that the index is -1 for an append or names an
                // existing record.
                file.Shapes.Add(s);
                return file.Shapes.Count - 1;
            }
            file.Shapes[iShape] = s;
            return iShape;
        }

        public static void SHPDestroyObject(IntPtr psObject)
        {
            if (psObject == IntPtr.Zero)
                return;
            var o = new SHPObject();
            Marshal.PtrToStructure(psObject, o);
            foreach (IntPtr p in new[] { o.paPartStart, o.paPartType, o.padfX, o.padfY, o.padfZ, o.padfM })
                if (p != IntPtr.Zero)
                    Marshal.FreeHGlobal(p);
            Marshal.FreeHGlobal(psObject);
        }

        public static void SHPClose(IntPtr hSHP)
        {
            var file = Get<ShpFile>(hSHP);
            if (file == null)
                return;
            // The .shp and .shx are rebuilt from the in-memory list only here, so nothing passed
            // to SHPWriteObject reaches disk before SHPClose. Native shapelib writes each record
            // to the files as SHPWriteObject is called.
            if (file.Writable)
                WriteShp(file);
            Free(hSHP);
        }

        private static int BigEndian(byte[] b, int pos) { return (b[pos] << 24) | (b[pos + 1] << 16) | (b[pos + 2] << 8) | b[pos + 3]; }

        private static double[] Doubles(byte[] b, ref int pos, int n)
        {
            var a = new double[n];
            for (int i = 0; i < n; i++, pos += 8)
                a[i] = BitConverter.ToDouble(b, pos);
            return a;
        }

        private static Shape ReadShape(byte[] b, int pos)
        {
            var s = new Shape { Type = (ShapeType)BitConverter.ToInt32(b, pos) };
            pos += 4;
            int n;
            if (s.Type == ShapeType.Null)
                return s;
            if (IsPoint(s.Type))
            {
                n = 1;
                s.X = Doubles(b, ref pos, 1);
                s.Y = Doubles(b, ref pos, 1);
                s.Z = s.Type == ShapeType.PointZ ? Doubles(b, ref pos, 1) : new double[1];
                s.M = HasM(s.Type) && pos + 8 <= b.Length ? Doubles(b, ref pos, 1) : new double[1];
                return s;
            }
            pos += 32; // bounding box
            int nParts = 0;
            if (!IsMultiPoint(s.Type))
            {
                nParts = BitConverter.ToInt32(b, pos);
                pos += 4;
            }
            n = BitConverter.ToInt32(b, pos);
            pos += 4;
            s.Parts = new int[nParts];
            for (int i = 0; i < nParts; i++, pos += 4)
                s.Parts[i] = BitConverter.ToInt32(b, pos);
            s.PartTypes = new int[nParts];
            for (int i = 0; i < nParts; i++)
            {
                if (s.Type == ShapeType.NMultiPatch)
                {
                    s.PartTypes[i] = BitConverter.ToInt32(b, pos);
                    pos += 4;
                }
                else
                    s.PartTypes[i] = 5;
            }
            s.X = new double[n];
            s.Y = new double[n];
            for (int i = 0; i < n; i++)
            {
                s.X[i] = BitConverter.ToDouble(b, pos);
                s.Y[i] = BitConverter.ToDouble(b, pos + 8);
                pos += 16;
            }
            s.Z = new double[n];
            s.M = new double[n];
            if (HasZ(s.Type))
            {
                pos += 16;
                s.Z = Doubles(b, ref pos, n);
            }
            if (HasM(s.Type) && pos + 16 + 8 * n <= b.Length)
            {
                pos += 16;
                s.M = Doubles(b, ref pos, n);
            }
            return s;
        }

        private static byte[] ShapeBytes(Shape s)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write((int)s.Type);
                int n = s.X.Length;
                if (s.Type == ShapeType.Null)
                    return ms.ToArray();
                if (IsPoint(s.Type))
                {
                    w.Write(n > 0 ? s.X[0] : 0);
                    w.Write(n > 0 ? s.Y[0] : 0);
                    if (s.Type == ShapeType.PointZ) w.Write(n > 0 ? s.Z[0] : 0);
                    if (HasM(s.Type)) w.Write(n > 0 ? s.M[0] : 0);
                    return ms.ToArray();
                }
                double[] min, max;
                Bounds(new[] { s }, out min, out max);
                w.Write(min[0]); w.Write(min[1]); w.Write(max[0]); w.Write(max[1]);
                if (!IsMultiPoint(s.Type))
                    w.Write(s.Parts.Length);
                w.Write(n);
                if (!IsMultiPoint(s.Type))
                {
                    foreach (int p in s.Parts) w.Write(p);
                    if (s.Type == ShapeType.NMultiPatch)
                        foreach (int p in s.PartTypes) w.Write(p);
                }
                for (int i = 0; i < n; i++) { w.Write(s.X[i]); w.Write(s.Y[i]); }
                if (HasZ(s.Type))
                {
                    w.Write(min[2]); w.Write(max[2]);
                    foreach (double z in s.Z) w.Write(z);
                }
                if (HasM(s.Type))
                {
                    w.Write(min[3]); w.Write(max[3]);
                    foreach (double m in s.M) w.Write(m);
                }
                return ms.ToArray();
            }
        }

        private static void Bounds(IEnumerable<Shape> shapes, out double[] min, out double[] max)
        {
            min = new double[4];
            max = new double[4];
            bool first = true;
            foreach (Shape s in shapes)
                for (int i = 0; i < s.X.Length; i++)
                {
                    double[] v = { s.X[i], s.Y[i], s.Z.Length > i ? s.Z[i] : 0, s.M.Length > i ? s.M[i] : 0 };
                    for (int k = 0; k < 4; k++)
                    {
                        if (first || v[k] < min[k]) min[k] = v[k];
                        if (first || v[k] > max[k]) max[k] = v[k];
                    }
                    first = false;
                }
        }

        private static void WriteHeader(BinaryWriter w, ShpFile file, int lengthBytes)
        {
            w.Write(BE(9994));
            for (int i = 0; i < 5; i++) w.Write(0);
            w.Write(BE(lengthBytes / 2));
            w.Write(1000);
            w.Write((int)file.Type);
            double[] min, max;
            Bounds(file.Shapes, out min, out max);
            w.Write(min[0]); w.Write(min[1]); w.Write(max[0]); w.Write(max[1]);
            w.Write(min[2]); w.Write(max[2]); w.Write(min[3]); w.Write(max[3]);
        }

        private static int BE(int v) { return (int)(((uint)v >> 24) | (((uint)v >> 8) & 0xFF00) | (((uint)v << 8) & 0xFF0000) | ((uint)v << 24)); }

        private static void WriteShp(ShpFile file)
        {
            List<byte[]> records = file.Shapes.Select(ShapeBytes).ToList();
            int shpLength = 100 + records.Sum(r => r.Length + 8);
            using (var shp = new BinaryWriter(File.Create(file.BasePath + ".shp")))
            using (var shx = new BinaryWriter(File.Create(file.BasePath + ".shx")))
            {
                WriteHeader(shp, file, shpLength);
                WriteHeader(shx, file, 100 + 8 * records.Count);
                int offset = 100;
                for (int i = 0; i < records.Count; i++)
                {
                    shp.Write(BE(i + 1));
                    shp.Write(BE(records[i].Length / 2));
                    shp.Write(records[i]);
                    shx.Write(BE(offset / 2));
                    shx.Write(BE(records[i].Length / 2));
                    offset += records[i].Length + 8;
                }
            }
        }

        private static IntPtr Copy(double[] a)
        {
            IntPtr p = Marshal.AllocHGlobal(Math.Max(1, a.Length) * 8);
            Marshal.Copy(a, 0, p, a.Length);
            return p;
        }

        private static IntPtr Copy(int[] a)
        {
            IntPtr p = Marshal.AllocHGlobal(Math.Max(1, a.Length) * 4);
            Marshal.Copy(a, 0, p, a.Length);
            return p;
        }

        private static IntPtr ToNative(Shape s, int id)
        {
            double[] min, max;
            Bounds(new[] { s }, out min, out max);
            var o = new SHPObject
            {
                nSHPType = s.Type, nShapeId = id, nParts = s.Parts.Length, nVertices = s.X.Length,
                paPartStart = Copy(s.Parts), paPartType = Copy(s.PartTypes),
                padfX = Copy(s.X), padfY = Copy(s.Y), padfZ = Copy(s.Z), padfM = Copy(s.M),
                dfXMin = min[0], dfYMin = min[1], dfZMin = min[2], dfMMin = min[3],
                dfXMax = max[0], dfYMax = max[1], dfZMax = max[2], dfMMax = max[3]
            };
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SHPObject)));
            Marshal.StructureToPtr(o, p, false);
            return p;
        }

        private static Shape FromNative(IntPtr p)
        {
            var o = new SHPObject();
            Marshal.PtrToStructure(p, o);
            var s = new Shape
            {
                Type = o.nSHPType, Parts = new int[o.nParts], PartTypes = new int[o.nParts],
                X = new double[o.nVertices], Y = new double[o.nVertices], Z = new double[o.nVertices], M = new double[o.nVertices]
            };
            Marshal.Copy(o.paPartStart, s.Parts, 0, o.nParts);
            Marshal.Copy(o.paPartType, s.PartTypes, 0, o.nParts);
            Marshal.Copy(o.padfX, s.X, 0, o.nVertices);
            Marshal.Copy(o.padfY, s.Y, 0, o.nVertices);
            Marshal.Copy(o.padfZ, s.Z, 0, o.nVertices);
            Marshal.Copy(o.padfM, s.M, 0, o.nVertices);
            return s;
        }

        #endregion
        #region DBF

        private static readonly Encoding DbfEncoding = Encoding.GetEncoding(28591);

        public static IntPtr DBFOpen(string szDBFFile, string szAccess)
        {
            string path = WithExtension(szDBFFile, ".dbf");
            if (!File.Exists(path))
                return IntPtr.Zero;
            try
            {
                var file = new DbfFile { Path = path, Writable = szAccess.Contains("+") };
                using (var reader = new DbfReader(path, DbfEncoding))
                {
                    foreach (DbfField f in reader.Fields)
                        file.Fields.Add(Tuple.Create(f.Name, (char)f.FieldType, f.Length, f.NumericScale));
                    while (reader.Read())
                        file.Records.Add(reader.Fields.Select(f => f.IsNull ? null : f.Value).ToArray());
                }
                return Alloc(file);
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        public static IntPtr DBFCreate(string szDBFFile)
        {
            // No file is created here, and the .dbf is written only by DBFClose. Shapelib's
            // DBFCreate, by contrast, creates the file on disk at once.
            return Alloc(new DbfFile { Path = WithExtension(szDBFFile, ".dbf"), Writable = true });
        }

        public static int DBFGetRecordCount(IntPtr hDBF) { return Get<DbfFile>(hDBF)?.Records.Count ?? 0; }

        public static int DBFGetFieldCount(IntPtr hDBF) { return Get<DbfFile>(hDBF)?.Fields.Count ?? 0; }

        public static DBFFieldType DBFGetFieldInfo(IntPtr hDBF, int iField, StringBuilder szFieldName, ref int pnWidth, ref int pnDecimals)
        {
            var file = Get<DbfFile>(hDBF);
            if (file == null || iField < 0 || iField >= file.Fields.Count)
                return DBFFieldType.Invalid;
            var f = file.Fields[iField];
            if (szFieldName != null)
            {
                szFieldName.Length = 0;
                szFieldName.Append(f.Item1);
            }
            pnWidth = f.Item3;
            pnDecimals = f.Item4;
            switch (f.Item2)
            {
                case 'C': return DBFFieldType.String;
                case 'D': return DBFFieldType.Date;
                case 'L': return DBFFieldType.Logical;
                case 'N':
                case 'F': return f.Item4 > 0 || f.Item3 >= 10 ? DBFFieldType.Double : DBFFieldType.Integer;
                default: return DBFFieldType.Invalid;
            }
        }

        public static char DBFGetNativeFieldType(IntPtr hDBF, int iField)
        {
            var file = Get<DbfFile>(hDBF);
            return file == null || iField < 0 || iField >= file.Fields.Count ? '\0' : file.Fields[iField].Item2;
        }

        /// <summary>Adds a column before any record is written; returns its index, or -1.</summary>
        public static int DBFAddField(IntPtr hDBF, string szFieldName, DBFFieldType eType, int nWidth, int nDecimals)
        {
            var file = Get<DbfFile>(hDBF);
            if (file == null || !file.Writable || file.Records.Count > 0)
                return -1;
            char c;
            switch (eType)
            {
                case DBFFieldType.String: c = 'C'; break;
                case DBFFieldType.Date: c = 'D'; nWidth = 8; nDecimals = 0; break;
                case DBFFieldType.Logical: c = 'L'; nWidth = 1; nDecimals = 0; break;
                case DBFFieldType.Integer: c = 'N'; nDecimals = 0; break;
                case DBFFieldType.Double: c = 'N'; break;
                default: return -1;
            }
            file.Fields.Add(Tuple.Create(szFieldName, c, Math.Max(1, nWidth), nDecimals));
            return file.Fields.Count - 1;
        }

        private static int Write(IntPtr hDBF, int iShape, int iField, object value)
        {
            var file = Get<DbfFile>(hDBF);
            if (file == null || !file.Writable || iShape < 0 || iField < 0 || iField >= file.Fields.Count)
                return 0;
            // A record index past the end is padded with empty records up to it. Native shapelib
            // refuses a write to any record beyond the current count; it may only append the next
            // one.
            while (file.Records.Count <= iShape)
                file.Records.Add(new object[file.Fields.Count]);
            file.Records[iShape][iField] = value;
            return 1;
        }

        public static int DBFWriteNULLAttribute(IntPtr hDBF, int iShape, int iField) { return Write(hDBF, iShape, iField, null); }
        public static int DBFWriteStringAttribute(IntPtr hDBF, int iShape, int iField, string szValue) { return Write(hDBF, iShape, iField, szValue); }
        public static int DBFWriteDoubleAttribute(IntPtr hDBF, int iShape, int iField, double dFieldValue) { return Write(hDBF, iShape, iField, dFieldValue); }
        public static int DBFWriteIntegerAttribute(IntPtr hDBF, int iShape, int iField, int iFieldValue) { return Write(hDBF, iShape, iField, iFieldValue); }
        public static int DBFWriteLogicalAttribute(IntPtr hDBF, int iShape, int iField, bool bFieldValue) { return Write(hDBF, iShape, iField, bFieldValue); }
        public static int DBFWriteDateAttribute(IntPtr hDBF, int iShape, int iField, DateTime dtFieldValue) { return Write(hDBF, iShape, iField, dtFieldValue.Date); }

        private static object Read(IntPtr hDBF, int iShape, int iField)
        {
            var file = Get<DbfFile>(hDBF);
            if (file == null || iShape < 0 || iShape >= file.Records.Count || iField < 0 || iField >= file.Fields.Count)
                return null;
            return file.Records[iShape][iField];
        }

        public static int DBFIsAttributeNULL(IntPtr hDBF, int iShape, int iField)
        {
            object v = Read(hDBF, iShape, iField);
            return v == null || (v is string && ((string)v).Trim().Length == 0) ? 1 : 0;
        }

        public static int DBFReadIntegerAttribute(IntPtr hDBF, int iShape, int iField)
        {
            object v = Read(hDBF, iShape, iField);
            return v == null ? 0 : Convert.ToInt32(v);
        }

        public static double DBFReadDoubleAttribute(IntPtr hDBF, int iShape, int iField)
        {
            object v = Read(hDBF, iShape, iField);
            return v == null ? 0 : Convert.ToDouble(v);
        }

        public static bool DBFReadLogicalAttribute(IntPtr hDBF, int iShape, int iField)
        {
            object v = Read(hDBF, iShape, iField);
            return v != null && Convert.ToBoolean(v);
        }

        public static DateTime DBFReadDateAttribute(IntPtr hDBF, int iShape, int iField)
        {
            object v = Read(hDBF, iShape, iField);
            return v == null ? DateTime.MinValue : Convert.ToDateTime(v);
        }

        /// <summary>Copies the value as a zero-terminated single-byte string into the buffer.</summary>
        public static int DBFReadStringAttribute(IntPtr hDBF, int iShape, int iField, IntPtr pszBuffer, int iBufferSize)
        {
            object v = Read(hDBF, iShape, iField);
            byte[] bytes = DbfEncoding.GetBytes(Convert.ToString(v ?? string.Empty).TrimEnd());
            int n = Math.Max(0, Math.Min(bytes.Length, iBufferSize - 1));
            Marshal.Copy(bytes, 0, pszBuffer, n);
            Marshal.WriteByte(pszBuffer, n, 0);
            return n;
        }

        public static void DBFClose(IntPtr hDBF)
        {
            var file = Get<DbfFile>(hDBF);
            if (file == null)
                return;
            try
            {
                if (file.Writable)
                    WriteDbf(file);
            }
            finally
            {
                Free(hDBF);
            }
        }

        private static void WriteDbf(DbfFile file)
        {
            var fields = file.Fields.Select(f =>
            {
                switch (f.Item2)
                {
                    case 'C': return new DbfCharacterField(f.Item1, f.Item3);
                    case 'D': return new DbfDateField(f.Item1, 8);
                    case 'L': return new DbfLogicalField(f.Item1, 1);
                    default:
                        // An integer column is written at most 11 wide, whatever width DBFAddField
                        // was given, whereas shapelib keeps the declared width.
                        return f.Item4 > 0 ? new DbfNumericDoubleField(f.Item1, f.Item3, f.Item4) : (DbfField)new DbfNumericInt32Field(f.Item1, Math.Min(f.Item3, 11));
                }
            }).ToList();
            using (Stream stream = File.Create(file.Path))
            using (var writer = new DbfWriter(stream, fields, DbfEncoding))
            {
                foreach (object[] record in file.Records)
                {
                    for (int i = 0; i < fields.Count; i++)
                    {
                        object v = i < record.Length ? record[i] : null;
                        if (v != null)
                        {
                            if (fields[i] is DbfNumericDoubleField) v = Convert.ToDouble(v);
                            else if (fields[i] is DbfNumericInt32Field) v = Convert.ToInt32(v);
                            else if (fields[i] is DbfCharacterField) v = Convert.ToString(v);
                        }
                        fields[i].Value = v;
                    }
                    writer.Write();
                }
            }
        }

        #endregion
    }
}
