/*
 * Plain data holder for one feature's cached display and geometry values, with public fields and
 * no logic of its own.
 */
using System.Drawing;
using MelnoNo.BasicRuntime.CCF;
using Shared;
using CityViewer.XML;
using CityViewer.XML.Tools;
using Shared.Classes;
using CityViewer.XML.Types;


using SlimMath;
using MelnoNo.BasicRuntime.Overlays;

namespace MelnoNo.DesktopRuntime.Services.Feature
{
    /// <summary>
    /// Represents the cached data of a feature.
    /// </summary>
    internal class CachedFeature
    {
        public uint strId;
        /// <summary>
        /// Null leaves the height mode unset.
        /// </summary>
        public AbsoluteHeightMode? AbsoluteMode;
        public float fRelativeHeight;
        public string strLabel;
        public Color colFeature;
        /// <summary>
        /// Null means no scale; Feature's constructor also starts its own fScale as null.
        /// </summary>
        public float? fScale;
        public string strAction;
        public string strSymbol;
        public IGeometry pGeom;
    }
}
