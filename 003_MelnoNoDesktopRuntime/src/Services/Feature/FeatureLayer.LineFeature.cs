using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Text;
using MelnoNo.BasicRuntime.Utils.Xna;
using Shared.Classes;
using SlimMath;

namespace MelnoNo.DesktopRuntime.Services.Feature
{
	internal abstract partial class FeatureLayer
	{
		/// <summary>
		/// A line (or multi line) feature is one feature overlay along its geometry, drawn in the
		/// layer's line style and width. Its original points are the line's vertices, so heights
		/// and line snapping follow each of them; the label and the length label sit at the
		/// centroid.
		/// </summary>
		protected Feature BuildLineFeature(CachedFeature cFeat, List<Overlay> listOverlays)
		{
			Feature pFeature = new LineFeature(this);
			pFeature.Id = cFeat.strId;
			pFeature.strLabel = cFeat.strLabel;
			pFeature.colFeature = cFeat.colFeature;
			pFeature.fScale = cFeat.fScale;
			pFeature.RelativeHeight = cFeat.fRelativeHeight;

			var originalPoints = new List<Vector3>();
			foreach (var coord in cFeat.pGeom.Coordinates)
			{
				originalPoints.Add(new Location(new GeoVector3(coord.X, coord.Y, coord.Z)).Model);
			}
			pFeature.vecOriginalPoints = new ReadOnlyCollection<Vector3>(originalPoints.ToArray());

			SimpleFeatureOverlay pOverlay = m_pFeatureTool._OverlayFactory.CreateFeatureFromGeometry(cFeat.pGeom,
				ConverterXna.DrawingColorToXnaColor(cFeat.colFeature),
				Overlay.OverlayKind.STATIC, GetStyle(), GetScale(pFeature, FEATURE_REPRESENTATION_TYPE.LINE));
			pOverlay.Tag = pFeature;
			pFeature.vecOverlays.Add(pOverlay);

			IPoint pCentroid = cFeat.pGeom.Centroid;
			Location pos = new Location(pCentroid.X, pCentroid.Y, pCentroid.Z);
			if (!string.IsNullOrEmpty(cFeat.strLabel))
			{
				pFeature.pLabel = m_pFeatureTool._TextRenderingManager.CreateText("LINE", cFeat.strLabel, pos, false);
				pFeature.pLabel.Visible = m_bVisible && m_bLabelsVisible;
			}

			pFeature.fLength = (float)cFeat.pGeom.Length;
			if (pFeature.fLength > 0)
			{
				Text3D pTextLabel = m_pFeatureTool._TextRenderingManager.CreateText("LINE", pFeature.fLength.ToString("#.##", CultureInfo.InvariantCulture) + " m", pos, false);
				pTextLabel.Visible = m_bVisible && m_bMeasureVisible;
				pFeature.vecMeasureLabels.Add(pTextLabel);
			}

			return pFeature;
		}
	}
}
