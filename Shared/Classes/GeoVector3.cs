/*
 * A mutable three-component vector with decimal components. The constructors bring in doubles,
 * arrays, other vertices or text, the static helpers do vector math on any IVertex, and the
 * operators always return new instances. Equality compares components exactly. ToString writes the
 * same comma-separated form that the string constructor reads back.
 */
using System;
using System.Globalization;
using Shared.Interfaces;

namespace Shared.Classes
{
    /// <summary>
    /// A geo coordinate or offset (X, Y, height) in decimal precision. Its text form is
    /// "x,y,z" in invariant culture, as the command line's pos= takes it.
    /// </summary>
    [Serializable]
    public class GeoVector3 : IVertex
    {
        public decimal X { get; set; }
        public decimal Y { get; set; }
        public decimal Z { get; set; }

        public GeoVector3()
        {
        }

        public GeoVector3(decimal x, decimal y, decimal z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>A 2D point's missing height (NaN, as NetTopologySuite gives it) is taken as 0.</summary>
        public GeoVector3(double x, double y, double z)
            : this((decimal)x, (decimal)y, double.IsNaN(z) ? 0m : (decimal)z)
        {
        }

        public GeoVector3(IVertex v)
            : this(v.X, v.Y, v.Z)
        {
        }

        public GeoVector3(IVector3double v)
            : this(v.X, v.Y, v.Z)
        {
        }

        /// <summary>
        /// The array needs at least two elements. A third becomes the height, and any further
        /// elements are ignored. The call goes through the double constructor, so a NaN height also
        /// becomes 0.
        /// </summary>
        public GeoVector3(double[] xyz)
            : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0d)
        {
        }

        public GeoVector3(decimal[] xyz)
            : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0m)
        {
        }

        /// <summary>Reads "x,y,z" (also separated by ';' or blanks); a missing z is 0.</summary>
        public GeoVector3(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            // RemoveEmptyEntries lets mixed or repeated separators work, so "1, 2;3" gives three
            // parts.
            string[] parts = text.Split(new[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || parts.Length > 3)
                throw new FormatException("Not a coordinate: " + text);
            // Invariant culture makes '.' the decimal point, and NumberStyles.Float accepts
            // exponents, so "1e3" gives 1000. A comma-decimal "1,5" splits into two numbers
            // instead.
            X = decimal.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture);
            Y = decimal.Parse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture);
            Z = parts.Length > 2 ? decimal.Parse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture) : 0m;
        }

        /// <summary>
        /// No decimal is larger, so a running minimum that starts here is lowered by the first
        /// point compared.
        /// </summary>
        public static GeoVector3 CreateMax()
        {
            return new GeoVector3(decimal.MaxValue, decimal.MaxValue, decimal.MaxValue);
        }

        public static GeoVector3 CreateMin()
        {
            return new GeoVector3(decimal.MinValue, decimal.MinValue, decimal.MinValue);
        }

        public static decimal Length(IVertex v)
        {
            // The squares are summed in decimal, which throws OverflowException once the sum
            // passes decimal's range. The root is taken in double, so very precise results lose
            // digits. For example, (3,4,0) gives 5.
            return (decimal)Math.Sqrt((double)(v.X * v.X + v.Y * v.Y + v.Z * v.Z));
        }

        /// <summary>Scales the vector in place to length 1; a zero vector stays zero.</summary>
        public static void Normalize(IVertex v)
        {
            // Zero length is checked first because dividing a decimal by zero throws. The passed
            // object itself is changed.
            decimal len = Length(v);
            if (len == 0m)
                return;
            v.X /= len;
            v.Y /= len;
            v.Z /= len;
        }

        public static GeoVector3 Cross(IVertex a, IVertex b)
        {
            // Right-handed cross product: the X axis crossed with the Y axis gives (0,0,1).
            return new GeoVector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static decimal Dot(IVertex a, IVertex b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        public GeoVector3 Clone()
        {
            return new GeoVector3(X, Y, Z);
        }

        public static GeoVector3 operator +(GeoVector3 a, GeoVector3 b)
        {
            return new GeoVector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static GeoVector3 operator -(GeoVector3 a, GeoVector3 b)
        {
            return new GeoVector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static GeoVector3 operator -(GeoVector3 a)
        {
            return new GeoVector3(-a.X, -a.Y, -a.Z);
        }

        public static GeoVector3 operator *(GeoVector3 a, decimal f)
        {
            return new GeoVector3(a.X * f, a.Y * f, a.Z * f);
        }

        public static GeoVector3 operator *(decimal f, GeoVector3 a)
        {
            return a * f;
        }

        public static GeoVector3 operator /(GeoVector3 a, decimal f)
        {
            // A zero divisor throws DivideByZeroException.
            return new GeoVector3(a.X / f, a.Y / f, a.Z / f);
        }

        public static bool operator ==(GeoVector3 a, GeoVector3 b)
        {
            // Both null, or the same instance, counts as equal; exactly one null counts as
            // unequal.
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(GeoVector3 a, GeoVector3 b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // Equals accepts any IVertex implementation, while == compares only two GeoVector3
            // values.
            IVertex v = obj as IVertex;
            return v != null && v.X == X && v.Y == Y && v.Z == Z;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (((X.GetHashCode() * 397) ^ Y.GetHashCode()) * 397) ^ Z.GetHashCode();
            }
        }

        public override string ToString()
        {
            // Decimal keeps trailing zeros, so a component of 1.50 prints as "1.50".
            return X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture) + "," + Z.ToString(CultureInfo.InvariantCulture);
        }
    }
}
