using System;

namespace MelnoNo.BasicRuntime.Semantic
{

	/// <summary>
	/// Simple criteria to define a condition on one single metadata
	/// </summary>
	public class SimpleCriteria : QueryCriteria
	{

		/// <summary>
		/// The metadata type this criteria is dependent on
		/// </summary>
		public SemanticMetadata Metadata { get; set; }
		/// <summary>
		/// The criteria condition (used either with string or double values)
		/// </summary>
		public Object Operand { get; set; }
		/// <summary>
		/// The comparison operator
		/// </summary>
		public Operator Operator { get; set; }
	}

}
