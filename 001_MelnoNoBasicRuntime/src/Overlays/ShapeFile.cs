/*
 * Reads and writes shapefiles through the native ShapeLib bindings, with NetTopologySuite as the
 * geometry model on both sides. The static Write methods create a .shp file and an optional .dbf
 * attribute table. ConvertDataToDbf maps .NET-typed values to DBF field types, InitializeDbfFields
 * sizes and adds the columns by scanning every record, and WriteToDbf writes one record at a time.
 * An instance opens an existing .shp and, if present, its .dbf read-only, checks that their entity
 * counts agree and classifies the geometry kind. It then serves attribute values and per-entity
 * geometry until Dispose releases the native handles and the shared string buffer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Windows.Forms;
using NetTopologySuite.IO;

using MapTools;
using Shared.Classes;
using NetTopologySuite.Geometries;


namespace MelnoNo.BasicRuntime.Overlays
{
    /// <summary>
    /// Holds open native handles, so call Dispose when done; a failed constructor has already
    /// disposed itself before rethrowing.
    /// </summary>
    public class ShapeFile : IDisposable 
    {
        /// <summary>
        /// Simplified geometry category that the constructor and GetShapeType collapse ShapeLib's
        /// many native shape types onto; GetGeometryCollection switches on it.
        /// </summary>
        public enum ShapeType
        {
            None = 0,
            Point = 1,
            Line = 2,
            Polygon = 3,
            MultiPatch = 4,
        }

        /// <summary>
        /// Native handle from SHPOpen; the constructor throws if it cannot be obtained, so every
        /// instance method relies on it.
        /// </summary>
        protected IntPtr _shp = IntPtr.Zero;
        /// <summary>
        /// Native handle from DBFOpen; stays zero when no attribute table could be opened, which
        /// FieldCount, GetAllColumns and CheckDbf test for.
        /// </summary>
        protected IntPtr _dbf = IntPtr.Zero;
        /// <summary>
        /// 256-byte unmanaged buffer that GetValue allocates on first string read and reuses for
        /// every later one; Dispose frees it.
        /// </summary>
        protected IntPtr _ptrStringBuf = IntPtr.Zero;

        public ShapeType Type { get; protected set; }
        public string Filename { get; protected set; }

        /// <summary>
        /// Equals the DBF record count when a table is open; the constructor has already made sure
        /// that matches the shape entity count, so both sources agree.
        /// </summary>
        public int RecordCount 
        { 
            get 
            {
                if (_dbf == IntPtr.Zero)
                {
                    // Without a .dbf, the entity count comes from the shape header instead; only
                    // iEntities is used and the bounds arrays stay null.
                    int iEntities = 0;
                    ShapeLib.ShapeType eShapeType = ShapeLib.ShapeType.PointM;
                    double[] adMin = null;
                    double[] adMax = null;
                    ShapeLib.SHPGetInfo(_shp, ref iEntities, ref eShapeType, adMin, adMax);
                    return iEntities;
                }
                return ShapeLib.DBFGetRecordCount(_dbf);
            }
        }

        /// <summary>
        /// Zero rather than an exception when no .dbf is open.
        /// </summary>
        public int FieldCount { get { if (_dbf == IntPtr.Zero) return 0; else return ShapeLib.DBFGetFieldCount(_dbf); } }

		/// <summary>
		/// Guard for the attribute readers, which cannot work without an open table.
		/// </summary>
		protected void CheckDbf()
		{
			if (_dbf == IntPtr.Zero)
				throw new Exception("No .dbf file");
		}

        /// <summary>
        /// Per-column field types, filled lazily by FillTypes on the first GetValue or
        /// GetColumnDataType(int) call and indexed by column number.
        /// </summary>
        protected ShapeLib.DBFFieldType[] _arrTypes = null;

        /// <summary>
        /// Writes one record's values into row iShape. The field index is the value's position in
        /// listData, so each list must keep the column order that InitializeDbfFields created from
        /// the first record.
        /// </summary>
        protected static void WriteToDbf(IntPtr dbf, int iShape, IList<Triple<ShapeLib.DBFFieldType, string, object>> listData)
        {
            int iField = 0;
            int ret = 0;
            foreach (Triple<ShapeLib.DBFFieldType, string, object> data in listData)
            {
                string datatype = null;
                // Any null value becomes a DBF NULL whatever its declared type, so the casts below
                // never see null.
                if (data.value3 == null)
                {
                    datatype = "DBFWriteNULLAttribute";
                    ret = ShapeLib.DBFWriteNULLAttribute(dbf, iShape, iField++);
                }
                else
                    switch (data.value1)
                    {
                        case ShapeLib.DBFFieldType.String: 
                            datatype = data.value1.ToString();
                            ret = ShapeLib.DBFWriteStringAttribute(dbf, iShape, iField++, (string)data.value3);
                            break;
                        case ShapeLib.DBFFieldType.Double: 
                            datatype = data.value1.ToString();
                            ret = ShapeLib.DBFWriteDoubleAttribute(dbf, iShape, iField++, Convert.ToDouble(data.value3));
                            break;
                        case ShapeLib.DBFFieldType.Integer: 
                            datatype = data.value1.ToString();
                            // A direct unbox: the value must be a boxed int, which is why
                            // ConvertDataToDbf widens short and ushort to Int32 beforehand.
                            ret = ShapeLib.DBFWriteIntegerAttribute(dbf, iShape, iField++, (int)data.value3);
                            break;
                        case ShapeLib.DBFFieldType.Logical: 
                            datatype = data.value1.ToString();
                            ret = ShapeLib.DBFWriteLogicalAttribute(dbf, iShape, iField++, (bool)data.value3);
                            break;
                        case ShapeLib.DBFFieldType.Date:
                            datatype = data.value1.ToString();
                            ret = ShapeLib.DBFWriteDateAttribute(dbf, iShape, iField++, (DateTime)data.value3);
                            break;
                        default:
                            datatype = data.value1.ToString();
                            break;
                    }
                // ShapeLib reports a failed write as 0; this covers NULL writes too and aborts the
                // whole export on the first failure.
                if (ret == 0)
                {
                    throw new Exception("Failed to write " + datatype + " value: " + (data.value3 != null ? data.value3.ToString() : "null"));
                }
            }
        }

        /// <summary>
        /// Adds one column per entry of the first record, named and typed from it, with widths
        /// chosen after scanning every record. An empty list adds no columns. Every record is
        /// assumed to share the first record's field count and order; a record with more fields
        /// than the first would index past the per-column arrays.
        /// </summary>
        protected static void InitializeDbfFields(IntPtr dbf, IList<IList<Triple<ShapeLib.DBFFieldType, string, object>>> listData)
        {
            if (listData.Count == 0)
                return;

            IList<Triple<ShapeLib.DBFFieldType, string, object>> record1 = listData[0];

            // Per-column accumulators. The numeric min and max start at zero, so the measured
            // range always includes 0.
            int[] arrMaxStrLen = new int[record1.Count];
            double[] arrMaxDouble = new double[record1.Count];
            double[] arrMinDouble = new double[record1.Count];
            int[] arrMaxInt = new int[record1.Count];
            int[] arrMinInt = new int[record1.Count];
            foreach (IList<Triple<ShapeLib.DBFFieldType, string, object>> list in listData)
            {
                int i = 0;

                foreach (Triple<ShapeLib.DBFFieldType, string, object> triple in list)
                {
                    // Null values are skipped, so they never widen a column.
                    if (triple.value3 != null)
                        switch (triple.value1)
                        {
                            case ShapeLib.DBFFieldType.String:
                                int n = ((string)triple.value3).Length;
                                if (arrMaxStrLen[i] < n) arrMaxStrLen[i] = n;
                                break;
                            case ShapeLib.DBFFieldType.Integer:
                                arrMaxInt[i] = Math.Max(arrMaxInt[i], Convert.ToInt32(triple.value3));
                                arrMinInt[i] = Math.Min(arrMinInt[i], Convert.ToInt32(triple.value3));
                                break;
                            case ShapeLib.DBFFieldType.Double:
                                arrMaxDouble[i] = Math.Max(arrMaxDouble[i], Convert.ToDouble(triple.value3));
                                arrMinDouble[i] = Math.Min(arrMinDouble[i], Convert.ToDouble(triple.value3));
                                break;
                            case ShapeLib.DBFFieldType.Logical:
                                break;
                            case ShapeLib.DBFFieldType.Date:
                                break;
                            default:
                                // An unsupported type aborts here, before any column has been
                                // added to the table.
                                throw new Exception("Unknown DBFFieldType: " + triple.value1.ToString());
                        }
                    i++;
                }
            }

            int iShape = 0;
            int[] widths = new int[record1.Count];
            int[] decimals = new int[record1.Count];
            foreach (Triple<ShapeLib.DBFFieldType, string, object> def in record1)
            {
                switch (def.value1)
                {
                    case ShapeLib.DBFFieldType.Date:
                        widths[iShape] = 8;
                        decimals[iShape] = 0;
                        break;

                    case ShapeLib.DBFFieldType.Double:
                        // Width is fixed at 15 and the digits left after the integer part go to
                        // decimals. Example: values 1234.5 and 3 give a max of 1234.5, ceiling
                        // 1235 of length 4; the min stays 0, of length 1; so decimals = 15 - 4 - 1
                        // = 10.
                        int l1 = ((int)Math.Ceiling(arrMaxDouble[iShape])).ToString().Length;
                        int l2 = ((int)Math.Floor(arrMinDouble[iShape])).ToString().Length;
                        widths[iShape] = 15;
                        decimals[iShape] = 15 - Math.Max(l1, l2) - 1;
                        break;

                    case ShapeLib.DBFFieldType.Integer:
                        // The minus sign counts in ToString's length. Example: values 5 and -120
                        // give lengths 1 and 4, so the width is 4.
                        int l3 = arrMaxInt[iShape].ToString().Length;
                        int l4 = arrMinInt[iShape].ToString().Length;
                        widths[iShape] = Math.Max(l3, l4);
                        decimals[iShape] = 0;
                        break;

                    case ShapeLib.DBFFieldType.Logical:
                        widths[iShape] = 1;
                        decimals[iShape] = 0;
                        break;

                    case ShapeLib.DBFFieldType.String:
                        // At least 1 so that a column whose values are all null or empty still
                        // gets a valid width; the 255 cap is applied when the field is added
                        // below.
                        widths[iShape] = Math.Max(1, arrMaxStrLen[iShape]);
                        decimals[iShape] = 0;
                        break;

                    default:
                        break;
                }
                iShape++;
            }

            iShape = 0;
            int ret = 0;
            foreach (Triple<ShapeLib.DBFFieldType, string, object> def in record1)
            {
                string strColumn = def.value2;
                // DBF headers store at most 10 characters per field name, so longer names are cut
                // here as well as in ConvertDataToDbf.
                if (strColumn.Length > 10) strColumn = strColumn.Substring(0, 10);
                switch (def.value1)
                {
                    case ShapeLib.DBFFieldType.Date:
                        ret = ShapeLib.DBFAddField(dbf, strColumn, def.value1, widths[iShape], decimals[iShape]);
                        break;

                    case ShapeLib.DBFFieldType.Double:
                        ret = ShapeLib.DBFAddField(dbf, strColumn, def.value1, widths[iShape], decimals[iShape]);
                        break;

                    case ShapeLib.DBFFieldType.Integer:
                        ret = ShapeLib.DBFAddField(dbf, strColumn, def.value1, widths[iShape], decimals[iShape]);
                        break;

                    case ShapeLib.DBFFieldType.Logical:
                        ret = ShapeLib.DBFAddField(dbf, strColumn, def.value1, widths[iShape], decimals[iShape]);
                        break;

                    case ShapeLib.DBFFieldType.String:
                        ret = ShapeLib.DBFAddField(dbf, strColumn, def.value1, Math.Min(255, widths[iShape]), decimals[iShape]);
                        break;
                }
                // DBFAddField returns a negative value on failure; the column number in the
                // message is zero-based.
                if (ret < 0)
                {
                    throw new Exception("Error writing Shape. Could not initialize DBF field column #" + iShape + " (" + def.value2 + ")");
                }
                iShape++;
            }

        }

        /// <summary>
        /// Turns (CLR type, name, value) triples into (DBF type, name, value) triples. Returns null
        /// for null or empty input. Names longer than 10 characters are truncated on the caller's
        /// own triple, since the assignment writes into the input object. A field of an unsupported
        /// type is dropped, and a record left with no fields is dropped entirely. Such drops shift
        /// later record indices relative to the geometries they are written beside.
        /// </summary>
        protected static IList<IList<Triple<ShapeLib.DBFFieldType, string, object>>> ConvertDataToDbf(IList<IList<Triple<Type, string, object>>> listData)
        {
            IList<IList<Triple<ShapeLib.DBFFieldType,string,object>>> listConverted = new List<IList<Triple<ShapeLib.DBFFieldType,string,object>>>();

            if (listData != null && listData.Count > 0)
            {
                foreach (IList<Triple<Type,string,object>> listRecord in listData)
                {
                    IList<Triple<ShapeLib.DBFFieldType,string,object>> listNew = new List<Triple<ShapeLib.DBFFieldType,string,object>>();
                    foreach (Triple<Type,string,object> data in listRecord)
                    {
                        Triple<ShapeLib.DBFFieldType, string, object> convert = new Triple<ShapeLib.DBFFieldType, string, object>();
                        if (data.value2 != null && data.value2.Length > 10)
                            data.value2 = data.value2.Substring(0, 10);
                        convert.value2 = data.value2;
                        if (data.value1 == typeof(int))
                        {
                            convert.value1 = ShapeLib.DBFFieldType.Integer;
                            if (data.value3 != null)
                                convert.value3 = data.value3;
                        }
                        else if (data.value1 == typeof(short) || data.value1 == typeof(ushort))
                        {
                            convert.value1 = ShapeLib.DBFFieldType.Integer;
                            if (data.value3 != null)
                                convert.value3 = Convert.ToInt32(data.value3);
                        }
                        else if (data.value1 == typeof(double))
                        {
                            convert.value1 = ShapeLib.DBFFieldType.Double;
                            convert.value3 = data.value3;
                        }
                        else if (data.value1 == typeof(float))
                        {

                            convert.value1 = ShapeLib.DBFFieldType.Double;
                            convert.value3 = data.value3;
                        }
                        else if (data.value1 == typeof(decimal))
                        {
                            convert.value1 = ShapeLib.DBFFieldType.Double;
                            if (data.value3 != null)
                                convert.value3 = data.value3;
                        }
                        else if (data.value1 == typeof(string))
                        {
                            convert.value1 = ShapeLib.DBFFieldType.String;
                            convert.value3 = data.value3;
                            if (convert.value3 != null)
                            {
                                string strData = convert.value3.ToString();
                                // Kept to 254 characters, under the 255 width cap
                                // InitializeDbfFields places on string columns.
                                if (strData.Length > 254)
                                    convert.value3 = strData.Substring(0, 254);
                            }
                        }
                        else if (data.value1 == typeof(DateTime))
                        {
                            convert.value1 = ShapeLib.DBFFieldType.Date;
                            convert.value3 = data.value3;
                        }
                        else if (data.value1 == typeof(bool))
                        {
                            convert.value1 = ShapeLib.DBFFieldType.Logical;
                            convert.value3 = data.value3;
                        }
                        else
                        {
                            // Unsupported CLR types are skipped rather than rejected, so that
                            // column is missing from this record.
                            continue;
                        }
                        listNew.Add(convert);
                    }
                    if (listNew.Count > 0)
                    {
                        listConverted.Add(listNew);
                    }
                }
                return listConverted;
            }
            return null;
        }
        
        /// <summary>
        /// Writes the geometry with NetTopologySuite's ShapefileWriter, then deletes the .dbf it
        /// produced. It then calls WritePolygonShape with a null geometry list, which creates only
        /// the attribute table from listData via ShapeLib.
        /// </summary>
        public static void WriteShape(string strFilename, IList<IGeometry> listPolygons, IList<IList<Triple<Type, string, object>>> listData)
        {

			// Reuses the list when it is already an array and copies it otherwise, because
			// GeometryCollection takes an array.
			IGeometry[] arrGeom = listPolygons as IGeometry[];
			if (arrGeom == null)
				arrGeom = new List<IGeometry>(listPolygons).ToArray();
			NetTopologySuite.Geometries.GeometryCollection gcolKml = new NetTopologySuite.Geometries.GeometryCollection(arrGeom);
			ShapefileWriter.WriteGeometryCollection(strFilename, gcolKml);
			if (File.Exists(strFilename + ".dbf"))
				File.Delete(strFilename + ".dbf");

			WritePolygonShape(strFilename, null, false, listData);
        }

        /// <summary>
        /// Writes polygons and their attributes. When listPolygons is null no .shp is created and
        /// only the .dbf is written, which is the path WriteShape depends on. Returns false only
        /// when SHPCreate fails. Exceptions propagate, but the finally block closes whichever
        /// handles were opened so the files are flushed.
        /// </summary>
        public static bool WritePolygonShape(string strFilename, IList<IPolygon> listPolygons, bool bUseZ, IList<IList<Triple<Type, string, object>>> listData)
        {
            IntPtr hShapeFile = IntPtr.Zero;
            IntPtr hDbf = IntPtr.Zero;
            string strDbf;
            int i;
            try
            {
                if (listPolygons != null)
                {
                    if (bUseZ)
                        hShapeFile = ShapeLib.SHPCreate(strFilename, ShapeLib.ShapeType.PolygonZ);
                    else
                        hShapeFile = ShapeLib.SHPCreate(strFilename, ShapeLib.ShapeType.Polygon);

                    if (hShapeFile == IntPtr.Zero)
                    {
                        return false;
                    }
                }

                IList<IList<Triple<ShapeLib.DBFFieldType, string, object>>> listDbf = ConvertDataToDbf(listData);

                if (listDbf != null && listDbf.Count > 0)
                {
                    // The .dbf goes next to the shape file under the same base name; strFilename
                    // is reused to hold that name.
                    strDbf = Path.GetDirectoryName(strFilename);
                    strFilename = Path.GetFileNameWithoutExtension(strFilename) + ".dbf";
                    hDbf = ShapeLib.DBFCreate(Path.Combine(strDbf, strFilename));

                    InitializeDbfFields(hDbf, listDbf);
                }

                i = 0;
                if (listPolygons != null)
                {
                    foreach (IPolygon poly in listPolygons)
                    {
                        // The polygon's whole coordinate array, shell and any holes together,
                        // becomes one single-part shape object.
                        int iPoints = poly.Coordinates.Length;
                        List<double> listX = new List<double>(iPoints);
                        List<double> listY = new List<double>(iPoints);
                        List<double> listZ = new List<double>(iPoints);
                        foreach (ICoordinate pt in poly.Coordinates)
                        {
                            listX.Add(pt.X);
                            listY.Add(pt.Y);
                            // Without Z the third ordinate is written as 0 regardless of the
                            // coordinate's value.
                            listZ.Add(bUseZ ? pt.Z : 0);
                        }
                        IntPtr hSHPObject = ShapeLib.SHPCreateSimpleObject(bUseZ ? ShapeLib.ShapeType.PolygonZ : ShapeLib.ShapeType.Polygon, iPoints, listX.ToArray(), listY.ToArray(), listZ.ToArray());
                        // An entity index of -1 asks ShapeLib to append a new record.
                        ShapeLib.SHPWriteObject(hShapeFile, -1, hSHPObject);
                        ShapeLib.SHPDestroyObject(hSHPObject);
                        i++;
                    }
                }
                // Attribute rows are written after all geometry, numbered 0.. in list order; this
                // also runs when no polygons were given.
                if (listDbf != null)
                {
                    i = 0;
                    foreach (IList<Triple<ShapeLib.DBFFieldType, string, object>> record in listDbf)
                    {
                        WriteToDbf(hDbf, i, record);
                        i++;
                    }
                }

                return true;
            }
            finally
            {
                if (hShapeFile != IntPtr.Zero)
                    ShapeLib.SHPClose(hShapeFile);
                if (hDbf != IntPtr.Zero)
                    ShapeLib.DBFClose(hDbf);
            }
        }


        /// <summary>
        /// Writes one point entity per IPoint, using the PointZ type when bUseZ is set. Each
        /// point's attribute row is written immediately after its geometry with the same index.
        /// When listData is given, the converted list must hold a record for every point or the
        /// index lookup throws. Returns false only when SHPCreate fails.
        /// </summary>
        public static bool WritePointShape(string strFilename, IList<IPoint> listPoints, bool bUseZ, IList<IList<Triple<Type, string, object>>> listData)
        {
            IntPtr hShapeFile = IntPtr.Zero;
            IntPtr hDbf = IntPtr.Zero;
            string strDbf;
            int iEnt;
            try
            {
                ShapeLib.ShapeType eShapeType = bUseZ ? ShapeLib.ShapeType.PointZ : ShapeLib.ShapeType.Point;
                hShapeFile = ShapeLib.SHPCreate(strFilename, eShapeType);
                if (hShapeFile == IntPtr.Zero)
                {
                    return false;
                }

                IList<IList<Triple<ShapeLib.DBFFieldType,string,object>>> listDbf = ConvertDataToDbf(listData);
                if (listDbf != null && listDbf.Count > 0)
                {
                    strDbf = Path.GetDirectoryName(strFilename);
                    strFilename = Path.GetFileNameWithoutExtension(strFilename) + ".dbf";
                    hDbf = ShapeLib.DBFCreate(Path.Combine(strDbf, strFilename));

                    InitializeDbfFields(hDbf, listDbf);
                }




                iEnt = 0;
                foreach (IPoint pt in listPoints)
                {
                    int iPoints = pt.Coordinates.Length;
                    List<double> listX = new List<double>(iPoints);
                    List<double> listY = new List<double>(iPoints);
                    List<double> listZ = new List<double>(iPoints);
                    foreach (ICoordinate p in pt.Coordinates)
                    {
                        listX.Add(p.X);
                        listY.Add(p.Y);
                        // Z is copied from the coordinate even when bUseZ is false.
                        listZ.Add(p.Z);
                    }
                    IntPtr hSHPObject = ShapeLib.SHPCreateSimpleObject(eShapeType, iPoints, listX.ToArray(), listY.ToArray(), listZ.ToArray());
                    ShapeLib.SHPWriteObject(hShapeFile, -1, hSHPObject);
                    ShapeLib.SHPDestroyObject(hSHPObject);

                    if (listDbf != null)
                        WriteToDbf(hDbf, iEnt, listDbf[iEnt]);

                    iEnt++;
                }

                return true;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (hShapeFile != IntPtr.Zero)
                    ShapeLib.SHPClose(hShapeFile);
                if (hDbf != IntPtr.Zero)
                    ShapeLib.DBFClose(hDbf);
            }
        }

        /// <summary>
        /// Same flow as WritePointShape, but writes each ILineString as one Arc or ArcZ entity. Its
        /// attribute row is written with the same index right after the geometry, so listData again
        /// needs a converted record per line.
        /// </summary>
        public static bool WriteLineShape(string strFilename, IList<ILineString> listLines, bool bUseZ, IList<IList<Triple<Type, string, object>>> listData)
        {
            IntPtr hShapeFile = IntPtr.Zero;
            IntPtr hDbf = IntPtr.Zero;
            string strDbf;
            int iEnt;
            try
            {
                ShapeLib.ShapeType eShapeType = bUseZ ? ShapeLib.ShapeType.ArcZ : ShapeLib.ShapeType.Arc;
                hShapeFile = ShapeLib.SHPCreate(strFilename, eShapeType);
                if (hShapeFile == IntPtr.Zero)
                {
                    return false;
                }

                IList<IList<Triple<ShapeLib.DBFFieldType, string, object>>> listDbf = ConvertDataToDbf(listData);
                if (listDbf != null && listDbf.Count > 0)
                {
                    strDbf = Path.GetDirectoryName(strFilename);
                    strFilename = Path.GetFileNameWithoutExtension(strFilename) + ".dbf";
                    hDbf = ShapeLib.DBFCreate(Path.Combine(strDbf, strFilename));

                    InitializeDbfFields(hDbf, listDbf);
                }




                iEnt = 0;
                foreach (ILineString line in listLines)
                {
                    int iPoints = line.Coordinates.Length;
                    List<double> listX = new List<double>(iPoints);
                    List<double> listY = new List<double>(iPoints);
                    List<double> listZ = new List<double>(iPoints);
                    foreach (ICoordinate p in line.Coordinates)
                    {
                        listX.Add(p.X);
                        listY.Add(p.Y);
                        listZ.Add(p.Z);
                    }
                    IntPtr hSHPObject = ShapeLib.SHPCreateSimpleObject(eShapeType, iPoints, listX.ToArray(), listY.ToArray(), listZ.ToArray());
                    ShapeLib.SHPWriteObject(hShapeFile, -1, hSHPObject);
                    ShapeLib.SHPDestroyObject(hSHPObject);

                    if (listDbf != null)
                        WriteToDbf(hDbf, iEnt, listDbf[iEnt]);

                    iEnt++;
                }

                return true;
            }
            finally
            {
                if (hShapeFile != IntPtr.Zero)
                    ShapeLib.SHPClose(hShapeFile);
                if (hDbf != IntPtr.Zero)
                    ShapeLib.DBFClose(hDbf);
            }
        }

        /// <summary>
        /// Opens the shape file read-only and, if one exists, its .dbf. It rejects a pair whose
        /// entity counts differ and sets Type from the native shape type. Any failure disposes
        /// whatever was already opened before rethrowing.
        /// </summary>
        public ShapeFile(string strFilename)
        {
            try
            {
                Filename = strFilename;
                _shp = ShapeLib.SHPOpen(Filename, "rb");
                if (_shp == IntPtr.Zero)
                {
                    // SHPOpen also needs the .shx index, so a missing .shx is reported separately
                    // from other open failures.
                    string strShx = Path.GetFileNameWithoutExtension(strFilename) + ".shx";
                    if (!System.IO.File.Exists(Path.Combine(Path.GetDirectoryName(strFilename), strShx)))
                        throw new Exception("Could not open Shape. Missing .shx file: " + strShx);
                    else
                        throw new Exception("Could not open Shape");
                }

                // A missing .dbf is not an error; the instance then works on geometry only and the
                // attribute methods throw via CheckDbf.
                _dbf = ShapeLib.DBFOpen(Filename, "rb");
                if (_dbf != IntPtr.Zero)
                {
                    int iEnt = 0;
                    ShapeLib.ShapeType eType = ShapeLib.ShapeType.PointM;
                    double[] arrMin = null;
                    double[] arrMax = null;
                    ShapeLib.SHPGetInfo(_shp, ref iEnt, ref eType, arrMin, arrMax);

                    int iEnt2 = ShapeLib.DBFGetRecordCount(_dbf);

                    if (iEnt != iEnt2)
                    {
                        throw new Exception("Shape / DBF entity count mismatch. " + iEnt + " Shape entities != " + iEnt2 + " DBF entities");
                    }
                }

                // Native types not listed here leave Type at its default, ShapeType.None.
                switch (GetShapeLibShapeType())
                {
                    case ShapeLib.ShapeType.Null:
                        Type = ShapeType.None;
                        break;

                    case ShapeLib.ShapeType.MiscPoint:
                    case ShapeLib.ShapeType.Point:
                    case ShapeLib.ShapeType.PointM:
                    case ShapeLib.ShapeType.PointZ:
                    case ShapeLib.ShapeType.NPoint:
                    case ShapeLib.ShapeType.NPointM:
                        Type = ShapeType.Point;
                        break;

                    case ShapeLib.ShapeType.Arc:
                    case ShapeLib.ShapeType.ArcM:
                    case ShapeLib.ShapeType.ArcZ:
                        Type = ShapeType.Line;
                        break;

                    case ShapeLib.ShapeType.Polygon:
                    case ShapeLib.ShapeType.PolygonM:
                    case ShapeLib.ShapeType.PolygonZ:
                        Type = ShapeType.Polygon;
                        break;

                    case ShapeLib.ShapeType.NMultiPatch:
                        Type = ShapeType.MultiPatch;
                        break;
                }
            }
            catch (Exception)
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Each handle is zeroed after release, so calling Dispose again, as the constructor's
        /// catch may do before a later explicit call, does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_shp != IntPtr.Zero)
            {
                ShapeLib.SHPClose(_shp);
                _shp = IntPtr.Zero;
            }
            if (_dbf != IntPtr.Zero)
            {
                ShapeLib.DBFClose(_dbf);
                _dbf = IntPtr.Zero;
            }
            if(_ptrStringBuf != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_ptrStringBuf);
                _ptrStringBuf = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Reads entity i and copies its vertices into managed arrays, then destroys the native
        /// object. parts holds the start index of each part within x and y. For example, rings of 5
        /// and 4 vertices give x of length 9 and parts {0, 5}. All outputs are null when the entity
        /// cannot be read.
        /// </summary>
        public void GetGeomCoordinates(int i, out double[] x, out double[] y, out int[] parts)
        {
            ShapeLib.SHPObject lpShape;
            IntPtr hShape = ShapeLib.SHPReadObject(_shp, i);
            if (hShape == IntPtr.Zero)
            {
                x = y = null;
                parts = null;
                return;
            }
            lpShape = new ShapeLib.SHPObject();
            Marshal.PtrToStructure<ShapeLib.SHPObject>(hShape, lpShape);
            x = new double[lpShape.nVertices];
            y = new double[lpShape.nVertices];
            parts = new int[lpShape.nParts];
            if (lpShape.nParts > 0)
                Marshal.Copy(lpShape.paPartStart, parts, 0, lpShape.nParts);
            Marshal.Copy(lpShape.padfX, x, 0, lpShape.nVertices);
            Marshal.Copy(lpShape.padfY, y, 0, lpShape.nVertices);
            ShapeLib.SHPDestroyObject(hShape);
        }
        /// <summary>
        /// Same as the 2D overload but also copies Z; vertex arrays are copied only when there is
        /// at least one vertex.
        /// </summary>
        public void GetGeomCoordinates(int i, out double[] x, out double[] y, out double[] z, out int[] parts)
        {
            ShapeLib.SHPObject lpShape;
            IntPtr hShape = ShapeLib.SHPReadObject(_shp, i);
            if (hShape == IntPtr.Zero)
            {
                x = y = z = null;
                parts = null;
                return;
            }
            lpShape = new ShapeLib.SHPObject();
            Marshal.PtrToStructure<ShapeLib.SHPObject>(hShape, lpShape);
            x = new double[lpShape.nVertices];
            y = new double[lpShape.nVertices];
            z = new double[lpShape.nVertices];
            parts = new int[lpShape.nParts];
            if (lpShape.nParts > 0)
                Marshal.Copy(lpShape.paPartStart, parts, 0, lpShape.nParts);
            if (lpShape.nVertices > 0) 
            {
                Marshal.Copy(lpShape.padfX, x, 0, lpShape.nVertices);
                Marshal.Copy(lpShape.padfY, y, 0, lpShape.nVertices);
                Marshal.Copy(lpShape.padfZ, z, 0, lpShape.nVertices);
            }
            ShapeLib.SHPDestroyObject(hShape);
        }

        /// <summary>
        /// Reads one attribute by record and column index using the cached field types. A NULL
        /// string, or a field type the switch does not handle, returns null. Strings go through the
        /// shared 256-byte buffer and are decoded as ANSI. Concurrent calls on one instance would
        /// therefore overwrite each other's text.
        /// </summary>
        public object GetValue(int index, int columnIndex)
        {
            CheckDbf();
            if (_arrTypes == null)
                FillTypes();
            object oRet = null;
            switch (_arrTypes[columnIndex])
            {
                case ShapeLib.DBFFieldType.Date: oRet = ShapeLib.DBFReadDateAttribute(_dbf, index, columnIndex); break;
                case ShapeLib.DBFFieldType.Double: oRet = ShapeLib.DBFReadDoubleAttribute(_dbf, index, columnIndex); break;
                case ShapeLib.DBFFieldType.Integer: oRet = ShapeLib.DBFReadIntegerAttribute(_dbf, index, columnIndex); break;
                case ShapeLib.DBFFieldType.String:
                    if (ShapeLib.DBFIsAttributeNULL(_dbf, index, columnIndex) == 0)
                    {
                        if (_ptrStringBuf == IntPtr.Zero)
                            _ptrStringBuf = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
                        // The buffer size is passed along so the native read stays within the 256
                        // bytes allocated above.
                        ShapeLib.DBFReadStringAttribute(_dbf, index, columnIndex, _ptrStringBuf, 256);
                        string strValue = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(_ptrStringBuf);
                        oRet = strValue;
                    }
                    break;

                case ShapeLib.DBFFieldType.Logical: oRet = ShapeLib.DBFReadLogicalAttribute(_dbf, index, columnIndex); break;
            }
            return oRet;
        }

        /// <summary>
        /// Linear, case-sensitive exact match on the stored field name; returns -1 when nothing
        /// matches.
        /// </summary>
        public int GetColumnIndex(string columnName)
        {
			CheckDbf();
            int ColumnIndex = -1;
            StringBuilder sbName = new StringBuilder();
            int iLen = -1;
            int iDecCount = -1;
            for (int i = 0; i < ShapeLib.DBFGetFieldCount(_dbf); i++)
            {
                ShapeLib.DBFGetFieldInfo(_dbf, i, sbName, ref iLen, ref iDecCount);
                if (sbName.ToString() == columnName)
                {
                    ColumnIndex = i;
                    break;
                }
            }
            return ColumnIndex;
        }

        /// <summary>
        /// Uses the cached types; the first call triggers FillTypes, which performs the .dbf check.
        /// An out-of-range index throws from the array access.
        /// </summary>
        public ShapeLib.DBFFieldType GetColumnDataType(int ColumnIndex)
        {
            if(_arrTypes == null)
                FillTypes();
            return _arrTypes[ColumnIndex];
        }

        /// <summary>
        /// Builds the type cache from the native field type character. 'C', 'D' and 'L' map
        /// directly. 'N' and any other code take whatever kind DBFGetFieldInfo reports, so numeric
        /// columns can come back as Integer or Double.
        /// </summary>
        protected void FillTypes() 
        {
            CheckDbf();
            _arrTypes = new ShapeLib.DBFFieldType[ShapeLib.DBFGetFieldCount(_dbf)];
            for (int i = 0; i < _arrTypes.Length; i++)
            {
                ShapeLib.DBFFieldType type;

                switch (Convert.ToChar(ShapeLib.DBFGetNativeFieldType(_dbf, i)))
                {
                    case 'C':
                        type = ShapeLib.DBFFieldType.String;
                        break;

                    case 'D':
                        type = ShapeLib.DBFFieldType.Date;
                        break;

                    case 'L':
                        type = ShapeLib.DBFFieldType.Logical;
                        break;

                    case 'N':
                        StringBuilder sbName = new StringBuilder();
                        int iLen = -1;
                        int iDecCount = -1;

                        type = ShapeLib.DBFGetFieldInfo(_dbf, i, sbName, ref iLen, ref iDecCount);
                        break;

                    default:
                        StringBuilder sbName2 = new StringBuilder();
                        int iLen2 = -1;
                        int iDecCount2 = -1;

                        type = ShapeLib.DBFGetFieldInfo(_dbf, i, sbName2, ref iLen2, ref iDecCount2);
                        break;
                }
                _arrTypes[i] = type;
            }
        }

        /// <summary>
        /// Scans the columns by name without using the cache. If no name matches, it returns the
        /// last column's type, or String when the table has no fields.
        /// </summary>
        public ShapeLib.DBFFieldType GetColumnDataType(string ColumnName)
        {
            CheckDbf();
            StringBuilder sbName = new StringBuilder();
            int iLen = -1;
            int iDecCount = -1;
            ShapeLib.DBFFieldType type = ShapeLib.DBFFieldType.String;
            for (int i = 0; i < ShapeLib.DBFGetFieldCount(_dbf); i++)
            {
                type = ShapeLib.DBFGetFieldInfo(_dbf, i, sbName, ref iLen, ref iDecCount);
                if (sbName.ToString() == ColumnName)
                {
                    break;
                }
            }
            return type;
        }

        /// <summary>
        /// Stops at columnIndex; an index outside the range leaves the last column's name in the
        /// builder, or an empty string when there are no fields.
        /// </summary>
        public string GetColumnName(int columnIndex)
        {
			CheckDbf();
            StringBuilder sbName = new StringBuilder();
            int iLen = -1;
            int iDecCount = -1;
            for (int i = 0; i < ShapeLib.DBFGetFieldCount(_dbf); i++)
            {
                ShapeLib.DBFGetFieldInfo(_dbf, i, sbName, ref iLen, ref iDecCount);
                if (i == columnIndex)
                {
                    break;
                }
            }
            return sbName.ToString();
        }

        /// <summary>
        /// Returns null rather than throwing when no .dbf is open; otherwise returns one (name,
        /// type) pair per column in table order.
        /// </summary>
        public List<Pair<string, ShapeLib.DBFFieldType>> GetAllColumns() 
        {
            if (_dbf == IntPtr.Zero)
                return null;

            int iCount = FieldCount;
            List<Pair<string, ShapeLib.DBFFieldType>> cols = new List<Pair<string, ShapeLib.DBFFieldType>>(iCount);
            for (int i = 0; i < iCount; i++)
            {
                StringBuilder sbName = new StringBuilder();
                int iLen = -1;
                int iDecCount = -1;
                ShapeLib.DBFFieldType type = ShapeLib.DBFFieldType.String;
                type = ShapeLib.DBFGetFieldInfo(_dbf, i, sbName, ref iLen, ref iDecCount);
                cols.Add(new Pair<string, ShapeLib.DBFFieldType>(sbName.ToString(), type));
            }
            return cols;
        }

        /// <summary>
        /// Raw native shape type read from the header; the constructor uses it to set Type.
        /// </summary>
        public ShapeLib.ShapeType GetShapeLibShapeType()
        {
            int i = -1;
            ShapeLib.ShapeType t = ShapeLib.ShapeType.Null;
            double[] arrMin = null;
            double[] arrMax = null;
            ShapeLib.SHPGetInfo(_shp, ref i, ref t, arrMin, arrMax);
            return t;
        }
        /// <summary>
        /// An independent mapping from the header. Unlike the constructor, it maps PointM, NPointM,
        /// ArcM and PolygonM to None.
        /// </summary>
        public ShapeType GetShapeType()
        {
            int length = -1;
            ShapeLib.ShapeType shapeType = ShapeLib.ShapeType.Null;
            double[] minBoundsArray = null;
            double[] maxBoundsArray = null;
            ShapeFile.ShapeType ret = ShapeType.None;

            ShapeLib.SHPGetInfo(_shp, ref length, ref shapeType, minBoundsArray, maxBoundsArray);

            if (shapeType == ShapeLib.ShapeType.Point || shapeType == ShapeLib.ShapeType.MiscPoint || shapeType == ShapeLib.ShapeType.PointZ || shapeType == ShapeLib.ShapeType.NPoint)
            {
                ret = ShapeType.Point;
            }
            else
            {
                if (shapeType == ShapeLib.ShapeType.Arc || shapeType == ShapeLib.ShapeType.ArcZ)
                {
                    ret = ShapeType.Line;
                }
                else if (shapeType == ShapeLib.ShapeType.Polygon || shapeType == ShapeLib.ShapeType.PolygonZ)
                {
                    ret = ShapeType.Polygon;
                }
                else if (shapeType == ShapeLib.ShapeType.NMultiPatch)
                {
                    ret = ShapeType.MultiPatch;
                }
            }

            return ret;

        }

        /// <summary>
        /// Converts entity i into a one-element geometry collection based on Type. Returns null for
        /// None and throws for MultiPatch.
        /// </summary>
        public IGeometryCollection GetGeometryCollection(int i)
        {
            IGeometryCollection geomCol = null;
            switch (Type)
            {
                case ShapeType.Point:
                    geomCol = CreateGeometryCollectionFromPoint(i);
                    break;
                case ShapeType.Line:
                    geomCol = CreateGeometryCollectionFromLineString(i);
                    break;
                case ShapeType.Polygon:
                    geomCol = CreateGeometryCollectionFromPolygon(i);
                    break;
                case ShapeType.MultiPatch:
                    throw new NotImplementedException("ShapeType.MultiPatch");
            }
            return geomCol;
        }

        /// <summary>
        /// Every vertex of the entity becomes one point of a single MultiPoint with X, Y and Z,
        /// wrapped in a collection.
        /// </summary>
        protected IGeometryCollection CreateGeometryCollectionFromPoint(int index)
        {
            double[] x = null;
            double[] y = null;
            double[] z = null;
            int[] parts;

            GetGeomCoordinates(index, out x, out y, out z, out parts);

            ICoordinateSequence layerBoundingBoxSeq = NetTopologySuite.Geometries.Geometry.DefaultFactory.CoordinateSequenceFactory.Create(x.Length, 3/*numDims*/);

            for (int i = 0; i < x.Length; i++) 
            {
                layerBoundingBoxSeq.SetOrdinate(i, Ordinate.X, x[i]);
                layerBoundingBoxSeq.SetOrdinate(i, Ordinate.Y, y[i]);
                layerBoundingBoxSeq.SetOrdinate(i, Ordinate.Z, z[i]);
            }

            IMultiPoint shapeBoundingBox = NetTopologySuite.Geometries.Geometry.DefaultFactory.CreateMultiPoint(layerBoundingBoxSeq);
            return NetTopologySuite.Geometries.Geometry.DefaultFactory.CreateGeometryCollection(new IGeometry[] { shapeBoundingBox });
        }
        /// <summary>
        /// All vertices form one LineString; parts is not consulted, so a multi-part line is joined
        /// into a single line.
        /// </summary>
        protected IGeometryCollection CreateGeometryCollectionFromLineString(int iIndex)
        {
            double[] x, y, z;
            int[] parts;
            GetGeomCoordinates(iIndex, out x, out y, out z, out parts);

            ICoordinateSequence layerBoundingBoxSeq = NetTopologySuite.Geometries.Geometry.DefaultFactory.CoordinateSequenceFactory.Create(x.Length, 3/*numDims*/);

            for (int i = 0; i < x.Length; i++) 
            {
                layerBoundingBoxSeq.SetOrdinate(i, Ordinate.X, x[i]);
                layerBoundingBoxSeq.SetOrdinate(i, Ordinate.Y, y[i]);
                layerBoundingBoxSeq.SetOrdinate(i, Ordinate.Z, z[i]);
            }

            ILineString shapeBoundingBox = NetTopologySuite.Geometries.Geometry.DefaultFactory.CreateLineString(layerBoundingBoxSeq);
            return NetTopologySuite.Geometries.Geometry.DefaultFactory.CreateGeometryCollection(new IGeometry[] { shapeBoundingBox });
        }
        /// <summary>
        /// All vertices form one ring that serves as the shell, without holes; parts is not
        /// consulted.
        /// </summary>
        protected IGeometryCollection CreateGeometryCollectionFromPolygon(int iIndex)
        {
            double[] x, y, z;
            int[] parts;
            GetGeomCoordinates(iIndex, out x, out y, out z, out parts);

            // A linear ring must end where it starts, so one extra slot is reserved when the last
            // vertex differs. Example: (0,0),(1,0),(1,1),(0,1) gives a 5-coordinate ring ending at
            // (0,0) again.
            bool bClose = x.Length > 0 && (x[0] != x[x.Length - 1] || y[0] != y[x.Length - 1]);
            ICoordinateSequence layerBoundingBoxSeq = NetTopologySuite.Geometries.Geometry.DefaultFactory.CoordinateSequenceFactory.Create(x.Length + (bClose ? 1 : 0), 3/*numDims*/);

            for (int i = 0; i < x.Length; i++) 
            {
                layerBoundingBoxSeq.SetOrdinate(i, Ordinate.X, x[i]);
                layerBoundingBoxSeq.SetOrdinate(i, Ordinate.Y, y[i]);
                layerBoundingBoxSeq.SetOrdinate(i, Ordinate.Z, z[i]);
            }
            if (bClose)
            {
                layerBoundingBoxSeq.SetOrdinate(x.Length, Ordinate.X, x[0]);
                layerBoundingBoxSeq.SetOrdinate(x.Length, Ordinate.Y, y[0]);
                layerBoundingBoxSeq.SetOrdinate(x.Length, Ordinate.Z, z[0]);
            }

            ILinearRing shellCoordinates = NetTopologySuite.Geometries.Geometry.DefaultFactory.CreateLinearRing(layerBoundingBoxSeq);
            IPolygon shapeBoundingBox = NetTopologySuite.Geometries.Geometry.DefaultFactory.CreatePolygon(shellCoordinates, null);
            return NetTopologySuite.Geometries.Geometry.DefaultFactory.CreateGeometryCollection(new IGeometry[] { shapeBoundingBox });
        }

    }
}
