using System;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// A WMS service of the map tool: its title and its URL (Value). Shown by its title.
    /// </summary>
    [Serializable]
    public class ServiceListItem
    {
        public ServiceListItem()
        {
        }

        public ServiceListItem(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? Value : Name;
        }
    }
}
