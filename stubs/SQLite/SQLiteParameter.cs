// Stand-in for System.Data.SQLite's SQLiteParameter: holds a name, type and value; SQLiteCommand
// hands them on to Mono.Data.Sqlite when it executes.
using System.Data;
using System.Data.Common;

namespace System.Data.SQLite
{
    public class SQLiteParameter : DbParameter
    {
        public SQLiteParameter() { }

        public SQLiteParameter(string parameterName, DbType dbType)
        {
            ParameterName = parameterName;
            DbType = dbType;
        }

        public SQLiteParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        /// <summary>
        /// DbType starts as String here, also for parameters built from a value, and ResetDbType
        /// returns it to String, while System.Data.SQLite leaves the type unset so that the value
        /// decides it; SQLiteCommand hands this String on to Mono.Data.Sqlite.
        /// </summary>
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override string SourceColumn { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override bool SourceColumnNullMapping { get; set; }
        public override int Size { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }
}
