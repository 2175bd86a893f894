using System;
using System.Collections.Generic;
using System.Globalization;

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
            if (other == null || other.GetType() != GetType())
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

        /// <summary>
        /// "value1_value2", numbers in invariant culture, so a name built from it ends in value2 (as
        /// the overlay part files' names do); TryParse reads it back.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}", value1, value2);
        }

        /// <summary>
        /// Reads the text of <see cref="ToString"/>, split at the last "_"; null if it does not fit
        /// the types.
        /// </summary>
        public static Pair<T1, T2> TryParse(string text)
        {
            int idx = text == null ? -1 : text.LastIndexOf('_');
            if (idx < 0)
                return null;
            try
            {
                return new Pair<T1, T2>(ConvertValue<T1>(text.Substring(0, idx)), ConvertValue<T2>(text.Substring(idx + 1)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Splits "(a, b, ..)" into count values; the separators are taken from the right, so the
        /// first value may itself hold ", ".
        /// </summary>
        internal static string[] SplitValues(string text, int count)
        {
            if (text == null)
                return null;
            text = text.Trim();
            if (!text.StartsWith("(") || !text.EndsWith(")"))
                return null;
            text = text.Substring(1, text.Length - 2);
            string[] parts = new string[count];
            for (int i = count - 1; i > 0; i--)
            {
                int idx = text.LastIndexOf(", ", StringComparison.Ordinal);
                if (idx < 0)
                    return null;
                parts[i] = text.Substring(idx + 2);
                text = text.Substring(0, idx);
            }
            parts[0] = text;
            return parts;
        }

        internal static T ConvertValue<T>(string text)
        {
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
                return (T)Enum.Parse(type, text);
            return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
