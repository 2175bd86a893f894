using System.Collections.Generic;
using Shared.Classes;

namespace MelnoNo.BasicRuntime.Semantic.Databases
{
	/// <summary>
	/// Result of a query
	/// </summary>
	public class QueryResult
	{
        #region Constructors

        /// <summary>
        /// Values always starts as an empty list, never null.
        /// </summary>
        public QueryResult()
        {
            Values = new List<Pair<SemanticMetadata, object>>();
        }

        /// <summary>
        /// The copy refers to the same Values list as the source. Items added through either object
        /// show up in both.
        /// </summary>
        public QueryResult( QueryResult result )
        {
            Tag = result.Tag;
            Location = result.Location;
            BoundingBox = result.BoundingBox;
            Id = result.Id;
            Values = result.Values;
        }
        #endregion
        
        #region Properties

        /// <summary>
		/// Tag of the query result.
		/// </summary>
		public object Tag { get; set; }
		/// <summary>
		/// sqlite id of result
		/// </summary>
		public string Id { get; protected internal set; }
		/// <summary>
		/// Location of result
		/// </summary>
		public Shared.Classes.Location Location { get; protected internal set; }
		/// <summary>
		/// Boundingbox of result
		/// </summary>
		public Geometry.BoundingBox3D BoundingBox{ get; protected internal set; }
		/// <summary>
		/// Values of the result
		/// </summary>
		public IList<Pair<SemanticMetadata, object>> Values { get; internal set; }

		#endregion
	}
}
