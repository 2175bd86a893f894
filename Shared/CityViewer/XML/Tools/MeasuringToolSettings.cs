using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Settings of the measuring tool and the measurements of a project (nodes as WKB hex).
    /// </summary>
    [Serializable]
    public class MeasuringToolSettings : ToolSettings
    {
        public MeasuringToolSettings()
        {
        }

        public MeasuringToolSettings(string className)
            : base(className)
        {
        }

        /// <summary>One stored measurement.</summary>
        [Serializable]
        public class Measurement
        {
            public string Name { get; set; }

            /// <summary>The measuring mode (its number).</summary>
            public int MeasuringMode { get; set; }

            public float Width { get; set; }

            /// <summary>Colour as Converter.ColorToString writes it.</summary>
            public string Color { get; set; }

            public bool AlwaysOnTop { get; set; }

            /// <summary>The nodes as a WKB multipoint (XYZ), hex.</summary>
            public string WKB { get; set; }
        }

        public string LineColor { get; set; } = "1 0 0";

        public float LineWidth { get; set; } = 2f;

        public bool AlwaysOnTop { get; set; } = true;

        public bool CatchPoints { get; set; } = true;

        public bool CatchLines { get; set; } = true;

        public List<Measurement> Measurements { get; set; } = new List<Measurement>();
    }
}
