using System;
using System.Collections.Generic;
using System.Drawing;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Text;
using Shared.Classes;
using Shared.CCF3;
using SlimMath;
using MelnoNo.BasicRuntime.Overlays;
using CityViewer.XML.Tools;
using CityViewer.XML.Types;
using Microsoft.Xna.Framework;
using MathHelper = Microsoft.Xna.Framework.MathHelper;
using Vector3 = SlimMath.Vector3;

namespace MelnoNo.DesktopRuntime.Services.Feature
{
    /// <summary>
    /// Represents a feature of a feature layer, which has been loaded to memory.
    /// </summary>
    public abstract class Feature : ISnapper
    {
        #region Member

        // The system-wide unique object identifier
        public uint Id { get; internal set; }

        /// <summary>
        /// Gets the name of the layer this feature belongs to.
        /// </summary>
        public string LayerName { get { return pLayer.Name; } }

        //Contains all the overlays which belong to this feature
        public readonly List<Overlay> vecOverlays = new List<Overlay>();

        //contains a list of all measure labels corresponding to this feature
        public readonly List<Text3D> vecMeasureLabels = new List<Text3D>();

        //label contains the label which is displayes above each feature
        internal Text3D pLabel;

        //the layer which corresponds to this feature
        internal FeatureLayer pLayer;

        //string containing the displayed name of the feature
        public string strLabel { get; internal set; }

        //the color of the feature
        internal Color colFeature;

        //the linear size of the feature
        public float fLength { get; internal set; }

        //the size of the surface of the feature
        public float fArea { get; internal set; }

        //step size for displaying scale dependent
        internal float? fScale;

        /// <summary>
        /// One entry per point of vecOriginalPoints; NaN marks a point whose terrain height is not
        /// known yet.
        /// </summary>
        internal float[] vecDGMHeight { get; private set; }

        internal IList<Vector3> vecOriginalPoints;

        //The height of the feature over the terrain; it is subtracted from the absolute height.
        internal float RelativeHeight;

        //The action, if the feature is clicked by the user
        public string szAction { get; internal set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Feature"/> class.
        /// </summary>
        internal Feature(FeatureLayer layer)
        {
            pLabel = null;
            pLayer = layer;
            fLength = 0;
            fArea = 0;
            fScale = null;
        }

        #endregion

        #region Methods

        public List<Pair<string, object>> GetAttributes()
        {
            return pLayer.GetFeatureAttributes(this);
        }

        /// <summary>
        /// Must run after vecOriginalPoints is set. Points whose terrain block is still loading
        /// keep NaN and get filled later by BlockReadyCallback.
        /// </summary>
        internal void FillvecDGMHeight()
        {
            vecDGMHeight = new float[vecOriginalPoints.Count];

            for (int i = 0; i < vecDGMHeight.Length; i++)
            {
                vecDGMHeight[i] = float.NaN;

                // Without a model every entry stays NaN and no callback is registered.
                CityModel pModel = pLayer.m_pFeatureTool._runtime.Model;
                if (pModel != null)
                {
                    HeightReturnQuality quality;
                    Location pLoc = new Location(vecOriginalPoints[i]);
                    float h = pModel.GetLevelAboveMeanSea(pLoc, out quality);
                    if (quality == HeightReturnQuality.NoError)
                        vecDGMHeight[i] = h;
                    else
                        pModel.RegisterCollisionLoadedCallback(pLoc, BlockReadyCallback, new Pair<Feature, int>(this, i));
                }
            }
        }

        /// <summary>
        /// Runs when a terrain block finishes loading; value2 must be the Pair registered in
        /// FillvecDGMHeight.
        /// </summary>
        private void BlockReadyCallback(object sender, BlockIdx value1, object value2)
        {
            Pair<Feature, int> pair = (Pair<Feature, int>)value2;

            Feature pOwner=pair.value1;
            int i=pair.value2;
            
            CityModel pModel = pOwner.pLayer.m_pFeatureTool._runtime.Model;
            if (pModel != null)
            {
                HeightReturnQuality quality;
                Location pLoc=new Location(pOwner.vecOriginalPoints[i]);
                // ErrorInValue is passed as the accepted quality here, and a result of exactly
                // ErrorInValue leaves the slot untouched.
                float h = pModel.GetLevelAboveMeanSea(pLoc, out quality, iMaxHeightType: HeightReturnQuality.ErrorInValue);
                if (quality == HeightReturnQuality.NoError)
                    pOwner.vecDGMHeight[i] = h;
                else 
                    if (quality!=HeightReturnQuality.ErrorInValue)
                        pOwner.vecDGMHeight[i] = h;
            }
        }


        /// <summary>
        /// Sets the color of the overlay.
        /// </summary>
        /// <param name="c">The color.</param>
        /// <param name="c2">The color for the following parts.</param>
        internal void SetOverlayColor(Color c, Color c2)
        {
            foreach (Overlay o in vecOverlays)
            {
                // Part 0 takes the main colour c; every further part takes c2.
                OverlayMaterial material = o.GetPartMaterial(0);
                material.AmbientColor = c;
                material.SpecularColor = c;
                material.DiffuseColor = c;
                // Colour alpha 0..255 maps to material alpha 0..1, e.g. A = 128 gives about 0.5.
                material.Alpha = (float)c.A / 255;
                o.SetPartMaterial(0, material);
                if (o.PartCount > 1)
                    for (int j = 1; j < o.PartCount; j++)
                    {
                        material = o.GetPartMaterial(j);
                        material.AmbientColor = c2;
                        material.SpecularColor = c2;
                        material.DiffuseColor = c2;
                        material.Alpha = (float)c2.A / 255;
                        o.SetPartMaterial(j, material);
                    }
            }
        }

        #endregion

        #region Selbstimplementierte Methoden

        /// <summary>
        /// Moves vecCollision to the nearest point within the snap radius and returns true; if none
        /// is close enough, vecCollision is left as it was and false is returned.
        /// </summary>
        protected bool SnapDistancePoint(float snapPoint, float snapLine, Location locStart, Vector3 dir, ref Vector3 vecCollision, ref float fDistance)
        {
            bool toReturn = false;

            float fBestDistance = Single.MaxValue;
            Vector3 vBest = vecCollision;
            int n = 0;
            foreach (Vector3 vec in vecOriginalPoints)
            {
                // n counts in step with the foreach so each point reads its own height.
                float fHeight = pLayer.GetHeight(this, n++);
                Vector3 dirPos = new Vector3(vec.X, fHeight, vec.Z);

                float fDist = (dirPos-vecCollision).Length;

                // The radius is the larger of the layer's point scale and snapPoint, so neither
                // can shrink it below the other.
                float maxSnapDist = MathHelper.Max(pLayer.GetScale(this, FEATURE_REPRESENTATION_TYPE.POINT), snapPoint);

                if (fDist < fBestDistance  &&  fDist < maxSnapDist)
                {
                    fBestDistance = fDist;

                    vBest = dirPos;

                    toReturn = true;
                }
            }

            vecCollision = vBest;

            return toReturn;
        }

        /// <summary>
        /// Picks the segment whose two end points have the smallest summed squared distance to
        /// vecCollision, then projects vecCollision onto that segment's line.
        /// </summary>
        protected bool SnapDistanceLine(float snapPoint, float snapLine, Location locStart, Vector3 dir, ref Vector3 vecCollision, ref float fDistance)
        {
            Vector3 I, II;

            {
                List<TaggedObject<float,int>> vecDistances = new List<TaggedObject<float,int>>(Math.Max(2, vecOriginalPoints.Count - 2));

                int n;
                Vector3 p,q;

                // Every segment from point 0 onwards is considered; fewer than two points give
                // no segment and false.
                for (n = 0; n < vecOriginalPoints.Count - 1; n++)
                {
                    p = vecOriginalPoints[n];
                    q = vecOriginalPoints[n+1];
                    I = new Vector3(p.X, pLayer.GetHeight(this, n), p.Z);
                    II = new Vector3(q.X, pLayer.GetHeight(this, n+1), q.Z);

                    // Example: ends at squared distances 4 and 9 score 13; the lowest score sorts
                    // first, with the segment start index as tag.
                    vecDistances.Add(new TaggedObject<float, int>((I - vecCollision).LengthSquared + (II - vecCollision).LengthSquared, n));
                }

                if (vecDistances.Count == 0)
                    return false;

                vecDistances.Sort();
                //jetzt für die günstigste Liniensegment berechnen, wo der beste Schnittpunkt wäre
                n = vecDistances[0].Tag;

                p = vecOriginalPoints[n];
                q = vecOriginalPoints[n + 1];
                I = new Vector3(p.X, pLayer.GetHeight(this, n), p.Z);
                II = new Vector3(q.X, pLayer.GetHeight(this, n + 1), q.Z);
            }

            //now calculate the direction of the line segment
            Vector3 vecLineSegment = II - I;

            //calculate the position on the line segment correesponing to vecImpact
            Vector3 vecTemp = vecCollision - I;

            //calculate the position of the point, which is orthogonally to the Impact direction
            Vector3 vecOrthogonalPoint = vecTemp - Vector3.Multiply(vecLineSegment, Vector3.Dot(vecTemp, vecLineSegment) / vecLineSegment.LengthSquared);

            //calculate the closest point
            Vector3 vecClosestPointTemp = vecCollision - vecOrthogonalPoint;

            //the distance
            float fDist = (vecClosestPointTemp - vecCollision).Length;

            // Same rule as for points: the larger of the layer's line scale and snapLine.
            float maxSnapDist = MathHelper.Max(pLayer.GetScale(this, FEATURE_REPRESENTATION_TYPE.LINE), snapLine);
            if (fDist < maxSnapDist)
            {
                vecCollision = vecClosestPointTemp;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tells, if and where the vector comes nearer to the feature than the given distance
        /// </summary>
        public virtual void SnapDistance(float snapPoint, float snapLine, Location locStart, Vector3 dir, ref Vector3 vecCollision, ref float fDistance)
        {
        }

        #endregion
    }
}
