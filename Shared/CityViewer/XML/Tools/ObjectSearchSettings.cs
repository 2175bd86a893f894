/*
 * Stores the object search options: whether results are highlighted, and whether their number is
 * capped, with ResultCountLimit (100 by default) as the cap.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Settings of the object search tool.
    /// </summary>
    [Serializable]
    public class ObjectSearchSettings : ToolSettings
    {
        public ObjectSearchSettings()
        {
        }

        public ObjectSearchSettings(string className)
            : base(className)
        {
        }

        public bool HighlightResults { get; set; } = true;

        /// <summary>
        /// ResultCountLimit is kept even while LimitResults is false.
        /// </summary>
        public bool LimitResults { get; set; } = true;

        public int ResultCountLimit { get; set; } = 100;
    }
}
