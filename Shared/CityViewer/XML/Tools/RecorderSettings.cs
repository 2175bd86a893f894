/*
 * Stores the recorder's setup: the frame size (640 by 480 by default), how the camera follows the
 * route (fixed speed or fixed total time, an optional fixed height above ground, and panning),
 * whether the route and waypoints are drawn, the intro and extro images with their durations, and
 * the logos placed on the video.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Settings of the video recorder.
    /// </summary>
    [Serializable]
    public class RecorderSettings : ToolSettings
    {
        public RecorderSettings()
        {
        }

        public RecorderSettings(string className)
            : base(className)
        {
        }

        public int VideoWidth { get; set; } = 640;

        public int VideoHeight { get; set; } = 480;

        public string CodecOptions { get; set; }

        /// <summary>
        /// UseFixedSpeed starts true and UseFixedTime false, so a new recorder uses CameraSpeed.
        /// Both flags are stored separately, and nothing here keeps them exclusive.
        /// </summary>
        public bool UseFixedSpeed { get; set; } = true;

        /// <summary>Camera speed in model units per second.</summary>
        public float CameraSpeed { get; set; } = 10f;

        public bool UseFixedTime { get; set; }

        /// <summary>Duration of the route in seconds.</summary>
        public float RouteTime { get; set; } = 60f;

        public bool UseFixedHeightAboveGround { get; set; }

        public float HeightAboveGround { get; set; } = 50f;

        public bool UseDynamicPanning { get; set; }

        public bool DisplayRoute { get; set; }

        public bool DisplayWaypoints { get; set; }

        public bool ShowIntro { get; set; }

        public string IntroImage { get; set; }

        public float IntroDuration { get; set; } = 3f;

        public bool ShowExtro { get; set; }

        public string ExtroImage { get; set; }

        public float ExtroDuration { get; set; } = 3f;

        public bool ScreenshotMaxMultisamping { get; set; }

        /// <summary>
        /// Each logo keeps its own path and position; a logo's position is bottom right unless set.
        /// </summary>
        public List<RecorderLogo> Logos { get; set; } = new List<RecorderLogo>();
    }
}
