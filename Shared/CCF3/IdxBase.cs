using System;
using System.Collections.Generic;
using System.Globalization;

namespace Shared.CCF3
{
    /// <summary>
    /// Base of the two-dimensional grid indices of a model (blocks, segments, tiles, point cloud
    /// squares, overlay grids). An index never takes the value 0 on an axis: 1 is the first cell
    /// at or above the origin, -1 the first cell below it. The text form is "X_Y", the form the
    /// model's file names use (e.g. "3_-2.ccg"); the string constructors read it back.
    /// </summary>
    public abstract class IdxBase<T, THIS> : IEquatable<THIS> where T : IConvertible where THIS : IdxBase<T, THIS>
    {
        public T X { get; protected set; }
        public T Y { get; protected set; }

        protected IdxBase(T x, T y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Reads the first two '_'-separated numbers of a name such as "3_-2", "3_-2.ccg" or
        /// "3_-2_0_1.cct".
        /// </summary>
        protected IdxBase(string name)
        {
            int[] values = ParseValues(name, 2);
            X = (T)Convert.ChangeType(values[0], typeof(T), CultureInfo.InvariantCulture);
            Y = (T)Convert.ChangeType(values[1], typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The leading '_'-separated integers of a file name, up to the first '.' that follows a
        /// digit (a minus sign never contains a dot, so "-2.ccg" ends at ".ccg").
        /// </summary>
        protected static int[] ParseValues(string name, int count)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            string strName = System.IO.Path.GetFileName(name);
            string[] parts = strName.Split('_');
            if (parts.Length < count)
                throw new FormatException("Not an index: " + name);
            int[] values = new int[count];
            for (int i = 0; i < count; i++)
            {
                string part = parts[i];
                int iDot = part.IndexOf('.');
                if (iDot >= 0)
                    part = part.Substring(0, iDot);
                values[i] = int.Parse(part, NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
            return values;
        }

        public virtual bool Equals(THIS other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(other, this))
                return true;
            return other.GetType() == GetType()
                   && EqualityComparer<T>.Default.Equals(X, other.X)
                   && EqualityComparer<T>.Default.Equals(Y, other.Y);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as THIS);
        }

        public override int GetHashCode()
        {
            return (X.ToInt32(CultureInfo.InvariantCulture) * 397) ^ Y.ToInt32(CultureInfo.InvariantCulture);
        }

        public static bool operator ==(IdxBase<T, THIS> a, IdxBase<T, THIS> b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.Equals(b as THIS);
        }

        public static bool operator !=(IdxBase<T, THIS> a, IdxBase<T, THIS> b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return Convert.ToString(X, CultureInfo.InvariantCulture) + "_" + Convert.ToString(Y, CultureInfo.InvariantCulture);
        }
    }
}
