using System;

namespace Shared.Classes
{
    /// <summary>
    /// Two values of one type held together.
    /// </summary>
    [Serializable]
    public class Pair<T> : Pair<T, T>
    {
        public Pair()
        {
        }

        public Pair(T value1, T value2)
            : base(value1, value2)
        {
        }

        /// <summary>Reads the text of ToString; null if it does not fit the type.</summary>
        public static new Pair<T> TryParse(string text)
        {
            Pair<T, T> p = Pair<T, T>.TryParse(text);
            return p == null ? null : new Pair<T>(p.value1, p.value2);
        }
    }
}
