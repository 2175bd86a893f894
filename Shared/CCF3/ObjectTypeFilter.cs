namespace Shared.CCF3
{
    /// <summary>
    /// The filter that decides which primitives of a geometry variant are drawn. A typed filter
    /// passes the object kinds in its bits (new ObjectTypeFilter(true) passes everything). A
    /// string-index filter asks its provider whether the object type group and subgroup of a
    /// primitive are enabled; Group and SubGroup name the entry whose change made it (-1: none).
    /// </summary>
    public class ObjectTypeFilter : ObjectType
    {
        private readonly IObjectTypeEnabledProvider _provider;
        private readonly int _iVariant;
        private readonly bool _bEverything;

        public int Group { get; private set; }
        public int SubGroup { get; private set; }

        /// <summary>
        /// A typed filter passing everything (true) or nothing (false).
        /// </summary>
        public ObjectTypeFilter(bool bEverything) : base(bEverything ? ObjectTypeBits.ALL : 0)
        {
            _bEverything = bEverything;
            Group = SubGroup = -1;
        }

        public ObjectTypeFilter(ObjectTypeFilter other) : base(other)
        {
            _provider = other._provider;
            _iVariant = other._iVariant;
            _bEverything = other._bEverything;
            Group = other.Group;
            SubGroup = other.SubGroup;
        }

        /// <summary>
        /// A string-index filter of a variant; bEverything tells that all groups are enabled.
        /// </summary>
        public ObjectTypeFilter(IObjectTypeEnabledProvider provider, int iVariant, bool bEverything) : base(ObjectTypeBits.ALL)
        {
            _provider = provider;
            _iVariant = iVariant;
            _bEverything = bEverything;
            Group = SubGroup = -1;
        }

        public ObjectTypeFilter(IObjectTypeEnabledProvider provider, int iVariant, int iGroup) : this(provider, iVariant, iGroup, -1)
        {
        }

        public ObjectTypeFilter(IObjectTypeEnabledProvider provider, int iVariant, int iGroup, int iSubGroup) : base(ObjectTypeBits.ALL)
        {
            _provider = provider;
            _iVariant = iVariant;
            Group = iGroup;
            SubGroup = iSubGroup;
        }

        public bool IsStringIndex
        {
            get { return _provider != null; }
        }

        public bool IsTyped
        {
            get { return _provider == null; }
        }

        public bool IsEverything
        {
            get { return _bEverything; }
        }

        /// <summary>
        /// True when objects of the given kinds pass a typed filter; a string-index filter
        /// decides per group only and passes every kind.
        /// </summary>
        public bool MatchesThisFilter(ObjectType type)
        {
            if (_bEverything || IsStringIndex)
                return true;
            return Contains(type);
        }

        /// <summary>
        /// True when a primitive of the given kinds and object type group passes the filter. A
        /// primitive without group (or subgroup) cannot be switched by group and always passes a
        /// string-index filter.
        /// </summary>
        public bool Matches(ObjectTypeBits bits, int iGroup, int iSubGroup)
        {
            if (_bEverything)
                return true;
            if (IsStringIndex)
                return iGroup < 0 || iSubGroup < 0 || _provider.IsGroupIndexEnabled(_iVariant, iGroup, iSubGroup);
            return (Bits & bits) == bits;
        }

        public override bool Equals(object obj)
        {
            ObjectTypeFilter other = obj as ObjectTypeFilter;
            if (other == null)
                return base.Equals(obj) && IsTyped;
            return base.Equals(obj) && other._provider == _provider && other._iVariant == _iVariant
                   && other._bEverything == _bEverything && other.Group == Group && other.SubGroup == SubGroup;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
