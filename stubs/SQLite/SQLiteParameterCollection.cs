// Stand-in for System.Data.SQLite's SQLiteParameterCollection: a list of SQLiteParameter.
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace System.Data.SQLite
{
    public class SQLiteParameterCollection : DbParameterCollection
    {
        private readonly List<SQLiteParameter> _items = new List<SQLiteParameter>();

        internal IEnumerable<SQLiteParameter> Items { get { return _items; } }

        /// <summary>
        /// Every add appends, so a repeated name gives a second entry and both reach
        /// Mono.Data.Sqlite at execution, while System.Data.SQLite's Add replaces the parameter
        /// that already has that name.
        /// </summary>
        public SQLiteParameter Add(string parameterName, DbType dbType)
        {
            var p = new SQLiteParameter(parameterName, dbType);
            _items.Add(p);
            return p;
        }

        public SQLiteParameter AddWithValue(string parameterName, object value)
        {
            var p = new SQLiteParameter(parameterName, value);
            _items.Add(p);
            return p;
        }

        public new SQLiteParameter this[string parameterName]
        {
            get { return _items[IndexOf(parameterName)]; }
            set { _items[IndexOf(parameterName)] = value; }
        }

        public new SQLiteParameter this[int index]
        {
            get { return _items[index]; }
            set { _items[index] = value; }
        }

        public override int Count { get { return _items.Count; } }
        public override object SyncRoot { get { return ((ICollection)_items).SyncRoot; } }
        public override int Add(object value) { _items.Add((SQLiteParameter)value); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() { _items.Clear(); }
        public override bool Contains(object value) { return _items.Contains(value as SQLiteParameter); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)_items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
        public override int IndexOf(object value) { return _items.IndexOf(value as SQLiteParameter); }
        /// <summary>
        /// Names match case-sensitively here, while System.Data.SQLite compares parameter names
        /// ignoring case.
        /// </summary>
        public override int IndexOf(string parameterName) { return _items.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { _items.Insert(index, (SQLiteParameter)value); }
        public override void Remove(object value) { _items.Remove(value as SQLiteParameter); }
        public override void RemoveAt(int index) { _items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { _items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return _items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return this[parameterName]; }
        protected override void SetParameter(int index, DbParameter value) { _items[index] = (SQLiteParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { this[parameterName] = (SQLiteParameter)value; }
    }
}
