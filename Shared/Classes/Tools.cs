using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Shared.Classes
{
    /// <summary>
    /// Small helpers shared by all parts.
    /// </summary>
    public static partial class Tools
    {
        /// <summary>
        /// A set of flags of the enum T: flags are added, removed and tested one by one.
        /// </summary>
        public class Enum<T> where T : struct
        {
            private long _value;

            public Enum()
            {
            }

            public Enum(T value)
            {
                _value = Convert.ToInt64(value);
            }

            public Enum(Enum<T> other)
            {
                _value = other == null ? 0 : other._value;
            }

            /// <summary>The flags as the enum value.</summary>
            public T E
            {
                get { return (T)System.Enum.ToObject(typeof(T), _value); }
                set { _value = Convert.ToInt64(value); }
            }

            public void Add(T flags)
            {
                _value |= Convert.ToInt64(flags);
            }

            public void Remove(T flags)
            {
                _value &= ~Convert.ToInt64(flags);
            }

            /// <summary>Whether all the given flags are set (0 is set only when no flag is).</summary>
            public bool IsTypeSet(T flags)
            {
                long f = Convert.ToInt64(flags);
                return f == 0 ? _value == 0 : (_value & f) == f;
            }

            public static implicit operator T(Enum<T> e)
            {
                return e == null ? default(T) : e.E;
            }

            /// <summary>"name = value" of each value of T, one a line, to show which values are valid.</summary>
            public static string GetValidValuesAndNamesDescription()
            {
                StringBuilder sb = new StringBuilder();
                foreach (object v in System.Enum.GetValues(typeof(T)))
                    sb.AppendLine(System.Enum.GetName(typeof(T), v) + " = " + Convert.ToInt64(v));
                return sb.ToString();
            }

            public override bool Equals(object obj)
            {
                Enum<T> other = obj as Enum<T>;
                return other != null && other._value == _value;
            }

            public override int GetHashCode()
            {
                return _value.GetHashCode();
            }

            public override string ToString()
            {
                return E.ToString();
            }
        }
    }
}
