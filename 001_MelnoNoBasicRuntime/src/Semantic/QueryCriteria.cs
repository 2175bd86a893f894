namespace MelnoNo.BasicRuntime.Semantic
{
	/// <summary>
	/// The base class for specifying criteria in a search query
	/// </summary>
	public abstract class QueryCriteria
	{

		#region Enums

		/// <summary>
		/// Boolean operator to connect two <see cref="QueryCriteria"/>
		/// </summary>
		public enum BoolOperator
		{
			/// <summary>
			/// AND
			/// </summary>
			AND,
			/// <summary>
			/// OR
			/// </summary>
			OR,
			// the names that the desktop viewer's object search uses (p002)
			And = AND,
			/// <summary>
			/// The aliases share the underlying values, so And == AND and Or == OR. Enum.ToString
			/// on such a value may return either name.
			/// </summary>
			Or = OR
		}

		/// <summary>
		/// Comparison operator used in simple criteria
		/// </summary>
		public enum Operator
		{
			/// <summary>
			/// =
			/// </summary>
			EQUALS,
			/// <summary>
			/// &gt;
			/// </summary>
			GREATER,
			/// <summary>
			/// &gt;=
			/// </summary>
			GREATER_THAN,
			/// <summary>
			/// &lt;
			/// </summary>
			LESS,
			/// <summary>
			/// &lt;=
			/// </summary>
			LESS_THAN,
			/// <summary>
			/// &lt;&gt;
			/// </summary>
			NOT_EQUAL,
			/// <summary>
			/// like compare operator
			/// </summary>
			MATCHES,
			// the names that the desktop viewer's object search uses (p002): its SQL gives GREATER_THAN ">",
			// GREATER ">=", LESS_THAN "<", LESS "<=", MATCHES "like"
			Equal = EQUALS,
			Equals = EQUALS,
			NotEqual = NOT_EQUAL,
			NotEquals = NOT_EQUAL,
			/// <summary>
			/// Greater is GREATER_THAN and GreaterEqual is GREATER, and Less is crossed the same
			/// way. Code comparing with either name sees the same numeric value, so change both
			/// sides together.
			/// </summary>
			Greater = GREATER_THAN,
			GreaterEqual = GREATER,
			GreaterEquals = GREATER,
			Less = LESS_THAN,
			LessEqual = LESS,
			LessEquals = LESS,
			Like = MATCHES,
			/// <summary>
			/// Like and Contains are the same value as MATCHES and cannot be told apart after
			/// parsing.
			/// </summary>
			Contains = MATCHES
		}
		#endregion

	}
}
