using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Settings of the object tool: the selected objects and the model (UUID) they belong to.
    /// </summary>
    [Serializable]
    public class ObjectToolSettings : ToolSettings
    {
        public ObjectToolSettings()
        {
        }

        public ObjectToolSettings(string className)
            : base(className)
        {
        }

        public bool HightlightObjects { get; set; } = true;

        public List<string> SelectedObjects { get; set; } = new List<string>();

        public string SelectedObjectsInModelUUID { get; set; }
    }
}
