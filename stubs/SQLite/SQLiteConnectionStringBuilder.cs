// Stand-in for System.Data.SQLite's SQLiteConnectionStringBuilder (the keys that the project sets).
using System.Data.Common;

namespace System.Data.SQLite
{
    public class SQLiteConnectionStringBuilder : DbConnectionStringBuilder
    {
        public SQLiteConnectionStringBuilder() { }

        public SQLiteConnectionStringBuilder(string connectionString) { ConnectionString = connectionString; }

        public int Version
        {
            get { return TryGetValue("Version", out object v) ? Convert.ToInt32(v) : 3; }
            set { this["Version"] = value; }
        }

        public bool Pooling
        {
            get { return TryGetValue("Pooling", out object v) && Convert.ToBoolean(v); }
            set { this["Pooling"] = value; }
        }
    }
}
