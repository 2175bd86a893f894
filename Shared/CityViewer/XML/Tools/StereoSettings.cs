using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Settings of the stereo view (distances in model units).
    /// </summary>
    [Serializable]
    public class StereoSettings : ToolSettings
    {
        public StereoSettings()
        {
        }

        public StereoSettings(string className)
            : base(className)
        {
        }

        public bool Active { get; set; }

        public float EyeDistance { get; set; } = 0.065f;

        public float FocalDistance { get; set; } = 10f;
    }
}
