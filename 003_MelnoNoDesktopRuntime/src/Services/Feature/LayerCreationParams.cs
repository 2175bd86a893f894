using System;
using System.Collections.Generic;
using CityViewer.XML.Tools;
using Shared.Classes;

namespace MelnoNo.DesktopRuntime.Services.Feature
{
    /// <summary>
    /// One queued request of FeatureTool.CreateLayerAsync: the arguments of FeatureTool.CreateLayer,
    /// which the loading thread passes on unchanged. Strings that the caller leaves empty stay null.
    /// </summary>
    internal class LayerCreationParams
    {
        internal readonly FeatureTool pFeatureTool;
        internal String szName;
        internal String szSource;
        internal List<Pair<String, int>> LayerAttributes;
        internal String szLabelAttribute;
        internal String szHeightAttribute;
        internal String szScaleAttribute;
        internal String szColorAttribute;
        internal String szActionAttribute;
        internal String szSymbolAttribute;
        internal FEATURE_SOURCE_TYPE sourceType;
        internal String szUserPwd;
        internal Boolean bHideInitially;

        internal LayerCreationParams(FeatureTool featureTool)
        {
            pFeatureTool = featureTool;
        }
    }
}
