// Stand-in for System.Data.SQLite's SQLiteTransaction: hands on to Mono.Data.Sqlite.
using System.Data;
using System.Data.Common;

namespace System.Data.SQLite
{
    public class SQLiteTransaction : DbTransaction
    {
        internal readonly DbTransaction Inner;
        private readonly SQLiteConnection _connection;

        internal SQLiteTransaction(SQLiteConnection connection, DbTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        /// <summary>
        /// Connection still returns the connection after Commit or Rollback, while
        /// System.Data.SQLite's transaction returns null once it has ended.
        /// </summary>
        public new SQLiteConnection Connection { get { return _connection; } }
        protected override DbConnection DbConnection { get { return _connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
