// Stand-in for System.Data.SQLite's SQLiteCommand: hands on to Mono.Data.Sqlite's SqliteCommand,
// passing the parameters on at each execution.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public class SQLiteCommand : DbCommand, ICloneable
    {
        private readonly SqliteCommand _inner = new SqliteCommand();
        private readonly SQLiteParameterCollection _parameters = new SQLiteParameterCollection();
        private SQLiteConnection _connection;
        private SQLiteTransaction _transaction;

        public SQLiteCommand() { }

        public SQLiteCommand(string commandText) { CommandText = commandText; }

        public SQLiteCommand(SQLiteConnection connection) { _connection = connection; }

        public SQLiteCommand(string commandText, SQLiteConnection connection)
        {
            CommandText = commandText;
            _connection = connection;
        }

        public SQLiteCommand(string commandText, SQLiteConnection connection, SQLiteTransaction transaction)
            : this(commandText, connection)
        {
            _transaction = transaction;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        /// <summary>
        /// Any CommandType is stored and then ignored, so the text always runs as SQL;
        /// System.Data.SQLite's setter throws NotSupportedException for anything but Text.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SQLiteConnection Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (SQLiteConnection)value; }
        }

        public new SQLiteTransaction Transaction
        {
            get { return _transaction; }
            set { _transaction = value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set { _transaction = (SQLiteTransaction)value; }
        }

        public new SQLiteParameterCollection Parameters { get { return _parameters; } }

        protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }

        protected override DbParameter CreateDbParameter() { return new SQLiteParameter(); }

        private SqliteCommand Prepared()
        {
            _inner.Connection = _connection?.Inner;
            _inner.Transaction = (SqliteTransaction)_transaction?.Inner;
            _inner.CommandText = CommandText;
            _inner.CommandTimeout = CommandTimeout;
            _inner.Parameters.Clear();
            foreach (SQLiteParameter p in _parameters.Items)
                _inner.Parameters.Add(new SqliteParameter(p.ParameterName, p.DbType) { Value = p.Value ?? DBNull.Value, Direction = p.Direction });
            return _inner;
        }

        /// <summary>A copy with the same text, connection, transaction and parameter values.</summary>
        public object Clone()
        {
            // The copy loses DesignTimeVisible, UpdatedRowSource and each parameter's size,
            // nullability and source column, all of which System.Data.SQLite's Clone carries over.
            var copy = new SQLiteCommand(CommandText, _connection, _transaction) { CommandTimeout = CommandTimeout, CommandType = CommandType };
            foreach (SQLiteParameter p in _parameters.Items)
                copy.Parameters.Add(new SQLiteParameter(p.ParameterName, p.DbType) { Value = p.Value, Direction = p.Direction });
            return copy;
        }

        public override void Prepare() { Prepared().Prepare(); }

        public override void Cancel() { _inner.Cancel(); }

        public override int ExecuteNonQuery() { return Prepared().ExecuteNonQuery(); }

        public override object ExecuteScalar() { return Prepared().ExecuteScalar(); }

        public new SQLiteDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }

        public new SQLiteDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new SQLiteDataReader(Prepared().ExecuteReader(behavior));
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return ExecuteReader(behavior); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
