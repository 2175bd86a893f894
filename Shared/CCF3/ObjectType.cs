namespace Shared.CCF3
{
    /// <summary>
    /// A set of object kinds (ObjectTypeBits), e.g. the kinds a geometry variant uses.
    /// </summary>
    public class ObjectType
    {
        public ObjectTypeBits Bits { get; protected set; }

        public ObjectType(ObjectTypeBits bits)
        {
            Bits = bits;
        }

        public ObjectType(ObjectType other)
        {
            Bits = other.Bits;
        }

        /// <summary>
        /// True when every kind of other is in this set.
        /// </summary>
        public bool Contains(ObjectType other)
        {
            return (Bits & other.Bits) == other.Bits;
        }

        public override bool Equals(object obj)
        {
            ObjectType other = obj as ObjectType;
            return other != null && other.Bits == Bits;
        }

        public override int GetHashCode()
        {
            return Bits.GetHashCode();
        }

        public override string ToString()
        {
            return Bits.ToString();
        }
    }
}
