using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Settings of the address search: which search service is used.
    /// </summary>
    [Serializable]
    public class AddressSearchSettings : ToolSettings
    {
        public AddressSearchSettings()
        {
        }

        public AddressSearchSettings(string className)
            : base(className)
        {
        }

        /// <summary>The address search service.</summary>
        public enum Mode
        {
            Integrated = 0,
            Osm,
            Google,
        }

        public Mode SearchMode { get; set; } = Mode.Integrated;
    }
}
