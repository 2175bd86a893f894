/*
 * Manages one SQLite connection per vector layer of the owning VectorDataForm and answers the
 * form's queries against SpatiaLite tables: column lists, a feature's attributes by PK_UID, a
 * whole table as a DataTable, and one row's geometry. PrepareConnection registers connections in a
 * shared dictionary keyed by the layer wrapper. Apart from the static column listing, which opens
 * its own connection, every lookup reads its connection from that dictionary, so the layer must be
 * registered first. Before a save, Disconnect takes a layer's connection offline and queues it,
 * and DoneSaving then reconnects the queue or drops it when the form is closing. RemoveConnection
 * and ClearConnections dispose connections and forget them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.DesktopRuntime.Services.Feature;
using MelnoNo.DesktopViewer.Properties;
using CityViewer.XML.Tools;
using NetTopologySuite.IO;
using Shared.Classes;
using Shared.UI.Forms;

namespace MelnoNo.DesktopViewer.UI.Tools.VectorData
{
    internal class LayerDataManager
    {
        private readonly VectorDataForm _parent;
        /// <summary>
        /// Casts the parent's settings again on every access, so the layer list is always read from
        /// the form's current settings object; a settings object of another type throws
        /// InvalidCastException.
        /// </summary>
        private VectorDataSettings _settings => (VectorDataSettings) _parent.Settings;

        /// <summary>
        /// Holds one connection per layer wrapper. GetFeatureAttributes(int, string) searches it by
        /// connection string rather than by key.
        /// </summary>
        private readonly IDictionary<VectorDataSettings.LayerWrapper, DisconnectableSQLiteConnection> _dicDbConnections =
            new Dictionary<VectorDataSettings.LayerWrapper, DisconnectableSQLiteConnection>();

        /// <summary>
        /// Holds the connections Disconnect took offline during a save; it is null when none are
        /// pending, and DoneSaving resets it to null.
        /// </summary>
        private List<DisconnectableSQLiteConnection> _listPendingReconnects;

        private DataTable _lastTable;

        public LayerDataManager(VectorDataForm parent)
        {
            _parent = parent;
        }

        #region STATIC METHODS

        /// <summary>
        /// Doubles single quotes so a value can sit inside '...' in SQL, e.g. O'Brien becomes
        /// O''Brien; null stays null, which concatenates as nothing.
        /// </summary>
        private static string QuoteLiteral(string strValue)
        {
            return strValue?.Replace("'", "''");
        }

        /// <summary>
        /// Wraps a name in double quotes and doubles any quotes inside it, e.g. a"b becomes "a""b";
        /// null gives an empty quoted name.
        /// </summary>
        private static string QuoteIdentifier(string strName)
        {
            return "\"" + strName?.Replace("\"", "\"\"") + "\"";
        }

        public static List<Pair<string, int>> GetLayerAttributes(VectorDataSettings.LayerWrapper wrapper) {
            return GetLayerAttributes(wrapper.Source, wrapper.Name);
        }

        /// <summary>
        /// Lists a table's non-geometry columns with their 1-based positions, using a connection to
        /// the file at strSource that lasts only for this call.
        /// </summary>
        public static List<Pair<string, int>> GetLayerAttributes(string strSource, string strTableName)
        {
            var listRes = new List<Pair<string, int>>();
            using (var con = SpatialiteUtils.CreateConnection("Data source=" + strSource + "; Version=3;", false,
                true))
            {
                using (var cmd = new SQLiteCommand("PRAGMA table_info('" + QuoteLiteral(strTableName) + "');", con))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        var iIndex = 0;
                        while (reader.Read())
                        {
                            // The counter advances before the type check, so skipped geometry
                            // columns still use up a position: columns PK_UID, name, geom
                            // (POLYGON), height yield (PK_UID,1), (name,2), (height,4).
                            iIndex++;
                            var strTypeName = reader.GetString(2);
                            // Only these exact upper-case declared types are skipped; any other
                            // type, including a lowercase spelling or a generic GEOMETRY, is
                            // listed as an attribute.
                            switch (strTypeName)
                            {
                                case "POINT":
                                    continue;
                                case "POINT Z":
                                    continue;
                                case "POINT M":
                                    continue;
                                case "POINT ZM":
                                    continue;
                                case "MULTIPOINT":
                                    continue;
                                case "MULTIPOINT Z":
                                    continue;
                                case "MULTIPOINT M":
                                    continue;
                                case "MULTIPOINT ZM":
                                    continue;
                                case "LINESTRING":
                                    continue;
                                case "LINESTRING Z":
                                    continue;
                                case "LINESTRING M":
                                    continue;
                                case "LINESTRING ZM":
                                    continue;
                                case "MULTILINESTRING":
                                    continue;
                                case "MULTILINESTRING Z":
                                    continue;
                                case "MULTILINESTRING M":
                                    continue;
                                case "MULTILINESTRING ZM":
                                    continue;
                                case "POLYGON":
                                    continue;
                                case "POLYGON Z":
                                    continue;
                                case "POLYGON M":
                                    continue;
                                case "POLYGON ZM":
                                    continue;
                                case "MULTIPOLYGON":
                                    continue;
                                case "MULTIPOLYGON Z":
                                    continue;
                                case "MULTIPOLYGON M":
                                    continue;
                                case "MULTIPOLYGON ZM":
                                    continue;
                            } //switch

                            var strName = reader.GetString(1);
                            listRes.Add(new Pair<string, int>(strName, iIndex));
                        }
                    }
                }
            }
            return listRes;
        }

        #endregion

        #region MODIFY METHODS

        /// <summary>
        /// Finds each connection whose connection string equals strConnectionId and returns that
        /// layer's attributes for feature iId, headed by a layer/title pair. If several layers
        /// share the string, the last match wins; with no match the list is empty. Errors are shown
        /// in a dialog, and whatever was gathered so far is returned.
        /// </summary>
        public IList<Pair<string, object>> GetFeatureAttributes(int iId, string strConnectionId)
        {
            IList<Pair<string, object>> listRes = new List<Pair<string, object>>();
            try
            {
                //Find layer first that belongs to given connection id
                foreach (var pair in _dicDbConnections)
                    if (pair.Value.con.ConnectionString == strConnectionId)
                    {
                        var strIndex = iId.ToString();
                        // The overload below takes a layer position, so the wrapper is mapped back
                        // to its index in the settings list.
                        var iLayerIndex = _settings.Layers.IndexOf(pair.Key);
                        listRes = GetFeatureAttributes(strIndex, iLayerIndex);
                        if (listRes != null)
                            listRes.Insert(0, new Pair<string, object>(Resources.strLayer, pair.Key.Title));
                    }
            }
            catch (Exception exc)
            {
                TemplateMessageBox.ShowDialog(_parent, Resources.strError, exc, true);
            }
            return listRes;
        }

        /// <summary>
        /// Returns one column's value for the feature whose PK_UID equals strId. It returns null
        /// when the layer is not SpatiaLite, no row matches, the column is a blob, or any step
        /// throws; a thrown error is shown in a dialog.
        /// </summary>
        public object GetFeatureAttribute(string strId, int iLayerIndex, string strAttribute){
            try
            {
                var wrapper = _settings.Layers[iLayerIndex];
                if (wrapper.Type == FEATURE_SOURCE_TYPE.SPATIALITE)
                {
                    using (var cmd = _dicDbConnections[wrapper].con.CreateCommand())
                    {
                        // Parsing to int before concatenation means only a number reaches the SQL
                        // text; a non-numeric id throws FormatException, which is caught below.
                        var iId = Convert.ToInt32(strId);
                        cmd.CommandText = "SELECT " + QuoteIdentifier(strAttribute) + " FROM '" + QuoteLiteral(wrapper.Name) +
                                          "' WHERE PK_UID=" + iId +
                                          ";";

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                                //first user attribute
                                for (var i = 0; i < reader.FieldCount; i++)
                                    if (reader.GetDataTypeName(i).ToLower() != "byte[]")
                                    {
                                        return reader.GetValue(i);
                                    }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                TemplateMessageBox.ShowDialog(_parent, Resources.strError, exc, true);
            }
            return null;
        }

        /// <summary>
        /// Returns name/value pairs for every non-blob column of the row whose PK_UID equals strId,
        /// so blobs such as geometry are left out. The list is empty for non-SpatiaLite layers,
        /// unknown ids, a bad layer index, a missing connection, or any other error, which is shown
        /// in a dialog.
        /// </summary>
        public IList<Pair<string, object>> GetFeatureAttributes(string strId, int iLayerIndex)
        {
            var listRes = new List<Pair<string, object>>();
            try
            {
                var wrapper = _settings.Layers[iLayerIndex];
                if (wrapper.Type == FEATURE_SOURCE_TYPE.SPATIALITE)
                {
                    using (var cmd = _dicDbConnections[wrapper].con.CreateCommand())
                    {
                        var iId = Convert.ToInt32(strId);
                        cmd.CommandText = "SELECT * FROM '" + QuoteLiteral(wrapper.Name) +
                                          "' WHERE PK_UID=" + iId +
                                          ";";

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                                for (var i = 0; i < reader.FieldCount; i++)
                                    if (reader.GetDataTypeName(i).ToLower() != "byte[]")
                                        listRes.Add(new Pair<string, object>(reader.GetName(i), reader.GetValue(i)));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                TemplateMessageBox.ShowDialog(_parent, Resources.strError, exc, true);
            }
            return listRes;
        }

        /// <summary>
        /// Disposes every connection before emptying the dictionary, so no open connection is left
        /// without a key that reaches it.
        /// </summary>
        public void ClearConnections()
        {
            //Release all connections
            foreach (var conn in _dicDbConnections.Values)
                conn.Dispose();
            _dicDbConnections.Clear();
        }

        /// <summary>
        /// Registers a connection for the layer only once; a second call for the same wrapper keeps
        /// the first connection even if strSource differs.
        /// </summary>
        public void PrepareConnection(VectorDataSettings.LayerWrapper l, string strSource)
        {
            if (!_dicDbConnections.ContainsKey(l))
            {
                var con = DisconnectableSQLiteConnection.Get(strSource);
                _dicDbConnections.Add(l, con);
            }
        }

        /// <summary>
        ///     Called when saving is done
        /// </summary>
        /// <param name="bReconnect">Set to false if closing the form to skip reconnect</param>
        public void DoneSaving(bool bReconnect)
        {
            // Reconnects only when asked to; the list is cleared either way, so connections
            // disconnected before the form closes stay disconnected.
            if (_listPendingReconnects != null & bReconnect)
                foreach (var con in _listPendingReconnects)
                    con.Reconnect();
            _listPendingReconnects = null;
        }

        /// <summary>
        /// Takes the layer's connection offline and queues it for DoneSaving, creating the queue on
        /// first use; a layer without a connection is ignored.
        /// </summary>
        public void Disconnect(VectorDataSettings.LayerWrapper wrapper)
        {
            DisconnectableSQLiteConnection con;
            if (_dicDbConnections.TryGetValue(wrapper, out con))
            {
                con.Disconnect();
                if (_listPendingReconnects == null)
                    _listPendingReconnects = new List<DisconnectableSQLiteConnection>();
                _listPendingReconnects.Add(con);
            }
        }

        /// <summary>
        /// Disposes and forgets the layer's connection; unknown layers are ignored.
        /// </summary>
        public void RemoveConnection(VectorDataSettings.LayerWrapper l)
        {
            if (_dicDbConnections.ContainsKey(l))
            {
                _dicDbConnections[l].Dispose();
                _dicDbConnections.Remove(l);
            }
        }

        /// <summary>
        /// Loads all rows of the layer's table into dt, leaving out the last column reported by
        /// table_info, which TryGetRowGeometry reads as the geometry blob. Returns true whenever
        /// the layer has a connection, even if dt stays empty, and false with an empty table
        /// otherwise. Exceptions from these queries are not caught here.
        /// </summary>
        public bool GetDataTable(VectorDataSettings.LayerWrapper wrapper, out DataTable dt)
        {
            dt = new DataTable();
            if (_dicDbConnections.ContainsKey(wrapper)){
                var con = _dicDbConnections[wrapper];
                var columns = "";
                using (var cmd = con.con.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA table_info('" + QuoteLiteral(wrapper.Name) + "');";

                    using (var reader = cmd.ExecuteReader())
                    {
                        var items = new List<string>();
                        while (reader.Read()){
                            items.Add(reader.GetString(1));
                        }

                        // Stops one short of the end to leave out the last column: items a, b,
                        // geom give the column list "a","b".
                        for (var i = 0; i < items.Count - 1; i++){
                            if (string.IsNullOrEmpty(columns)){
                                columns = QuoteIdentifier(items[i]);
                            }else{
                                columns = columns + "," + QuoteIdentifier(items[i]);
                            }
                        }
                    }
                }
                // With no columns left there is nothing to select, so dt is returned with no
                // columns or rows.
                if (!string.IsNullOrEmpty(columns)){
                    using (var cmd = con.con.CreateCommand())
                    {
                        cmd.CommandText = "SELECT " + columns + " FROM '" + QuoteLiteral(wrapper.Name) + "'";
                        using (var reader = cmd.ExecuteReader()){
                            dt.Load(reader);
                        }
                    }
                }

                _lastTable = dt;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Re-reads the row whose first column equals the grid row's first value and parses that
        /// row's last column into a geometry. The first DataTable column comes from the first
        /// table_info column, which is why it serves as the row key. Returns false with a null
        /// geometry when the layer has no connection or no row matches.
        /// </summary>
        public bool TryGetRowGeometry(VectorDataSettings.LayerWrapper wrapper, DataRowView view, out IGeometry geom)
        {
            if (_dicDbConnections.ContainsKey(wrapper))
            {
                using (var cmd = _dicDbConnections[wrapper].con.CreateCommand())
                {
                        cmd.CommandText = "SELECT * FROM '" + QuoteLiteral(wrapper.Name) +
                                          "' WHERE " + QuoteIdentifier(view.Row.Table.Columns[0].ColumnName) + " = @value" +
                                          ";";
                        // The key value is bound as a parameter, so it needs no quoting.
                        cmd.Parameters.AddWithValue("@value", view.Row[0]);
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows){

                                // Only the first matching row is read.
                                reader.Read();
                                var buffer = new byte[1024]; // arbitrary buffer size
                                        using (var ms = new MemoryStream())
                                        {


                                            long bytesRead;
                                            long fieldOffset = 0;
                                            // GetBytes copies at most the buffer length from the
                                            // given offset and returns 0 at the end, so a
                                            // 2500-byte blob is read as 1024, 1024 and 452 bytes.
                                            while ((bytesRead = reader.GetBytes(reader.FieldCount - 1, fieldOffset, buffer, 0, buffer.Length)) > 0)
                                            {
                                                fieldOffset += bytesRead;
                                                ms.Write(buffer, 0, (int)bytesRead);
                                            }
                                            // Writing left the stream positioned at its end, so it
                                            // is rewound for the reader to start at the first
                                            // byte.
                                            ms.Position = 0;
                                            // Reads the SpatiaLite geometry blob, keeping X, Y and
                                            // Z ordinates.
                                            var gaiaReader = new GaiaGeoReader
                                            {
                                                HandleOrdinates = Ordinates.XYZ
                                            };
                                            geom = gaiaReader.Read(ms);
                                        }
                                return true;
                            }
                        }
                }
            }
            geom = null;
            return false;
        }
        #endregion
    }
}
