/*
 * Stores one POI search option, ShowMarkers, which stays true unless the stored project sets it
 * false.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Settings of the POI search tool.
    /// </summary>
    [Serializable]
    public class PoiSettings : ToolSettings
    {
        public PoiSettings()
        {
        }

        public PoiSettings(string className)
            : base(className)
        {
        }

        public bool ShowMarkers { get; set; } = true;
    }
}
