using System.Collections.Generic;

namespace Shared.Classes
{
    /// <summary>
    /// Sorts objects naturally by their text (ToString), e.g. tagged objects by their name.
    /// </summary>
    public class NaturalComparer<T> : IComparer<T>
    {
        private readonly NaturalComparer _comparer = new NaturalComparer();

        public int Compare(T x, T y)
        {
            return _comparer.Compare(x == null ? null : x.ToString(), y == null ? null : y.ToString());
        }
    }
}
