/*
 * Holds one row of a SQLite semantic metadata table: a column name, an optional description, a
 * value type and a function, tagged with a model URL, a database type and the row's position.
 * FromFile builds one object per row in read order, and that position later breaks ties when
 * sorting. Equality and hashing use the position and every property, while ordering uses only the
 * URL name, the database type and the position. Clone copies an entry under a new column name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Shared.CCF3;
using Shared.Semantic;

namespace MelnoNo.BasicRuntime.Semantic {
	public class SemanticMetadata : IComparable<SemanticMetadata>, IEquatable<SemanticMetadata> {
		private const string QueryMetadata = "SELECT * FROM semanticmetadata";
		private readonly int _iColumn;
		private string _columnNameClean;

		internal static IList<SemanticMetadata> FromFile(string strFilename, SQLiteConnection con, ModelUrl url, Databases.DatabaseType type) {
			var metadataInDatabase = new List<SemanticMetadata>();

			var cmd = con.CreateCommand();
			cmd.CommandText = QueryMetadata;

			// SequentialAccess requires columns to be read in ascending order, which
			// ReadFromReader follows from 0 to 3.
			var reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
			// Zero-based position counted per row as read, so the first row gets 0.
			var column = 0;
			while (reader.HasRows) {
				// The loop ends when Read returns false, so an empty table yields an empty list.
				if (!reader.Read()) {
					break;
				}

				var metadata = new SemanticMetadata(url, type, column++);
				metadata.ReadFromReader(reader);
				metadataInDatabase.Add(metadata);
			}
			return metadataInDatabase;
		}

		public Databases.DatabaseType DatabaseType { get; private set; }
		public ModelUrl Url { get; private set; }

		public string ColumnName { get; private set; }

		public string ColumnNameClean {
			get {
				// Computed once on first access and cached; Clone clears the cache so a renamed
				// copy recomputes it.
				if (_columnNameClean == null) {
					_columnNameClean = CleanColumnName.GetCleanColumnName(ColumnName);
				}
				return _columnNameClean;
			}
		}

		public string Description { get; private set; }
		public SemanticValueType ValueType { get; private set; }
		public SemanticFunction Function { get; private set; }

		public SemanticMetadata(ModelUrl url, Databases.DatabaseType type, int iColumn) {
			Url = url;
			DatabaseType = type;
			_iColumn = iColumn;
		}

		public override bool Equals(object obj) {
			if (obj is SemanticMetadata) {
				return Equals((SemanticMetadata)obj);
			}
			// Arguments that are not SemanticMetadata fall back to object's reference equality.
			return base.Equals(obj);
		}

		private void ReadFromReader(SQLiteDataReader reader) {
			ColumnName = reader.GetString(0);
			// If column 1 cannot be read as a string, for example when it is NULL, Description
			// stays null and reading goes on.
			try {
				Description = reader.GetString(1);
			} catch (Exception) {
			}
			ValueType = (SemanticValueType)reader.GetByte(2);
			Function = (SemanticFunction)reader.GetByte(3);
		}

		public int CompareTo(SemanticMetadata other) {
			if (other.Url != Url) {
				return Comparer<string>.Default.Compare(Url.Name, other.Url.Name);
			}
			if (other.DatabaseType != DatabaseType) {
				// Negated so higher database type values sort first: for types 2 and 1,
				// Compare(2,1) is 1, negated to -1.
				return -Comparer<int>.Default.Compare(Convert.ToInt32(DatabaseType), Convert.ToInt32(other.DatabaseType));
			}
			return Comparer<int>.Default.Compare(_iColumn, other._iColumn);
		}

		public override string ToString() {
			return ColumnName;
		}

		#region Implementation of IEquatable<SemanticMetadata>

		public bool Equals(SemanticMetadata other) {
			if (ReferenceEquals(other, null)) {
				return false;
			}
			if (ReferenceEquals(this, other)) {
				return true;
			}
			return other._iColumn == _iColumn &&
			       Equals(other.DatabaseType, DatabaseType) &&
			       Equals(other.Url, Url) &&
			       Equals(other.ColumnName, ColumnName) &&
			       Equals(other.Description, Description) &&
			       Equals(other.ValueType, ValueType) && Equals(other.Function, Function);
		}

		public override int GetHashCode() {
			// Unchecked lets the multiply by 397 wrap on overflow while mixing in each field in
			// turn.
			unchecked {
				int hashCode = _iColumn;
				hashCode = (hashCode * 397) ^ DatabaseType.GetHashCode();
				hashCode = (hashCode * 397) ^ (Url != null ? Url.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (ColumnName != null ? ColumnName.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (Description != null ? Description.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ ValueType.GetHashCode();
				hashCode = (hashCode * 397) ^ Function.GetHashCode();
				return hashCode;
			}
		}

		#endregion

		public SemanticMetadata Clone(string newColumnName) {
			// The shallow copy keeps URL, type and position, so the copy sorts beside the
			// original.
			var copy = (SemanticMetadata)MemberwiseClone();
			copy.ColumnName = newColumnName;
			copy._columnNameClean = null;
			return copy;
		}

		public static bool operator ==(SemanticMetadata left, SemanticMetadata right) {
			// Static object.Equals handles null operands before calling the Equals override.
			return Equals(left, right);
		}

		public static bool operator !=(SemanticMetadata left, SemanticMetadata right) {
			return !Equals(left, right);
		}
	}
}
