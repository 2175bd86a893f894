using System;

namespace MelnoNo.BasicRuntime.Semantic
{
	/// <summary>
	/// A complex criteria concatenates simple criteria or other complex criteria using a specified operator.
	/// </summary>
	public class ComplexCriteria : QueryCriteria
	{
		/// <summary>
		/// Held as Object so either a SimpleCriteria or a ComplexCriteria can be stored. The fields
		/// are private and set only through the typed setters, so no other type ends up here;
		/// passing null leaves the operand unset.
		/// </summary>
		private Object _operand1;
		private Object _operand2;

		/// <summary>
		/// Sets the first operand using a simple criteria
		/// </summary>
		/// <param name="op">simple criteria</param>
		public void SetOperand1(SimpleCriteria op)
		{
			_operand1 = op;
		}

		/// <summary>
		/// Sets the first operand using a complex criteria
		/// </summary>
		/// <param name="op">complex criteria</param>
		public void SetOperand1(ComplexCriteria op)
		{
			_operand1 = op;
		}

		/// <summary>
		/// Sets the second operand using a simple criteria
		/// </summary>
		/// <param name="op">simple criteria</param>
		public void SetOperand2(SimpleCriteria op)
		{
			_operand2 = op;
		}

		/// <summary>
		/// Sets the second operand using a complex criteria
		/// </summary>
		/// <param name="op">complex criteria</param>
		public void SetOperand2(ComplexCriteria op)
		{
			_operand2 = op;
		}

		/// <summary>
		/// Gets the first operand
		/// </summary>
		/// <typeparam name="T"><see cref="SimpleCriteria"/> or <see cref="ComplexCriteria"/> </typeparam>
		/// <returns>first operand</returns>
		public T GetOperand1<T>()
		{
			// Throws InvalidCastException when T does not match the stored operand, so call
			// IsFirstSimple first. An unset operand is null, which casts to any reference type T.
			return (T)_operand1;
		}

		/// <summary>
		/// Gets the second operand
		/// </summary>
		/// <typeparam name="T"><see cref="SimpleCriteria"/> or <see cref="ComplexCriteria"/> </typeparam>
		/// <returns>second operand</returns>
		public T GetOperand2<T>()
		{
			return (T)_operand2;
		}

		/// <summary>
		/// Returns <code>true</code> if the first operand is a simple criteria
		/// </summary>
		/// <returns></returns>
		internal bool IsFirstSimple()
		{
			// False both for a ComplexCriteria and for an unset (null) operand.
			return _operand1 is SimpleCriteria;
		}

		/// <summary>
		/// Returns <code>true</code> if the second operand is a simple criteria
		/// </summary>
		/// <returns></returns>
		internal bool IsSecondSimple()
		{
			// False both for a ComplexCriteria and for an unset (null) operand.
			return _operand2 is SimpleCriteria;
		}

		/// <summary>
		/// The boolean operator that connects both criterias
		/// </summary>
		public BoolOperator Connector { get; set; }

		
	}

}
