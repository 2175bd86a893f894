// Stand-in for System.Data.SQLite's SQLiteConnection: hands on to Mono.Data.Sqlite (Mono's GAC),
// with the members that the project calls. Extension loading is switched on at Open, so that
// "SELECT load_extension('mod_spatialite')" works as with the original library.
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Runtime.InteropServices;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public class SQLiteConnection : DbConnection
    {
        internal readonly SqliteConnection Inner;

        public SQLiteConnection() : this(string.Empty) { }

        public SQLiteConnection(string connectionString) { Inner = new SqliteConnection(connectionString); }

        /// <summary>
        /// parseViaFramework is ignored here, while System.Data.SQLite uses it to choose the
        /// framework's connection-string parser over its own.
        /// </summary>
        public SQLiteConnection(string connectionString, bool parseViaFramework) : this(connectionString) { }

        public override string ConnectionString
        {
            get { return Inner.ConnectionString; }
            set { Inner.ConnectionString = value; }
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }

        public override void Open()
        {
            Inner.Open();
            EnableLoadExtension();
            if (Spatialite.Initialized)
            {
                using (SQLiteCommand cmd = CreateCommand())
                {
                    cmd.CommandText = "SELECT load_extension('mod_spatialite');";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public override void Close() { Inner.Close(); }

        public new SQLiteTransaction BeginTransaction() { return new SQLiteTransaction(this, Inner.BeginTransaction()); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SQLiteTransaction(this, Inner.BeginTransaction(isolationLevel));
        }

        public new SQLiteCommand CreateCommand() { return new SQLiteCommand(this); }

        protected override DbCommand CreateDbCommand() { return CreateCommand(); }

        public static void ClearAllPools() { SqliteConnection.ClearAllPools(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }

        [DllImport("sqlite3")]
        private static extern int sqlite3_enable_load_extension(IntPtr db, int onoff);

        private void EnableLoadExtension()
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            object sql = typeof(SqliteConnection).GetField("_sql", flags)?.GetValue(Inner);
            object handle = sql?.GetType().GetField("_sql", flags)?.GetValue(sql);
            if (handle is CriticalHandle)
            {
                var ptr = (IntPtr)typeof(CriticalHandle).GetField("handle", flags).GetValue(handle);
                if (ptr != IntPtr.Zero)
                    sqlite3_enable_load_extension(ptr, 1);
            }
        }
    }
}
