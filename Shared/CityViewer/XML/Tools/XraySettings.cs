/*
 * Stores whether the x-ray view is on and its two transparencies, for buildings and terrain, each
 * 50 by default.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Settings of the x-ray tool (transparencies in percent).
    /// </summary>
    [Serializable]
    public class XraySettings : ToolSettings
    {
        public XraySettings()
        {
        }

        public XraySettings(string className)
            : base(className)
        {
        }

        public bool Active { get; set; }

        /// <summary>
        /// Plain ints with no clamping here, so a stored value outside 0 to 100 is kept as given.
        /// </summary>
        public int BuildingTransparency { get; set; } = 50;

        public int TransparencyTerrain { get; set; } = 50;
    }
}
