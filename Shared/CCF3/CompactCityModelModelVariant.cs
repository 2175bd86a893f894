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
        /// A named variant and the object kinds its geometry uses.
        /// </summary>
        public class Variant
        {
            [XmlAttribute]
            public string Name { get; set; }

            [XmlAttribute]
            public ObjectTypeBits UsedObjectTypes { get; set; }

            public Variant()
            {
                UsedObjectTypes = ObjectTypeBits.ALL;
            }

            [XmlIgnore]
            public ObjectType UsedObjectTypesEnum
            {
                get { return new ObjectType(UsedObjectTypes); }
            }
        }
    }
}
