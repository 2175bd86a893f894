using System;
using System.Collections.Generic;
using System.Globalization;

namespace Shared.Classes
{
    /// <summary>
    /// Three values held together: a pair with a third value. Equal when all three values are
    /// equal.
    /// </summary>
    [Serializable]
    public class Triple<T1, T2, T3> : Pair<T1, T2>
    {
        public T3 value3;

        public Triple()
        {
        }

        public Triple(T1 value1, T2 value2, T3 value3)
            : base(value1, value2)
        {
            this.value3 = value3;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj) && EqualityComparer<T3>.Default.Equals(value3, ((Triple<T1, T2, T3>)obj).value3);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int h3 = value3 == null ? 0 : EqualityComparer<T3>.Default.GetHashCode(value3);
                return (base.GetHashCode() * 397) ^ h3;
            }
        }

        /// <summary>"(value1, value2, value3)", numbers in invariant culture; TryParse reads it back.</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", value1, value2, value3);
        }

        /// <summary>Reads the text of <see cref="ToString"/>; null if it does not fit the types.</summary>
        public static new Triple<T1, T2, T3> TryParse(string text)
        {
            string[] parts = SplitValues(text, 3);
            if (parts == null)
                return null;
            try
            {
                return new Triple<T1, T2, T3>(ConvertValue<T1>(parts[0]), ConvertValue<T2>(parts[1]), ConvertValue<T3>(parts[2]));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
