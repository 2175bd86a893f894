using System.Collections.Generic;
using System.Xml.Serialization;

namespace Shared.CCF3
{
    /// <summary>
    /// The geometry (or terrain texture) variants of a model, in index order.
    /// </summary>
    public class CompactCityModelModelVariant : List<CompactCityModelModelVariant.Variant>
    {
        /// <summary>
        /// A named variant and the object kinds its geometry uses (none for a variant that the
        /// runtime adds, such as a missing COMMON).
        /// </summary>
        public class Variant
        {
            [XmlAttribute]
            public string Name { get; set; }

            [XmlAttribute]
            public ObjectTypeBits UsedObjectTypes { get; set; }

            [XmlIgnore]
            public ObjectType UsedObjectTypesEnum
            {
                get { return new ObjectType(UsedObjectTypes); }
            }
        }
    }
}
