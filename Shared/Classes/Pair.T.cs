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
    }
}
