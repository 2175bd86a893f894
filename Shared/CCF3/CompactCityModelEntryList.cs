using System.Collections.Generic;
using System.Xml.Serialization;

namespace Shared.CCF3
{
    /// <summary>
    /// The files of a model: ZCPList the geometry files (.zcg/.zcb, per block), ZCTList the
    /// texture files (.zct).
    /// </summary>
    public class CompactCityModelEntryList
    {
        [XmlArrayItem("Entry")]
        public List<CompactCityModelEntry> ZCPList { get; set; }

        [XmlArrayItem("Entry")]
        public List<CompactCityModelEntry> ZCTList { get; set; }
    }
}
