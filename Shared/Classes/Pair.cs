using System;
using System.Collections.Generic;

namespace Shared.Classes
{
    /// <summary>
    /// Two values held together; equal when both values are equal, so it serves as a dictionary key.
    /// </summary>
    [Serializable]
    public class Pair<T1, T2>
    {
        public T1 value1;
        public T2 value2;

        public Pair()
        {
        }

        public Pair(T1 value1, T2 value2)
        {
            this.value1 = value1;
            this.value2 = value2;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            Pair<T1, T2> other = obj as Pair<T1, T2>;
            if (other == null)
                return false;
            return EqualityComparer<T1>.Default.Equals(value1, other.value1)
                && EqualityComparer<T2>.Default.Equals(value2, other.value2);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int h1 = value1 == null ? 0 : EqualityComparer<T1>.Default.GetHashCode(value1);
                int h2 = value2 == null ? 0 : EqualityComparer<T2>.Default.GetHashCode(value2);
                return (h1 * 397) ^ h2;
            }
        }

        public override string ToString()
        {
            return "(" + value1 + ", " + value2 + ")";
        }
    }
}
