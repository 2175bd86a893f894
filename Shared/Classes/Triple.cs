using System;
using System.Collections.Generic;
using System.Globalization;

namespace Shared.Classes
{
    /// <summary>
    /// Three values held together; equal when all three values are equal.
    /// </summary>
    [Serializable]
    public class Triple<T1, T2, T3>
    {
        public T1 value1;
        public T2 value2;
        public T3 value3;

        public Triple()
        {
        }

        public Triple(T1 value1, T2 value2, T3 value3)
        {
            this.value1 = value1;
            this.value2 = value2;
            this.value3 = value3;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            Triple<T1, T2, T3> other = obj as Triple<T1, T2, T3>;
            if (other == null)
                return false;
            return EqualityComparer<T1>.Default.Equals(value1, other.value1)
                && EqualityComparer<T2>.Default.Equals(value2, other.value2)
                && EqualityComparer<T3>.Default.Equals(value3, other.value3);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int h1 = value1 == null ? 0 : EqualityComparer<T1>.Default.GetHashCode(value1);
                int h2 = value2 == null ? 0 : EqualityComparer<T2>.Default.GetHashCode(value2);
                int h3 = value3 == null ? 0 : EqualityComparer<T3>.Default.GetHashCode(value3);
                return (((h1 * 397) ^ h2) * 397) ^ h3;
            }
        }

        /// <summary>"(value1, value2, value3)", numbers in invariant culture; TryParse reads it back.</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", value1, value2, value3);
        }

        /// <summary>Reads the text of <see cref="ToString"/>; null if it does not fit the types.</summary>
        public static Triple<T1, T2, T3> TryParse(string text)
        {
            string[] parts = Pair<T1, T2>.SplitValues(text, 3);
            if (parts == null)
                return null;
            try
            {
                return new Triple<T1, T2, T3>(Pair<T1, T2>.ConvertValue<T1>(parts[0]),
                    Pair<T1, T2>.ConvertValue<T2>(parts[1]), Pair<T1, T2>.ConvertValue<T3>(parts[2]));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
