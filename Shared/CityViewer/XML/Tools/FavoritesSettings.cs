/*
 * Stores whether the favourites tool shows its markers. XmlSerializer builds it through the
 * parameterless constructor, so ShowMarkers stays true unless the project stores false.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Settings of the favourites tool.
    /// </summary>
    [Serializable]
    public class FavoritesSettings : ToolSettings
    {
        public FavoritesSettings()
        {
        }

        public FavoritesSettings(string className)
            : base(className)
        {
        }

        public bool ShowMarkers { get; set; } = true;
    }
}
