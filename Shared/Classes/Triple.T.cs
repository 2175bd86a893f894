using System;

namespace Shared.Classes
{
    /// <summary>
    /// Three values of one type held together.
    /// </summary>
    [Serializable]
    public class Triple<T> : Triple<T, T, T>
    {
        public Triple()
        {
        }

        public Triple(T value1, T value2, T value3)
            : base(value1, value2, value3)
        {
        }
    }
}
