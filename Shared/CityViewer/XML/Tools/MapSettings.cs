using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Settings of the map tool: WMS services and layers, zoom and how the camera is marked.
    /// </summary>
    [Serializable]
    public class MapSettings : ToolSettings
    {
        public MapSettings()
        {
        }

        public MapSettings(string className)
            : base(className)
        {
        }

        /// <summary>How the camera is marked on the map.</summary>
        public enum LocationSymbol
        {
            None = 0,
            Circle,
            Frustum,
        }

        public List<ServiceListItem> Services { get; set; } = new List<ServiceListItem>();

        /// <summary>Index into <see cref="Services"/>; -1: none.</summary>
        public int SelectedService { get; set; } = -1;

        public List<string> SelectedLayers { get; set; } = new List<string>();

        public double LastZoom { get; set; }

        public bool AutoCenterMap { get; set; } = true;

        public bool RequestHqImageTiles { get; set; }

        public LocationSymbol CameraSymbol { get; set; } = LocationSymbol.Frustum;
    }
}
