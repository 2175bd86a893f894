/*
 * Stores four overlay tool switches, all true by default: object highlighting, a locked scale
 * ratio, and the rotation and scaling guide lines.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Settings of the overlay tool.
    /// </summary>
    [Serializable]
    public class OverlaySettings : ToolSettings
    {
        public OverlaySettings()
        {
        }

        public OverlaySettings(string className)
            : base(className)
        {
        }

        /// <summary>
        /// A default applies whenever its element is absent from a stored project.
        /// </summary>
        public bool HighlightObjects { get; set; } = true;

        public bool LockScaleRatio { get; set; } = true;

        public bool ShowRotationLines { get; set; } = true;

        public bool ShowScalingLines { get; set; } = true;
    }
}
