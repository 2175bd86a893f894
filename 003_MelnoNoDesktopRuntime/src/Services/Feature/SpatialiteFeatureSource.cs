/*
 * Opens a SQLite database with spatial tables as a feature source and builds one layer per
 * geometry table, which then streams the features inside the current view extent in the
 * background. The constructor opens a connection once as a probe and sets m_bInitialized.
 * CreateLayer runs under m_csSource and takes several steps: it confirms the table, finds which
 * optional attribute columns exist, locates the geometry column, samples one row to classify the
 * geometry, and prepares two commands. One command selects features intersecting a box and the
 * other selects one row by PK_UID. Both commands, the attribute-index map and the shared
 * connection go to SpatialiteFeatureLayer, whose loading thread runs the box query for each work
 * request, decodes the geometry blobs into CachedFeature objects and signals the feature tool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using MelnoNo.BasicRuntime.Utils;
using CityViewer.XML.Tools;
using log4net;
using NetTopologySuite.IO;
using Shared.Classes;
using SlimMath;

namespace MelnoNo.DesktopRuntime.Services.Feature
{
    /// <summary>
    /// Feature source backed by a SQLite file. It shares one lazily opened connection with every
    /// layer it creates and keeps the created layers in m_mapLayers.
    /// </summary>
    class SpatialiteFeatureSource : FeatureSource
    {
        /// <summary>
        /// Created on the first CreateLayer call and handed to each layer. This class disposes it,
        /// while a layer's Dispose only drops its reference.
        /// </summary>
        private DisconnectableSQLiteConnection m_pDb;

        /// <summary>
        /// The connection is released before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            if (m_pDb != null)
            {
                m_pDb.Dispose();
                m_pDb = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Opens and immediately closes a connection only to check that the file can be opened. On
        /// failure the error is logged and m_bInitialized is not set here, so CreateLayer returns
        /// null.
        /// </summary>
        public SpatialiteFeatureSource(string pszSource)
            : base(pszSource)
        {
            try
            {
                using (SQLiteConnection pDb = SpatialiteUtils.CreateConnection(@"Data source=" + pszSource + @"; Version=3;", false, true))
                {
                }
                m_bInitialized = true;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }

        public override FEATURE_SOURCE_TYPE Type
        {
            get
            {
                return FEATURE_SOURCE_TYPE.FEATURE_SOURCE_SPATIALITE;
            }
        }

        private void PurgeCache()
        {

        }

        /// <summary>
        /// Returns true when the strings differ, like a nonzero C strcmp, so !strcmp(a, b) means
        /// "equal". String.Compare is case-sensitive and uses the current culture, so
        /// strcmp("POINT", "POINT") is false and strcmp("point", "POINT") is true.
        /// </summary>
        private bool strcmp(string a, string b)
        {
            return !(String.Compare(a, b) == 0);
        }

        /// <summary>
        /// Doubles each quote character so a name can sit inside a quoted SQL literal or
        /// identifier. For example, "a'b" with "'" becomes "a''b". Null passes through as null.
        /// </summary>
        private static string EscapeQuotes(string sz, string szQuote)
        {
            return sz == null ? null : sz.Replace(szQuote, szQuote + szQuote);
        }

        /// <summary>
        /// Returns a new layer, or null when the source is uninitialized, the table or its geometry
        /// column can't be found, or the geometry type is not recognised. A name already present in
        /// m_mapLayers skips the existence check and also yields null. layerAttributes must list
        /// the id column first, because the loader reads column 0 as the feature id, and the names
        /// must be unique. The map's count later serves as the geometry column's ordinal, and a
        /// repeated name overwrites its own entry instead of adding one.
        /// </summary>
        public override FeatureLayer CreateLayer(string pszLayer, List<Pair<string, int> > layerAttributes, string pszLabelAttribute, string pszHeightAttribute, string pszScaleAttribute, string pszColorAttribute, string pszActionAttribute, string pszSymbolAttribute, bool bHidden, FeatureTool pFeatureTool)
        {
            if (!m_bInitialized)
                return null;

            // check wether the layer actually exists in the database
            bool bExists = false;
            bool bLabelAttributeExists = false;
            bool bHeightAttributeExists = false;
            bool bColorAttributeExists = false;
            bool bScaleAttributeExists = false;
            bool bActionAttributeExists = false;
            bool bSymbolAttributeExists = false;
            FeatureLayer pLayer = null;

            // Everything from opening the connection to registering the layer happens under the
            // source's lock.
            lock (m_csSource)
            {
                try
                {
                    // The connection is fetched once and reused by every later layer, and it is
                    // reopened here if something closed it.
                    if (m_pDb == null)
                    {
                        m_pDb = DisconnectableSQLiteConnection.Get(m_szSource);
                    }
                    if (m_pDb.con.State != ConnectionState.Open)
                    {
                        m_pDb.con.Open();
                    }
                    string szLayer = pszLayer;
                    // The table check runs only for names not yet loaded. A known name leaves
                    // bExists false, so all later steps are skipped.
                    if (!m_mapLayers.ContainsKey(szLayer))
                        {
                        // Looks the name up in sqlite_master with a bound parameter. Any returned
                        // row means the table exists.
                        string szStmt = @"SELECT name FROM sqlite_master WHERE type='table' AND name=@p1;";

                        try
                        {
                            using (SQLiteCommand pStmt = new SQLiteCommand(szStmt, m_pDb.con))
                            {
                                pStmt.Parameters.AddWithValue("@p1", pszLayer);
                                using (SQLiteDataReader pReader = pStmt.ExecuteReader())
                                {
                                    bExists = pReader.HasRows;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                            bExists = false;
                        }
                    }

                    string szColumn = null;
                    FEATURE_REPRESENTATION_TYPE type = FEATURE_REPRESENTATION_TYPE.SHAPE_TYPE_INVALID;
                    bool bIs3d = false;
                    bool bIsMulti = false;

                    if (bExists)
                    {
                        // check the layer's geometry column and table structure
                        string szStmt = string.Format("PRAGMA table_info('{0}');", EscapeQuotes(pszLayer, "'"));
                        try
                        {
                            using (SQLiteCommand pStmt = new SQLiteCommand(szStmt, m_pDb.con))
                            {
                                using (SQLiteDataReader pReader = pStmt.ExecuteReader())
                                {
                                    int iFieldCount = 0;
                                    while (pReader.Read())
                                    {
                                        iFieldCount++;
                                        string szName = pReader.GetString(1);
                                        string szType = pReader.GetString(2);

                                        // Each optional attribute is flagged only when a column
                                        // with exactly that name, case included, exists. Unflagged
                                        // or empty attribute names reach the layer as null, so the
                                        // loader never reads them.
                                        if (!bLabelAttributeExists && !String.IsNullOrEmpty(pszLabelAttribute))
                                        {
                                            if (!strcmp(pszLabelAttribute, szName))
                                            {
                                                bLabelAttributeExists = true;
                                            }
                                        }
                                        if (!bHeightAttributeExists && !String.IsNullOrEmpty(pszHeightAttribute))
                                        {
                                            if (!strcmp(pszHeightAttribute, szName))
                                            {
                                                bHeightAttributeExists = true;
                                            }
                                        }
                                        if (!bColorAttributeExists && !String.IsNullOrEmpty(pszColorAttribute))
                                        {
                                            if (!strcmp(pszColorAttribute, szName))
                                            {
                                                bColorAttributeExists = true;
                                            }
                                        }
                                        if (!bScaleAttributeExists && !String.IsNullOrEmpty(pszScaleAttribute))
                                        {
                                            if (!strcmp(pszScaleAttribute, szName))
                                            {
                                                bScaleAttributeExists = true;
                                            }
                                        }
                                        if (!bActionAttributeExists && !String.IsNullOrEmpty(pszActionAttribute))
                                        {
                                            if (!strcmp(pszActionAttribute, szName))
                                            {
                                                bActionAttributeExists = true;
                                            }
                                        }
                                        if (!bSymbolAttributeExists && !String.IsNullOrEmpty(pszSymbolAttribute))
                                        {
                                            if (!strcmp(pszSymbolAttribute, szName))
                                            {
                                                bSymbolAttributeExists = true;
                                            }
                                        }
                                        // A nonzero pk value marks a column of the primary key.
                                        int iPrimaryKey = pReader.GetInt32(5);
                                        if (iPrimaryKey > 0)
                                        {
                                            string PK_Name = pReader.GetString(1);
                                            bExists = true;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                            bExists = false;
                        }

                        if (bExists)
                        {
                            // The first lookup matches the exact table name and reads the
                            // geometry column name. The fallback query below ignores case.
                            szStmt = "SELECT f_geometry_column, type, coord_dimension FROM geometry_columns WHERE f_table_name = @p1;";
                            try
                            {
                                using (SQLiteCommand pStmt = new SQLiteCommand(szStmt, m_pDb.con))
                                {
                                    pStmt.Parameters.AddWithValue("@p1", pszLayer);
                                    using (SQLiteDataReader pReader = pStmt.ExecuteReader())
                                    {
                                        bExists = pReader.HasRows;
                                        if (bExists)
                                        {
                                            pReader.Read();
                                            szColumn = pReader.GetString(0);
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                bExists = false;
                            }

                            if (!bExists)
                            {
                                // postgres stupidity support
                                szStmt = "SELECT f_geometry_column, geometry_type, coord_dimension FROM geometry_columns WHERE LOWER(f_table_name) = LOWER(@p1);";
                                try
                                {
                                    using (SQLiteCommand pStmt = new SQLiteCommand(szStmt, m_pDb.con))
                                    {
                                        pStmt.Parameters.AddWithValue("@p1", pszLayer);
                                        using (SQLiteDataReader pReader = pStmt.ExecuteReader())
                                        {
                                            // If no row matches in either lookup, szColumn stays
                                            // null and the layer is not created.
                                            bExists = pReader.HasRows;
                                            if (bExists)
                                            {
                                                pReader.Read();
                                                szColumn = pReader.GetString(0);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                                    bExists = false;
                                }
                            }
                        }
                    }

                    if (bExists)
                    {
                        // check the geometry type
                        string szStmt = string.Format("SELECT GeometryType(\"{0}\"), CoordDimension(\"{1}\") FROM \"{2}\" LIMIT 1;", EscapeQuotes(szColumn, "\""), EscapeQuotes(szColumn, "\""), EscapeQuotes(pszLayer, "\""));
                        try
                        {
                            using (SQLiteCommand pStmt = new SQLiteCommand(szStmt, m_pDb.con))
                            {
                                using (SQLiteDataReader pReader = pStmt.ExecuteReader())
                                {
                                    while (pReader.Read())
                                    {
                                        // Only a dimension of exactly "XYZ" counts as 3D. "XYZM",
                                        // "XY" and "XYM" leave bIs3d false.
                                        bIs3d = strcmp(pReader.GetString(1), "XYZ") ? false : true;

                                        // A dimension other than the four accepted spellings
                                        // rejects the layer.
                                        if (strcmp(pReader.GetString(1), "XYZM") && strcmp(pReader.GetString(1), "XYZ") && strcmp(pReader.GetString(1), "XY") && strcmp(pReader.GetString(1), "XYM"))
                                        {
                                            bExists = false;
                                        }

                                        // The single and multi forms with any Z/M suffix map to
                                        // the same representation type: points here, then lines,
                                        // then polygons.
                                        if (!strcmp(pReader.GetString(0), "POINT") ||
                                            !strcmp(pReader.GetString(0), "POINT Z") ||
                                            !strcmp(pReader.GetString(0), "POINT M") ||
                                            !strcmp(pReader.GetString(0), "POINT ZM") ||
                                            !strcmp(pReader.GetString(0), "MULTIPOINT") ||
                                            !strcmp(pReader.GetString(0), "MULTIPOINT Z") ||
                                            !strcmp(pReader.GetString(0), "MULTIPOINT M") ||
                                            !strcmp(pReader.GetString(0), "MULTIPOINT ZM"))
                                        {
                                            type = FEATURE_REPRESENTATION_TYPE.SHAPE_TYPE_POINT;
                                        }

                                        if (!strcmp(pReader.GetString(0), "LINESTRING") ||
                                            !strcmp(pReader.GetString(0), "LINESTRING Z") ||
                                            !strcmp(pReader.GetString(0), "LINESTRING M") ||
                                            !strcmp(pReader.GetString(0), "LINESTRING ZM") ||
                                            !strcmp(pReader.GetString(0), "MULTILINESTRING") ||
                                            !strcmp(pReader.GetString(0), "MULTILINESTRING Z") ||
                                            !strcmp(pReader.GetString(0), "MULTILINESTRING M") ||
                                            !strcmp(pReader.GetString(0), "MULTILINESTRING ZM"))
                                        {
                                            type = FEATURE_REPRESENTATION_TYPE.SHAPE_TYPE_LINE;
                                        }

                                        if (!strcmp(pReader.GetString(0), "POLYGON") ||
                                            !strcmp(pReader.GetString(0), "POLYGON Z") ||
                                            !strcmp(pReader.GetString(0), "POLYGON M") ||
                                            !strcmp(pReader.GetString(0), "POLYGON ZM") ||
                                            !strcmp(pReader.GetString(0), "MULTIPOLYGON") ||
                                            !strcmp(pReader.GetString(0), "MULTIPOLYGON Z") ||
                                            !strcmp(pReader.GetString(0), "MULTIPOLYGON M") ||
                                            !strcmp(pReader.GetString(0), "MULTIPOLYGON ZM"))
                                        {
                                            type = FEATURE_REPRESENTATION_TYPE.SHAPE_TYPE_POLYGON;
                                        }

                                        // Records whether the sampled geometry is a multi-geometry
                                        // of any of the three families.
                                        bIsMulti = !strcmp(pReader.GetString(0), "MULTIPOLYGON") ||
                                            !strcmp(pReader.GetString(0), "MULTIPOLYGON Z") ||
                                            !strcmp(pReader.GetString(0), "MULTIPOLYGON M") ||
                                            !strcmp(pReader.GetString(0), "MULTIPOLYGON ZM") ||
                                            !strcmp(pReader.GetString(0), "MULTILINESTRING") ||
                                            !strcmp(pReader.GetString(0), "MULTILINESTRING Z") ||
                                            !strcmp(pReader.GetString(0), "MULTILINESTRING M") ||
                                            !strcmp(pReader.GetString(0), "MULTILINESTRING ZM") ||
                                            !strcmp(pReader.GetString(0), "MULTIPOINT") ||
                                            !strcmp(pReader.GetString(0), "MULTIPOINT Z") ||
                                            !strcmp(pReader.GetString(0), "MULTIPOINT M") ||
                                            !strcmp(pReader.GetString(0), "MULTIPOINT ZM");

                                        // Any other geometry type, such as a geometry collection,
                                        // rejects the layer.
                                        if (strcmp(pReader.GetString(0), "POINT") &&
                                            strcmp(pReader.GetString(0), "POINT Z") &&
                                            strcmp(pReader.GetString(0), "POINT M") &&
                                            strcmp(pReader.GetString(0), "POINT ZM") &&
                                            strcmp(pReader.GetString(0), "LINESTRING") &&
                                            strcmp(pReader.GetString(0), "LINESTRING Z") &&
                                            strcmp(pReader.GetString(0), "LINESTRING M") &&
                                            strcmp(pReader.GetString(0), "LINESTRING ZM") &&
                                            strcmp(pReader.GetString(0), "POLYGON") &&
                                            strcmp(pReader.GetString(0), "POLYGON Z") &&
                                            strcmp(pReader.GetString(0), "POLYGON M") &&
                                            strcmp(pReader.GetString(0), "POLYGON ZM") &&
                                            strcmp(pReader.GetString(0), "MULTIPOINT") &&
                                            strcmp(pReader.GetString(0), "MULTIPOINT Z") &&
                                            strcmp(pReader.GetString(0), "MULTIPOINT M") &&
                                            strcmp(pReader.GetString(0), "MULTIPOINT ZM") &&
                                            strcmp(pReader.GetString(0), "MULTILINESTRING") &&
                                            strcmp(pReader.GetString(0), "MULTILINESTRING Z") &&
                                            strcmp(pReader.GetString(0), "MULTILINESTRING M") &&
                                            strcmp(pReader.GetString(0), "MULTILINESTRING ZM") &&
                                            strcmp(pReader.GetString(0), "MULTIPOLYGON") &&
                                            strcmp(pReader.GetString(0), "MULTIPOLYGON Z") &&
                                            strcmp(pReader.GetString(0), "MULTIPOLYGON M") &&
                                            strcmp(pReader.GetString(0), "MULTIPOLYGON ZM"))
                                        {
                                            bExists = false;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                            bExists = false;
                        }
                    }

                    string szQuery = null;
                    string szQuery2 = null;

                    if (bExists)
                    {
                        StringBuilder pFields = new StringBuilder();
                        // Maps each attribute name to its column ordinal in the SELECT list built
                        // below.
                        Dictionary<string, int> mapAttributes = new Dictionary<string, int>();
                        List<string> listAttributes = new List<string>();

                        foreach (var p in layerAttributes)
                        {
                            string szAttributeName = p.value1;
                            int Type = p.value2;

                            // The value is the running count, so the first attribute maps
                            // to 0, the second to 1, and so on.
                            mapAttributes[szAttributeName] = mapAttributes.Count;
                            listAttributes.Add(szAttributeName);											// cache all attribute names to create a custom query
                        }

                        int i2 = 0;
                        // Attribute names go into the SELECT list as written, in layerAttributes
                        // order, so the name at position k is read back from column k.
                        pFields.Append("SELECT ");
                        foreach (string strAttribute in listAttributes)
                        {
                            if (i2++ > 0)
                                pFields.Append(", ");
                            pFields.Append(strAttribute);
                        }
                        {
                            StringBuilder szFullQuery = new StringBuilder();
                            szFullQuery.Append(pFields);
                            // The geometry column is appended after the attributes, so its ordinal
                            // equals the attribute count. For attributes PK_UID and name, geometry
                            // column geom and layer roads, the text is "SELECT PK_UID, name, geom
                            // FROM 'roads' WHERE MBRIntersects(BuildMBR(@p1, @p2, @p3, @p4),
                            // geom);". Here @p1 to @p4 are min X, min Y, max X and max Y.
                            szFullQuery.Append(", " + szColumn + " FROM '" + EscapeQuotes(pszLayer, "'") + "' WHERE MBRIntersects(BuildMBR(@p1, @p2, @p3, @p4), " + szColumn + ");");
                            szQuery = szFullQuery.ToString();
                        }
                        {
                            StringBuilder szFullQuery = new StringBuilder();
                            szFullQuery.Append(pFields);
                            // Uses the same column list, but selects the single row whose PK_UID
                            // equals @p1. GetFeatureAttributes uses it to read one feature's
                            // attribute values.
                            szFullQuery.Append(", " + szColumn + " FROM '" + EscapeQuotes(pszLayer, "'"));
                            szFullQuery.Append("' WHERE PK_UID=@p1;");
                            szQuery2 = szFullQuery.ToString();
                        }

                        if (bExists)
                        {
                            try
                            {
                                // Both commands are prepared once with typed parameters, and the
                                // layer only fills in values before each run. The layer takes
                                // ownership and disposes them.
                                SQLiteCommand pStmt = new SQLiteCommand(szQuery, m_pDb.con);

                                pStmt.Parameters.Add("@p1", DbType.Double);
                                pStmt.Parameters.Add("@p2", DbType.Double);
                                pStmt.Parameters.Add("@p3", DbType.Double);
                                pStmt.Parameters.Add("@p4", DbType.Double);
                                pStmt.Prepare();

                                SQLiteCommand pStmt2 = new SQLiteCommand(szQuery2, m_pDb.con);

                                pStmt2.Parameters.Add("@p1", DbType.UInt32);
                                pStmt2.Prepare();

                                // Attributes whose columns were not found are passed as null, so
                                // the layer treats them as unset.
                                pLayer = new SpatialiteFeatureLayer(pszLayer, bLabelAttributeExists ? pszLabelAttribute : null, bHeightAttributeExists ? pszHeightAttribute : null, bScaleAttributeExists ? pszScaleAttribute : null, bColorAttributeExists ? pszColorAttribute : null, bActionAttributeExists ? pszActionAttribute : null, bSymbolAttributeExists ? pszSymbolAttribute : null, this, pFeatureTool, type, bIs3d, bIsMulti, m_pDb, pStmt, pStmt2, mapAttributes);
                                pLayer.SetVisible(!bHidden);

                                // The reference count and the layer map are updated only when
                                // construction succeeded, so a failed layer leaves no entry.
                                m_iReferenceCount++;
                                m_mapLayers[szLayer] = pLayer;
                            }
                            catch (Exception ex)
                            {
                                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                                bExists = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                }
            }

            // pLayer is still null on every failure path above, because it is assigned only after
            // both commands have been prepared.
            return pLayer;
        }
    }

    /// <summary>
    /// Layer bound to one table. A background thread refills its feature cache from the prepared
    /// box query whenever new work is signalled.
    /// </summary>
    class SpatialiteFeatureLayer : FeatureLayer
    {
        private DisconnectableSQLiteConnection m_pDb;
        private SQLiteCommand m_pStmt;
        private SQLiteCommand m_pStmt2;
        private readonly Dictionary<string, int> m_mapAttributes;
        /// <summary>
        /// Maps each distinct color-attribute value to a generated color. It is not cleared in this
        /// class, so a value keeps the same color across reloads.
        /// </summary>
        private readonly Dictionary<object, Color> _dicColor = new Dictionary<object, Color>();

        public SpatialiteFeatureLayer(
            string pszName,
            string pszLabelAttribute,
            string pszHeightAttribute,
            string pszScaleAttribute,
            string pszColorAttribute,
            string pszActionAttribute,
            string pszSymbolAttribute,
            FeatureSource pSource,
            FeatureTool pFeatureTool,
            FEATURE_REPRESENTATION_TYPE type,
            bool bIs3d,
            bool bIsMulti,
            DisconnectableSQLiteConnection pDb,
            SQLiteCommand pStmt,
            SQLiteCommand pStmt2,
            Dictionary<string, int> mapAttributes)
            : base(pszName, pszLabelAttribute, pszHeightAttribute, pszScaleAttribute, pszColorAttribute, pszActionAttribute, pszSymbolAttribute, pSource, pFeatureTool, type, bIs3d, bIsMulti)
        {
            m_pDb = pDb;
            m_pStmt = pStmt;
            m_pStmt2 = pStmt2;
            m_mapAttributes = mapAttributes;

            // The loading thread starts only after every field is assigned, because LoadFeatures
            // reads the commands, the connection and the attribute map.
            StartLoadingThread();
        }

        /// <summary>
        /// The commands are disposed here, but the connection is only dereferenced because the
        /// source owns it and disposes it.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (m_pStmt != null)
            {
                m_pStmt.Dispose();
                m_pStmt = null;
            }

            if (m_pStmt2 != null)
            {
                m_pStmt2.Dispose();
                m_pStmt2 = null;
            }

            if (m_pDb != null)
            {
                m_pDb = null;
            }
        }

        /// <summary>
        /// Copies a blob column into a single array 2048 bytes at a time, advancing the field
        /// offset until the reader returns 0. A 5000-byte blob is read as 2048, 2048 and 904 bytes,
        /// and a fourth call returns 0 and ends the loop.
        /// </summary>
        private static byte[] GetBytes(SQLiteDataReader reader, int ordinal)
        {
            byte[] buffer = new byte[2048];
            long bytesRead;
            long fieldOffset = 0;
            using (MemoryStream stream = new MemoryStream())
            {
                while ((bytesRead = reader.GetBytes(ordinal, fieldOffset, buffer, 0, buffer.Length)) > 0)
                {
                    stream.Write(buffer, 0, (int)bytesRead);
                    fieldOffset += bytesRead;
                }

                return stream.ToArray();
            }
        }
        /// <summary>
        /// Runs the PK_UID lookup for the feature's id. The command is re-pointed at the shared
        /// wrapper's current connection first if the two differ. Only the first row is read, and
        /// only its columns before the last one, so the trailing geometry column is left out. With
        /// no matching row the list is empty.
        /// </summary>
        public override List<Pair<string, object> > GetFeatureAttributes(Feature f)
        {
            if (!m_pStmt2.Connection.Equals(m_pDb.con))
                m_pStmt2.Connection = m_pDb.con;

            m_pStmt2.Parameters[0].Value = f.Id;

            List<Pair<string, object> > l = new List<Pair<string, object> >();
            using (SQLiteDataReader pReader = m_pStmt2.ExecuteReader())
            {
                while (pReader.Read())
                {
                    for (int ii = 0; ii < (pReader.FieldCount - 1); ii++)
                    {
                        string name = pReader.GetName(ii);
                        object val = pReader.GetValue(ii);
                        l.Add(new Pair<string, object>(name, val));
                    }

                    break;
                }
            }

            return l;
        }



        /// <summary>
        /// Body of the loading thread. Each pass waits for a work signal, runs the box query for
        /// the requested extent and caches each new feature it returns. The loop ends when
        /// m_bTerminate is set, when m_pevtWork is null, or when reading the query result throws.
        /// </summary>
        protected override void LoadFeatures()
        {
            while (!m_bTerminate)
            {
                if (m_pevtWork == null)
                {
                    return;
                }
                try
                {
                    // Blocks until work is signalled. m_bTerminate is checked again after waking,
                    // so a wake-up used for shutdown does not run a query.
                    m_pevtWork.WaitForWork();
                    if (m_bTerminate)
                        break;
                    // A hidden layer, or one with both geometry and labels hidden, skips the query
                    // and goes back to waiting.
                    if (!m_bVisible || (!m_bGeometryVisible && !m_bLabelsVisible))
                        continue;

                    // The requested bounds are copied into locals before the query starts, and the
                    // query uses these copies.
                    double fMinX = m_dQueryMinX;
                    double fMinY = m_dQueryMinY;
                    double fMaxX = m_dQueryMaxX;
                    double fMaxY = m_dQueryMaxY;

                    // The source lock is held for the whole query, and the finally block below
                    // always releases it. m_mapFeatures is locked inside it.
                    m_pSource.Lock();
                    try
                    {
                        bool bFeaturesAdded = false; // to minimize UI-Thread noficiation
                        try
                        {
                            lock (m_mapFeatures)
                            {
                                try
                                {
                                    ClearCache();
                                    // The shared connection object can differ from the one the
                                    // command was created on, so the command is re-pointed at it
                                    // before binding.
                                    if (!m_pStmt.Connection.Equals(m_pDb.con))
                                        m_pStmt.Connection = m_pDb.con;

                                    m_pStmt.Parameters[0].Value = fMinX;
                                    m_pStmt.Parameters[1].Value = fMinY;
                                    m_pStmt.Parameters[2].Value = fMaxX;
                                    m_pStmt.Parameters[3].Value = fMaxY;

                                    bool bTerminate = false;
                                    try
                                    {
                                        using (SQLiteDataReader pReader = m_pStmt.ExecuteReader())
                                        {
                                            while (pReader.Read())
                                            {
                                                // Column 0 is the first listed attribute and is
                                                // converted to the feature id. A value that doesn't
                                                // convert to uint throws and ends this read.
                                                uint iId = Convert.ToUInt32(pReader.GetValue(0));

                                                // Ids already in m_mapFeatures are skipped, so an
                                                // existing feature is not read again.
                                                if (!m_mapFeatures.ContainsKey(iId))
                                                {
                                                    // Equals the number of attribute columns, which is
                                                    // the ordinal of the geometry column that the query
                                                    // appends last. With three attributes the geometry
                                                    // is read from column 3.
                                                    int iGeomType = m_mapAttributes.Count;
                                                    
                                                    string szLabel = "";
                                                    if (!String.IsNullOrEmpty(m_szLabelAttribute))
                                                    {
                                                        string sz = Convert.ToString(pReader.GetValue(m_mapAttributes[m_szLabelAttribute]));
                                                        if (!String.IsNullOrEmpty(sz))
                                                        {
                                                            szLabel = sz;
                                                        }
                                                    }

                                                    float fMaxHeight = 0.0f;
                                                    // Numeric values convert with the invariant culture,
                                                    // and strings are parsed after commas become dots,
                                                    // so "12,5" gives 12.5. DBNull is IConvertible, so
                                                    // its conversion throws, the exception is caught,
                                                    // and the height stays 0.
                                                    if (m_bUseRelativeHeightMode && !String.IsNullOrEmpty(m_szRelativeHeightAttributeName))
                                                    {
                                                        object tmp = pReader.GetValue(m_mapAttributes[m_szRelativeHeightAttributeName]);
                                                        if (tmp != null)
                                                        {
                                                            if (tmp is IConvertible && !(tmp is DateTime) && !(tmp is string))
                                                            {
                                                                try
                                                                {
                                                                    fMaxHeight = ((IConvertible)tmp).ToSingle(CultureInfo.InvariantCulture);
                                                                }
                                                                catch (Exception)
                                                                {
                                                                }
                                                            }
                                                            else
                                                            {
                                                                float.TryParse(tmp.ToString().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out fMaxHeight);
                                                            }
                                                        }
                                                    }

                                                    Color colFeature = m_colLayer;
                                                    if (!String.IsNullOrEmpty(m_szColorAttribute))
                                                    {
                                                        // Each distinct value gets a color the first time it
                                                        // appears, built from the layer's hash code and the
                                                        // number of colors handed out so far. Later features
                                                        // with the same value reuse that color. A null value
                                                        // is replaced by an empty string because dictionary
                                                        // keys can't be null.
                                                        object oDicKey = pReader.GetValue(m_mapAttributes[m_szColorAttribute]);
                                                        if (oDicKey == null)
                                                        {
                                                            oDicKey = string.Empty;
                                                        }
                                                        if (!_dicColor.TryGetValue(oDicKey, out colFeature))
                                                        {
                                                            colFeature = Shared.Classes.Tools.GetRandomColor(GetHashCode(), _dicColor.Count);
                                                            _dicColor.Add(oDicKey, colFeature);
                                                        }
                                                    }

                                                    float? fScale = null;
                                                    if (!String.IsNullOrEmpty(m_szScaleAttribute))
                                                    {
                                                        object tmp = pReader.GetValue(m_mapAttributes[m_szScaleAttribute]);
                                                        // Comma decimals become dots before conversion.
                                                        // DBNull leaves fScale null, meaning no per-feature
                                                        // scale. A string that still isn't a number throws
                                                        // in Convert.ToSingle.
                                                        if (tmp is string)
                                                        {
                                                            tmp = ((string)tmp).Replace(',', '.');
                                                        }
                                                        if (tmp is IConvertible && !(tmp is DBNull))
                                                        {
                                                            fScale = Convert.ToSingle(tmp, CultureInfo.InvariantCulture);
                                                        }
                                                    }

                                                    string szAction = "";
                                                    if (!String.IsNullOrEmpty(m_szActionAttribute))
                                                    {
                                                        string sz = Convert.ToString(pReader.GetValue(m_mapAttributes[m_szActionAttribute]));
                                                        if (!String.IsNullOrEmpty(sz))
                                                        {
                                                            szAction = sz;
                                                        }
                                                    }

                                                    string szSymbol = "";
                                                    // A symbol fixed on the layer overrides the
                                                    // per-feature symbol attribute.
                                                    if (!String.IsNullOrEmpty(m_szSymbol))
                                                    {
                                                        szSymbol = m_szSymbol;
                                                    }
                                                    else if (!String.IsNullOrEmpty(m_szSymbolAttribute))
                                                    {
                                                        string sz = Convert.ToString(pReader.GetValue(m_mapAttributes[m_szSymbolAttribute]));
                                                        if (!String.IsNullOrEmpty(sz))
                                                        {
                                                            szSymbol = sz;
                                                        }
                                                    }
                                                    
                                                    // The geometry blob is decoded with GaiaGeoReader
                                                    // keeping X, Y and Z. A zero-length blob produces no
                                                    // feature.
                                                    byte[] val = GetBytes(pReader, iGeomType);

                                                    if (val != null && val.Length > 0)
                                                    {
                                                        GaiaGeoReader reader = new GaiaGeoReader();
                                                        reader.HandleOrdinates = Ordinates.XYZ;
                                                        IGeometry geom = reader.Read(val);

                                                        CachedFeature pFeature = new CachedFeature();
                                                        // The absolute height mode is copied only when the
                                                        // layer uses it. Otherwise the feature keeps its
                                                        // default.
                                                        if (m_bUseAbsoluteHeightMode)
                                                        {
                                                            pFeature.AbsoluteMode = m_AbsoluteHeightMode;
                                                        }
                                                        pFeature.strId = iId;
                                                        pFeature.strLabel = szLabel;
                                                        pFeature.fRelativeHeight = fMaxHeight;
                                                        pFeature.colFeature = colFeature;
                                                        pFeature.fScale = fScale;
                                                        pFeature.strSymbol = szSymbol;
                                                        pFeature.pGeom = geom;
                                                        pFeature.strAction = szAction;
                                                        // Set for any new feature, so the UI is notified
                                                        // once per query and not per row.
                                                        bFeaturesAdded = true;

                                                        // AddCache runs inside a
                                                        // TemporaryReleaseExistingLock scope on
                                                        // m_mapFeatures.
                                                        using (new TemporaryReleaseExistingLock(m_mapFeatures))
                                                        {
                                                            AddCache(iId, pFeature);
                                                        }
                                                    }
                                                }
                                                if (bTerminate)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                                        bTerminate = true;
                                    }

                                    if (bTerminate)
                                        break;
                                }
                                catch (Exception ex)
                                {
                                    LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                                }
                            }
                        }
                        finally
                        {
                            // The source lock is released before notification. Notification
                            // happens only if a feature was added, so an empty or fully cached
                            // result triggers no update or render request.
                            m_pSource.UnLock();
                        }
                        if (bFeaturesAdded)
                        {
                            m_pFeatureTool.SignalUpdateFeatures();
                            m_pFeatureTool.RequestRender();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Error(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Setting SQLite's page cache size to 0 and then back to 2000 pages discards the pages
        /// cached so far. The layer's feature cache is then cleared too.
        /// </summary>
        protected override void PurgeQueryCache()
        {
            try
            {
                using (SQLiteCommand pStmt = new SQLiteCommand(@"PRAGMA cache_size = 0;", m_pDb.con))
                {
                    pStmt.ExecuteNonQuery();
                }

                using (SQLiteCommand pStmt = new SQLiteCommand(@"PRAGMA cache_size = 2000;", m_pDb.con))
                {
                    pStmt.ExecuteNonQuery();
                }

                ClearCache();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Always returns false. Attribute values are read synchronously through
        /// GetFeatureAttributes instead.
        /// </summary>
        public override bool RequestFeatureAttributes(uint iId)
        {
            return false;
        }
    }
}
