/*
 * Stores the shadow simulation's state: whether it is active, the sun time, the shadow range, the
 * opacity, whether shadows render always, and the edge smoothing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CityViewer.XML.Types;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Settings of the shadow simulation: sun time, shadow range, opacity and smoothing.
    /// </summary>
    [Serializable]
    public class ShadowSimulationSettings : ToolSettings
    {
        public ShadowSimulationSettings()
        {
        }

        public ShadowSimulationSettings(string className)
            : base(className)
        {
        }

        public bool Active { get; set; }

        /// <summary>
        /// The default is built with the object: month 6, day 21 at 12:00 in the local clock's
        /// current year. A stored Time replaces it on reading, so a project keeps its own year.
        /// </summary>
        public DateTime Time { get; set; } = new DateTime(DateTime.Now.Year, 6, 21, 12, 0, 0);

        public float Range { get; set; } = 500f;

        public float Opacity { get; set; } = 0.5f;

        public bool RenderAlways { get; set; }

        public ShadowSmoothingType SmoothingType { get; set; } = ShadowSmoothingType.Standard;
    }
}
