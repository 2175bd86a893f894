/*
 * Provides ArrayComparer, which orders equal-length arrays by their first unequal element, and
 * BufferedType, a lazily computed value. Reading Value after construction, MarkInvalid or Clear
 * raises RecalculateValue, which gets the current value in its event args and may replace it.
 */
using System;
using System.Diagnostics;
using Shared.Classes;

namespace MelnoNo.BasicRuntime.Overlays
{
	internal class ArrayComparer<T> : System.Collections.Generic.IComparer<T[]> where T : IComparable
	{
		#region IComparer<T[]> Members

		public Int32 Compare(T[] x, T[] y)
		{
			Debug.Assert(x.Length == y.Length);
			for (Int32 i=0 ;i<x.Length; i++)
			{
				if (!x[i].Equals(y[i]))
				{
					return x[i].CompareTo(y[i]);;
				}
			}
			return 0;
		}
		#endregion
	}
	
	public class BufferedType<T>
	{
		private T _value;
		private Boolean _bChanged = true;
		
		public  BufferedType(EventHandler<EventArgs<T>> callback)
		{
			_bChanged = true;
			RecalculateValue += callback;
		}

		public  T  Value {
			get
			{
				if (_bChanged)
					Refresh();
				return _value;
			}
		}

		public event EventHandler<EventArgs<T>> RecalculateValue;

		public  void  Refresh()
		{
			// The flag is cleared before the event is raised, so a handler that reads Value gets
			// the old value instead of recursing into Refresh.
			_bChanged = false;
			if (RecalculateValue != null)
			{
				EventArgs<T> e = new EventArgs<T>(_value);
				RecalculateValue(this, e);
				_value = e.Value;
			}
		}

		public  void  MarkInvalid()
		{
			_bChanged = true;
		}

		public  void  Clear()
		{
			_bChanged = true;
			_value = default(T);
		}
	}
}
