using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using log4net;
using log4net.Config;
using Shared.Classes;
using Shared.CCF3;
using Shared.Interfaces;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Streaming;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.BasicRuntime.Cache;
using MelnoNo.BasicRuntime.PointCloud;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.BasicRuntime.Utils;
using Microsoft.Xna.Framework.Graphics;
using Vector3 = SlimMath.Vector3;

#pragma warning disable 0420
namespace MelnoNo.BasicRuntime.Loader {
	/// <summary>
	/// Keeps the loaded block geometry, the per-part texture queues and the building index for the
	/// region around the camera, and drives two background threads that fill them. The geometry
	/// thread and the texture thread each wait on their own reset event; callers set the update
	/// flags first and then signal.
	/// </summary>
	internal class ModelLoader : MelnoNo.BasicRuntime.Utils.IMemoryUsageManager {
	
		#region Structures/Enums

		/// <summary>
		/// Helper class for storing the building id and a reference to the segment cointaining this building.
		/// </summary>
		internal class BuildingOnSegmentInfo : Pair<int, Segment> {
			/// <summary>
			/// Hidden so that every instance carries a building index and the segment that holds
			/// it.
			/// </summary>
			private BuildingOnSegmentInfo() { }

			public BuildingOnSegmentInfo(int idx, Segment segment)
				: base(idx, segment) {
			}
		}
		#endregion

		#region public members
		
		/// <summary>
		/// Per-building callbacks that fire when a building first enters LoadedBuildings; they are
		/// invoked with the LoadedBuildings lock released.
		/// </summary>
		internal readonly KeyEventHandler<BuildingStringOnVariant, Segment> BuildingLoaded = new KeyEventHandler<BuildingStringOnVariant, Segment>();

		/// <summary>
		/// Per-building callbacks that fire when the collision data of the block holding the
		/// building is loaded or already present.
		/// </summary>
		internal readonly KeyEventHandler<BuildingStringOnVariant, Segment> CollisionLoaded = new KeyEventHandler<BuildingStringOnVariant, Segment>();

		/// <summary>
		/// Per-block callback that fires once, when a block geometry is added for the first time,
		/// not when another url is appended to it.
		/// </summary>
		internal readonly KeyEventTagHandler<BlockIdx, object> BlockReady = new KeyEventTagHandler<BlockIdx, object>();

		/// <summary>
		/// Per-block callback that fires from UnloadUninterestingBlocks when a block inside the max
		/// collision distance has collision data.
		/// </summary>
		internal readonly KeyEventTagHandler<BlockIdx, object> CollisionReady = new KeyEventTagHandler<BlockIdx, object>();
		#endregion

		#region events
		internal event EventHandler<EventArgs<bool>> TextureLoaded;
		internal event EventHandler<EventArgs<bool>> GeometryLoaded;
		internal event EventHandler BlockAdded;
		internal event EventHandler BlockRemoved;
		internal event EventHandler<EventArgs<string>> BuildingRemoved;
		#endregion

		#region properties

		internal CityModel Model {
			get { return _model; }
		}

		/// <summary>
		/// Sorted List of segments to render.
		/// </summary>
		internal object								VisibleRasterRenderLock { get; private set; }
		internal IList<AbstractRaster>				VisibleRaster { get; private set; }

		/// <summary>
		/// Currently loaded blockgeometries.
		/// </summary>
		internal IDictionary<BlockIdx, BlockGeometry> LoadedBlocksByIndex {get; private set;}
		

		/// <summary>
		/// Decoded textures that await their use in the streaming renderer.
		/// </summary>
		private IDictionary<Pair<string, ModelUrl>, string> PendingTextures { get; set; }

		/// <summary>
		/// Blockfiles that have not been loaded yet.
		/// </summary>
		private IDictionary<Pair<string, ModelUrl>, StreamingManager.CcfFileDescription> PendingBlockfiles { get; set; }

		/// <summary>
		/// UnloadedParts of segments and tiles that are currently loaded in the graphics hardware.
		/// </summary>
		private IList<GeometryPart> LoadedParts { get; set; }

		/// <summary>
		/// Parts that have their geometry in memory, but still await their texture.
		/// </summary>
		private IList<GeometryPart> PendingParts { get; set; }

		/// <summary>
		/// Buildings that are currently loaded (and contained in segments we care about).
		/// </summary>
		internal IDictionary<BuildingStringOnVariant, BuildingOnSegmentInfo> LoadedBuildings { get; set; }

		/// <summary>
		/// used on "maxcollisiondistance"
		/// </summary>
		internal float MaxCollisionDistance { get; set; }

		/// <summary>
		/// Scale factor of textures
		/// </summary>
		internal float TextureScaleFactor {
			// Render code reads this on every mip-chain update and texture load, so a change has
			// to drop every loaded texture first.
			get { return _textureScaleFactor; }
			set {
				// if scale factor has changed, clear all loaded textures and force reload of all textures
				if (value != _textureScaleFactor) {
					if (LoadedParts != null) {
						// Each DisposeTexture removes index 0, so the loop ends once the list is
						// empty; the caller must not add parts while it runs.
						lock (LoadedParts) {
							while (LoadedParts.Count > 0) {
								DisposeTexture(0);
							}
							// Forces the disposed textures to be collected before the reload, so
							// old and new texture memory are not held at the same time.
							GC.Collect();   // gc to dispose the textures
                            // Only the revisable raster is rebuilt here; the visible raster and
                            // the terrain texture indices are left as they are.
                            SignalWorkLoadTextureLoop(false, true, false, false);
						}
					}
					// Stored after the unload, so the parts loaded next use the new factor.
					_textureScaleFactor = value;
				}
			}
		}

		/// <summary>
		/// determines if a camera is moving
		/// </summary>
		internal bool IsMoving { private get; set; }

		#endregion

		#region private members

		/// <summary>
		/// Set once the loader has been disposed.
		/// </summary>
		private bool _bDisposed;

		/// <summary>
		/// Used to trigger geometry reloading.
		/// </summary>
		private bool _bRestartTextureLoading = true;

		/// <summary>
		/// determines if visible raster should be recalculated
		/// </summary>
		private bool _bUpdateRevisableRaster = true;
		/// <summary>
		/// Determines if the visible raster shall be recalculated in the next step.
		/// </summary>
		private bool _bUpdateVisibleRaster = true;
		/// <summary>
		/// Determines if the texture indices in blocks (for the terrain texture) shall be refreshed in the next step.
		/// </summary>
		private bool _bUpdateTerrainTextures = true;
		/// <summary>
		/// true if model geometry should be recalculated
		/// </summary>
		private bool _bUpdateModelGeometry = true;
		/// <summary>
		/// true if point cloud geometry should be recalculated
		/// </summary>
		private bool _bUpdatePointGeometry = true;

		/// <summary>
		/// Used to trigger geometry reloading.
		/// </summary>
		private bool _bRestartGeometryLoading = true;

		/// <summary>
		/// Used to terminate all loading loops.
		/// </summary>
		private bool _bStopLoading;



		/// <summary>
		/// Tick count since the geometry has been fetched
		/// </summary>
		private int _iTickCountLastGeometryLoadedEvent = 0; 

		/// <summary>
		/// Thread for loading geometry.
		/// </summary>
		private Thread _threadGeometry;

		/// <summary>
		/// Thread for loading textures.
		/// </summary>
		private Thread _threadTextures;


		private IOverlayRenderManager _overlayRenderManager;
		private IOverlayGridManager _overlayGridManager;

		private EconomicResetEvent _evtTextureJob;
		private EconomicResetEvent _evtGeometryJob;

		private readonly BasicRuntime _runtime;
		
		private GraphicsDevice _dxDevice;
		private CityModel _model;
		private ObjectPropertyService _objectPropertyService;

		private Camera _camera;
		private BlockManager _blockManager;
		private StreamingManager _streamingManager;
		private readonly FlightService _svcFlight;
		private OverlayManager _overlayManager;
        internal readonly ITextureCache _TextureCache;

        private PointCloudManager _pointCloudManager;

		/// <summary>
		/// Raster units that might be rendered.
		/// </summary>
		private IDictionary<AbstractRaster, AbstractRaster> _dicRevisableRaster;

		/// <summary>
		/// Determines if only the changed cached files are requested.
		/// </summary>
		private bool _bGetFilesDifferential = true;

		#endregion
		#region private properties

		/// <summary>
		/// Texture scale factor
		/// </summary>
		private float _textureScaleFactor = 1.0f;

		/// <summary>
		/// Next buffer index to use
		/// </summary>
		private int _iNextBufferId = 1;

		#endregion

		#region private methods

		/// <summary>
		/// Geometry to load.
		/// </summary>
		private RectangleBlockGrid _rectLastRoI;

		/// <summary>
		/// indicates that the next call to RenderModel shall force loaded parts to be finished
		/// </summary>
		private bool _bCallCallRenderOnGeometryLoaded = true;

		private bool[] _lastEnabledVariants;
		private Vector3 _vecLastPosition;
		private Vector3 _vecLastDirection;
		private RectangleBlockGrid _rectLastSegmentBounds;
		private float _fPreviousHeight;
		private int _iPreviousTerrainTextureIndex;

        /// <summary>
        /// Sort a part into a list in such a way that the parts with highest camera distance come first
        /// </summary>
        /// <param name="list">list to sort</param>
        /// <param name="part">part to insert in list</param>
		/// <param name="bAscending">determines if parts are sorted in a manner that those with a higher distance go first</param>
        private static void AddToSortedPartList(IList<GeometryPart> list, GeometryPart part, bool bAscending) {
            // Linear insertion sort, O(n) per insert. Ascending puts the part before the first
            // entry that is farther away; descending puts it before the first entry that is
            // nearer.
            for (int i = 0; i < list.Count; i++) {
                if (
							(bAscending && list[i].Parent.CameraDistance > part.Parent.CameraDistance)
							|| (!bAscending && list[i].Parent.CameraDistance < part.Parent.CameraDistance)
						)
				{
                    list.Insert(i, part);
                    return;
                }
            }

			list.Add(part);
        }

		/// <summary>
		/// Sort a part into a list in such a way that the parts with highest camera distance come first
		/// </summary>
		/// <param name="list">list to sort</param>
		/// <param name="block">block to insert in list</param>
		/// <param name="bAscending">determines if blocks are sorted in a manner that those with a higher distance go first</param>
		private static void AddToSortedBlockList(IList<IBlock> list, IBlock block, bool bAscending) {
			// Both branches compare with ">", so the list is always nearest first whatever
			// bAscending says; blocks with equal distance keep their arrival order.
			int i = 0;
			foreach (IBlock result in list) {
				if (
							(bAscending && result.CameraDistance > block.CameraDistance)
							|| (!bAscending && result.CameraDistance > block.CameraDistance)
						)
				{
					list.Insert(i, block);
					return;
				}
				i++;
			}
			list.Add(block);
		}

        /// <summary>
        /// Sort a part into a list in such a way that the parts with highest camera distance come first
        /// </summary>
        /// <param name="list">list to sort</param>
        /// <param name="segment">segment to insert in list</param>
        private static void AddToSortedSegmentList(IList<AbstractRaster> list, AbstractRaster segment) {
            // Keeps the visible list nearest first, so the texture queue built from it takes the
            // closest raster first.
            for (int i = 0; i < list.Count; i++) {
                if (list[i].CameraDistance > segment.CameraDistance) {
                    list.Insert(i, segment);
                    return;
                }
            }

            list.Add(segment);
        }

		/// <summary>
		/// Initializes the loader.
		/// </summary>
		/// <param name="dxDevice">GraphicsDevice.</param>
		/// <param name="model">City Model</param>
		/// <param name="camera">The cam.</param>
		/// <param name="blockManager">Manager holding loaded objects.</param>
		/// <param name="streamingManager">Manager handling filesystem access.</param>
		internal ModelLoader(GraphicsDevice dxDevice, BasicRuntime runtime, CityModel model, Camera camera, BlockManager blockManager, StreamingManager streamingManager) {
			_runtime = runtime;
			_dxDevice = dxDevice;
			_model = model;
			_camera = camera;
			_blockManager = blockManager;
			_streamingManager = streamingManager;
			// May be null when no flight service can be activated; ProcessRaster then moves the
			// camera directly.
			_svcFlight = model.ServiceManager.TryActivateService<FlightService>();
			// Sized once from the variant count at construction; ProcessRaster indexes it with the
			// current EnabledVariants length, so that length has to stay the same.
			_lastEnabledVariants = new bool[model.EnabledVariants.Length];
			_streamingManager.FileReady[StreamingManager.CCFFileType.CCG] += OnFileReady;
			_streamingManager.FileReady[StreamingManager.CCFFileType.CCB] += OnFileReady;
            _streamingManager.FileReady[StreamingManager.CCFFileType.CCTTile] += OnFileReady;
            _streamingManager.FileReady[StreamingManager.CCFFileType.CCTSegment] += OnFileReady;
			_streamingManager.FileReady[StreamingManager.CCFFileType.CCM] += OnFileReady;
			_rectLastRoI = new RectangleBlockGrid();
			// Starts at the widest possible bounds so the first camera update always looks like a
			// change.
			_rectLastSegmentBounds = new RectangleBlockGrid(Int32.MinValue, Int32.MinValue, Int32.MaxValue, Int32.MaxValue);
			// float.MinValue never equals a real camera vector, so the first ProcessRaster always
			// counts as a camera change.
			_vecLastDirection = new SlimMath.Vector3(float.MinValue);
			_vecLastPosition = new SlimMath.Vector3(float.MinValue);
			_bRestartTextureLoading = true;
			_bUpdateRevisableRaster = true;
			_bUpdateVisibleRaster = true;
			_bUpdateTerrainTextures = true;
			_bUpdateModelGeometry = true;
			_bUpdatePointGeometry = true;
			_bRestartGeometryLoading = true;

			VisibleRasterRenderLock = new object();

			_TextureCache = new TextureCache(model);
			PendingTextures = new Dictionary<Pair<string, ModelUrl>, string>();
			PendingBlockfiles = new Dictionary<Pair<string, ModelUrl>, StreamingManager.CcfFileDescription>();
			LoadedBuildings = new Dictionary<BuildingStringOnVariant, BuildingOnSegmentInfo>();

			LoadedBlocksByIndex = new Dictionary<BlockIdx, BlockGeometry>();
			VisibleRaster = new List<AbstractRaster>();
			LoadedParts = new List<GeometryPart>();
			PendingParts = new List<GeometryPart>();
			IsMoving = false;

			// Registered before the threads start, so memory mode changes can reach this instance
			// as soon as it exists.
			MemoryModeManager.RegisterMemoryUsageManager(this);

			// Must run after the model is assigned, because the thresholds come from the model's
			// segment and tile sizes.
			InitTextureDistances();
		}

		/// <summary>
		/// Loader will no longer call Streamer
		/// </summary>
		internal void Dispose() {
			// Unregistered first so that no memory mode callback runs against collections that are
			// being nulled below.
			MemoryModeManager.UnregisterMemoryUsageManager(this);

			_bDisposed = true;
			// Threads are stopped before the collections are nulled; a loop that is still running
			// would dereference them.
			StopLoading();

			if (PendingParts != null) {
				lock (PendingParts) {
					PendingParts.Clear();
					PendingParts = null;
				}
			}

			if (LoadedParts != null) {
				lock (LoadedParts) {
					LoadedParts.Clear();
					LoadedParts = null;
				}
			}

			if (VisibleRaster != null) {
				lock (VisibleRaster) {
					// Both locks are held so neither a renderer holding the render lock nor the
					// texture loop can see VisibleRaster change half way.
					lock (VisibleRasterRenderLock) {
						VisibleRaster = null;
					}
				}
			}

			if (LoadedBlocksByIndex != null) {
				lock (LoadedBlocksByIndex) {
					foreach (BlockGeometry bg in LoadedBlocksByIndex.Values) {
						// Each block geometry releases its own texture references through the
						// cache before the cache itself is disposed at the end of this method.
						bg.Dispose(_TextureCache);
					}
					LoadedBlocksByIndex = null;
				}
			}
			if (PendingTextures != null) {
				lock (PendingTextures) {
					PendingTextures.Clear();
					PendingTextures = null;
				}
			}
			if (PendingBlockfiles != null) {
				lock (PendingBlockfiles) {
					PendingBlockfiles.Clear();
					PendingBlockfiles = null;
				}
			}
			// Disposes every cached Texture2D, whatever its reference count.
			_TextureCache.Dispose();
			_streamingManager.FileReady[StreamingManager.CCFFileType.CCG] -= OnFileReady;
			_streamingManager.FileReady[StreamingManager.CCFFileType.CCB] -= OnFileReady;
            _streamingManager.FileReady[StreamingManager.CCFFileType.CCTTile] -= OnFileReady;
            _streamingManager.FileReady[StreamingManager.CCFFileType.CCTSegment] -= OnFileReady;
			_streamingManager.FileReady[StreamingManager.CCFFileType.CCM] -= OnFileReady;

			VisibleRasterRenderLock = null;
			_dxDevice = null;
			_model = null;
			_camera = null;
			_blockManager = null;
			_streamingManager = null;
		}

		/// <summary>
		/// sets the overlay manager used in loading overlay geometry
		/// </summary>
		/// <param name="overlayManager"></param>
		internal void SetOverlayManager(OverlayManager overlayManager) {
			_overlayRenderManager = overlayManager;
			_overlayGridManager = overlayManager;
			_overlayManager = overlayManager;
		}

		internal void SetPointCloudManager(PointCloudManager pointCloudManager) {
			_pointCloudManager = pointCloudManager;
		}

		/// <summary>
		/// Initiates the loading process.
		/// </summary>
        internal void ProcessRaster(bool bForceRasterProcessing) {

			// Fallback for when nothing has been rendered lately: if the camera is far above or
			// below a loaded block, it is pulled back toward that block.
			if (!Model.ModelRenderer.HasRecentlyRenderedSegmentsOrTerrain &&
				!Model.OverlayManager.HasRecentlyRenderedOverlays &&
				!Model.PanoramaManager.HasRecentlyRenderedPanorama &&
				!Model.PointCloudManager.HasRecentlyRenderedPointcloud) {
				if (_svcFlight == null || _svcFlight.Status == ViewerState.Deactive) {
					if (Model.RenderHouses || Model.RenderTerrain || Model.OverlayManager.TotalOverlayCount > 0) {
						if (LoadedBlocksByIndex.Count > 0) {
							BlockIdx bi = Model.BlockManager.GetBlockIdx(_camera.PositionVector);
							IBlock block = Model.BlockManager.GetBlock(bi);
							if (block != null) {
								bool bLoaded;
								lock (LoadedBlocksByIndex) {
									bLoaded = LoadedBlocksByIndex.ContainsKey(bi);
								}
								if (bLoaded) {
									// The vertical axis depends on the coordinate system: Y for
									// Y-up, Z otherwise.
									float cameraPos = Location.UpAxis == CoordinateSystemAxis.YAxisUp ? _camera.Position.ModelY : _camera.Position.ModelZ;
									float distAbove = cameraPos - (Location.UpAxis == CoordinateSystemAxis.YAxisUp ? block.Box.UpperRight.Y : block.Box.UpperRight.Z);
									float distUnder = (Location.UpAxis == CoordinateSystemAxis.YAxisUp ? block.Box.LowerLeft.Y : block.Box.LowerLeft.Z) - cameraPos;

									// Triggers when the camera is more than half the far plane
									// above the block top, or more than half the far plane below
									// the block bottom, since -distUnder is cameraPos minus the
									// bottom.
									if (distAbove > 0.5 * _camera.Farplane || -distUnder > 0.5 * _camera.Farplane) {
										// Target height above the block top. Example: with
										// distAbove 3000 the camera moves 2950 down its up vector
										// and ends 50 above the block top.
										float lowest = 50f;
										Vector3 position = _camera.PositionVector - _camera.Up * (distAbove - lowest);
										if (_svcFlight != null) {
											if (_svcFlight.Status == ViewerState.Deactive) {
												// Only navigates when the flight service is idle, so
												// a running flight is not interrupted.
												_svcFlight.NavigateTo(new Location(position), false, true);
											}
										} else {
											_camera.Position = new Location(position);
										}
									}
								}
							}
						}
					}
				}
			}

			#region find out if roi and model has changed
			// find out if visible terrain changed (build list of geometry to request)
			RectangleBlockGrid rectRoI = _camera.GetFrustumBlockBounds();

			// Stays 0 when processing is forced; the force flag alone then triggers the update.
			float fCurrentHeight = 0f;
			if (!bForceRasterProcessing) {
				if (Location.UpAxis == CoordinateSystemAxis.YAxisUp) {
					fCurrentHeight = Math.Abs(_fPreviousHeight - _camera.PositionVector.Y);
				} else {
					fCurrentHeight = Math.Abs(_fPreviousHeight - _camera.PositionVector.Z);
				}
			}
			bool bRoIChanged = false;
			// A vertical move of at least 2 units counts as a change even if the block rectangle
			// stays the same. Example: 10 to 12.5 reloads, 10 to 11.9 does not.
			if (bForceRasterProcessing || rectRoI.MinX != _rectLastRoI.MinX || rectRoI.MaxX != _rectLastRoI.MaxX || rectRoI.MinY != _rectLastRoI.MinY
				|| rectRoI.MaxY != _rectLastRoI.MaxY || fCurrentHeight >= 2f
			) {
				if (Location.UpAxis == CoordinateSystemAxis.YAxisUp) {
					_fPreviousHeight = _camera.PositionVector.Y;
				} else {
					_fPreviousHeight = _camera.PositionVector.Z;
				}
				_rectLastRoI = rectRoI;
				_bRestartGeometryLoading = true;
				bRoIChanged = true;
			} else if (_bRestartGeometryLoading) {
				// normally we wan't to be here later for efficiency, but when _bRestartGeometryLoading, we might need to set bRestartTextureLoading to true
				bRoIChanged = true;
			}

			// check if changed enabled variants
			bool bVariantsChanged = false;
			bool[] enabledVariants = _model.EnabledVariants;
			int iVariant;
			// Copies every flag, even after the first difference, so the snapshot stays complete
			// for the next call.
			for (iVariant = 0; iVariant < enabledVariants.Length; iVariant++) {
				if (enabledVariants[iVariant] != _lastEnabledVariants[iVariant]) {
					bVariantsChanged = true;
				}
				_lastEnabledVariants[iVariant] = enabledVariants[iVariant];
			}

            // find out if visible segments changed 
			bool segBoundsChanged = false;
            bool cameraDirectionChanged = false;
			bool pcBoundsChanged = false;
			if ((_vecLastDirection != _camera.Direction || _vecLastPosition != _camera.PositionVector) || bForceRasterProcessing) {
                cameraDirectionChanged = true;
				_vecLastDirection = _camera.Direction;
				_vecLastPosition = _camera.PositionVector;
				// Compares untrimmed camera bounds with the last segment bounds; the X/Z values
				// map to the grid's X/Y.
				if (_camera.MinXBoundUntrimmed != _rectLastSegmentBounds.MinX || _camera.MinZBoundUntrimmed != _rectLastSegmentBounds.MinY ||
                    _camera.MaxXBoundUntrimmed != _rectLastSegmentBounds.MaxX || _camera.MaxZBoundUntrimmed != _rectLastSegmentBounds.MaxY) {
                    _rectLastSegmentBounds.Set(new BlockIdx(_camera.MinXBoundUntrimmed, _camera.MinZBoundUntrimmed),
                                               new BlockIdx(_camera.MaxXBoundUntrimmed, _camera.MaxZBoundUntrimmed));
					segBoundsChanged = true;
                }
				// UpdatePCFrustumBox updates the point-cloud frustum as a side effect, so it is
				// only called when the camera has actually moved.
				if (_pointCloudManager != null && _pointCloudManager.UpdatePCFrustumBox()) {
					pcBoundsChanged = true;
				}
            }


			// find out if terrain texture variant changed
			bool bTerrainTextureChanged = false;
			if (_iPreviousTerrainTextureIndex != _model.SelectedTerrainTextureVariant) {
				// Lock order: cache lock, then index lock, matching RefreshRasterData, so the two
				// threads cannot deadlock each other.
				lock (_TextureCache.TextureCacheLockObj) {
					_iPreviousTerrainTextureIndex = _model.SelectedTerrainTextureVariant;
					lock (_TextureCache.TextureIndexLock) {
						_TextureCache.SelectedTexture = _model.SelectedTerrainTextureVariant;
					}
				}
				bTerrainTextureChanged = true;
			}
#endregion

#region find out if raster needs updating
			// i know default value would do it, but this is better to understand
			if (_model.SelectedTerrainTextureVariant == 0 && bVariantsChanged) {
				bTerrainTextureChanged = true;
			}

			if (bForceRasterProcessing || segBoundsChanged || cameraDirectionChanged) {
				// segBoundsChanged implies cameraDirectionChanged, so this is always true whenever
				// the condition above was met by a camera change.
				bool bUpdateRevisableRaster = segBoundsChanged || cameraDirectionChanged || bTerrainTextureChanged;

				DateTime dtNow = DateTime.Now;
				if (!bUpdateRevisableRaster) {
					if (bForceRasterProcessing) {
						// do not fire events here, because of a repaint flood
						if ((dtNow - _lastSignalWorkLoadTextureLoop).TotalMilliseconds >= 100) {
							// notify to get new raster and caches
							bUpdateRevisableRaster = true;
						}
					}
				}

				if (bUpdateRevisableRaster) {
					// A forced call rebuilds both the revisable and the visible raster; a variant
					// change alone only rebuilds the revisable set.
					SignalWorkLoadTextureLoop(true, bVariantsChanged || segBoundsChanged || bForceRasterProcessing, cameraDirectionChanged || bForceRasterProcessing, bTerrainTextureChanged);
					_lastSignalWorkLoadTextureLoop = dtNow;
				}

				// update geometry caches or geometry loaded by ModelRenderer on variant change, force update when enforced to do so
				if (bVariantsChanged || bForceRasterProcessing) {
					// Variant changes must reload geometry even when the region of interest is
					// unchanged.
					SignalWorkLoadGeometryLoop(true, pcBoundsChanged);
				}
			}
#endregion
			// Runs even when nothing above fired, so a pending geometry restart set elsewhere gets
			// its signal.
			if (bRoIChanged || pcBoundsChanged) {
				SignalWorkLoadGeometryLoop(bRoIChanged, pcBoundsChanged);
			}
        }

#endregion
#region Texture loading
		/// <summary>
		/// Pauses live texture loading, until it is signaled to work again, then resumes with parameters that were specified.
		/// </summary>
		/// <param name="bRestartTextureLoading">Restart texture loading loop, if it is currently waiting.</param>
		/// <param name="bUpdateRevisableRaster">Determines if the revisable raster shall be recalculated in the next step.</param>
		/// <param name="bUpdateVisibleRaster">Determines if the visible raster shall be recalculated in the next step.</param>
		/// <param name="bUpdateTerrainTextures">Determines if the texture indices in blocks (for the terrain texture) shall be refreshed in the next step.</param>
		private void SignalWorkLoadTextureLoop(bool bRestartTextureLoading, bool bUpdateRevisableRaster, bool bUpdateVisibleRaster, bool bUpdateTerrainTextures) {
			// Flags are OR-ed, never cleared here; the texture loop clears each flag after it has
			// acted on it, so requests made while it runs are not lost.
			_bRestartTextureLoading |= bRestartTextureLoading;
			_bUpdateRevisableRaster |= bUpdateRevisableRaster;
			_bUpdateVisibleRaster |= bUpdateVisibleRaster;
			_bUpdateTerrainTextures |= bUpdateTerrainTextures;

			// Null-tolerant static call: before the texture thread has created its event, the
			// flags are still picked up on its first pass.
			EconomicResetEvent.SignalWork(_evtTextureJob);
		}


		/// <summary>
		/// Sets the region of interest according to web or spaceNavigator interaction.
		/// </summary>
		internal void InitRectOfInterest() {
			// 3D
			RectangleBlockGrid rectRoI = _camera.GetFrustumBlockBounds();
			// Also sends the new rectangle to the streamer; the geometry loop picks up the restart
			// on its next wake.
			_streamingManager.SetRectOfInterest(rectRoI);
			_bRestartGeometryLoading = true;
		}

		/// <summary>
		/// Starts the load thread.
		/// </summary>
		internal void StartLoading() {
			// Serialized with StopLoading and with self-restarts from the loop catch blocks.
			lock (this) {
				_bStopLoading = false;

				bool bGeometry = false;
				if (_threadGeometry == null) {
					_threadGeometry = new Thread(LoadGeometryLoop);
					// The name carries the id of the starting thread, which helps tell restarted
					// loops apart in logs.
					_threadGeometry.Name = "GeometryLoadingThread (" + Thread.CurrentThread.ManagedThreadId.ToString() + ")";
					_threadGeometry.Priority = ThreadPriority.BelowNormal;
					_threadGeometry.IsBackground = true;

					_threadGeometry.Start();
					bGeometry = true;
				}

				bool bTexture = false;
				if (_threadTextures == null) {
					_threadTextures = new Thread(LoadTextureLoop);
					_threadTextures.Name = "TextureLoadingThread (" + Thread.CurrentThread.ManagedThreadId.ToString() + ")";
					_threadTextures.Priority = ThreadPriority.BelowNormal;
					_threadTextures.IsBackground = true;
					_threadTextures.Start();
					bTexture = true;
				}

				// wait for the threads to finish initialization
				while ( (bGeometry && _evtGeometryJob == null && (_threadGeometry.ThreadState & (ThreadState.WaitSleepJoin)) == 0)
					  || (bTexture && (_evtTextureJob == null && (_threadTextures.ThreadState  & (ThreadState.WaitSleepJoin)) == 0))
				    )
				{
					Thread.Sleep(1);
				}
			}
		}

		/// <summary>
		/// Stops the load thread.
		/// </summary>
		internal void StopLoading() {
			lock (this) {
				// Set before signaling so that each woken loop sees the stop flag and returns.
				_bStopLoading = true;

				EconomicResetEvent.SignalWork(_evtTextureJob);
				// Wakes the geometry loop through the same path used for normal work, with the
				// stop flag already set.
				SignalWorkLoadGeometryLoop(true, false);

				if (_threadTextures != null) {
					try {
						Thread _tmp = _threadTextures;
						// Gives each thread 2 s to leave its loop before it is aborted; the final
						// Join waits for the abort to finish.
						if (!_tmp.Join(2000)) {
							LogManager.GetLogger(GetType()).Debug("Calling" + _tmp.Name + ".Abort() in ModelLoader.StopLoading()");
							_tmp.Abort();
						}
						_tmp.Join();
					}
					catch {
					}
					finally {
						_threadTextures = null;
					}
				}
				if (_threadGeometry != null) {
					try {
						Thread _tmp = _threadGeometry;
						if (!_tmp.Join(2000)) {
							LogManager.GetLogger(GetType()).Debug("Calling" + _tmp.Name + ".Abort() in ModelLoader.StopLoading()");
							_tmp.Abort();
						}
						_tmp.Join();
					}
					catch {
					}
					finally {
						_threadGeometry = null;
					}
				}
			}
		}
#endregion

#region Model loading
		/// <summary>
		/// Signals the geometry load loop to perform some work.
		/// </summary>
		/// <param name="bUpdateModelGeometry">Signal that (terrain and house) geometry has changed.</param>
		/// <param name="bUpdatePointGeometry">Signal that pointcloud geometry has changed.</param>
		internal void SignalWorkLoadGeometryLoop(bool bUpdateModelGeometry, bool bUpdatePointGeometry) {
            // OR-ed so that a pending update is not cancelled by a later signal that does not
            // request it.
            _bUpdateModelGeometry |= bUpdateModelGeometry;
            _bUpdatePointGeometry |= bUpdatePointGeometry;

			EconomicResetEvent.SignalWork(_evtGeometryJob);
		}

		/// <summary>
		/// Adapter from the streamer's keyed event to the typed handler.
		/// </summary>
		private void OnFileReady(object sender, StreamingManager.CCFFileType key, Triple<StreamingManager.CcfFileDescription, string, string> args) {
			OnFileReady(args.value1, args.value2, args.value3);
		}

		/// <summary>
		/// Shared throttle time for texture-loop signals, used both here and in ProcessRaster.
		/// </summary>
		DateTime _lastSignalWorkLoadTextureLoop;
		/// <summary>
		/// Called on the streamer's thread for each finished file; it may also be called directly,
		/// which is why it is internal.
		/// </summary>
		internal void OnFileReady(StreamingManager.CcfFileDescription descr, string strAbsolutePath, string strName) {
			if (_bDisposed) {
				// we have been disposed but some operation was still pending. Simply ignore the request.
				return;
			}
			// A texture whose file is missing is still fine if a ".lnk" sibling exists; otherwise
			// the streamer is told the file is gone. Processing continues either way.
			if (descr.Type != StreamingManager.CCFFileType.Unknown && !File.Exists(strAbsolutePath)) {
				switch (descr.Type) {
					case StreamingManager.CCFFileType.CCTSegment:
					case StreamingManager.CCFFileType.CCTTile:
						if (!File.Exists(strAbsolutePath + ".lnk")) {
							_streamingManager.FileNotOnFilesystem(descr, strAbsolutePath, null, 0, null);
						}
						break;
					default:
						_streamingManager.FileNotOnFilesystem(descr, strAbsolutePath, null, 0, null);
						break;
				}
			}

			BlockIdx idx = new BlockIdx(descr.BlockIndexX, descr.BlockIndexZ);
			string strBlock = idx.ToString();
			switch (descr.Type)
			{
				case StreamingManager.CCFFileType.CCG:
				case StreamingManager.CCFFileType.CCB:
					lock (PendingBlockfiles) {
						// The key is the block index plus extension, paired with the url;
						// ProcessBlock looks up the same key pair.
						strBlock += (descr.Type == StreamingManager.CCFFileType.CCG) ? ".ccg" : ".ccb";
						Pair<string, ModelUrl> fileOnServer = new Pair<string, ModelUrl>(strBlock, descr.Url);
						if (!PendingBlockfiles.ContainsKey(fileOnServer)) {
							PendingBlockfiles.Add(fileOnServer, descr);
						}
					}

					// also schedule the update in case we already have this block alerady,
					// yet still wait and schedule the update cause we might not have yet all files.
					IBlock block;
					// A block that is not yet known gets loaded later, when its model file has
					// been processed.
					_blockManager.Blocks.TryGetValue(idx, out block); // we need this further down below as well
					if (block == null) {
						break;
					}

                    bool bUpdate = false;
					if (!block.Urls.Contains(descr.Url)) {
						// A new list is built and assigned rather than changed in place, since
						// other threads may be enumerating block.Urls.
						List<ModelUrl> urls = new List<ModelUrl>(block.Urls.Count+1);
						urls.AddRange(block.Urls);
						urls.Add(descr.Url);
						block.Urls = urls;
                        // A second or later url means there is extra geometry to merge, so the
                        // reload happens even outside the region of interest.
                        bUpdate = block.Urls.Count > 1;
					}

                    // Without a new url, a block outside the last region or out of view does not
                    // restart the geometry loop.
                    if (!bUpdate && !_rectLastRoI.Contains(idx)) {
						break;
					} else if (!_camera.IsBlockVisible(block)) {
						break;
					}

					_bRestartGeometryLoading = true;
					SignalWorkLoadGeometryLoop(true, false);
					break;
				case StreamingManager.CCFFileType.CCTSegment:
                    LocalSegmentIdx segIdx = new LocalSegmentIdx(descr.IndexX, descr.IndexZ);

					// only set texture if not already set
					BlockGeometry bg;
					lock (LoadedBlocksByIndex) {
						LoadedBlocksByIndex.TryGetValue(idx, out bg);
					}
					// Tracks whether the file went straight into a loaded block; otherwise it is
					// queued in PendingTextures.
					bool bFileUsed = false; // we cannot just do "break" to this from in there
					if (bg != null) {
						lock (_TextureCache.TextureIndexLock) {
							bFileUsed = bg.SetSegmentTextureNames(descr.Url, strAbsolutePath, segIdx, _TextureCache, _model.IsCcf3);
						}
						// signal new texture loop to update raster and process new texture
						if (bFileUsed) {
							if (_blockManager.Blocks.TryGetValue(idx, out block)) {
								if (block != null && _camera.IsSegmentVisible(block, segIdx)) {
									// do not fire events here, because of a repaint flood

									DateTime dnNow = DateTime.Now;
									TimeSpan ts = dnNow - _lastSignalWorkLoadTextureLoop;
									// Same 100 ms throttle as in ProcessRaster, to avoid a repaint
									// flood while many texture files arrive.
									if (ts.TotalMilliseconds >= 100) {
										_lastSignalWorkLoadTextureLoop = dnNow;
										// notify that we changed a texture
										SignalWorkLoadTextureLoop(true, true, true, false);
									}
								}
							}
						}
					}
					// The key uses the file name without extension so it matches the lookup in
					// SetTextureName.
					if (!bFileUsed) {
						// if not already loaded, schedule this for loading.
						string strSegmentTextureId = GetSegmentTextureFileName(new BlockSegmentIdx(new BlockIdx(descr.BlockIndexX, descr.BlockIndexZ), segIdx), false);
						Pair<string, ModelUrl> p = new Pair<string, ModelUrl>(strSegmentTextureId, descr.Url);
						lock (PendingTextures) {
							if (!PendingTextures.ContainsKey(p)) {
								// Only the first arriving path is kept for a texture id and url
								// pair.
								PendingTextures.Add(p, strAbsolutePath); 
						    }
						}
					}
					break;
				case StreamingManager.CCFFileType.CCTTile:
					LocalTileIdx tileIdx = new LocalTileIdx(descr.IndexX, descr.IndexZ);

					// only set texture if not already set
					lock (LoadedBlocksByIndex) {
						LoadedBlocksByIndex.TryGetValue(idx, out bg);
					}
					// Reuses the variables declared in the segment case; C# switch sections share
					// one scope.
					bFileUsed = false; // we cannot just do "break" to this from in there
					if (bg != null) {
						lock (_TextureCache.TextureIndexLock) {
							bFileUsed = bg.SetTileTextureNames(descr.Url, strAbsolutePath, tileIdx, _TextureCache, _model.IsCcf3);
						}
						// signal new texture loop to update raster and process new texture
						if (bFileUsed) {
							if (_blockManager.Blocks.TryGetValue(idx, out block)) {
								if (block != null && _camera.IsTileVisible(block, tileIdx)) {
									// do not fire events here, because of a repaint flood
									DateTime dnNow = DateTime.Now;
									TimeSpan ts = dnNow - _lastSignalWorkLoadTextureLoop;
									if (ts.TotalMilliseconds >= 100) {
										_lastSignalWorkLoadTextureLoop = dnNow;
										// notify that we changed a texture
										SignalWorkLoadTextureLoop(true, true, true, false);
									}
								}
							}
						}
					}
					if (!bFileUsed) {
						// if not already loaded, schedule this for loading.
						string strSegmentTextureId = GetTileTextureFileName(new BlockTileIdx(new BlockIdx(descr.BlockIndexX, descr.BlockIndexZ), tileIdx), false);
						Pair<string, ModelUrl> p = new Pair<string, ModelUrl>(strSegmentTextureId, descr.Url);
						lock (PendingTextures) {
							if (!PendingTextures.ContainsKey(p)) {
								PendingTextures.Add(p, strAbsolutePath);
							}
						}
					}
					break;
				case StreamingManager.CCFFileType.CCM:
					// if we have a memory usage critical situation, it might happen that we remove the model from the list when the user wants to add urls
					if (_model.IsCcf3) {
						Shared.CCF3.CompactCityModel ccm;
						// The parsed model is cached on the description so that later arrivals of
						// the same file are not parsed again.
						if (descr.Tag != null) {
							ccm = (Shared.CCF3.CompactCityModel)descr.Tag;
						} else {
							using (FileStream fs = new FileStream(strAbsolutePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
								ccm = Shared.CCF3.CompactCityModel.GetInstance(fs);
							}
							descr.Tag = ccm;
						}
						_blockManager.ProcessBlockReady(ccm.Blocks, descr.Url);
					} else {
						Shared.XML.CompactCityModel ccm;
						if (descr.Tag != null) {
							ccm = (Shared.XML.CompactCityModel)descr.Tag;
						} else {
							using (FileStream fs = new FileStream(strAbsolutePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
								ccm = (Shared.XML.CompactCityModel)Shared.XML.CompactCityModel.GetSerializer().Deserialize(fs);
							}
							descr.Tag = ccm;
						}
						// CCF2 blocks are converted to the CCF3 classes so the block manager
						// handles one format.
						_blockManager.ProcessBlockReady(CCF2_CCF3_Conversion.ConvertClasses(ccm.Blocks), descr.Url);
					}
					break;
			}
		}

		/// <summary>
		/// Gets a list and a dicitionary of blocks in proper order.
		/// </summary>
		/// <param name="listBlocks">The list of blocks.</param>
		/// <param name="dicBlocksByIndex">The dictionary of blocks as returned by the datastore</param>
		/// <param name="listDicCachedFiles">List of dictionaries of cached files, dictionary by Idx (may be null if none available).</param>
		/// <param name="iX">The X co-ordinate of the block.</param>
		/// <param name="iZ">The Z co-ordinate of the block.</param>
		/// <param name="bAddOverlaps">determines if overlapping blocks shall be added as well or not</param>
		/// <returns><c>true</c> if blocks changed; <c>false</c> otherwise</returns>
		private bool AddToPendingBlockList(
					IList<IBlock> listBlocks,
					IDictionary<BlockIdx, IBlock> dicBlocksByIndex,
					List<Pair<Shared.CCF3.ModelUrl, Dictionary<Shared.CCF3.BlockIdx, Dictionary<string, DbFileDataLite>>>> listDicCachedFiles,
					int iX, 
					int iZ,
					bool bAddOverlaps = true) 
		{
            bool bBlocksChanged = false;
            // Index 0 is never a valid block in either direction; the grid skips from -1 to 1.
            if (iX == 0 || iZ == 0) {
                return bBlocksChanged;
            }
            BlockIdx idx = new BlockIdx(iX, iZ);
            // The dictionary doubles as a visited set for the spiral walk and the overlap
            // recursion; the value stored is always null.
            if (dicBlocksByIndex.ContainsKey(idx)) {
                return bBlocksChanged;
            }

			BlockGeometry bg;
			lock (LoadedBlocksByIndex) {
				LoadedBlocksByIndex.TryGetValue(idx, out bg);
			}

			IBlock block;
			if (_blockManager.Blocks.TryGetValue(idx, out block) == true) 
			{
				bool bUrlsLoaded = false;
                bool bVarsLoaded = false;

				if (bg != null) {
					bUrlsLoaded = true;
					foreach (ModelUrl url in bg.Block.Urls) {
						if (!bg.HasURLLoaded(url)) {
							bUrlsLoaded = false;
							break;
						}
					}
                    bVarsLoaded = bg.CheckVariantsLoadedState(_model.EnabledVariants);
				}
				// Only a variant mismatch counts as a change here; a url that has not loaded yet
				// is flagged only if a new url is added below.
				bBlocksChanged = !bVarsLoaded;

				if (!bUrlsLoaded || !bVarsLoaded) {
					if (!bUrlsLoaded) {
						foreach (Pair<ModelUrl, Dictionary<BlockIdx, Dictionary<string, DbFileDataLite>>> p in listDicCachedFiles) {
							ModelUrl url = p.value1;
							if (!block.IsImmediatlyLoadable(url)) {
								Dictionary<string, DbFileDataLite> di;
								if(p.value2.TryGetValue(idx, out di)){
									// block is cached and we are told that its complete
									string ccgname = block.BlockIdx + ".ccg";
									string ccbname = block.BlockIdx + ".ccb";
									// Counts as immediately loadable only when both the .ccg and
									// the .ccb of the block are in the cache for that url.
									if (di.ContainsKey(ccgname) && di.ContainsKey(ccbname)) {
										block.SetIsImmediatlyLoadable(url, true);
										if (!block.Urls.Contains(url)) {
											List<ModelUrl> urls = new List<ModelUrl>(block.Urls.Count + 1);
											urls.AddRange(block.Urls);
											urls.Add(url);
											block.Urls = urls;
                                            bBlocksChanged = true;
										}
									}
								}
							}
						}
					}
                    block.CameraDistance = _camera.GetDistanceToCam(block);
                    if (!_camera.IsBlockVisible(block)) {
                        // Blocks outside the frustum are pushed one far plane back, so every
                        // visible block sorts ahead of them.
                        block.CameraDistance += _camera.Farplane;
					}
					// Sorted nearest first (see AddToSortedBlockList), so the closest blocks load
					// first.
					AddToSortedBlockList(listBlocks, block, true);
					dicBlocksByIndex.Add(idx, null);
					ICollection<BlockIdx> col = block.Overlaps;
					if (bAddOverlaps && col != null) {
						foreach (BlockIdx idxOverlap in col) {
							// Overlap blocks are added once and do not recurse further, which
							// bounds the recursion to one level.
							bBlocksChanged |= AddToPendingBlockList(listBlocks, dicBlocksByIndex, listDicCachedFiles, idxOverlap.X, idxOverlap.Y, false);
						}
					}
				}
			}
			return bBlocksChanged;
		}

		/// <summary>
		/// Loads "interesting" parts of the model.
		/// </summary>
		private void LoadGeometryLoop() {
			// Created on the loop thread; StartLoading spins until this exists.
			_evtGeometryJob = new EconomicResetEvent(false);
			bool bRestarted = false;

			try {
				while (!_bStopLoading) {
					try {
						// Skips the wait when a restart is already pending, so a request made
						// during the last pass is not missed.
						if (!_bRestartGeometryLoading) {
							_evtGeometryJob.WaitForWork();
						}
						if (_bStopLoading) {
							return;
						}

						// Cleared before the work so a restart requested during this pass triggers
						// another pass.
						_bRestartGeometryLoading = false;

						if (_bUpdateModelGeometry && _rectLastRoI.IsValid) {

							_bUpdateModelGeometry = false;
							// Snapshot of the region; the field can be replaced at any time by
							// ProcessRaster.
							RectangleBlockGrid rectRoI = _rectLastRoI;

							UnloadUninterestingBlocks(rectRoI);

							// this restarts everything
							if (!rectRoI.Equals(_rectLastRoI)) {
								_bRestartGeometryLoading = true;
								_bUpdateModelGeometry = true;
								continue;
							}

							// this restarts everything
							_streamingManager.SetRectOfInterest(rectRoI);

							// this restarts the current loop iteration only
                            if (LoadInterestingBlocks(rectRoI))
                            {
								_bRestartGeometryLoading = true;
								_bUpdateModelGeometry = true;
							}
							if (_model.RequestSemanticOnLoad && _objectPropertyService == null) {
								// Object properties are fetched once, after more than 8 blocks are
								// loaded or when a highlight or jump target is set.
								if (LoadedBlocksByIndex.Count > 8 ||
								    !String.IsNullOrEmpty(_model._Context.HighlightId) ||
								    !String.IsNullOrEmpty(_model._Context.JumptoId)) {
									_objectPropertyService = _model.ServiceManager.TryActivateService<ObjectPropertyService>();
									if (_objectPropertyService != null) {
										foreach (ModelUrl url in _model.StreamingManager.URLs) {
											_objectPropertyService.FetchData(url);
										}
										if (!String.IsNullOrEmpty(_model._Context.JumptoId) || !String.IsNullOrEmpty(_model._Context.HighlightId)) {
											SearchAndHighlightID sai = new SearchAndHighlightID(_runtime, _model);
											sai.SearchAndHighlight(_model._Context.JumptoId, _model._Context.HighlightId, false);
										}
									}
								}
							}
							
						}

						// reload point cloud if needed
						if (_bUpdatePointGeometry && _pointCloudManager != null) {
							// unload everything first to get rid of allocated memory
							_bUpdatePointGeometry = false;
							// Unload runs before load so the point cloud's memory is freed before
							// new squares are allocated.
							_pointCloudManager.UnloadUninterestingSquares();
							_pointCloudManager.LoadInterestingSquares();
						}
					}
					catch (OutOfMemoryException) {
						LogManager.GetLogger(GetType()).Info("LoadGeometryLoop: OutOfMemoryException occured");
					} // End loading loop.
				}
			} catch (ThreadAbortException) {
				return;
			} catch (Exception err) {
				LogManager.GetLogger(GetType()).Error("LoadGeometryLoop loop stopped (Restarting=" + !_bStopLoading + ")", err);
				// error log
				if (!_bStopLoading) {
					_threadGeometry = null;
					if (_evtGeometryJob != null) {
						_evtGeometryJob.Dispose();
						_evtGeometryJob = null;
					}
					bRestarted = true;
					StartLoading();
				}
			} finally {
				// Runs on every exit except the restart path, so the stale thread reference
				// and event are dropped without touching those of the restarted loop.
				if (!bRestarted) {
					_threadGeometry = null;
					if (_evtGeometryJob != null) {
						_evtGeometryJob.Dispose();
						_evtGeometryJob = null;
					}
				}
			}
		}

		private void UnloadUninterestingBlocks(RectangleBlockGrid rectRoI) {
			// With both terrain and houses off, every loaded block is unloaded.
			bool bRenderNone = (!Model.RenderTerrain && !Model.RenderHouses);
			bool bRenderTerrainTextures = Model.RenderTerrain && Model.SelectedTerrainTextureVariant != 0;
			bool bRenderModelTextures = Model.RenderHouses && Model.ModelRenderer.RenderModelTextures;
			// check if we maybe need to unload textures
			bool bUnloadTextures =
                MemoryManager.MemoryCritical ||
				((!bRenderTerrainTextures || !bRenderModelTextures) && MemoryManager.MemoryLow) || // we need space for the textures of other blocks that we want to load
                MemoryModeManager.CurrentMemoryMode != MemoryUsageMode.High;

			IList<BlockIdx> lstUnloadBlocks = new List<BlockIdx>();
			// first dispose textures, then unload apply textures
			lock (LoadedBlocksByIndex) {
				foreach (KeyValuePair<BlockIdx, BlockGeometry> kvp in LoadedBlocksByIndex) {
					if (bUnloadTextures) {
						kvp.Value.DisposeTextures(!Model.RenderHouses, !bRenderTerrainTextures, false, _TextureCache);
					}
					// Abandons the pass as soon as a newer region replaces this one.
					if (_rectLastRoI != rectRoI) {
						return;
					}
					if (bRenderNone || !rectRoI.Contains(kvp.Key)) {
						BlockGeometry bg = kvp.Value;
						Vector3 boxLowerLeft = bg.LowerLeft;
						Vector3 boxUpperRight = bg.UpperRight;
						// Blocks outside the region but still in the view frustum stay loaded.
						if (bRenderNone || !_camera.IsBoxInViewFrustum(boxLowerLeft, boxUpperRight)) {
							lstUnloadBlocks.Add(kvp.Key);
						}
					} else if (_runtime.UseMaxCollisionDistance) {
						kvp.Value.Block.CameraDistance = _camera.GetDistanceToCam(kvp.Value.Block);
						if (kvp.Value.Block.CameraDistance > MaxCollisionDistance) {
							kvp.Value.DisposeCollision();
						} else {
							bool bCollisionChanged;
							// The dictionary lock is released while collision data is read from
							// disk, so other threads are not blocked by the I/O.
							using (new TemporaryReleaseExistingLock(LoadedBlocksByIndex)) {
								bCollisionChanged = kvp.Value.LoadCollision(_streamingManager);
							}
							if (bCollisionChanged || kvp.Value.CollisionLoaded) {
								CollisionReady.TryCall(this, kvp.Key, true);

								// Local set that stops one building found in several segments from
								// being reported twice in this pass.
								Dictionary<BuildingStringOnVariant, object> dicBuilding = new Dictionary<BuildingStringOnVariant,object>();
								lock (LoadedBuildings) {
									foreach (IEnumerable enumerableEnumerable in kvp.Value.SegmentsEnumerableEnumerable()) {
										foreach (Segment segment in enumerableEnumerable) {
											if (segment != null && segment.BuildingIDs != null) {
												foreach (string id in segment.BuildingIDs) {
													BuildingStringOnVariant building = new BuildingStringOnVariant(id, segment.Variant, segment.Url);
													if (CollisionLoaded.ContainsInvocation(building) && !dicBuilding.ContainsKey(building)) {
														dicBuilding[building] = null;
														using (new TemporaryReleaseExistingLock(LoadedBuildings)) {
															CollisionLoaded.Invoke(building, this, segment);
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}

				}
			}
			// Unloading happens after the enumeration, since UnloadBlock changes
			// LoadedBlocksByIndex.
			foreach (BlockIdx bi in lstUnloadBlocks) {
				if (_rectLastRoI != rectRoI) {
					return;
				}
				UnloadBlock(bi);
			}
			if (bUnloadTextures) {
				_TextureCache.ClearZeroReferenceTextures();
			}
			
		}

		private void UnloadBlock(BlockIdx p) {
			float fMinDistance = float.MaxValue;
			BlockGeometry bg;
			lock (LoadedBlocksByIndex) {
				LoadedBlocksByIndex.TryGetValue(p, out bg);
				// Removed first, so other threads stop finding the block before its resources are
				// released.
				LoadedBlocksByIndex.Remove(p);
			}
			if (bg == null) {
				return;
			}
			lock (LoadedBuildings) {
				foreach (IEnumerable enumerableEnumerable in bg.SegmentsEnumerableEnumerable()) {
					foreach (Segment segment in enumerableEnumerable) {
						if (segment != null && segment.BuildingIDs != null && segment.BuildingIDs.Count > 0) {
							if (segment.CameraDistance < fMinDistance) {
								fMinDistance = segment.CameraDistance;
							}
							foreach (string id in segment.BuildingIDs) {
								// Only buildings that were registered raise BuildingRemoved; the
								// event handler runs with the lock released.
								if (LoadedBuildings.Remove(new BuildingStringOnVariant(id, segment.Variant, segment.Url)) && BuildingRemoved != null) {
									using (new TemporaryReleaseExistingLock(LoadedBuildings)) {
										BuildingRemoved(this, new EventArgs<string>(id));
									}
								}
							}
						}
					}
				}
			}
            _overlayGridManager.UnloadImplicitOverlays(p.X, p.Y);
			if (BlockRemoved != null) {
				// Raised before Dispose so handlers can still read the geometry.
				BlockRemoved(bg, null);
			}
			bg.Dispose(_TextureCache);

            // Camera distances are stored squared, so the root gives a real distance. Example:
            // 1,690,000 becomes 1300, which is past 1200, so the zero-reference textures of this
            // block are cleared.
            fMinDistance = (float)Math.Sqrt(fMinDistance);
            if (fMinDistance > 2f * Model.BlockManager.BlockDimension || fMinDistance > 1200f) {
				_TextureCache.ClearZeroReferenceTextures(p);
			}
		}

		/// <summary>
		/// Loads the openflight model for a particular position and radius.
		/// </summary>
		/// <param name="rectRoI">The block grid rectangle to load the model for.</param>
		private bool LoadInterestingBlocks(RectangleBlockGrid rectRoI) {
			if (!Model.RenderTerrain && !Model.RenderHouses) {
				return false;
			}
			// Snapshot of the flag before this call resets it; it is used in the return value
			// below.
			bool bGetFilesDifferential = _bGetFilesDifferential; // cache vales as they might change in high memory preventing situations
			// which were changed by a previous call which did not generate valid files cause of low memory
			List<Pair<ModelUrl, Dictionary<BlockIdx, Dictionary<string, DbFileDataLite>>>> dicCachedFiles = _streamingManager.GetCachedFiles(_bGetFilesDifferential);

			IList<IBlock> modelBlocks = new List<IBlock>();
			Dictionary<BlockIdx, IBlock> dicModelBlockDict = new Dictionary<BlockIdx, IBlock>();
			BlockSegmentIdx bsiCenter = _blockManager.GetBlockSegmentIdx(_camera.PositionVector);
			int iXCam = bsiCenter.Block.X;
			int iYCam = bsiCenter.Block.Y;
			bool bChanged = false;

			// Walks rings of growing size around the camera block, clamped to the region, so
			// nearer blocks are visited first. The loop ends once the ring covers the whole
			// region.
			for (int i = 0; ; i++) {
				int iSquareMinX = (iXCam - i) >= rectRoI.MinX ? (iXCam - i) : rectRoI.MinX;
				int iSquareMinY = (iYCam - i) >= rectRoI.MinY ? (iYCam - i) : rectRoI.MinY;

				int iSquareMaxX = (iXCam + i) <= rectRoI.MaxX ? (iXCam + i) : rectRoI.MaxX;
				int iSquareMaxY = (iYCam + i) <= rectRoI.MaxY ? (iYCam + i) : rectRoI.MaxY;
				int iX;
				int iZ;

				// go around the block square (3x3, 5x5, 7x7, 9x9, ...)
				for (iX = iSquareMinX, iZ = iSquareMinY; iZ <= iSquareMaxY; iZ++)
					bChanged |= AddToPendingBlockList(modelBlocks, dicModelBlockDict, dicCachedFiles, iX, iZ);
				for (iX = iSquareMinX, iZ = iSquareMaxY; iX <= iSquareMaxX; iX++)
					bChanged |= AddToPendingBlockList(modelBlocks, dicModelBlockDict, dicCachedFiles, iX, iZ);
				for (iX = iSquareMaxX, iZ = iSquareMaxY; iZ >= iSquareMinY; iZ--)
					bChanged |= AddToPendingBlockList(modelBlocks, dicModelBlockDict, dicCachedFiles, iX, iZ);
				for (iX = iSquareMaxX, iZ = iSquareMinY; iX >= iSquareMinX; iX--)
					bChanged |= AddToPendingBlockList(modelBlocks, dicModelBlockDict, dicCachedFiles, iX, iZ);

				if (iSquareMinX == rectRoI.MinX && iSquareMinY == rectRoI.MinY && iSquareMaxX == rectRoI.MaxX && iSquareMaxY == rectRoI.MaxY) {
					break;
				}
			}

			// Set back to differential by default; the error and memory paths below set it to
			// false again for a full listing next time.
			_bGetFilesDifferential = true;

			int iStart = LoadedBlocksByIndex.Count;
			int iChanged = 0;
			int iLoaded = 0;
			int iUnloaded = 0;
			bool bBlockLoaded = false;
			foreach (IBlock b in modelBlocks) {
				try {
					// check if maybe this function shall stop
					bool bMemoryCritical = MemoryManager.MemoryCritical;
					// One cleanup try before giving up; if memory is still critical, a lower
					// memory mode is requested and loading stops.
					if (bMemoryCritical) {
						_overlayManager.FreeUnusedMemory();
						MemoryModeManager.ClearCaches();
						bMemoryCritical = MemoryManager.MemoryCritical;
						if (bMemoryCritical) {
							MemoryModeManager.UseLessMemory();
						}
					}
					// Stops the walk on stop, on critical memory, or on a newer region;
					// bBlockLoaded marks the pass as unfinished.
					if (_bStopLoading || bMemoryCritical || _bRestartGeometryLoading) {
						bBlockLoaded = true;
						break;
					}
					MemoryModeManager.ResetMemoryUsageMode();

					iChanged++;

					if (iChanged == modelBlocks.Count) {
						// Check if we had a counter from another visibility check when new blocks are loaded
						if (iLoaded > 0 || iUnloaded > 0) {
							_bCallCallRenderOnGeometryLoaded = true;
						}
					}

					int iTickCountCurrent = System.Environment.TickCount;
					int iMaxMillisBetweenGeometryLoadedEvent;
					// The geometry event interval grows with the far plane: 500 ms up to 1000,
					// 1000 ms up to 2000, otherwise 1500 ms.
					if (_camera.Farplane <= 1000f) {
						iMaxMillisBetweenGeometryLoadedEvent = 500;
					} else if (_camera.Farplane <= 2000f) {
						iMaxMillisBetweenGeometryLoadedEvent = 1000;
					} else {
						iMaxMillisBetweenGeometryLoadedEvent = 1500;
					}
					// TickCount arithmetic stays right across the int wraparound because it is a
					// difference.
					if ((iTickCountCurrent - _iTickCountLastGeometryLoadedEvent) >= iMaxMillisBetweenGeometryLoadedEvent) {
						_iTickCountLastGeometryLoadedEvent = iTickCountCurrent;
						_bCallCallRenderOnGeometryLoaded = true;
					}
					ProcessBlock(b, ref iLoaded, ref iUnloaded);
				}
				catch (OutOfMemoryException) {
					// clear the texture cache, restore the overlay segern and reserve a lower memory mode.
					_TextureCache.ClearZeroReferenceTextures();
					_overlayManager.FreeUnusedMemory();
					MemoryModeManager.UseLessMemory();
					// Forces a full, not differential, listing next time, because this block may
					// have been half processed.
					_bGetFilesDifferential = false; // very probably we invalidated some changes that where meant to be made by ProcessBlock
					bBlockLoaded = true; // we have not finished yet, apply what is valid in loop (may be nothing, but controlls are set properly)
					break;
				}
				catch(ThreadAbortException) {
				}
				catch(Exception err) {
					// Errors raised by the XNA assembly are not logged as fatal; the pass still
					// moves on to the next block.
					if (err.Source != "Microsoft.Xna.Framework") {
						LogManager.GetLogger(GetType()).Fatal("LoadInterestingBlocks failed", err);
					}
					_bGetFilesDifferential = false; // very probably we changed something in ProcessBlock
				}
			}

			int iAfter = LoadedBlocksByIndex.Count;
			// make checks only when we did not just have done a full refresh
			bool bFirstLoaded = iAfter == 0;
			bool bAdded = !bBlockLoaded && iAfter - iStart == 1;
			bool bLoadMoreFirst = !bBlockLoaded && iUnloaded == 0 && iLoaded == 0;
			// Returns true when no block was loaded although there were candidates, or when the
			// listing was not differential; the caller then restarts the loop.
			bool bCallCallRenderOnGeometryLoaded = iLoaded == 0 && (modelBlocks.Count > 0 || !bGetFilesDifferential);

			bool bRet = bCallCallRenderOnGeometryLoaded;
			if (modelBlocks.Count > 0 && (bFirstLoaded || bAdded || bLoadMoreFirst)) {
				_bGetFilesDifferential = false;
				return bRet;
			}
			return bRet;
		}

		/// <summary>
		/// Processes the data of one particular block by either loading it or updating its state.
		/// The textures of the block are processed as well.
		/// </summary>
		/// <param name="block">DataRow holding block data.</param>
		/// <param name="iLoaded">iLoaded.</param>
		/// <param name="iUnloaded">iUnloaded.</param>
		private void ProcessBlock(IBlock block, ref int iLoaded, ref int iUnloaded) {
			float fCameraDistance = block.CameraDistance;
			string strBlockccg = block.BlockIdx + ".ccg";
			string strBlockccb = block.BlockIdx + ".ccb";

			bool bLoaded = false;
			foreach (ModelUrl url in block.Urls) {
				// check if geometry is loaded already
                if (block.IsImmediatlyLoadable(url)) {
                    bLoaded |= LoadBlock(block, url, strBlockccg, strBlockccb, fCameraDistance, ref iUnloaded);
				} else if(PendingBlockfiles.Count > 0) {
					// check if the files came some while later when this method has been called
					Pair<string, ModelUrl> fileOnServerG = new Pair<string, ModelUrl>(strBlockccg, url);
					Pair<string, ModelUrl> fileOnServerB = new Pair<string, ModelUrl>(strBlockccb, url);


					bool bExists;
					lock (PendingBlockfiles) {
						bExists = PendingBlockfiles.ContainsKey(fileOnServerG) && PendingBlockfiles.ContainsKey(fileOnServerB);
					}
					if (bExists) {
						bLoaded |= LoadBlock(block, url, strBlockccg, strBlockccb, fCameraDistance, ref iUnloaded);
						// Marked loadable even when LoadBlock returned false, so the pending
						// entries are removed either way.
						block.SetIsImmediatlyLoadable(url, true);
						lock(PendingBlockfiles) {
							PendingBlockfiles.Remove(fileOnServerG);
							// store state that we have all geometry files
							PendingBlockfiles.Remove(fileOnServerB);
						}
					}
				}
			}
			
			if (bLoaded) {
				iLoaded++;
			}
		}

		private void ProcessMissingFile(string strFilename, ModelUrl url, BlockIdx blockIdx) {
			StreamingManager.CcfFileDescription Descr;
			// Any name that does not end in "ccg" is reported as a .ccb file.
			if (strFilename.EndsWith("ccg")) {
				Descr = new StreamingManager.CcfFileDescription(StreamingManager.CCFFileType.CCG, blockIdx, url);
			} else {
				Descr = new StreamingManager.CcfFileDescription(StreamingManager.CCFFileType.CCB, blockIdx, url);
			}
			_streamingManager.FileNotOnFilesystem(Descr, strFilename, null, 0, null);
		}

		private bool LoadBlock(IBlock block, ModelUrl url, string blockCcg, string blockCcb, float fCameraDistance, ref int iUnloaded) {
			// first check if geometry files exist
			string strBlockFileCcg = _streamingManager.CurrentModelPath(url) + blockCcg;
			string strBlockFileCcb = _streamingManager.CurrentModelPath(url) + blockCcb;
			if (!File.Exists(strBlockFileCcg)) {
				ProcessMissingFile(strBlockFileCcg, url, block.BlockIdx);
				return false;
			}
			if (!File.Exists(strBlockFileCcb)) {
				ProcessMissingFile(strBlockFileCcb, url, block.BlockIdx);
				return false;
			}

            // Make sure nothing else occurs at the same time as loading geometry.
            // This is intendet to slow geometry loading when the camera is moving.
            if(IsMoving) {
                Thread.Sleep(10);
            }

			bool isBuffersChanged = false;
            BlockGeometry bg, bgOld;
			bool bBlockGeometryIsAppended = false;
			bool bIsNew = false;
			bool valueExists;
			lock (LoadedBlocksByIndex) {
				valueExists = LoadedBlocksByIndex.TryGetValue(block.BlockIdx, out bg);
			}
			// True when max-collision mode is off or the block is beyond the max collision
			// distance; CreateBuffers gets the inverse.
			bool bLoadUpToMaxCollisionDistance = (!_runtime.UseMaxCollisionDistance || (_runtime.UseMaxCollisionDistance && fCameraDistance > MaxCollisionDistance));
			if (valueExists) {
				bgOld = bg;
				// first (new) urls loaded
				if (bg.Url != url && !bg.HasURLLoaded(url)) {
					BlockGeometry bgNew = new BlockGeometry(_model.GeometryVariantCount, url, block, bg);
					bgNew.Init(strBlockFileCcg, _blockManager, this,_model.IsCcf3);

					bg.AddInner(this, bgNew);

					// From here bg is the appended geometry and bgOld the block's original
					// geometry.
					bg = bgNew;
					bBlockGeometryIsAppended = true;
				} else {
					if (bg.HasGeometry) {
						isBuffersChanged |= bg.CreateBuffers(strBlockFileCcb, ref _iNextBufferId, _dxDevice, !bLoadUpToMaxCollisionDistance, Model.EnabledVariants, ref iUnloaded);
					}
					return isBuffersChanged;
				}
			} else {
				bg = bgOld = new BlockGeometry(_model.GeometryVariantCount, url, block, null);
				bg.Init(strBlockFileCcg, _blockManager, this, _model.IsCcf3);

				bIsNew = true;
			}

            if (bIsNew) {
                // Implicit overlays load only for a newly created block, not for an appended url.
                _overlayGridManager.LoadImplicitOverlays(block.BlockIdx.X, block.BlockIdx.Y, _dxDevice);
            }

			if (bg.HasGeometry) {
				isBuffersChanged |= bg.CreateBuffers(strBlockFileCcb, ref _iNextBufferId, _dxDevice, !bLoadUpToMaxCollisionDistance, Model.EnabledVariants, ref iUnloaded);
			}
			lock (LoadedBuildings) {
				// map buildings into loaded buildings
				foreach (IEnumerable enumerableEnumerable in bg.SegmentsEnumerableEnumerable()) {
					foreach (Segment segment in enumerableEnumerable) {
						if (segment != null) {
							foreach (BlockSegmentIdx bo in segment.OverlappingSegments) {
								if (bo.Block != block.BlockIdx) {
									// add block to overlaps of a segment that influences the raster of another block though being in another block
									List<BlockIdx> overlaps;
									// Overlaps is replaced, never changed in place, since
									// AddToPendingBlockList may be enumerating it.
									if (block.Overlaps == null) {
										overlaps = new List<BlockIdx>(1);
									} else if (block.Overlaps.Contains(bo.Block)) {
										continue;
									} else {
										overlaps = new List<BlockIdx>(block.Overlaps.Count + 1);
										overlaps.AddRange(block.Overlaps);
									}
									overlaps.Add(bo.Block);
									block.Overlaps = overlaps;
								}
							}
						}
					}
				}
			}

			// set texture to unload parts
			lock (PendingTextures) {
				// Lock order here is PendingTextures, then the index lock; SetTextureName takes
				// PendingTextures again, which is fine because the lock is reentrant.
				lock (_TextureCache.TextureIndexLock) {
					string strConcatenatedTerrainTextureIdGeometry = null;

					// Tiles come from the base geometry; segments come from the geometry of this
					// url only.
					foreach (IEnumerable tiles in bgOld.TilesEnumerableEnumerable(strConcatenatedTerrainTextureIdGeometry)) {
						foreach (TINTile t in tiles) {
							if (t != null) {
								string strTextureIdGeometry = GetTileTextureFileName(t.BlockTileIdx, false);
								SetTextureName(url, t, strTextureIdGeometry);
							}
						}
					}

					foreach (IEnumerable segments in bg.SegmentsEnumerableEnumerable(url.Url)) {
						foreach (Segment s in segments) {
							// set texture filename
							if (s != null) {
								string strTextureIdGeometry = GetSegmentTextureFileName(s.BlockSegmentIdx, false);
								SetTextureName(url, s, strTextureIdGeometry);
							}
						}
					}
				}
			}

			// Publishes the block before the buildings are mapped, so BuildingLoaded handlers can
			// find their block.
			FinishLoading(bg, block.BlockIdx, bBlockGeometryIsAppended);

			lock (LoadedBuildings) {
				foreach (IEnumerable segments in bg.SegmentsEnumerableEnumerable()) {
					foreach (Segment segment in segments) {
						if (segment != null && segment.BuildingIDs != null) {
							Dictionary<BuildingStringOnVariant, object> dicBuilding = new Dictionary<BuildingStringOnVariant, object>();
							foreach (Pair<int, string> p in segment.BindingsIBidx2Id) {
								BuildingStringOnVariant building = new BuildingStringOnVariant(p.value2, segment.Variant, segment.Url);
								// The first segment that reports a building wins; later duplicates
								// are ignored.
								if (!LoadedBuildings.ContainsKey(building)) {
									LoadedBuildings.Add(building, new BuildingOnSegmentInfo(p.value1, segment));
									if (BuildingLoaded.ContainsInvocation(building) && !dicBuilding.ContainsKey(building)) {
										dicBuilding[building] = null;
										using (new TemporaryReleaseExistingLock(LoadedBuildings)) {
											BuildingLoaded.Invoke(building, this, segment);
										}
									}
								}
							}
						}
					}
				}
			}
			return true;
		}

		private bool SetTextureName(ModelUrl textureUrl, AbstractRaster raster, string strTextureId) {
			bool bRet = false;
			string strPendingTargetPath;
			Pair<string, ModelUrl> p = new Pair<string, ModelUrl>(strTextureId, textureUrl);
			lock (PendingTextures) {
				PendingTextures.TryGetValue(p, out strPendingTargetPath);

				// Prefers a path queued by OnFileReady, then a .cct file in the model folder, then
				// its ".lnk" sibling.
				if (strPendingTargetPath != null) {
					bRet = raster.SetTextureData(textureUrl, strPendingTargetPath, _TextureCache, _model.IsCcf3);
					if (!bRet) {
						LogManager.GetLogger(GetType()).Debug("SetTextureName returns false (1)");
					}
					// remove texture from pending textures, because we just set it
					PendingTextures.Remove(p);
				} else {
					string strTextureCctFile = _streamingManager.CurrentModelPath(textureUrl) + strTextureId + ".cct";

					if (File.Exists(strTextureCctFile)) {
						bRet = raster.SetTextureData(textureUrl, strTextureCctFile, _TextureCache, _model.IsCcf3);
						if (!bRet) {
							LogManager.GetLogger(GetType()).Debug("SetTextureName returns false (2)");
						}
					} else if (File.Exists(strTextureCctFile + ".lnk")) {
						// Passes the .cct path even when only the .lnk exists; SetTextureData is
						// expected to resolve the link.
						bRet = raster.SetTextureData(textureUrl, strTextureCctFile, _TextureCache, _model.IsCcf3);
						if (!bRet) {
							LogManager.GetLogger(GetType()).Debug("SetTextureName returns false (3)");
						}
					}
				}
			}
			return bRet;
		}

		/// <summary>
		/// ccf2-topology specific usage of BlockTileIds
		/// </summary>
		private string GetTileTextureFileName(BlockTileIdx idx, bool bWithFileExtension) {
			if (_model.IsCcf3) {
				// CCF3 adds a ".tile" marker that the missing-file handler in LoadTextureLoop
				// parses back out.
				return idx+".tile" + (bWithFileExtension ? ".cct" : "");
			} else {
				return idx + (bWithFileExtension ? ".cct" : "");
			}
		}

		/// <summary>
		/// ccf2-topology specific usage of BlockTileIds
		/// </summary>
		private string GetSegmentTextureFileName(BlockSegmentIdx idx, bool bWithFileExtension) {
			if (_model.IsCcf3) {
				return idx+".segment" + (bWithFileExtension ? ".cct" : "");
			} else {
				return idx + (bWithFileExtension ? ".cct" : "");
			}
		}

        private void FinishLoading(BlockGeometry geometry, BlockIdx blockIdx, bool bBlockGeometryIsAppended) {
            // Appended geometry joins an existing block through AddInner, so the block events and
            // the dictionary entry are not repeated.
            if (!bBlockGeometryIsAppended) {
				if (BlockAdded != null) {
					BlockAdded(geometry, null);
				}
				BlockReady.TryCall(this, blockIdx, true);
				lock (LoadedBlocksByIndex) {
					BlockGeometry bg;
					// Keeps the first geometry registered for the index in case another pass got
					// there first.
					if (!LoadedBlocksByIndex.TryGetValue(blockIdx, out bg)) {
						LoadedBlocksByIndex.Add(blockIdx, geometry);
					}
				}
			}
			// notify render loop
			if (GeometryLoaded != null) {
				if (_bCallCallRenderOnGeometryLoaded) {
					GeometryLoaded(this, new EventArgs<bool>(true));
				} else {
					GeometryLoaded(this, new EventArgs<bool>(false));
				}
				// state was used
				_bCallCallRenderOnGeometryLoaded = false;
			}
        }
		#endregion

        #region private load texture methods

        /// <summary>
        /// Cleanup
        /// </summary>
        /// <param name="iTexture">texture index</param>
        private void DisposeTexture(int iTexture) {
            // Locks the part itself; callers already hold LoadedParts.
            lock (LoadedParts[iTexture]) {
				LoadedParts[iTexture].DisposeTexture(_TextureCache);
                LoadedParts.RemoveAt(iTexture);
            }
        }

		/// <summary>
		/// Sets the terrain texture of tiles to the one that is selected in the model.
		/// </summary>
		/// <param name="dic">Dictionary of block geometry.</param>
		private void SetNewTerrainTextureInBlocks(IDictionary<BlockIdx, BlockGeometry> dic) {
			foreach (BlockGeometry bg in dic.Values) {
				foreach (IEnumerable tiles in bg.TilesEnumerableEnumerable()) {
					if (tiles == null) {
						continue;
					}
					foreach (TINTile t in tiles) {
						if (t != null) {
							t.SetTextureData(t.Url, t.TextureFilename, _TextureCache, _model.IsCcf3);
						}
					}
				}
			}
		}
		#endregion

		#region private texture loading methods

		private float _d_4096_s;
		private float _d_2048_s;
		private float _d_1024_s;
		private float _d_512_s;
		private float _d_256_s;
		private float _d_128_s;
		private float _d_64_s;
		private float _d_4096_t;
		private float _d_2048_t;
		private float _d_1024_t;
		private float _d_512_t;
		private float _d_256_t;
		private float _d_128_t;
		private float _d_64_t;

		/// <summary>
		/// The distance thresholds are padded by half a raster size and squared once, so they can
		/// be compared with squared camera distances.
		/// </summary>
		private void InitTextureDistances() {
			// initialize performance parameters
			{
				float fDiv = Model.SegmentDimension / 2f;
				_d_4096_s = 20f + fDiv;
				_d_2048_s = 45f + fDiv;
				_d_1024_s = 80f + fDiv;
				_d_512_s = 200f + fDiv;
				_d_256_s = 450f + fDiv;
				_d_128_s = 900f + fDiv;
				_d_64_s = 2000f + fDiv;
			}
			{
				float fDiv = Model.TileDimension / 2f;
				_d_4096_t = 20f + fDiv;
				_d_2048_t = 45f + fDiv;
				_d_1024_t = 80f + fDiv;
				_d_512_t = 200f + fDiv;
				_d_256_t = 450f + fDiv;
				_d_128_t = 900f + fDiv;
				_d_64_t = 2000f + fDiv;
			}

			// Example: with a segment dimension of 100, the 4096 threshold is (20+50)^2 = 4900.
			_d_4096_s *= _d_4096_s;
			_d_2048_s *= _d_2048_s;
			_d_1024_s *= _d_1024_s;
			_d_512_s *= _d_512_s;
			_d_256_s *= _d_256_s;
			_d_128_s *= _d_128_s;
			_d_64_s *= _d_64_s;

			_d_4096_t *= _d_4096_t;
			_d_2048_t *= _d_2048_t;
			_d_1024_t *= _d_1024_t;
			_d_512_t *= _d_512_t;
			_d_256_t *= _d_256_t;
			_d_128_t *= _d_128_t;
			_d_64_t *= _d_64_t;
		}

		/// <summary>
		/// d is a squared distance. fak is the texture scale factor: a factor of 2 halves every
		/// level. The result is never below 64.
		/// </summary>
		private int GetMaxTextureDimension(AbstractRaster parent, float d, float fak) {
			int iDim;
			if (parent is Segment) {
				// performance parameters

				if (d < _d_4096_s) {
					// Inside the nearest band there is no size limit.
					iDim = Int32.MaxValue;
				} else if (d < _d_2048_s) {
					iDim = (int)(4096 / fak);
				} else if (d < _d_1024_s) {
					iDim = (int)(2048 / fak);
				} else if (d < _d_512_s) {
					iDim = (int)(1024 / fak);
				} else if (d < _d_256_s) {
					iDim = (int)(512 / fak);
				} else if (d < _d_128_s) {
					iDim = (int)(256 / fak);
				} else if (d < _d_64_s) {
					iDim = (int)(128 / fak);
				} else {
					iDim = (int)(64 / fak);
				}

				if (iDim < 64) {
					return 64;
				}
				return iDim;
			} else {
				// performance parameters
				if (d < _d_4096_t) {
					iDim = Int32.MaxValue;
				} else if (d < _d_2048_t) {
					iDim = (int)(2048 / fak);
				} else if (d < _d_1024_t) {
					iDim = (int)(1024 / fak);
				} else if (d < _d_512_t) {
					iDim = (int)(512 / fak);
				} else if (d < _d_256_t) {
					iDim = (int)(256 / fak);
				} else if (d < _d_128_t) {
					iDim = (int)(128 / fak);
				} else if (d < _d_64_t) {
					iDim = (int)(64 / fak);
				} else {
					// Tiles get one level less detail than segments at the same distance; the
					// floor of 64 below makes the 32 level unreachable when fak is at most 1.
					iDim = (int)(32 / fak);
				}

				if (iDim < 64) {
					return 64;
				}
				return iDim;
			}
		}

		/// <summary>
		/// Refreshes the set of blocks/buildings that might be rendered. This set
		/// does not yet determine if the textures are loaded already.
		/// </summary>
		private void RefreshRasterData() {
			try {
				// Captured first because the blocks below clear these flags.
				bool bSetChanged = _bUpdateRevisableRaster || _bUpdateVisibleRaster;
				List<Overlays.OverlayGrid> lstAffectedOverlayGrids;
				if (_bUpdateTerrainTextures) {
					// Same lock order as ProcessRaster: blocks, then cache, then index.
					lock (LoadedBlocksByIndex) {
						lock (_TextureCache.TextureCacheLockObj) {
							lock (_TextureCache.TextureIndexLock) {
								SetNewTerrainTextureInBlocks(LoadedBlocksByIndex);
							}
						}
					}
					lock (LoadedParts) {
						// do the same for the texture buffers
						for (int i = 0; i < LoadedParts.Count; i++) {
							if (!LoadedParts[i].TextureLoaded) {
								// Parts whose textures were dropped by the terrain switch leave
								// the loaded list; i-- makes up for the removal.
								LoadedParts.RemoveAt(i--);
							}
						}
					}
					_bUpdateTerrainTextures = false;
					bSetChanged = true;
				}

				lstAffectedOverlayGrids = new List<Overlays.OverlayGrid>();
				if (_bUpdateRevisableRaster || _dicRevisableRaster == null || _dicRevisableRaster.Count == 0) {
					bool bRefreshEOR;
					try {
						IDictionary<AbstractRaster, AbstractRaster> oldRevisables = _dicRevisableRaster;
						// Capacity hint, capped at 1024; Abs guards against a negative product.
						int iHinted = (_camera.MaxXBound - _camera.MinXBound) * (_camera.MaxZBound - _camera.MinZBound) * (_blockManager.TilesPerBlock + _blockManager.SegmentsPerBlock);

						_dicRevisableRaster = new Dictionary<AbstractRaster, AbstractRaster>(Math.Abs(Math.Min(1024, iHinted)));

						int iXMin = _camera.MinXBound;
						int iXMax = _camera.MaxXBound;
						int iZMin = _camera.MinZBound;
						int iZMax = _camera.MaxZBound;
						int iX;
						int iZ;

						// get our segments, means all segments in squares around regions of interest
						for (iX = iXMin; iX <= iXMax; iX++) {
							if (iX == 0) {
								// block x index -1 does not exist, go further
								continue;
							}
							for (iZ = iZMin; iZ <= iZMax; iZ++) {
								if (iZ == 0) {
									// block z index -1 does not exist, go further
									continue;
								}
								BlockIdx bi = new BlockIdx(iX, iZ);

								// add to known raster
								List<IEnumerable> l = _blockManager.GetSelectedVariantTilesFromBlock(bi);
								if (l != null) {
									foreach (IEnumerable tiles in l) {
										foreach (TINTile t in tiles) {
											if (t != null && !t.IsEmpty && !_dicRevisableRaster.ContainsKey(t)) {
												_dicRevisableRaster.Add(t, t);
												if (oldRevisables != null) {
													oldRevisables.Remove(t);
												}
											}
										}
									}
								}
								SelectInterestingRasterUnits_SegmentHelper(bi, oldRevisables, _dicRevisableRaster, _blockManager);
							}
						}

						// The bound edges also pull in segments of other blocks that overlap
						// segments on the edge.
						for (iX = iXMin; iX <= iXMax; iX++) {
							if (iX == 0) {
								continue;
							}
							SelectInterestingRasterUnits_SegmentHelper2(new BlockIdx(iX, iZMin), oldRevisables, _dicRevisableRaster, _blockManager);
						}
						for (iX = iXMin; iX <= iXMax; iX++) {
							if (iX == 0) {
								continue;
							}
							SelectInterestingRasterUnits_SegmentHelper2(new BlockIdx(iX, iZMax), oldRevisables, _dicRevisableRaster, _blockManager);
						}
						for (iZ = iZMin; iZ <= iZMax; iZ++) {
							if (iZ == 0) {
								continue;
							}
							SelectInterestingRasterUnits_SegmentHelper2(new BlockIdx(iXMin, iZ), oldRevisables, _dicRevisableRaster, _blockManager);
						}
						for (iZ = iZMin; iZ <= iZMax; iZ++) {
							if (iZ == 0) {
								continue;
							}
							SelectInterestingRasterUnits_SegmentHelper2(new BlockIdx(iXMax, iZ), oldRevisables, _dicRevisableRaster, _blockManager);
						}

						// set visibility to false in unknown raster
						if (oldRevisables != null && oldRevisables.Count > 0) {
							// Rasters no longer in range are hidden rather than dropped, since
							// other owners still hold them.
							foreach (AbstractRaster raster in oldRevisables.Values) {
								raster.Visible = false;
							}
						}

						if (_dicRevisableRaster.Count == 0) {
							// An empty set is stored as null, so the next call rebuilds it.
							_dicRevisableRaster = null;
						}
						_bUpdateRevisableRaster = false;
						_bUpdateVisibleRaster = true;
					} catch (ThreadAbortException) {
						lstAffectedOverlayGrids = null;
					}
					// The overlay refresh runs inside Begin/End; End runs only when Begin returned
					// true, even after an abort.
					bRefreshEOR = _overlayRenderManager.BeginRefreshRaster();
					try {
						int iX;
						int iZ;
						int iXMin = _camera.MinXBound;
						int iXMax = _camera.MaxXBound;
						int iZMin = _camera.MinZBound;
						int iZMax = _camera.MaxZBound;
						try {
							for (iX = iXMin; iX <= iXMax; iX++) {
								if (iX == 0) {
									continue;
								}
								for (iZ = iZMin; iZ <= iZMax; iZ++) {
									if (iZ == 0) {
										continue;
									}
									_overlayRenderManager.FillRevisibles(iX, iZ, lstAffectedOverlayGrids);
								}
							}
							for (iX = iXMin; iX <= iXMax; iX++) {
								if (iX == 0) {
									continue;
								}
								_overlayRenderManager.FillRevisiblesOverlaps(iX, iZMin, lstAffectedOverlayGrids);
							}
							for (iX = iXMin; iX <= iXMax; iX++) {
								if (iX == 0) {
									continue;
								}
								_overlayRenderManager.FillRevisiblesOverlaps(iX, iZMax, lstAffectedOverlayGrids);
							}
							for (iZ = iZMin; iZ <= iZMax; iZ++) {
								if (iZ == 0) {
									continue;
								}
								_overlayRenderManager.FillRevisiblesOverlaps(iXMin, iZ, lstAffectedOverlayGrids);
							}
							for (iZ = iZMin; iZ <= iZMax; iZ++) {
								if (iZ == 0) {
									continue;
								}
								_overlayRenderManager.FillRevisiblesOverlaps(iXMax, iZ, lstAffectedOverlayGrids);
							}
						} catch (ThreadAbortException) {
							lstAffectedOverlayGrids = null;
						}
					} finally {
						if (bRefreshEOR) {
							_overlayRenderManager.EndRefreshRaster(lstAffectedOverlayGrids);
						}
					}
				}

				// find out which segments are visible (a subset of interesting segments)
				if (_bUpdateVisibleRaster && _dicRevisableRaster != null) {
					// Capacity is set with 50% headroom over the last visible count to limit
					// regrowth.
					IList<AbstractRaster> sorted = new List<AbstractRaster>((int)(1 + 1.5f * VisibleRaster.Count));

					// find out which segments are visible (a subset of interesting segments)
					Vector3 camPosition = _camera.PositionVector;
					// Squared fog cutoff: the far plane plus a tile diameter, squared to match the
					// squared camera distance.
					float fDistanceFarplaneTileRadius = (_runtime.Camera.Farplane + (_blockManager.TileRadius * 2)) * (_runtime.Camera.Farplane + (_blockManager.TileRadius * 2));
					float fDistanceFarplaneSegmentRadius = (_runtime.Camera.Farplane + (_blockManager.SegmentRadius * 2)) * (_runtime.Camera.Farplane + (_blockManager.SegmentRadius * 2));
					foreach (AbstractRaster raster in _dicRevisableRaster.Values) {
						Vector3 center = raster.GeometryBox.CenterVector;
						float fDistanceSquared = (camPosition - center).LengthSquared;
						// Stored squared; every other distance use in this file assumes squared
						// values.
						raster.CameraDistance = fDistanceSquared;
						// set max texture dimension right before loading textures
						int iMaxTextureDimension = GetMaxTextureDimension(raster, fDistanceSquared, TextureScaleFactor);
						if (iMaxTextureDimension != raster.MaxTextureDimension) {
							raster.MaxTextureDimension = iMaxTextureDimension;
						}
						float radiusToCull = 0f;
						float fRadius = raster.GeometryBox.SphereRadius;
						float fDistFarplaneAddRadius;
						if (raster is TINTile) {
							radiusToCull = Math.Max(_blockManager.TileRadius, fRadius);
							fDistFarplaneAddRadius = fDistanceFarplaneTileRadius;
						} else {
							radiusToCull = Math.Max(_blockManager.SegmentRadius, fRadius);
							fDistFarplaneAddRadius = fDistanceFarplaneSegmentRadius;
						}

						// visible
						if (_runtime.EnvironmentManager.CurrentEnvironment.FogEnabled && raster.CameraDistance >= fDistFarplaneAddRadius) {
							raster.Visible = false;
						} else if (raster.GeometryBox.IsInBox(camPosition) || _camera.IsSphereInViewFrustum(center, radiusToCull)) {
							raster.Visible = true;
							AddToSortedSegmentList(sorted, raster);
						} else {
							raster.Visible = false;
						}
					}

					lock (VisibleRasterRenderLock) {
						// Replaced as a whole under the render lock, so the renderer always sees a
						// complete sorted list.
						VisibleRaster = sorted;
					}
				}

				if (_bUpdateVisibleRaster) {
					_overlayRenderManager.RefreshVisibleRaster();
				}
				_bUpdateVisibleRaster = false;

                // load textures for visible segments
				if (bSetChanged) {
					lock (PendingParts) {
						PendingParts.Clear();

						foreach (AbstractRaster raster in VisibleRaster) {
							// In High mode every visible raster is queued; otherwise only those
							// within half the far plane.
							if (MemoryModeManager.CurrentMemoryMode == MemoryUsageMode.High ||
								(MemoryModeManager.CurrentMemoryMode != MemoryUsageMode.High && LoadTexturesFromRaster(raster))) {

								if (raster != null && raster.Textured) {
									// Segment textures only when model textures and houses are on;
									// tile textures only when a terrain texture is selected and
									// terrain is on.
									if ((Model.ModelRenderer.RenderModelTextures && Model.RenderHouses) || !(raster is Segment)) {
										if ((Model.SelectedTerrainTextureVariant != 0 && Model.RenderTerrain) || !(raster is TINTile)) {
											IList<GeometryPart> geometryParts = raster.UnloadedParts;
											if (geometryParts != null) {
												foreach (GeometryPart part in geometryParts) {
													PendingParts.Add(part);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			} catch (ThreadAbortException) {
			} catch (Exception err) {
				LogManager.GetLogger(GetType()).Error("RefreshRasterData failed", err);
			}
		}

		private static void SelectInterestingRasterUnits_SegmentHelper(
					BlockIdx blockIdx,
					IDictionary<AbstractRaster, AbstractRaster> oldRevisables,
					IDictionary<AbstractRaster, AbstractRaster> dicRevisableRaster,
                    BlockManager blockManager) 
		{
			List<IEnumerable> l = blockManager.GetSelectedVariantSegmentsFromBlock(blockIdx);
			if (l != null) {
				foreach (IEnumerable segments in l) {
					foreach (Segment s in segments) {
						// add to known raster
						if (s != null && !s.IsEmpty && !dicRevisableRaster.ContainsKey(s)) {
							dicRevisableRaster.Add(s, s);
							if (oldRevisables != null) {
								oldRevisables.Remove(s);
							}
						}
					}
				}
			}
		}

		private static void SelectInterestingRasterUnits_SegmentHelper2(
					BlockIdx blockIdx,
					IDictionary<AbstractRaster, AbstractRaster> oldRevisables,
					IDictionary<AbstractRaster, AbstractRaster> dicRevisableRaster,
                    BlockManager blockManager)
		{
			//check if segments overlapping with this segments
			//find out which segment overlaps
			List<IEnumerable> l = blockManager.GetSelectedVariantSegmentsFromBlock(blockIdx);
			if (l != null) {
				foreach (IEnumerable segments in l) {
					foreach (Segment s in segments) {
						if (s != null && s.OverlappingSegments != null) {
							lock (s.OverlappingSegments) {
								foreach (BlockSegmentIdx idx in s.OverlappingSegments) {
									Segment s2 = blockManager.GetSegment(s.Variant, idx, s.Url);
									if (s2 != null && !s2.IsEmpty) {
										if (!dicRevisableRaster.ContainsKey(s2)) {
											dicRevisableRaster.Add(s2, s2);
											if (oldRevisables != null) {
												oldRevisables.Remove(s2);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		#endregion

		#region own texture loading/unloading
		/// <summary>
		/// Loads textures for block
		/// </summary>
		/// <param name="maxDistance_square">maximum distance</param>
        private int LoadTextureMipLevels(float maxDistance_square)
        {
			int iRet = 0;
            lock (LoadedParts) {
				foreach (GeometryPart part in LoadedParts) {
					// Stops early on stop or restart; the count returned covers only the parts
					// already updated.
					if (_bStopLoading || (_bRestartTextureLoading)) {
						return iRet;
					}
					// Squared distance limit; float.MaxValue refreshes every loaded part.
					if (part.Parent.CameraDistance < maxDistance_square) {
						if (part.UpdateLoadedMipChain(_dxDevice, _TextureCache, TextureScaleFactor)) {
							iRet++;
						}
					}
				}
            }
			return iRet;
		}

		/// <summary>
		/// The main texture loading loop.
		/// </summary>
		private void LoadTextureLoop() {
			bool bMemoryIsLow = false;
			// Created on the loop thread; StartLoading waits for it.
			_evtTextureJob = new EconomicResetEvent(false);
			bool bRestarted = false;
			int iTickCount = 0;
			EventArgs<bool> eaLoaded = new EventArgs<bool>(true);

			float _fHalfTileDimension = (float)_model.TileDimension / 2f;
			float _fHalfSegmentDimension = (float)_model.SegmentDimension / 2f;

			GeometryPart part;
			float fMaxDistance;
			// The larger half dimension pads the refresh radius used while parts are pending.
			if (_fHalfTileDimension > _fHalfSegmentDimension) {
				fMaxDistance = _fHalfTileDimension;
			} else {
				fMaxDistance = _fHalfSegmentDimension;
			}

			try {
				while (!_bStopLoading) {
					_evtTextureJob.WaitForWork();

					if (_bStopLoading) {
						return;
					}

					// Start loading loop.
					_bRestartTextureLoading = false;
					RefreshRasterData();

					// With neither model nor terrain textures enabled, only the raster refresh
					// runs.
					if (!((_model.ModelRenderer.RenderModelTextures) || (_model.SelectedTerrainTextureVariant != 0))) {
						continue;
					}

					part = null;
					int iNumChanged = 0;
					int iNumRefreshed = 0;

					while (!_bStopLoading && !_bRestartTextureLoading) {
						iNumChanged = 0;

						try {
							// reload MipMap levels
							if (PendingParts.Count == 0) {
								iNumRefreshed = LoadTextureMipLevels(float.MaxValue);
							} else {
								// While parts are pending, mip refresh is limited to a radius of
								// 450 plus half a raster, in squared units.
								iNumRefreshed = LoadTextureMipLevels((450f + fMaxDistance) * (450f + fMaxDistance));
							}

							if (_bStopLoading || _bRestartTextureLoading) {
								break;
							}
						}
						catch (OutOfMemoryException) {
							bMemoryIsLow = true;
						}
						catch (FileNotFoundException) {
							// Any failure in the mip refresh is handled as low memory and leads to
							// the unload steps below.
							bMemoryIsLow = true;
						}
						catch (Exception) {
							bMemoryIsLow = true;
						}
						if (bMemoryIsLow == false) {
							// load a new part (the closest one)
							if (PendingParts.Count == 0) {
								// we are done with loading the closest stuff so far
								break;
							}
							// The queue is sorted nearest first, so index 0 is the closest pending
							// part.
							part = PendingParts[0];
							PendingParts.RemoveAt(0);
						}
						// if memory is critical, unload some geometry (once) to make space for textures
						if (MemoryManager.MemoryCritical || bMemoryIsLow) {
							_TextureCache.ClearZeroReferenceTextures();
							if (MemoryManager.MemoryCritical || bMemoryIsLow) {
								lock (LoadedParts) {
									// check for invisible parts and remove them
									bool bRestartedNow = false;
									for (int i = 0; i < LoadedParts.Count;) {
										// Hidden parts go first; freeing any of them clears the
										// low-memory state.
										if (!LoadedParts[i].Parent.Visible) {
											DisposeTexture(i);
											bRestartedNow = true;
										} else {
											i++;
										}
									}
									if (bRestartedNow) {
										bMemoryIsLow = false;
									}
								}
							}
							if (LoadedParts.Count == 0) {
								bMemoryIsLow = false;
							}
							// check if we might need to unload parts
							if ((MemoryManager.MemoryCritical || bMemoryIsLow) && !MemoryModeManager.CurrentlyFreeingMemory) {
								lock (LoadedParts) {
									int iIndLoaded = 0;
									// remove all loaded parts that are farer than the current part
									while (iIndLoaded < LoadedParts.Count && (bMemoryIsLow || MemoryManager.MemoryCritical)) {
										// check if we have already loaded it, cause otherwise we will crash.
										if (LoadedParts[iIndLoaded] != null && part != null && LoadedParts[iIndLoaded].Parent.CameraDistance > part.Parent.CameraDistance) {
											DisposeTexture(iIndLoaded);
											bMemoryIsLow = false;
										} else {
											iIndLoaded++;
										}
									}
									if (MemoryManager.MemoryCritical) {
										// Still critical after freeing: leave the inner loop and
										// wait for the next signal.
										break;
									}
								}
							}
						}

						if (part != null && bMemoryIsLow == false) {
							try {
								bool bSlept;
								bool bLoaded = part.LoadTexture(_dxDevice, _TextureCache, TextureScaleFactor, _fHalfTileDimension, _fHalfSegmentDimension, out bSlept);
								// Extra 10 ms pause while moving, unless LoadTexture already
								// slept.
								if (IsMoving && !bSlept) {
									// Make sure nothing else occurs at the same time as loading textures.
									// This is intended to slow geometry loading when the camera is moving.
									Thread.Sleep(10);
								}

								if (bLoaded) {
									iNumChanged++;
									lock (LoadedParts) {
										// LoadedParts is kept farthest first, so the first parts
										// dropped under memory pressure are the distant ones.
										AddToSortedPartList(LoadedParts, part, false);
									}
									part = null;
									if (!_bStopLoading && TextureLoaded != null) {
										int iTickCountCurrent = System.Environment.TickCount;
										int iMaxMillisBetweenTextureLoad;
										// The texture event interval uses the same far-plane bands
										// as the geometry event.
										if (_camera.Farplane <= 1000f) {
											iMaxMillisBetweenTextureLoad = 500;
										} else if (_camera.Farplane <= 2000f) {
											iMaxMillisBetweenTextureLoad = 1000;
										} else {
											iMaxMillisBetweenTextureLoad = 1500;
										}
										if ((iTickCountCurrent - iTickCount) >= iMaxMillisBetweenTextureLoad) {
											iTickCount = iTickCountCurrent;
											FireTextureLoaded(this, eaLoaded);
										}
									}
								}
							}
							catch (FileNotFoundException) {
								// Takes the second extension of the texture file name to tell tile
								// from segment; a file with none counts as a segment.
								string texture = Path.GetExtension(Path.GetFileNameWithoutExtension(part.Parent.TextureFilename));
								StreamingManager.CCFFileType ccft;
								if (String.IsNullOrEmpty(texture)) {
									ccft = StreamingManager.CCFFileType.CCTSegment;
								} else if (texture == ".tile") {
									ccft = StreamingManager.CCFFileType.CCTTile;
								} else if (texture == ".segment") {
									ccft = StreamingManager.CCFFileType.CCTSegment;
								} else {
									throw new System.Exception("Unknown CCF file in " + part.Parent.TextureFilename);
								}
								string texjunk = Path.GetFileName(part.Parent.TextureFilename);
								// Parses four indices separated by underscores from the file name,
								// the last one ending at the first dot.
								int x = Int32.Parse(texjunk.Substring(0, texjunk.IndexOf("_")));
								texjunk = texjunk.Substring(texjunk.IndexOf("_") + 1);
								int y = Int32.Parse(texjunk.Substring(0, texjunk.IndexOf("_")));
								texjunk = texjunk.Substring(texjunk.IndexOf("_") + 1);
								int idxX = Int32.Parse(texjunk.Substring(0, texjunk.IndexOf("_")));
								texjunk = texjunk.Substring(texjunk.IndexOf("_") + 1);
								int idxY = Int32.Parse(texjunk.Substring(0, texjunk.IndexOf(".")));
								StreamingManager.CcfFileDescription Descr = new StreamingManager.CcfFileDescription(ccft, x, y, idxX, idxY, part.Parent.Url);
								_streamingManager.FileNotOnFilesystem(Descr, part.Parent.TextureFilename, null, 0, null);
								// The raster's texture is cleared and its queued parts removed, so
								// the missing file is not retried until it arrives again.
								part.Parent.SetTextureData(part.Parent.Url, null, _TextureCache, _model.IsCcf3);
								AbstractRaster parent = part.Parent;
								lock (PendingParts) {
									for (int i = 0; i < PendingParts.Count; i++) {
										if (PendingParts[i].Parent == parent) {
											PendingParts.RemoveAt(i--);
										}
									}
								}
							}
							catch (OutOfMemoryException) {
								if (part != null) {
									part.DisposeTexture(_TextureCache);
								}
								bMemoryIsLow = true;
							}
							catch (InvalidOperationException) {
								if (part != null) {
									part.DisposeTexture(_TextureCache);
								}
								bMemoryIsLow = true;
							}
							catch (Exception err) {
								LogManager.GetLogger(GetType()).Warn("LoadTexture failed for unknown reason", err);
								if (part != null) {
									part.DisposeTexture(_TextureCache);
								}
								bMemoryIsLow = true;
							}
						}
					}

					// A final event after the inner loop, unless a restart is pending.
					if (TextureLoaded != null && !_bRestartTextureLoading) {
						if (iNumChanged > 0 || iNumRefreshed > 0) {
							// fire event on all further refreshs.
							FireTextureLoaded(this, eaLoaded);
						}
					}
				}
			} catch (ThreadAbortException) {
				return;
			} catch (Exception err) {
				LogManager.GetLogger(GetType()).Error("LoadTextureLoop loop stopped (Restarting=" + !_bStopLoading + ")", err);
				// error log
				if (!_bStopLoading) {
					_threadTextures = null;
					if (_evtTextureJob != null) {
						_evtTextureJob.Dispose();
						_evtTextureJob = null;
					}
					// Restart path: the thread reference and event are cleared first so
					// StartLoading creates fresh ones.
					bRestarted = true;
					StartLoading();
				}
			} finally {
				if (!bRestarted) {
					_threadTextures = null;
					if (_evtTextureJob != null) {
						_evtTextureJob.Dispose();
						_evtTextureJob = null;
					}
				}
			}
		}

		private void FireTextureLoaded(object sender, EventArgs<bool> argsLoaded) {
			TextureLoaded(sender, argsLoaded);
		}

		/// <summary>
		/// Determines whether to load textures for some particular
		/// raster entity (<see cref="AbstractRaster"/>).
		/// </summary>
		private bool LoadTexturesFromRaster(AbstractRaster raster) {
			// Squared comparison: within half the far plane. Example: far plane 2000 gives a limit
			// of 1,000,000.
			if (raster.CameraDistance > (_runtime.Camera.Farplane / 2) * (_runtime.Camera.Farplane / 2)) {
				return false;
			}
			return true;
		}

		#endregion

		#region IMemoryUsageManager Members

		public void UseMemoryMode(MemoryUsageMode newmode, MemoryUsageMode oldmode) {
			// Assumes higher enum values mean lower memory use.
			if (newmode > oldmode) {
				// clear texture cache only if memory is used
				_TextureCache.ClearZeroReferenceTextures();
			}
			if (newmode != MemoryUsageMode.Medium) {
                // Tiny drops every loaded texture and the queue; Low and High only clear the cache
                // above.
                if (newmode == MemoryUsageMode.Tiny) {
                    lock (LoadedParts) {
						foreach (GeometryPart part in LoadedParts) {
                            part.DisposeTexture(_TextureCache, false, false);
                        }
						LoadedParts.Clear();
						PendingParts.Clear();
					}
				}
			} else {
				lock (LoadedParts) {
					List<GeometryPart> lst = new List<GeometryPart>();
					foreach (GeometryPart part in LoadedParts) {
						// Medium keeps textures only within half the far plane.
						if (!LoadTexturesFromRaster(part.Parent)) {
							// the texture is too far away
							part.DisposeTexture(_TextureCache, false, false);
							lst.Add(part);
						}
					}
					// remove from LoadedParts after iteration finishef
					foreach (GeometryPart part in lst) {
						LoadedParts.Remove(part);
					}
					PendingParts.Clear();
				}
			}
		}
		public void ClearCaches() {
			_TextureCache.ClearZeroReferenceTextures();
		}
        public void UseLessMemory(Func<bool> freeMoreMemory) {
        }
		int IMemoryUsageManager.Priority {
			get { return 0; }
		}
		#endregion

		#region TextureCache
		/// <summary>
		/// Reference-counted textures keyed by content hash, plus a record of which blocks left
		/// zero-reference textures behind. Callers must hold TextureCacheLockObj.
		/// </summary>
		internal class TextureCache : ITextureCache, IDisposable
		{
			readonly object m_TextureIndexLockObject;
			private readonly CityModel _model;

			// table of loaded textures and their use count
			private readonly IDictionary<string, CachedTexture> m_LoadedTexturesByHash;
			private readonly IDictionary<string, List<BlockIdx>> m_LoadedTexturesWithZeroReferences;
			private readonly IDictionary<BlockIdx, List<string>> m_BlocksWithZeroReferences;
			private readonly IDictionary<Triple<string, long, long>, string> m_HashCache;

			public TextureCache(CityModel model) {
				m_TextureIndexLockObject = new object();
				_model = model;
				m_LoadedTexturesByHash = new Dictionary<string, CachedTexture>();
				m_LoadedTexturesWithZeroReferences = new Dictionary<string, List<BlockIdx>>();
				m_BlocksWithZeroReferences = new Dictionary<BlockIdx, List<string>>();
				m_HashCache = new Dictionary<Triple<string, long, long>, string>(2048);
			}

			public object TextureCacheLockObj {
				// The dictionary itself serves as the lock object.
				get { return m_LoadedTexturesByHash; }
			}

			public bool TryGetLoadedTextureByHash(string textureHash, out CachedTexture value) {
				return m_LoadedTexturesByHash.TryGetValue(textureHash, out value);
			}

			public void AddLoadedTextureByHash(string textureHash, CachedTexture value) {
				m_LoadedTexturesByHash.Add(textureHash, value);
			}

			public int UpdateTextureUsage(string textureHash, int value) {
				CachedTexture ct;
				if (m_LoadedTexturesByHash.TryGetValue(textureHash, out ct)) {
					// value can be negative to release a reference; an unknown hash returns 0.
					ct.RefCount += value;
					return ct.RefCount;
				}
				return 0;
			}

			public bool RemoveLoadedTextureByHash(string textureHash) {
				// clean up other dicitionary
				List<BlockIdx> lst;
				if (m_LoadedTexturesWithZeroReferences.TryGetValue(textureHash, out lst)) {
					foreach (BlockIdx idx in lst) {
						List<string> blockTextureNames;
						if (m_BlocksWithZeroReferences.TryGetValue(idx, out blockTextureNames)) {
							blockTextureNames.Remove(textureHash);
						}
					}
				}

				return m_LoadedTexturesByHash.Remove(textureHash);
			}

			public void AddZeroTextureHashToBlock(BlockIdx idx, string textureHash) {
				// add texture hash to block
				List<BlockIdx> lst;
				if (!m_LoadedTexturesWithZeroReferences.TryGetValue(textureHash, out lst)) {
					lst = new List<BlockIdx>();
					m_LoadedTexturesWithZeroReferences.Add(textureHash, lst);
				}
				if (!lst.Contains(idx)) {
					lst.Add(idx);
				}

				// add block to texture name
				List<string> blockTextureNames;
				if (!m_BlocksWithZeroReferences.TryGetValue(idx, out blockTextureNames)) {
					blockTextureNames = new List<string>();
					m_BlocksWithZeroReferences.Add(idx, blockTextureNames);
				}
				if (!blockTextureNames.Contains(textureHash)) {
					blockTextureNames.Add(textureHash);
				}
			}

			public int SelectedTexture { get; set; }

			public bool TryGetCachedHash(Triple<string, long, long> key, out string hashValue) {
				return m_HashCache.TryGetValue(key, out hashValue);
			}

			public void AddHashToCache(Triple<string, long, long> key, string hashValue) {
				// Bounded at 2048 entries by clearing everything when full.
				if (m_HashCache.Count >= 2048) {
					m_HashCache.Clear();
				}
				m_HashCache.Add(key, hashValue);
			}

			public object TextureIndexLock {
				get { return m_TextureIndexLockObject; }
			}

			public void Dispose() {
				if (m_LoadedTexturesByHash != null) {
					lock (TextureCacheLockObj) {
						foreach (CachedTexture ct in m_LoadedTexturesByHash.Values) {
							if (ct.Texture2D != null) {
								ct.Texture2D.Dispose();
							}
						}
						m_LoadedTexturesByHash.Clear();
					}
				}
			}

			public void ClearZeroReferenceTextures() {
				if (m_LoadedTexturesWithZeroReferences.Count > 0) {
					lock (TextureCacheLockObj) {
						foreach (string key in m_LoadedTexturesWithZeroReferences.Keys) {
							CachedTexture ct;
							if (m_LoadedTexturesByHash.TryGetValue(key, out ct)) {
								// unload unused textures
								if (ct.RefCount == 0) {
									// First pass over textures that were reported unused; the
									// second pass below removes every texture with RefCount at or
									// below 0.
									ct.Texture2D.Dispose();
									m_LoadedTexturesByHash.Remove(key);
								}
							}
						}
						List<string> lst = new List<string>();
						foreach (KeyValuePair<string, CachedTexture> kvp in m_LoadedTexturesByHash) {
							if (kvp.Value.RefCount <= 0) {
								kvp.Value.Texture2D.Dispose();
								lst.Add(kvp.Key);
							}
						}
						foreach (string key in lst) {
							m_LoadedTexturesByHash.Remove(key);
						}
						// Both side tables are emptied, since every zero-reference texture is
						// gone.
						m_LoadedTexturesWithZeroReferences.Clear();
						m_BlocksWithZeroReferences.Clear();
					}
				}
			}

			/// <summary>
			/// Clears cache containing textures that couldn't be set, because there were none
			/// </summary>
			/// <param name="idx">block index</param>
			public void ClearZeroReferenceTextures(BlockIdx idx) {
				if (m_LoadedTexturesWithZeroReferences.Count > 0) {
					lock (TextureCacheLockObj) {
						List<string> lstTry;
						// make it uniform, cause tiles and segments can connect

						if (m_BlocksWithZeroReferences.TryGetValue(idx, out lstTry)) {
							foreach (string textureHash in lstTry) {
								// Throws if the two side tables disagree;
								// RemoveLoadedTextureByHash only cleans the per-block lists, never
								// this map.
								List<BlockIdx> lstBlocks = m_LoadedTexturesWithZeroReferences[textureHash];
								lstBlocks.Remove(idx);
								// A texture is freed only when no other block still lists it.
								if (lstBlocks.Count == 0) {
									m_LoadedTexturesWithZeroReferences.Remove(textureHash);
									CachedTexture ct;
									if (m_LoadedTexturesByHash.TryGetValue(textureHash, out ct)) {
										// A zero-listed texture that is still referenced means the
										// tables are out of step; everything unreferenced is
										// cleared instead.
										if (ct.RefCount > 0) {
											// cache is inconsitent, fix it by clear the whole cache in a very bad way
											ClearZeroReferenceTextures();
											return;
										}
										ct.Texture2D.Dispose();
										m_LoadedTexturesByHash.Remove(textureHash);
									}
								}
							}

							m_BlocksWithZeroReferences.Remove(idx);
						}
					}
				}
			}
		}
		#endregion

		#region NullTextureCache
		/// <summary>
		/// No-op cache for use when textures are not cached: nothing is stored and every lookup
		/// misses.
		/// </summary>
		internal class NullTextureCache : ITextureCache, IDisposable
		{
			// simple asynchronic use of texture cache
			private readonly object _lock = new object();
			private readonly object _lock2 = new object();

			public object TextureCacheLockObj {
				get { return _lock; }
			} 

			public object TextureIndexLock {
				get { return _lock2; }
			}

			public bool TryGetLoadedTextureByHash(string textureHash, out CachedTexture value) {
				value = null;
				return false;
			}

			public void AddLoadedTextureByHash(string textureHash, CachedTexture value) { }

			public int UpdateTextureUsage(string textureHash, int value) {
				return 0;
			}

			public bool RemoveLoadedTextureByHash(string key) {
				return false;
			}

			public void AddZeroTextureHashToBlock(BlockIdx idx, string textureHash) {
				// unloading is done by driver without notification
			}

			public int SelectedTexture { get; set; }

			public bool TryGetCachedHash(Triple<string, long, long> key, out string hashValue) {
				hashValue = null;
				return false;
			}

			public void AddHashToCache(Triple<string, long, long> key, string hashValue) { }

			public void ClearZeroReferenceTextures(BlockIdx idx) {
				// unloading is done by driver without notification
			}

			public void ClearZeroReferenceTextures() {
				// unloading is done by driver without notification
			}

			public void Dispose() {}
		}
		#endregion
    }
}
#pragma warning restore 0420
