using System;
using System.Globalization;
using System.Xml.Serialization;

namespace CityViewer.XML.Settings
{
    /// <summary>
    /// A camera position in a model: the model (path or URL), the camera's geo position and the
    /// geo point it looks at, both as "x,y,z" text; with ids of an object to jump to or highlight.
    /// Shown by its model and position.
    /// </summary>
    [Serializable]
    public class StartLocation
    {
        public StartLocation()
        {
        }

        public StartLocation(string model, decimal x, decimal y, decimal z, decimal targetX, decimal targetY, decimal targetZ)
        {
            Model = model;
            Location = ViewerSettings.VectorToString(x, y, z);
            Direction = ViewerSettings.VectorToString(targetX, targetY, targetZ);
            Date = DateTime.Now;
        }

        /// <summary>Path or URL of the model.</summary>
        [XmlAttribute]
        public string Model { get; set; }

        /// <summary>Camera position, "x,y,z".</summary>
        [XmlAttribute]
        public string Location { get; set; }

        /// <summary>The point the camera looks at, "x,y,z".</summary>
        [XmlAttribute]
        public string Direction { get; set; }

        [XmlAttribute]
        public string JumpToID { get; set; }

        [XmlAttribute]
        public string HighlightID { get; set; }

        [XmlAttribute]
        public DateTime Date { get; set; }

        public override bool Equals(object obj)
        {
            StartLocation other = obj as StartLocation;
            return other != null && other.Model == Model && other.Location == Location && other.Direction == Direction;
        }

        public override int GetHashCode()
        {
            return ((Model ?? string.Empty) + "|" + Location + "|" + Direction).GetHashCode();
        }

        public override string ToString()
        {
            string when = Date == DateTime.MinValue ? string.Empty : Date.ToString("g", CultureInfo.CurrentCulture) + " ";
            return when + (Location ?? string.Empty);
        }
    }
}
