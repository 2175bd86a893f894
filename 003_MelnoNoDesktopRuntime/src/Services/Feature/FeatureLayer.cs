/*
 * Holds one layer of geographic features and keeps the overlays and labels drawn for them in step
 * with the layer's settings. A loading thread started by StartLoadingThread runs the subclass's
 * LoadFeatures, which stages raw records through AddCache into m_mapCachedFeatures. Each
 * QueryFeatureOverlays call drains that staging map into Feature objects with overlays and labels,
 * and signals m_pevtWork when the requested area grows past the stored one. Setters for scale,
 * colour, visibility, selection and height walk m_mapFeatures under its lock and either adjust
 * existing overlays in place or call Update, which destroys every feature, resets the stored area
 * and asks the tool to reload. BeginTransaction and EndTransaction let callers batch several
 * setters into at most one Update, and once Dispose has nulled m_pSource most public methods
 * return at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Threading;
using SlimMath;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.BasicRuntime.Utils.Xna;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Text;
using MelnoNo.BasicRuntime.Geometry;
using CityViewer.XML.Tools;
using Shared.Classes;
using Shared.Interfaces;
using log4net;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;

namespace MelnoNo.DesktopRuntime.Services.Feature
{
	internal abstract partial class FeatureLayer : IDisposable
	{
		/// <summary>
		/// Layer scale used when no scale attribute is configured; the constructor picks this
		/// value, otherwise 1.0, and GetScale halves it again for point overlays.
		/// </summary>
		public const float DEFAULT_FEATURE_RADIUS = 0.2f;
		public const int DEFAULT_CIRCLE_SEGMENTS = 20;
		/// <summary>
		/// Default layer colour given as alpha, red, green, blue; the alpha of 178 leaves overlays
		/// partly transparent.
		/// </summary>
		public static readonly Color DEFAULT_FEATURE_COLOR = Color.FromArgb(178, 0, 0, 204);

		/// <summary>
		/// Set to null by Dispose, so most methods test it first and return early once the layer
		/// has been torn down.
		/// </summary>
		protected FeatureSource m_pSource = null;
		
		internal FeatureTool m_pFeatureTool = null;
		/// <summary>
		/// Starts false in the constructor and is not set to true anywhere in this class.
		/// </summary>
		protected bool m_bHasUsableId = false;
		/// <summary>
		/// While true, Update only records the request in m_bNeedsUpdate instead of rebuilding.
		/// </summary>
		protected bool m_bInTransaction = false;
		/// <summary>
		/// Set by Update during a transaction; EndTransaction checks it to run the deferred
		/// rebuild, and Update clears it.
		/// </summary>
		protected bool m_bNeedsUpdate = false;
		protected double m_dTileSize;
		protected string m_szName;
		protected string m_szTitle;
		protected string m_szSymbol;
		protected string m_szLabelAttribute;
		protected string m_szRelativeHeightAttributeName;
		protected string m_szScaleAttribute;
		protected string m_szColorAttribute;
		protected string m_szActionAttribute;
		protected string m_szSymbolAttribute;
		protected bool m_bVisible;
		protected bool m_bMeasureVisible;
		protected bool m_bLabelsVisible;
		protected bool m_bGeometryVisible;
		protected bool m_bToolTipVisible;
		protected bool m_bSelectable;
		protected float m_fScale;
		protected Color m_colLayer;
		protected bool m_bUseLayerHeightOffset;
		protected double m_dLayerHeightOffset;
		protected bool m_bUseAbsoluteHeightMode;
		protected AbsoluteHeightMode m_AbsoluteHeightMode;
		protected bool m_bUseRelativeHeightMode;
		protected RelativeHeightMode m_RelativeHeightMode;
		/// <summary>
		/// The area last handed to the loader through m_pevtWork; QueryFeatureOverlays signals new
		/// work only when a request reaches outside it, and Update resets all four to zero so the
		/// next query triggers a load again.
		/// </summary>
		protected double m_dQueryMinX;
		protected double m_dQueryMaxX;
		protected double m_dQueryMinY;
		protected double m_dQueryMaxY;
		protected POINT_REPRESENTATION_STYLE m_PointStyle;
		protected LINE_REPRESENTATION_STYLE m_LineStyle;
		protected POLYGON_REPRESENTATION_STYLE m_PolygonStyle;
		protected bool m_bIs3d;
		protected bool m_bIsMulti;
		protected FEATURE_REPRESENTATION_TYPE m_Type;

		/// <summary>
		/// Loading thread created by StartLoadingThread; Dispose stops it and sets it back to null.
		/// </summary>
		private Thread m_hThread = null;
		/// <summary>
		/// Built features keyed by feature id; most methods take this dictionary's own monitor
		/// while walking or changing it.
		/// </summary>
		protected readonly Dictionary<uint, Feature> m_mapFeatures;
		/// <summary>
		/// Ids of selected features; only the keys are used and the values are stored as null, so
		/// this acts as a set.
		/// </summary>
		protected readonly Dictionary<uint, object> m_mapSelectedFeatures;
		/// <summary>
		/// Set by Dispose before the work event is signalled.
		/// </summary>
		protected bool m_bTerminate;
		/// <summary>
		/// Staging area between the loader (AddCache, ClearCache) and the caller of
		/// QueryFeatureOverlays, which turns entries into features; access goes through this
		/// dictionary's monitor.
		/// </summary>
		private readonly Dictionary<uint, CachedFeature> m_mapCachedFeatures;
		/// <summary>
		/// Signalled when the query area grows and during Dispose, which needs the wake-up to stop
		/// the thread.
		/// </summary>
		protected readonly MelnoNo.BasicRuntime.Utils.EconomicResetEvent m_pevtWork;

		public string Name
		{
			get { return m_szName; }
		}

		public string LabelAttributeName
		{
			get { return m_szLabelAttribute; }
		}

		public string RelativeHeightAttributeName
		{
			get { return m_szRelativeHeightAttributeName; }
		}

		public string ScaleAttributeName
		{
			get { return m_szScaleAttribute; }
		}

		public string ColorAttributeName
		{
			get { return m_szColorAttribute; }
		}

		public string ActionAttributeName
		{
			get { return m_szActionAttribute; }
		}

		public string SymbolAttributeName
		{
			get { return m_szSymbolAttribute; }
		}

		public virtual string Title
		{
			get { return m_szTitle; }
			set
			{
				m_szTitle = value;
			}
		}

		public FeatureSource Source
		{
			get { return m_pSource; }
		}

		public string Symbol
		{
			get { return m_szSymbol; }
			set
			{
				m_szSymbol = value;
			}
		}

		public bool IsIdUsable
		{
			get { return m_bHasUsableId; }
		}

		public bool IsSelectable
		{
			get { return m_bSelectable; }
		}

		public bool IsVisible
		{
			get { return m_bVisible; }
		}

		public bool IsGeometryVisible
		{
			get { return m_bGeometryVisible; }
		}

		public bool AreLabelsVisible
		{
			get { return m_bLabelsVisible; }
		}

		public bool IsMeasureVisible
		{
			get { return m_bMeasureVisible; }
		}

		public bool IsToolTipVisible
		{
			get { return m_bToolTipVisible; }
		}

		public void SetToolTipVisible(bool bVisible)
		{
			m_bToolTipVisible = bVisible;
		}

		public float Scale
		{
			get { return m_fScale; }
			set
			{
				SetScale(value);
			}
		}

		public Color Color
		{
			get { return m_colLayer; }
			set
			{
				SetColor(value);
			}
		}

		public double LayerHeightOffset
		{
			get { return m_dLayerHeightOffset; }
		}


		public bool IsAbsoluteHeightModeEnabled
		{
			get { return m_bUseAbsoluteHeightMode; }
		}


		public bool IsRelativeHeightModeEnabled
		{
			get { return m_bUseRelativeHeightMode; }
		}

		public bool IsLayerHeightOffsetEnabled
		{
			get { return m_bUseLayerHeightOffset; }
		}

		public AbsoluteHeightMode AbsoluteHeightMode
		{
			get { return m_AbsoluteHeightMode; }
		}

		public RelativeHeightMode RelativeHeightMode
		{
			get { return m_RelativeHeightMode; }
		}

		public bool IsGeometry3d
		{
			get { return m_bIs3d; }
		}

		public FEATURE_REPRESENTATION_TYPE Type
		{
			get { return m_Type; }
		}

		/// <summary>
		/// Only initialises state; loading begins when a subclass calls StartLoadingThread.
		/// pFeatureTool must not be null because the block size is read from its runtime model
		/// here.
		/// </summary>
		public FeatureLayer(string pszName,
			string pszLabelAttribute, string pszHeightAttribute, string pszScaleAttribute, string pszColorAttribute, string pszActionAttribute, string pszSymbolAttribute,
			FeatureSource pSource, FeatureTool pFeatureTool,FEATURE_REPRESENTATION_TYPE type, bool bIs3d, bool bIsMulti)
		{
			m_mapCachedFeatures = new Dictionary<uint, CachedFeature>();

			m_szName = pszName;
			m_szTitle = pszName;
			m_mapFeatures = new Dictionary<uint, Feature>();
			m_mapSelectedFeatures = new Dictionary<uint, object>();
			m_pevtWork = new MelnoNo.BasicRuntime.Utils.EconomicResetEvent(false);
			m_pSource = pSource;
			m_pFeatureTool = pFeatureTool;
			m_Type = type;
			m_bIs3d = bIs3d;
			m_bIsMulti = bIsMulti;
			m_dTileSize = pFeatureTool._runtime.Model.BlockSize;

			m_bInTransaction = false;
			m_bNeedsUpdate = false;
			m_bHasUsableId = false;
			m_bUseAbsoluteHeightMode = true;
			// Relative height starts enabled only when a height attribute name is given; absolute
			// height mode is enabled unconditionally above.
			m_bUseRelativeHeightMode = pszHeightAttribute != null;

			m_szLabelAttribute = pszLabelAttribute;
			m_szRelativeHeightAttributeName = pszHeightAttribute;
			m_szScaleAttribute = pszScaleAttribute;
			m_szColorAttribute = pszColorAttribute;
			m_szActionAttribute = pszActionAttribute;
			m_szSymbolAttribute = pszSymbolAttribute;
			m_PointStyle = POINT_REPRESENTATION_STYLE.SPHERE;
			m_LineStyle = LINE_REPRESENTATION_STYLE.LINE_IN_AND_OUT;
			m_PolygonStyle = POLYGON_REPRESENTATION_STYLE.WIREFRAME;
			m_dQueryMinX = m_dQueryMinY = m_dQueryMaxX = m_dQueryMaxY = 0.0;
			m_bVisible = true;
			m_bLabelsVisible = true;
			m_bGeometryVisible = true;
			m_bToolTipVisible = true;
			m_bSelectable = true;
			m_bMeasureVisible = false;
			// With no scale attribute the layer scale is 0.2, so a point feature without its own
			// scale gets a sphere of 1 × 0.2 / 2 = 0.1 in GetScale; with a scale attribute the
			// per-feature value is multiplied by 1.0 instead.
			m_fScale = string.IsNullOrEmpty(m_szScaleAttribute) ? DEFAULT_FEATURE_RADIUS : 1.0f;
			m_colLayer = DEFAULT_FEATURE_COLOR;
			m_dLayerHeightOffset = 0;
		}

		public abstract List<Pair<string, object>> GetFeatureAttributes(Feature f);

		/// <summary>
		/// Selected features are drawn with the layer colour's luminance multiplied by 1.2;
		/// unselected ones use the layer colour unchanged.
		/// </summary>
		protected Color GetFeatureColor(bool bSelected)
		{
			return bSelected ? m_colLayer.ColorMultiplyLuminance(1.2f) : m_colLayer;
		}
		
		/// <summary>
		/// Entry point for the loading thread with the layer as its parameter; the catch logs the
		/// error so an exception from LoadFeatures does not escape the thread and end the process.
		/// </summary>
		protected static void LoadingThreadProcedure(object pParams)
		{
			try
			{
				((FeatureLayer)pParams).LoadFeatures();
			}
			catch (Exception pException)
			{
				LogManager.GetLogger(typeof(FeatureLayer)).Error(pException.Message, pException);
			}
		}

		protected abstract void LoadFeatures();
		
		/// <summary>
		/// Hook run by Update after the features are destroyed so a subclass can drop its own query
		/// results; the base does nothing.
		/// </summary>
		protected virtual void PurgeQueryCache()
		{
		}

		/// <summary>
		/// Transactions are not counted: a second BeginTransaction has no extra effect and the
		/// first EndTransaction ends the batch.
		/// </summary>
		public void BeginTransaction()
		{
			m_bInTransaction = true;
		}

		/// <summary>
		/// Runs a single Update if any Update was requested while the transaction was open.
		/// </summary>
		public void EndTransaction()
		{
			m_bInTransaction = false;

			if(m_bNeedsUpdate)
			{
				Update();
			}
		}
		
		/// <summary>
		/// Base layers cannot fetch attributes on demand and report false.
		/// </summary>
		public virtual bool RequestFeatureAttributes(uint iId)
		{
			return false;
		}

		/// <summary>
		/// Turns staged records into features and overlays, then decides whether the loader needs a
		/// larger area. Returns true when at least one new feature was added during this call.
		/// </summary>
		public bool QueryFeatureOverlays(double dMinX, double dMaxX, double dMinY, double dMaxY, List<Overlay> listOverlays)
		{
			bool bHasChanged = false;

			if (m_pSource == null)
				return bHasChanged;

			// Nothing is built or requested while the layer is hidden or while both geometry and
			// labels are hidden.
			if (!m_bVisible || (!m_bGeometryVisible && !m_bLabelsVisible))
				return bHasChanged;

			// TryEnter rather than lock so the caller never waits on the loader while it is adding
			// entries; if the map is busy the staged records are handled on a later call.
			if (Monitor.TryEnter(m_mapCachedFeatures))
			{
				bool bBulkInsertStarted = false;
				try
				{
					// One entry is taken per pass by breaking out of a foreach and removed
					// afterwards, because removing an entry during enumeration would throw.
					while (m_mapCachedFeatures.Count > 0)
					{
						CachedFeature pCachedFeature = null;

						foreach (var kvp in m_mapCachedFeatures)
						{
							pCachedFeature = kvp.Value;
							break;
						}

						if (pCachedFeature == null)
							break;

						Feature pFeature = null;

						// An id that already has a built feature is not rebuilt; its staged record
						// is just removed below.
						if (!m_mapFeatures.ContainsKey(pCachedFeature.strId))
						{
							// Bulk grid insertion starts lazily so calls that build nothing do not
							// open it; the finally block closes it only when it was opened.
							if (!bBulkInsertStarted)
							{
								m_pFeatureTool._OverlayFactory.BeginBulkGridInsert();
								m_pFeatureTool._OverlayFactory.BeginBulkGridManipulation();
								bBulkInsertStarted = true;
							}
							
							try
							{
								// The geometry dimension picks the builder; any other dimension
								// leaves pFeature null, so nothing is stored and the record is
								// still dropped.
								switch (pCachedFeature.pGeom.Dimension)
								{
									case Dimension.Point:
										pFeature = BuildPointFeature(pCachedFeature, listOverlays);
										break;
									case Dimension.Curve:
										pFeature = BuildLineFeature(pCachedFeature, listOverlays);
										break;
									case Dimension.Surface:
										pFeature = BuildPolygonFeature(pCachedFeature, listOverlays);
										break;
								}

								if (pFeature != null)
								{
									if (!string.IsNullOrEmpty(pCachedFeature.strAction))
									{
										pFeature.szAction = pCachedFeature.strAction;
									}
									// Heights are applied after building so the absolute, relative
									// and layer-offset settings in force now decide the overlay
									// positions.
									UpdateFeatureHeight(pFeature);
									m_mapFeatures[pCachedFeature.strId] = pFeature;
									bHasChanged = true;
								}
							}
							catch (Exception pException)
							{
								LogManager.GetLogger(GetType()).Error(pException.Message, pException);
							}
						}

						// Removal happens even when the build threw, so a record that cannot be
						// built is not retried forever by the while loop.
						m_mapCachedFeatures.Remove(pCachedFeature.strId);
					}
				}
				catch (Exception pException)
				{
					LogManager.GetLogger(GetType()).Error(pException.Message, pException);
				}
				finally
				{
					// The staging lock is released before the bulk operations are closed so
					// AddCache can resume as early as possible.
					Monitor.Exit(m_mapCachedFeatures);

					if (bBulkInsertStarted)
					{
						m_pFeatureTool._OverlayFactory.EndBulkGridManipulation();
						m_pFeatureTool._OverlayFactory.EndBulkGridInsert();
					}
				}
			}
			
			// The new area replaces the stored one rather than extending it. With stored X range
			// 0..100, a request for 50..150 exceeds the maximum and is stored; a later request for
			// 0..100 then falls below the new minimum of 50 and signals the loader again.
			if (dMinX < m_dQueryMinX || dMinY < m_dQueryMinY
				|| dMaxX > m_dQueryMaxX || dMaxY > m_dQueryMaxY)
			{
				m_dQueryMinX = dMinX;
				m_dQueryMinY = dMinY;
				m_dQueryMaxX = dMaxX;
				m_dQueryMaxY = dMaxY;

				EconomicResetEvent.SignalWork(m_pevtWork);
			}

			return bHasChanged;
		}

		/// <summary>
		/// Called when an overlay goes away; the overlay's Tag must hold its Feature, as the
		/// builders set it. The feature leaves m_mapFeatures, and its measure labels are cleared,
		/// only when its last overlay is gone.
		/// </summary>
		public void OnOverlayDisposed(Overlay pOverlay)
		{
			if (m_pSource == null)
				return;

			m_pSource.Lock();
			try
			{
				Feature pFeature = (Feature)pOverlay.Tag;
				pFeature.vecOverlays.Remove(pOverlay);

				Feature pFeatureRemove;
				if (pFeature.vecOverlays.Count == 0 && m_mapFeatures.TryGetValue(pFeature.Id, out pFeatureRemove))
				{
					pFeature.vecMeasureLabels.Clear();

					m_mapFeatures.Remove(pFeatureRemove.Id);
				}
			}
			catch (Exception pException)
			{
				LogManager.GetLogger(GetType()).Error(pException.Message, pException);
			}
			finally
			{
				m_pSource.UnLock();
			}
		}

		/// <summary>
		/// Teardown order: destroy features and unregister from the source, null the source and
		/// tool so other methods return early, drop staged records, then stop the loading thread.
		/// </summary>
		public virtual void Dispose()
		{
			try
			{
				if (m_pSource != null)
				{
					try
					{
						DestroyFeatures();
						m_pSource.UnregisterLayer(this);
					}
					catch (Exception pException)
					{
						LogManager.GetLogger(GetType()).Error(pException.Message, pException);
					}

					m_mapSelectedFeatures.Clear();
					m_pFeatureTool = null;
					m_pSource = null;
				}

				m_mapCachedFeatures.Clear();

				if (m_hThread != null)
				{
					// The flag is set before the event is signalled so the woken thread sees the
					// request to stop.
					m_bTerminate = true;
                    if (m_pevtWork != null)
                        EconomicResetEvent.SignalWork(m_pevtWork);
					// Waits up to 2000 ms for the thread to finish on its own before aborting it;
					// the final Join waits for the abort to complete.
					if (!m_hThread.Join(2000))
					{
						LogManager.GetLogger(GetType()).Debug("Calling" + m_hThread.Name + ".Abort() in SpatialLiteFeatureLayer.Dispose()");
						m_hThread.Abort();
					}
					m_hThread.Join();
					m_hThread = null;
				}
			}
			catch (Exception pException)
			{
				LogManager.GetLogger(GetType()).Error(pException.Message, pException);
			}
		}

		/// <summary>
		/// Non-positive or unchanged values are ignored. Point overlays are rescaled in place; if
		/// the scale of an other feature overlay cannot be changed in place, the whole layer is
		/// rebuilt through Update instead.
		/// </summary>
		protected void SetScale(float fScale)
		{
			if (m_pSource == null || fScale <= 0 || fScale == m_fScale)
				return;

			m_fScale = fScale;

			bool bNeedsUpdate = false;
			lock (m_mapFeatures)
			{
				m_pFeatureTool._OverlayFactory.BeginBulkGridManipulation();
				
				try
				{
					foreach (var kvp in m_mapFeatures)
					{
						Feature pFeature = kvp.Value;
						foreach (Overlay pOverlay in pFeature.vecOverlays)
						{
							if (pOverlay is SimpleFeatureOverlay)
							{
								// Example: going from a layer scale of 0.2 to 0.4 with a feature
								// scale of 2 sets the point overlay to 2 × 0.4 / 2 = 0.4.
								if (pOverlay is PointFeatureOverlay)
								{
									pOverlay.Scaling = new Vector3(GetScale(pFeature, FEATURE_REPRESENTATION_TYPE.POINT));
									continue;
								}

								// Polygon overlays receive their scale when they are created and
								// are left as they are here.
								if (pOverlay is PolygonalFeatureOverlay)
								{
									continue;
								}

								// Any other simple feature overlay cannot be rescaled here; the
								// flag triggers a full rebuild and break skips the remaining
								// overlays of this feature only.
								bNeedsUpdate = true;
								break;
							}

							// Circle and sphere prototypes get the point scale, all other
							// prototypes the geometry scale; both currently give the same value
							// from GetScale.
							OverlayPrototypeType nType = pOverlay.Prototype.Type;
							if (nType == OverlayPrototypeType.CIRCLE
								|| nType == OverlayPrototypeType.SPHERE)
							{
								pOverlay.Scaling = new Vector3(GetScale(pFeature, FEATURE_REPRESENTATION_TYPE.POINT));
							}
							else
							{
								pOverlay.Scaling = new Vector3(GetScale(pFeature, FEATURE_REPRESENTATION_TYPE.GEOMETRY));
							}
						}
					}
				}
				catch (Exception pException)
				{
					LogManager.GetLogger(GetType()).Error(pException.Message, pException);
				}
				finally
				{
					m_pFeatureTool._OverlayFactory.EndBulkGridManipulation();
				}
			}

			if(bNeedsUpdate)
			{
				Update();
			}
			else
			{
				m_pFeatureTool.RequestRender();
				m_pFeatureTool.OnFeatureLayersUpdated();
			}
		}

		/// <summary>
		/// Applies the new layer colour to every built feature, including selected ones, with one
		/// contrasting text colour computed for all of their labels.
		/// </summary>
		protected void SetColor(Color color)
		{
			if (m_pSource == null)
				return;

			m_colLayer = color;

			Color textColor = color.GetContrastTextColorFromBackColor();

			lock (m_mapFeatures)
			{
				try
				{
					foreach (var kvp in m_mapFeatures)
					{
						Feature pFeature = kvp.Value;
						pFeature.SetOverlayColor(m_colLayer, textColor);
					}
				}
				catch (Exception pException)
				{
					LogManager.GetLogger(GetType()).Error(pException.Message, pException);
				}
			}

			m_pFeatureTool.RequestRender();
			m_pFeatureTool.OnFeatureLayersUpdated();
		}

        /// <summary>
        /// Target height of overlay iOv of a feature: a base height from the absolute mode, plus or
        /// minus the feature's relative height, plus the layer offset. Example: DGM height 300,
        /// relative height 5 in ON mode and offset 2 give 307; with absolute mode off the base is
        /// 0. iOv indexes vecOriginalPoints and, in DGM mode, vecDGMHeight, which hold one entry
        /// per overlay.
        /// </summary>
        public float GetHeight(Feature pFeature, int iOv)
        {
            float height = 0;
            if (m_bUseAbsoluteHeightMode)
            {
                // Model positions hold the vertical axis in Y, so the original point's Y is its
                // stored height.
                float originalHeight = pFeature.vecOriginalPoints[iOv].Y;
                if (m_AbsoluteHeightMode == AbsoluteHeightMode.REAL)
                {
                    height = originalHeight;
                }
                else
                {
                    height = pFeature.vecDGMHeight[iOv];

                    // A missing DGM height arrives as NaN and is treated as ground level 0.
                    if (float.IsNaN(height))
                        height = 0;
                }
            }

            else
            {
                height = 0;
            }

            if (m_bUseRelativeHeightMode)
            {
                if (m_RelativeHeightMode == RelativeHeightMode.ON)
                {
                    height += pFeature.RelativeHeight;
                }
                else
                {
                    height -= pFeature.RelativeHeight;
                }
            }

            if (m_bUseLayerHeightOffset)
            {
                height += (float)m_dLayerHeightOffset;
            }

            return height;
        }

        /// <summary>
        /// Moves each overlay by the difference between its target height from GetHeight and its
        /// current model Y, then moves the labels by the average of those differences. Example: two
        /// overlays moved by 2 and 4 raise the label and measure labels by 6 / 2 = 3.
        /// </summary>
        private void UpdateFeatureHeight(Feature pFeature)
        {
            int i = 0;
            float fAdditionalHeight = 0;

            // DGM heights are filled only when first needed and when the absolute mode is not
            // REAL, because GetHeight reads them in that case.
            if (m_AbsoluteHeightMode != AbsoluteHeightMode.REAL && pFeature.vecDGMHeight == null)
            {
                pFeature.FillvecDGMHeight();
            }

            foreach (Overlay pOverlay in pFeature.vecOverlays)
            {
                float height = GetHeight(pFeature, i++);

                // Only the difference is applied, so calling this again with unchanged settings
                // moves nothing.
                float fDeltaZ = height - pOverlay.Position.Model.Y;
                if (fDeltaZ != 0)
                {
                    fAdditionalHeight += fDeltaZ;

                    // Circle and sphere overlays take the offset as a plain vector; other overlays
                    // take it wrapped in a Location, which is added to their position.
                    switch (pOverlay.Prototype.Type)
                    {
                        case OverlayPrototypeType.CIRCLE:
                        case OverlayPrototypeType.SPHERE:
                            {
                                Location position = pOverlay.Position;
                                position += new GeoVector3(0, 0, fDeltaZ);
                                pOverlay.Position = position;
                                break;
                            }
                        default:
                            {
                                Location position = pOverlay.Position;
                                position += new Location(new GeoVector3(0, 0, fDeltaZ));
                                pOverlay.Position = position;
                                break;
                            }
                    }
                }
            }

            if (pFeature.pLabel != null)
            {
                Location position = pFeature.pLabel.Position;
                // i now equals the number of overlays, so the label moves by the average shift of
                // the feature's overlays.
                pFeature.pLabel.Position = new Location(position.Geo.X, position.Geo.Y, position.Geo.Z + (decimal)(fAdditionalHeight / i));
            }

            if (pFeature.vecMeasureLabels != null)
            {
                foreach (Text3D measureLabel in pFeature.vecMeasureLabels)
                {
                    Location position = measureLabel.Position;
                    measureLabel.Position = new Location(position.Geo.X, position.Geo.Y, position.Geo.Z + (decimal)(fAdditionalHeight / i));
                }
            }
        }

        /// <summary>
        /// Recomputes the height of every built feature from the current modes; grid updates are
        /// batched between the bulk calls and the view is redrawn once at the end.
        /// </summary>
        public void UpdateHeights()
        {
            if (m_pSource == null)
                return;

            lock (m_mapFeatures)
            {
                m_pFeatureTool._OverlayFactory.BeginBulkGridManipulation();

                try
                {
                    foreach (var kvp in m_mapFeatures)
                    {
                        Feature pFeature = kvp.Value;

                        UpdateFeatureHeight(pFeature);
                    }
                }
                catch (Exception pException)
                {
                    LogManager.GetLogger(GetType()).Error(pException.Message, pException);
                }
                finally
                {
                    m_pFeatureTool._OverlayFactory.EndBulkGridManipulation();
                }
            }

            m_pFeatureTool.RequestRender();
            m_pFeatureTool.OnFeatureLayersUpdated();
        }

        /// <summary>
        /// Shifts everything by the change in effective layer offset instead of recomputing
        /// heights. Example: an old offset of 5 that was in use and a new enabled offset of 8 move
        /// by +3; disabling that offset moves by -5; no change returns early.
        /// </summary>
        protected void UpdateHeight(double oldOffset)
        {
            if (m_pSource == null)
                return;

            float relHeightOffset = (float)((m_bUseLayerHeightOffset ? m_dLayerHeightOffset : 0) - oldOffset);
            if (relHeightOffset == 0)
                return;

            lock (m_mapFeatures)
            {
                m_pFeatureTool._OverlayFactory.BeginBulkGridManipulation();

                try
                {
                    foreach (var kvp in m_mapFeatures)
                    {
                        Feature pFeature = kvp.Value;

                        foreach (Overlay pOverlay in pFeature.vecOverlays)
                        {
                            switch (pOverlay.Prototype.Type)
                            {
                                case OverlayPrototypeType.CIRCLE:
                                case OverlayPrototypeType.SPHERE:
                                    {
                                        Location position = pOverlay.Position;
                                        position += new GeoVector3(0, 0, relHeightOffset);
                                        pOverlay.Position = position;
                                        break;
                                    }
                                default:
                                    {
                                        Location position = pOverlay.Position;
                                        position += new Location(new GeoVector3(0, 0, relHeightOffset));
                                        pOverlay.Position = position;
                                        break;
                                    }

                            }
                        }

                        if (pFeature.pLabel != null)
                        {
                            // The label is moved through its model position, whose Y is the
                            // vertical axis.
                            Vector3 position = pFeature.pLabel.Position.Model;
                            pFeature.pLabel.Position = new Location(new Vector3(position.X, position.Y + relHeightOffset, position.Z));
                        }
                    }
                }
                catch (Exception pException)
                {
                    LogManager.GetLogger(GetType()).Error(pException.Message, pException);
                }
                finally
                {
                    m_pFeatureTool._OverlayFactory.EndBulkGridManipulation();
                }
            }

            m_pFeatureTool.RequestRender();
            m_pFeatureTool.OnFeatureLayersUpdated();
        }

        /// <summary>
        /// Collects every overlay, label and measure label and empties m_mapFeatures under its
        /// lock, then disposes the collected objects after the lock is released, inside bulk grid
        /// manipulation.
        /// </summary>
        protected void DestroyFeatures()
		{
			try
			{
				List<IDisposable> disposables = new List<IDisposable>();
				bool labelNeedTransaction = false;
				lock(m_mapFeatures)
				{
					foreach(var kvp in m_mapFeatures)
					{
						Feature pFeature = kvp.Value;
						foreach(Overlay pOverlay in pFeature.vecOverlays)
						{
							disposables.Add(pOverlay);
						}

						pFeature.vecOverlays.Clear();

						if(pFeature.pLabel != null)
						{
							disposables.Add(pFeature.pLabel);
                            labelNeedTransaction = true;
							pFeature.pLabel = null;
						}

						foreach(Text3D text3d in pFeature.vecMeasureLabels)
						{
							disposables.Add(text3d);
                            labelNeedTransaction = true;
						}

						pFeature.vecMeasureLabels.Clear();
					}

					m_mapFeatures.Clear();
				}

				m_pFeatureTool._OverlayFactory.BeginBulkGridManipulation();
				// The text bulk manipulation is opened only when at least one label or measure
				// label is being disposed, and the finally block closes it under the same
				// condition.
				if (labelNeedTransaction)
					m_pFeatureTool.BeginBulkManipulation();

				try
				{
					foreach (IDisposable disposable in disposables)
					{
						disposable.Dispose();
					}
				}
				finally
				{
					if (labelNeedTransaction)
						m_pFeatureTool.EndBulkManipulation();
					m_pFeatureTool._OverlayFactory.EndBulkGridManipulation();
				}
			}
			catch (Exception pException)
			{
				LogManager.GetLogger(GetType()).Error(pException.Message, pException);
			}
		}


		/// <summary>
		/// Full rebuild: destroys all features, lets the subclass purge its query cache, zeroes the
		/// stored query area so the next QueryFeatureOverlays call signals the loader, and asks the
		/// tool to refresh. Inside a transaction it only records that a rebuild is due.
		/// </summary>
		public void Update()
		{
			if (m_pSource == null)
				return;

			if(m_bInTransaction)
			{
				m_bNeedsUpdate = true;
				return;
			}
			
			try
			{
				try
				{
					DestroyFeatures();
				}
				catch (Exception pException)
				{
					LogManager.GetLogger(GetType()).Error(pException.Message, pException);
				}

				try
				{
					PurgeQueryCache();
				}
				catch (Exception pException)
				{
					LogManager.GetLogger(GetType()).Error(pException.Message, pException);
				}
				// A zero area means any later request with a positive maximum or a negative
				// minimum counts as growth.
				m_dQueryMinX = m_dQueryMaxX = m_dQueryMinY = m_dQueryMaxY = 0.0F;
				m_pFeatureTool.SignalUpdateFeatures();
				m_pFeatureTool.RequestRender();
			}
			catch (Exception pException)
			{
				LogManager.GetLogger(GetType()).Error(pException.Message, pException);
			}

			m_bNeedsUpdate = false;
		}
		
		public void UpdateText()
		{
			lock (m_mapFeatures)
			{
				try
				{
					foreach (var kvp in m_mapFeatures)
					{
						Feature pFeature = kvp.Value;
						if (pFeature.pLabel != null)
						{
							Debugger.Break();
						}

						foreach (Text3D label in pFeature.vecMeasureLabels)
						{
							Debugger.Break();
						}
					}
				}
				catch (Exception pException)
				{
					LogManager.GetLogger(GetType()).Error(pException.Message, pException);
				}
			}
		}

		/// <summary>
		/// Reads only the selection set, so an id can be reported as selected even when its feature
		/// is not built.
		/// </summary>
		public bool IsFeatureSelected(uint iId)
		{
			if (m_pSource == null)
				return false;

			bool selected = false;
			lock (m_mapSelectedFeatures)
			{
				selected = m_mapSelectedFeatures.ContainsKey(iId);
			}

			return selected;
		}

		/// <summary>
		/// Restores the layer colour on every built feature that is selected and clears the whole
		/// selection set; bSilent suppresses the OnFeatureSelected notifications. m_mapFeatures is
		/// locked before m_mapSelectedFeatures, the same order SetFeatureSelected uses.
		/// </summary>
		public void UnselectAllFeatures(bool bSilent)
		{
			if (m_pSource == null)
				return;

			lock (m_mapFeatures)
			{
				try
				{
					Color textColor = m_colLayer.GetContrastTextColorFromBackColor();
					foreach(var kvp in m_mapFeatures)
					{
						Feature pFeature = kvp.Value;
						try
						{
							lock (m_mapSelectedFeatures)
							{
								if (m_mapSelectedFeatures.ContainsKey(pFeature.Id))
								{
									pFeature.SetOverlayColor(m_colLayer, textColor);
									if(m_pFeatureTool != null && !bSilent)
									{
										m_pFeatureTool.OnFeatureSelected(pFeature.Id, m_pFeatureTool.GetLayerIndex(this), false, pFeature.szAction);
									}
								}
							}
						}
						catch(Exception pException)
						{
							LogManager.GetLogger(GetType()).Error("m_szName:" + pException.Message, pException);
						}
					}

					// Selected ids without a built feature are dropped here as well, without any
					// notification.
					lock (m_mapSelectedFeatures)
					{
						m_mapSelectedFeatures.Clear();
					}
				}
				catch (Exception pException)
				{
					LogManager.GetLogger(GetType()).Error("m_szName:" + pException.Message, pException);
				}
			}
		}

		/// <summary>
		/// Returns 0 when the id has no built feature; the length is set by the polygon builder.
		/// </summary>
		public float GetFeatureLength(uint iId)
		{
			float fLength = 0.0f;

			lock (m_mapFeatures)
			{
				try
				{
					Feature pFeature;
					if (m_mapFeatures.TryGetValue(iId, out pFeature))
					{
						fLength = pFeature.fLength;
					}
				}
				catch (Exception pException)
				{
					LogManager.GetLogger(GetType()).Error(pException.Message, pException);
				}
			}

			return fLength;
		}

		/// <summary>
		/// Returns 0 when the id has no built feature; the area is set by the polygon builder.
		/// </summary>
		public float GetFeatureArea(uint iId)
		{
			float fArea = 0.0f;

			lock (m_mapFeatures)
			{
				try
				{
					Feature pFeature;
					if (m_mapFeatures.TryGetValue(iId, out pFeature))
					{
						fArea = pFeature.fArea;
					}
				}
				catch (Exception pException)
				{
					LogManager.GetLogger(GetType()).Error(pException.Message, pException);
				}
			}

			return fArea;
		}

        /// <summary>
        /// Each style is taken only when it lies inside its enum range, so a caller can pass an
        /// out-of-range value to keep a style unchanged. The layer is rebuilt only when at least
        /// one style actually changed; listeners are notified in every case past the source check.
        /// </summary>
        public void SetStyle(POINT_REPRESENTATION_STYLE iPointStyle, LINE_REPRESENTATION_STYLE iLineStyle, POLYGON_REPRESENTATION_STYLE iPolygonStyle)
		{
			if (m_pSource == null)
				return;

			var bUpdateFeatures = false;
			try
			{
				// The range checks depend on the enum order: SPHERE through SYMBOL,
				// LINE_IN_AND_OUT through LINE_OUT, POLYGON through WIREFRAME.
				if (iPointStyle >= POINT_REPRESENTATION_STYLE.SPHERE
					&& iPointStyle <= POINT_REPRESENTATION_STYLE.SYMBOL)
				{
					bUpdateFeatures |= (m_PointStyle != iPointStyle);
					m_PointStyle = iPointStyle;
				}

				if (iLineStyle >= LINE_REPRESENTATION_STYLE.LINE_IN_AND_OUT
					&& iLineStyle <= LINE_REPRESENTATION_STYLE.LINE_OUT)
				{
					bUpdateFeatures |= (m_LineStyle != iLineStyle);
					m_LineStyle = iLineStyle;
				}

				if (iPolygonStyle >= POLYGON_REPRESENTATION_STYLE.POLYGON
					&& iPolygonStyle <= POLYGON_REPRESENTATION_STYLE.WIREFRAME)
				{
					bUpdateFeatures |= (m_PolygonStyle != iPolygonStyle);
					m_PolygonStyle = iPolygonStyle;
				}
			}
			catch (Exception pException)
			{
				LogManager.GetLogger(GetType()).Error(pException.Message, pException);
			}

			if (bUpdateFeatures)
			{
				Update();
			}
			
			m_pFeatureTool.OnFeatureLayersUpdated();
		}

		/// <summary>
		/// Returns the stored style as an int, or -1 for types without a style of their own such as
		/// GEOMETRY.
		/// </summary>
		public int GetStyle(FEATURE_REPRESENTATION_TYPE type)
		{
			switch(type)
			{
				case FEATURE_REPRESENTATION_TYPE.POINT:
					return (int)m_PointStyle;
				case FEATURE_REPRESENTATION_TYPE.LINE:
					return (int)m_LineStyle;
				case FEATURE_REPRESENTATION_TYPE.POLYGON:
					return (int)m_PolygonStyle;
				default:
					return -1;
			}
		}

		/// <summary>
		/// Selecting first clears the tool's current selection. The id is added to or removed from
		/// the selection set even when no feature with that id is built, but the colour change, the
		/// OnFeatureSelected event and the true result happen only for a built feature.
		/// </summary>
		public bool SetFeatureSelected(uint iId, bool bSelected)
		{
			if (m_pSource == null)
				return false;

			bool bHasChanged = false;
			string action = null;

			if (bSelected && m_pFeatureTool != null)
			{
				m_pFeatureTool.ClearSelection(false);
			}
			
			lock (m_mapFeatures)
			{
				try
				{
					Feature pFeature;
					if (m_mapFeatures.TryGetValue(iId, out pFeature))
					{
						action = pFeature.szAction;
						// The colour used here is the layer colour with luminance scaled by 1.2
						// when selecting, and the plain layer colour when deselecting.
						Color colLayer = GetFeatureColor(bSelected);
						pFeature.SetOverlayColor(colLayer, colLayer.GetContrastTextColorFromBackColor());
						bHasChanged = true;
					}

					lock (m_mapSelectedFeatures)
					{
						if (!bSelected)
						{
							m_mapSelectedFeatures.Remove(iId);
						}
						else
						{
							// Only the key matters; the null value keeps the dictionary in use as
							// a set.
							m_mapSelectedFeatures[iId] = null;
						}
					}
				}
				catch (Exception pException)
				{
					LogManager.GetLogger(GetType()).Error(pException.Message, pException);
				}
			}

			if (m_pFeatureTool != null && bHasChanged)
			{
				m_pFeatureTool.OnFeatureSelected(iId, m_pFeatureTool.GetLayerIndex(this), bSelected, action);
			}

			if (m_pFeatureTool != null)
			{
				m_pFeatureTool.RequestRender();
			}

			return bHasChanged;
		}

		/// <summary>
		/// Geometry visibility is applied through SetVisible with the unchanged layer visibility,
		/// which recomputes every overlay.
		/// </summary>
		public void SetGeometryVisible(bool bVisible)
		{
			if (m_pSource == null || m_bGeometryVisible == bVisible)
				return;

			m_bGeometryVisible = bVisible;
			SetVisible(m_bVisible);
		}

		/// <summary>
		/// A label is shown only when labels and the layer are both visible.
		/// </summary>
		public void SetLabelsVisible(bool bVisible)
		{
			if (m_pSource == null || m_bLabelsVisible == bVisible)
				return;

			m_bLabelsVisible = bVisible;

			lock (m_mapFeatures)
			{
				try
				{
					foreach (var kvp in m_mapFeatures)
					{
						Feature pFeature = kvp.Value;
						if (pFeature.pLabel != null)
						{
							pFeature.pLabel.Visible = (bVisible && m_bVisible);
						}
					}
				}
				catch (Exception pException)
				{
					LogManager.GetLogger(GetType()).Error(pException.Message, pException);
				}
			}

			if (m_pFeatureTool != null)
			{
				m_pFeatureTool.RequestRender();
				m_pFeatureTool.OnFeatureLayersUpdated();
			}
		}

		/// <summary>
		/// Measure labels are shown only when measures and the layer are both visible.
		/// </summary>
		public void SetMeasureVisible(bool bVisible)
		{
			if (m_pSource == null || m_bMeasureVisible == bVisible)
				return;

			m_bMeasureVisible = bVisible;

			lock (m_mapFeatures)
			{
				try
				{
					foreach (var kvp in m_mapFeatures)
					{
						Feature pFeature = kvp.Value;
						if(pFeature.vecMeasureLabels != null)
						{
							foreach(Text3D pMeasureLabel in pFeature.vecMeasureLabels)
							{
								pMeasureLabel.Visible = (bVisible && m_bVisible);
							}
						}
					}
				}
				catch (Exception pException)
				{
					LogManager.GetLogger(GetType()).Error(pException.Message, pException);
				}
			}

			if (m_pFeatureTool != null)
			{
				m_pFeatureTool.RequestRender();
				m_pFeatureTool.OnFeatureLayersUpdated();
			}
		}

		/// <summary>
		/// Changing the absolute mode moves the existing overlays through UpdateHeights instead of
		/// rebuilding them.
		/// </summary>
		public void SetAbsoluteHeightMode(bool bUseAbsoluteHeightMode, AbsoluteHeightMode mode)
        {
            if (m_pSource == null || (bUseAbsoluteHeightMode == m_bUseAbsoluteHeightMode && m_AbsoluteHeightMode == mode))
                return;

            m_bUseAbsoluteHeightMode = bUseAbsoluteHeightMode;
            m_AbsoluteHeightMode = mode;

            UpdateHeights();
        }

        /// <summary>
        /// A different attribute name requires a full rebuild because each feature's relative
        /// height comes from the cached record at build time; a change of flag or mode only moves
        /// the existing overlays.
        /// </summary>
        public void SetFeatureLayerRelativeHeightMode(bool bUseRelativeHeight, string property, RelativeHeightMode mode)
        {
            if (m_pSource == null || (bUseRelativeHeight == m_bUseRelativeHeightMode && property == m_szRelativeHeightAttributeName && mode == m_RelativeHeightMode))
                return;

            m_bUseRelativeHeightMode = bUseRelativeHeight;

            bool updateAll = m_szRelativeHeightAttributeName != property;
            m_szRelativeHeightAttributeName = property;
            m_RelativeHeightMode = mode;

            if (updateAll)
            {
                Update();
            }
            else
            {
                UpdateHeights();
            }
        }


		/// <summary>
		/// The old effective offset (0 when disabled) is captured before the fields change so
		/// UpdateHeight can shift by the difference.
		/// </summary>
		public void SetFeatureLayerHeightOffset(bool bUseHeightOffset, double heightOffset)
		{
			if (m_pSource == null || (bUseHeightOffset == m_bUseLayerHeightOffset && heightOffset == m_dLayerHeightOffset))
				return;

			double oldHeightOffset = m_bUseLayerHeightOffset ? m_dLayerHeightOffset : 0;
			m_bUseLayerHeightOffset = bUseHeightOffset;
			m_dLayerHeightOffset = heightOffset;

			UpdateHeight(oldHeightOffset);
		}

		/// <summary>
		/// Only the flag changes; no overlay is touched.
		/// </summary>
		public void SetSelectable(bool bSelectable)
		{
			if (m_pSource == null || bSelectable == m_bSelectable)
				return;

			m_bSelectable = bSelectable;

			if (m_pFeatureTool != null)
			{
				m_pFeatureTool.OnFeatureLayersUpdated();
			}
		}

		/// <summary>
		/// The new symbol is stored in every case, but the layer is rebuilt only when points are
		/// drawn in SYMBOL style.
		/// </summary>
		public void SetSymbol(string pszSymbol)
		{
			if (m_pSource == null)
				return;

			bool bNeedsUpdate = false;
			m_szSymbol = pszSymbol;
			if (m_PointStyle == POINT_REPRESENTATION_STYLE.SYMBOL)
			{
				bNeedsUpdate = true;
			}

			if (bNeedsUpdate)
			{
				Update();
			}

			if (m_pFeatureTool != null)
			{
				m_pFeatureTool.OnFeatureLayersUpdated();
			}
		}

		/// <summary>
		/// Same effect as the Title setter; unlike the other setters it works after Dispose.
		/// </summary>
		public void SetTitle(string pszTitle)
		{
			m_szTitle = pszTitle;
		}

		/// <summary>
		/// Applies the combined visibility: overlays need the layer and geometry flags, labels the
		/// layer and label flags, measure labels the layer and measure flags.
		/// </summary>
		public void SetVisible(bool bVisible)
		{
			if (m_pSource == null)
				return;

			m_bVisible = bVisible;

			lock (m_mapFeatures)
			{
				try
				{
					foreach (var kvp in m_mapFeatures)
					{
						Feature pFeature = kvp.Value;
						foreach (Overlay pOverlay in pFeature.vecOverlays)
						{
							pOverlay.Visible = (bVisible && m_bGeometryVisible);
						}

						if (pFeature.pLabel != null)
						{
							pFeature.pLabel.Visible = (m_bLabelsVisible && bVisible);
						}

						if (pFeature.vecMeasureLabels != null)
						{
							foreach (Text3D pMeasureLabel in pFeature.vecMeasureLabels)
							{
								pMeasureLabel.Visible = (m_bMeasureVisible && bVisible);
							}
						}
					}
				}
				catch (Exception pException)
				{
					LogManager.GetLogger(GetType()).Error(pException.Message, pException);
				}
			}

			if (m_pFeatureTool != null)
			{
				m_pFeatureTool.RequestRender();
				m_pFeatureTool.OnFeatureLayersUpdated();
			}
		}

		/// <summary>
		/// The thread receives this layer as its parameter; Dispose signals m_pevtWork and joins it
		/// when the layer is torn down.
		/// </summary>
		protected void StartLoadingThread()
		{
			m_hThread = new Thread(LoadingThreadProcedure);
			m_hThread.Name = "LoadingThreadProcedure";
			m_hThread.Start(this);
		}

		/// <summary>
		/// Builds one overlay per coordinate, so a multi-point feature gets several overlays that
		/// share this Feature through their Tag. The original points and, outside REAL mode, the
		/// DGM heights are filled before the overlays because the height of each overlay is read
		/// from them by index.
		/// </summary>
		protected Feature BuildPointFeature(CachedFeature cFeat, List<Overlay> listOverlays)
		{
			Feature pFeature = new PointFeature(this);
			pFeature.Id = cFeat.strId;
			pFeature.colFeature = cFeat.colFeature;
			pFeature.fScale = cFeat.fScale;

			var originalPoints = new List<Vector3>();
			int i = 0;
			foreach (var coord in cFeat.pGeom.Coordinates)
			{
                var location = new Location(new GeoVector3(coord.X, coord.Y, coord.Z));
				originalPoints.Add(location.Model);
			}
			pFeature.vecOriginalPoints = new ReadOnlyCollection<Vector3>(originalPoints.ToArray());

            if (m_bUseAbsoluteHeightMode && m_AbsoluteHeightMode != AbsoluteHeightMode.REAL)
            {
                pFeature.FillvecDGMHeight();
            }

			i = 0;
			foreach (var coord in cFeat.pGeom.Coordinates)
			{
                Overlay pOverlay;
				// SPHERE draws a sphere with the point scale, CIRCLE a 20-segment circle in the XY
				// plane with the geometry scale, and any other style, SYMBOL included, a sphere
				// with the geometry scale.
				if (m_PointStyle == POINT_REPRESENTATION_STYLE.SPHERE)
				{
					pOverlay = m_pFeatureTool._OverlayFactory.CreateSphere(GetScale(pFeature, FEATURE_REPRESENTATION_TYPE.POINT),
						ConverterXna.DrawingColorToXnaColor(cFeat.colFeature), Overlay.OverlayKind.STATIC);
				}
				else if (m_PointStyle == POINT_REPRESENTATION_STYLE.CIRCLE)
				{
					pOverlay = m_pFeatureTool._OverlayFactory.CreateCircle(GetScale(pFeature, FEATURE_REPRESENTATION_TYPE.GEOMETRY), DEFAULT_CIRCLE_SEGMENTS,
						CoordinateSystemPlane.XY_PLANE, ConverterXna.DrawingColorToXnaColor(cFeat.colFeature), Overlay.OverlayKind.STATIC);
				}
				else
				{
					pOverlay = m_pFeatureTool._OverlayFactory.CreateSphere(GetScale(pFeature, FEATURE_REPRESENTATION_TYPE.GEOMETRY),
						ConverterXna.DrawingColorToXnaColor(cFeat.colFeature), Overlay.OverlayKind.STATIC);
				}
				
				// Same calculation as GetHeight, but the relative height is taken from the cached
				// record; it is also stored on the feature so that later height updates use it.
				float height;
				if (m_bUseAbsoluteHeightMode)
                {
                    if (m_AbsoluteHeightMode == AbsoluteHeightMode.REAL)
                    {
                        height = (float)pFeature.vecOriginalPoints[i].Y;
                    }
                    else
                    {
                        height = pFeature.vecDGMHeight[i];

                        if (float.IsNaN(height))
                            height = 0;
                    }
                }
                else
                {
                    height = 0;
                }

                pFeature.RelativeHeight = cFeat.fRelativeHeight;
                if (m_bUseRelativeHeightMode)
                {
                    if (RelativeHeightMode == RelativeHeightMode.ON)
                    {
                        height += cFeat.fRelativeHeight;
                    }
                    else
                    {
                        height -= cFeat.fRelativeHeight;
                    }
                }

                if (m_bUseLayerHeightOffset)
                {
                    height += (float)m_dLayerHeightOffset;
                }

				// The overlay keeps the geometry's X and Y and gets the computed height as its Z.
				pOverlay.Position = new Location(new GeoVector3(coord.X, coord.Y, height));
				pOverlay.Tag = pFeature;
                pFeature.vecOverlays.Add(pOverlay);
				i++;
			}
			
			// The overlay list does not grow after building, so spare capacity is released.
			pFeature.vecOverlays.TrimExcess();

			pFeature.strLabel = cFeat.strLabel;
			if (!string.IsNullOrEmpty(cFeat.strLabel))
			{
				// Despite the variable's name, the loop keeps the highest overlay Z, so the label
				// sits at the centroid at the height of the highest point.
				double dMinHeight = double.MinValue;
				foreach (Overlay pOverlay in pFeature.vecOverlays)
				{
					dMinHeight = Math.Max(dMinHeight, (double)pOverlay.Position.Geo.Z);
				}

				IPoint pCentroid = cFeat.pGeom.Centroid;
				Location pos = new Location(pCentroid.X, pCentroid.Y, dMinHeight);
                pFeature.pLabel = m_pFeatureTool._TextRenderingManager.CreateText("POINT", cFeat.strLabel, pos, false);
				pFeature.pLabel.Visible = m_bVisible && m_bLabelsVisible;
			}

			return pFeature;
		}

		/// <summary>
		/// Feature scale (1 when absent) times the layer scale, halved for GEOMETRY and POINT.
		/// Example: feature scale 3 and layer scale 1.0 give 1.5 for points and 3 for polygons.
		/// </summary>
		internal float GetScale(Feature f, FEATURE_REPRESENTATION_TYPE type)
		{
			float scale = ( !f.fScale.HasValue ? 1f :  f.fScale.Value ) * Scale;

			switch(type)
			{
				case FEATURE_REPRESENTATION_TYPE.GEOMETRY:
					scale = scale / 2;
					break;
				case FEATURE_REPRESENTATION_TYPE.POINT:
					scale = scale / 2;
					break;
				case FEATURE_REPRESENTATION_TYPE.LINE:
					break;
				case FEATURE_REPRESENTATION_TYPE.POLYGON:
					break;
			}

			return scale;
		}

		/// <summary>
		/// Combines one line flag and one polygon flag from the layer styles. With the constructor
		/// defaults LINE_IN_AND_OUT and WIREFRAME this gives the LINEINOUT and WIREFRAME flags
		/// together; unknown values fall back to LINEOUT and WIREFRAME.
		/// </summary>
		private CityViewer.XML.Types.SimpleFeatureStyle GetStyle()
		{
			CityViewer.XML.Types.SimpleFeatureStyle style = CityViewer.XML.Types.SimpleFeatureStyle.NONE;

			switch (m_LineStyle)
			{
				case LINE_REPRESENTATION_STYLE.LINE_IN:
				case LINE_REPRESENTATION_STYLE.LINE_IN_OUT_THICK:
					style |= CityViewer.XML.Types.SimpleFeatureStyle.STYLE_LINEIN_FLAG;
					break;
				case LINE_REPRESENTATION_STYLE.LINE_IN_AND_OUT:
				case LINE_REPRESENTATION_STYLE.LINE_IN_OUT:
					style |= CityViewer.XML.Types.SimpleFeatureStyle.STYLE_LINEINOUT_FLAG;
					break;
				case LINE_REPRESENTATION_STYLE.LINE_OUT_THICK:
				case LINE_REPRESENTATION_STYLE.LINE_OUT:
				default:
					style |= CityViewer.XML.Types.SimpleFeatureStyle.STYLE_LINEOUT_FLAG;
					break;
			}

			switch (m_PolygonStyle)
			{
				case POLYGON_REPRESENTATION_STYLE.POLYGON:
					style |= CityViewer.XML.Types.SimpleFeatureStyle.STYLE_POLYGON_FLAG;
					break;
				case POLYGON_REPRESENTATION_STYLE.WIREFRAME:
				default:
					style |= CityViewer.XML.Types.SimpleFeatureStyle.STYLE_WIREFRAME_FLAG;
					break;
			}

			return style;
		}

		/// <summary>
		/// Builds a single overlay from the whole geometry, with an optional name label and a
		/// measure label, both placed at the centroid.
		/// </summary>
		protected Feature BuildPolygonFeature(CachedFeature cFeat, List<Overlay> listOverlays)
		{
			Feature pFeature = new PolygonFeature(this);
			pFeature.Id = cFeat.strId;
			pFeature.strLabel = cFeat.strLabel;
			IPoint pCentroid = cFeat.pGeom.Centroid;
			Location pos = new Location(pCentroid.X, pCentroid.Y, pCentroid.Z);
			if (!string.IsNullOrEmpty(cFeat.strLabel))
			{
				pFeature.pLabel = m_pFeatureTool._TextRenderingManager.CreateText("POLYGON", cFeat.strLabel, pos, false);
			}

			pFeature.fLength = (float)cFeat.pGeom.Length;
			pFeature.fArea = (float)cFeat.pGeom.Area;
			// A measure label is created only when the length or the area is positive, with one
			// line per positive value.
			if(pFeature.fLength > 0 || pFeature.fArea > 0)
			{
				StringBuilder strMeasureLabel = new StringBuilder();
				if(pFeature.fLength > 0)
				{
					// "#.##" with the invariant culture prints at most two decimals and no leading
					// zero, for example 1234.5 as "1234.5 m" and 0.5 as ".5 m".
					strMeasureLabel.AppendLine(pFeature.fLength.ToString("#.##", CultureInfo.InvariantCulture) + " m");
				}
				if(pFeature.fArea > 0)
				{
					strMeasureLabel.AppendLine(pFeature.fArea.ToString("#.##", CultureInfo.InvariantCulture) + " m²");
				}
                Text3D pTextLabel = m_pFeatureTool._TextRenderingManager.CreateText("POLYGON", strMeasureLabel.ToString(), pos, false);
				pTextLabel.Visible = m_bVisible && m_bMeasureVisible;
				pFeature.vecMeasureLabels.Add(pTextLabel);
			}

			pFeature.colFeature = cFeat.colFeature;
			// fScale must be set before GetScale is called below, because it is used to size the
			// overlay.
			pFeature.fScale = cFeat.fScale;

            SimpleFeatureOverlay pOverlay = m_pFeatureTool._OverlayFactory.CreateFeatureFromGeometry(cFeat.pGeom,
				ConverterXna.DrawingColorToXnaColor(cFeat.colFeature),
				Overlay.OverlayKind.STATIC, GetStyle(), GetScale(pFeature, FEATURE_REPRESENTATION_TYPE.POLYGON));

			pOverlay.Tag = pFeature;
			pFeature.vecOverlays.Add(pOverlay);
			// The single original point is the overlay's own model position, so GetHeight reads
			// index 0 for it.
			pFeature.vecOriginalPoints = new ReadOnlyCollection<Vector3>(new[] { pOverlay.Position.Model });

			return pFeature;
		}

		/// <summary>
		/// Discards staged records that QueryFeatureOverlays has not yet turned into features.
		/// </summary>
		protected void ClearCache()
		{
			lock (m_mapCachedFeatures)
			{
				m_mapCachedFeatures.Clear();
			}
		}

		/// <summary>
		/// A later record with the same id replaces an earlier one that has not yet been drained.
		/// </summary>
		protected void AddCache(uint strId, CachedFeature pCachedFeature)
		{
			lock (m_mapCachedFeatures)
			{
				m_mapCachedFeatures[strId] = pCachedFeature;
			}
		}

		public BoundingBox3D GetFeatureBoundingBox(string strId)
		{
			Debugger.Break();
			return null;
		}
	}
}
