using System;
using System.Data.SQLite;

namespace MelnoNo.BasicRuntime.Utils
{
    public static class SpatialiteUtils
    {
        public static void LoadSpatialite(SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                // this must be outside the transactionscope as this would destroy the natural transaction
                // otherwise, the 'load_extension' funciton would be undone by just executing the next command
                cmd.CommandText = "BEGIN;";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "SELECT load_extension('mod_spatialite');";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "COMMIT;";
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates a new connection to the SpatiaLite database. Also creates and opens a transaction. 
        /// It is the duty of the caller to close the created SQLiteConnection instance.
        /// </summary>                
        public static SQLiteConnection CreateConnection(string connectionString, bool bLoadSpatialite = true, bool bForceNoPooling = false)
        {
            // Always SQLite version 3; pooling is on unless bForceNoPooling is set.
            var connStrBuilderInit = new SQLiteConnectionStringBuilder(connectionString){Version = 3, Pooling = !bForceNoPooling};
            
            // The second argument lets the connection be copied from the builder string without
            // parsing it again.
            var conn = new SQLiteConnection(connStrBuilderInit.ConnectionString, true);
            try
            {
                if (conn.State == System.Data.ConnectionState.Closed)
                    conn.Open();
                if (bLoadSpatialite)
                    LoadSpatialite(conn);
            }
            catch (Exception)
            {
                // The connection is disposed before the error is rethrown, so a failed open or
                // extension load leaves no open handle.
                conn.Dispose();
                throw;
            }

            return conn;
        }        
    }
}
