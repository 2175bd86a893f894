using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Settings of the road condition tool: its workspace folder and user name.
    /// </summary>
    [Serializable]
    public class RoadConditionSettings : ToolSettings
    {
        public RoadConditionSettings()
        {
        }

        public RoadConditionSettings(string className)
            : base(className)
        {
        }

        public string PathWorkspace { get; set; }

        public string User { get; set; }
    }
}
