/*
 * Stores the point cloud and panorama tool's state: which of the two parts show, how the cloud is
 * drawn, sized and thinned, the height offsets, the panorama's alpha, gamma and placemarks, and
 * the last panorama with its zoom.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Settings of the point cloud and panorama tool.
    /// </summary>
    [Serializable]
    public class PointcloudPanoramaSettings : ToolSettings
    {
        public PointcloudPanoramaSettings()
        {
        }

        public PointcloudPanoramaSettings(string className)
            : base(className)
        {
        }

        public bool ShowActivated { get; set; }

        public bool ShowPointcloud { get; set; } = true;

        public bool ShowPanorama { get; set; } = true;

        public bool RenderInBackground { get; set; }

        public float PointcloudDistance { get; set; } = 100f;

        public int PointcloudRenderMode { get; set; }

        public int Pointsize { get; set; } = 2;

        /// <summary>
        /// Both alpha values default to 1, which is fully opaque.
        /// </summary>
        public float PointcloudAlpha { get; set; } = 1f;

        public bool PointDistanceThinning { get; set; } = true;

        public bool PointMovementThinning { get; set; } = true;

        /// <summary>
        /// Starts at 1 and is kept whether or not either thinning flag is on.
        /// </summary>
        public int ThinningFactor { get; set; } = 1;

        public float ColorRepetition { get; set; } = 1f;

        public float GlobalHeightOffset { get; set; }

        public float PanoramaHeightOffset { get; set; }

        public float PanoramaAlpha { get; set; } = 1f;

        public float PanoramaGamma { get; set; } = 1f;

        public float PanoramaPlacemarkRadius { get; set; } = 1f;

        public int PanoramaJumpStep { get; set; } = 1;

        public bool UsePanoramCircles { get; set; } = true;

        /// <summary>
        /// Starts at -1, below any index, so a new project remembers no panorama.
        /// </summary>
        public int LastPanoramaIndex { get; set; } = -1;

        public float LastPanoramaZoom { get; set; } = 1f;
    }
}
