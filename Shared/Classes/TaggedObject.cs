using System;
using System.Collections.Generic;

namespace Shared.Classes
{
    /// <summary>
    /// An object with a tag; sorts by the object (Obj), so a list of (distance, hit) entries
    /// sorted puts the smallest distance first. An instance also serves as the comparer.
    /// </summary>
    public class TaggedObject<TObj, TTag> : IComparable<TaggedObject<TObj, TTag>>, IComparable, IComparer<TaggedObject<TObj, TTag>>
    {
        public TObj Obj { get; set; }
        public TTag Tag { get; set; }

        public TaggedObject()
        {
        }

        public TaggedObject(TObj obj, TTag tag)
        {
            Obj = obj;
            Tag = tag;
        }

        public int CompareTo(TaggedObject<TObj, TTag> other)
        {
            if (other == null)
                return 1;
            return Comparer<TObj>.Default.Compare(Obj, other.Obj);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as TaggedObject<TObj, TTag>);
        }

        public int Compare(TaggedObject<TObj, TTag> x, TaggedObject<TObj, TTag> y)
        {
            if (x == null)
                return y == null ? 0 : -1;
            return x.CompareTo(y);
        }

        public override string ToString()
        {
            return Obj == null ? string.Empty : Obj.ToString();
        }
    }
}
