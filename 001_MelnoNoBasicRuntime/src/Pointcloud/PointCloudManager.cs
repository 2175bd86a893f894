/*
 * Streams point cloud tiles ("squares") from metadata and draws them as colored points.
 * LoadPointCloud requests the metadata, and its handler builds the vertex layout, the raster
 * helper and one wrapper per square, then starts CPC streaming; every file that arrives through
 * OnCPCFileReady becomes an available PointCloudSquare. The geometry loader loop then calls
 * UpdatePCFrustumBox, UnloadUninterestingSquares and LoadInterestingSquares, which move squares
 * between the available and loaded dictionaries by view rectangle and radius and publish a visible
 * list sorted by distance. RenderColored and the collision queries only read that published list,
 * while the radius setter, the render-mode setters and memory-mode changes wake the loader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Pointcloud;
using MelnoNo.BasicRuntime.Streaming;
using MelnoNo.BasicRuntime.Utils;
using Shared.CCF3;
using Shared.CCF3.Rastering;
using Shared.Classes;
using SlimMath;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Vector3 = SlimMath.Vector3;
using Ray = SlimMath.Ray;
using Effect = MelnoNo.BasicRuntime.Effects.Effect;
using Shared.Interfaces;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Services;

namespace MelnoNo.BasicRuntime.PointCloud
{
	// ReSharper disable InconsistentlySynchronizedField
	internal class PointCloudManager :
		IDisposable,
		IMemoryUsageManager
	{
		#region private class

		/// <summary>
		/// Holds one metadata square with its precomputed center and model-space box, and is the
		/// missing-file record handed to streaming; the metadata handler fills name, size and
		/// cchash, and Url is fixed at ModelUrl.MainURL.
		/// </summary>
		private class SquareWrapper :
			IMissingFile
		{
			public readonly Square _s;
			/// <summary>
			/// Center at the metadata's global MinHeight; min and max are the box corners, whose
			/// height component is replaced by the square's own MinHeight and MaxHeight.
			/// </summary>
			public Location pos;
			public Vector3 min;
			public Vector3 max;

			public SquareWrapper(Square s)
			{
				_s = s;
			}

			public int BlockX
			{
				get { return _s.IndexX; }
			}

			public int BlockY
			{
				get { return _s.IndexY; }
			}

			/// <summary>
			/// Set to the square index plus ".zpc" or ".cpc", matching whether the metadata was
			/// compressed; cchash copies it.
			/// </summary>
			public String name
			{
				get;
				set;
			}

			public long size
			{
				get;
				set;
			}

			public String cchash
			{
				get;
				set;
			}

			public ModelUrl Url
			{
				get { return ModelUrl.MainURL; }
			}
		}
		#endregion

		#region protected
		protected readonly Camera _camera;
		#endregion

		#region private

		/// <summary>
		/// BeginRender and EndRender bracket each RenderColored call, and SetHasRenderedSomething
		/// is called for each square drawn, which is what HasRecentlyRenderedPointcloud reports.
		/// </summary>
		private readonly RecentlyRenderedSomething _recentlyRenderedSomething;

		/// <summary>
		/// Null until the metadata handler runs; UpdatePCFrustumBox guards on IsPointCloudLoaded,
		/// while GetDistances, TrimSquareIdx and RenderColored with squares to draw dereference it
		/// and so need a completed load.
		/// </summary>
		public Pointcloud.PointCloudMetaData _Metadata;
		/// <summary>
		/// Maps locations to square indices; GetGlobalSquareIdx needs it, so it is only usable
		/// after metadata has loaded.
		/// </summary>
		protected Shared.CCF3.Rastering.SquareRasteringHelper _rasteringHelper;

		/// <summary>
		/// Compressed metadata is first extracted into PointcloudDirectory, so this uncompressed
		/// path is the one read in both cases.
		/// </summary>
		protected readonly String _strPathMetadataFile;
		protected readonly BasicRuntime _runtime;
		/// <summary>
		/// Frustum bounds in square indices before clamping; kept only to detect whether the
		/// viewing region changed.
		/// </summary>
		private RectangleSquare _rectViewFrustumUntrimmed;
		/// <summary>
		/// The same bounds clamped to the metadata index range; this rectangle drives streaming
		/// interest, the ring walk in LoadInterestingSquares and unloading.
		/// </summary>
		private RectangleSquare _rectViewFrustum;


		/// <summary>
		/// Every square listed in the metadata, keyed by index; OnCPCFileReady and the no-streaming
		/// path look squares up here.
		/// </summary>
		private Dictionary<GlobalSquareIdx, SquareWrapper>  _dicSquares;
		/// <summary>
		/// Squares whose file exists and can be loaded; a square whose LoadGeometry fails is
		/// removed so it is not retried each pass.
		/// </summary>
		private readonly Dictionary<GlobalSquareIdx, PointCloudSquare> _dicAvailableSquares;
		/// <summary>
		/// Squares with geometry in memory; entries come from _dicAvailableSquares via the pending
		/// list.
		/// </summary>
		private readonly Dictionary<GlobalSquareIdx, PointCloudSquare> _dicLoadedSquares;

	    /// <summary>
	    /// Replaced as a whole by LoadInterestingSquares; readers copy the reference to a local
	    /// first so they work on one list even if the loader publishes a new one meanwhile.
	    /// </summary>
	    private List<PointCloudSquare> _listVisibleSquares;
        
        /// <summary>
        /// Upper bound for the thinning factor in RenderColored. Example: a stream stride limit of
        /// 255 and a vertex stride of 16 give 15.
        /// </summary>
        private int _maxDetailLevelFactor;

		/// <summary>
		/// The radius actually used for queuing, unloading and visibility; derived from
		/// _bVisibleRadius and the current memory mode.
		/// </summary>
		private float _bVisibleRadiusPrivate;
		/// <summary>
		/// Public radius; at least three quarters of a square length once metadata exists,
		/// otherwise at least 10.
		/// </summary>
		private float _bVisibleRadius;

		/// <summary>
		/// Byte offset of the color in a vertex, or -1 when the layout has none; both indices are
		/// reset on each metadata load.
		/// </summary>
		internal int RGBVertexByteIndex;
		internal int TimestampVertexByteIndex;
	    
		protected VertexDeclaration VertexDeclaration = null;
		protected VertexElement[] VertexElements = null;
        /// <summary>
        /// Model-space position of the metadata origin, passed to each new PointCloudSquare.
        /// </summary>
        private Vector3 _matTranslation = Vector3.Zero;
        /// <summary>
        /// Set when the view rectangle changes and cleared by LoadInterestingSquares after it
        /// re-registers the rectangle with streaming.
        /// </summary>
        private bool _bRoiUpdated = false;

		/// <summary>
		/// Forces the next UnloadUninterestingSquares to drop every loaded square, so they are
		/// loaded again under new color settings.
		/// </summary>
		private bool _bUnloadAll = false;

		private PointcloudRenderMode _pointcloudRenderMode = PointcloudRenderMode.Natural;
		private float _colorRepetition = 10;
		#endregion

		#region public
		public bool HasRecentlyRenderedPointcloud
		{
			get { return _recentlyRenderedSomething.HasRecentlyRenderedSomething; }
		}

		public string PointcloudDirectory
		{
			get;
			protected set;
		}

		public bool IsPointCloudLoaded
		{
			get;
			private set;
		}

		public bool RenderPointCloud
		{
			get;
			set;
		}

		public float HeightOffset
		{
			get;
			set;
		}

		/// <summary>
		/// The radius from the Camera inside which point clouds are loaded and (!) displayed
		/// </summary>
		public float VisibleRadius 
		{
			get 
			{
			    return _bVisibleRadius;
			}

			set
			{
				// Example: square length 100 and value 50 give _bVisibleRadius = max(75, 50) = 75
				// and a streaming margin of 50; Medium then yields 0.5 * 75 + 50 = 87.5, Tiny 0,
				// any other mode 125.
				float maximummStreamingDistance = 0;
				if(_Metadata != null)
				{
					_bVisibleRadius = Math.Max((float)(3 * _Metadata.SquareLength / 4), value);
					maximummStreamingDistance = (float) (_Metadata.SquareLength/2);
				}
				else 
				{
					_bVisibleRadius = Math.Max(10, value);
				}
				switch (MemoryModeManager.CurrentMemoryMode)
				{
					case MemoryUsageMode.Tiny:
						// With a private radius of 0, AddToPendingList marks squares invisible and
						// never queues them, and UnloadUninterestingSquares drops any square with
						// a positive distance.
						_bVisibleRadiusPrivate = 0;
						break;
					case MemoryUsageMode.Medium:
						_bVisibleRadiusPrivate = 0.5f*_bVisibleRadius + maximummStreamingDistance;
						break;
					default:
						_bVisibleRadiusPrivate = _bVisibleRadius + maximummStreamingDistance;
						break;
				}
				// Wakes the loader so the new radius is applied to loading and unloading.
				_runtime.Model.BlockManager.ModelLoader.SignalWorkLoadGeometryLoop(false, true);
			}
	    }

	    public int PointSize
	    {
	        get;
	        set;
	    }

	    public int ThinningFactor
	    {
	        get;
	        set;
	    }

	    public bool DistanceThinning
	    {
	        get;
	        set;
	    }

	    public bool MovementThinning
	    {
	        get;
	        set;
	    }

	    public PointcloudRenderMode PointcloudRenderMode
	    {
	        get { return _pointcloudRenderMode; }
	        set
	        {
	            _pointcloudRenderMode = value;
	            // Changing the mode drops all loaded geometry and wakes the loader so squares are
	            // loaded again in the new mode.
	            _bUnloadAll = true;
                _runtime.Model.BlockManager.ModelLoader.SignalWorkLoadGeometryLoop(false, true);
            }
	    }

	    public float ColorRepetition
	    {
	        get { return _colorRepetition; }
	        set
	        {
	            _colorRepetition = value;
	            // A reload is forced only in Height mode; in other modes the value is just stored.
	            if (PointcloudRenderMode == PointcloudRenderMode.Height)
	            {
	                _bUnloadAll = true;
	                _runtime.Model.BlockManager.ModelLoader.SignalWorkLoadGeometryLoop(false, true);
	            }
	        }
	    }

	    public float Alpha
	    {
	        get;
	        set;
	    }

	    internal bool HasPointsToRender
		{
			get
            {
                // Local copy because the loader can swap the list reference between the null check
                // and the count.
                List<PointCloudSquare> listtmp = _listVisibleSquares;
				return listtmp != null && listtmp.Count > 0;
            }
		}

		#endregion

		#region events
		internal event EventHandler<EventArgs<bool>> PointcloudReady;
		#endregion



		#region constructor
		internal PointCloudManager(String modelPath, BasicRuntime runtime, Camera cam)
		{
			_strPathMetadataFile = Path.Combine(modelPath, Path.Combine(CCF3Helper.PointCloudPath, "pointcloud.metadata"));
			_recentlyRenderedSomething = new RecentlyRenderedSomething();
			PointcloudDirectory = Path.GetDirectoryName(_strPathMetadataFile);
			_runtime = runtime;
			_camera = cam;
			// The VisibleRadius setter calls into _runtime, so _runtime must be assigned first;
			// with no metadata yet it takes the minimum-10 branch.
			VisibleRadius = Math.Min(100, runtime.Camera.Farplane);
			_dicAvailableSquares = new Dictionary<GlobalSquareIdx, PointCloudSquare>();
			_dicLoadedSquares = new Dictionary<GlobalSquareIdx, PointCloudSquare>();
			PointSize = 3;
		    ThinningFactor = 1;
		    DistanceThinning = true;
		    MovementThinning = true;
		    // This setter also sets _bUnloadAll and wakes the loader, again relying on _runtime
		    // being assigned.
		    PointcloudRenderMode = PointcloudRenderMode.Natural;
		    ColorRepetition = 10;
		    Alpha = 1;
			
			RenderPointCloud = true;
			// Dispose unregisters this manager and LoadPointCloud registers it again, so each load
			// leaves one registration.
			MemoryModeManager.RegisterMemoryUsageManager(this);
			_rectViewFrustum = new RectangleSquare();
		}
		#endregion

		#region Dispose
		public void Dispose()
		{
			MemoryModeManager.UnregisterMemoryUsageManager(this);
			foreach (PointCloudSquare sq in _dicAvailableSquares.Values)
				sq.Dispose();
			_dicAvailableSquares.Clear();
			_dicLoadedSquares.Clear();
			_listVisibleSquares = null;
			if (VertexDeclaration != null)
			{
				VertexDeclaration.Dispose();
				VertexDeclaration = null;
			}
			// The CPC handler is only attached once metadata has loaded, so it is only detached in
			// that case.
			if (IsPointCloudLoaded)
			{
				_rasteringHelper = null;
				_runtime.StreamingManager.FileReady[StreamingManager.CCFFileType.CPC] -= OnCPCFileReady;
				IsPointCloudLoaded = false;
			}
		}
		#endregion

		#region LoadPointCloud
		public void LoadPointCloud()
		{
			// Clears any previous cloud first; Dispose also unregisters from the memory manager,
			// hence the next line.
			Dispose();
			MemoryModeManager.RegisterMemoryUsageManager(this);
			String strPath;
			// When streaming is needed the compressed metadata is requested;
			// OnPointcloudMetadataReady detects this by file name.
			if (_runtime.StreamingManager.StreamingRequired)
			    strPath = Path.Combine(CCF3Helper.PointCloudPath, "pointcloud.zmetadata");
			else
			    strPath = Path.Combine(CCF3Helper.PointCloudPath, "pointcloud.metadata");

			// Asynchronous: loading continues in OnPointcloudMetadataReady once the extra file is
			// available.
			_runtime.Model.ExtraManager.GetExtra(strPath, OnPointcloudMetadataReady);
		}

		private void OnCPCFileReady(object sender, StreamingManager.CCFFileType key, Triple<StreamingManager.CcfFileDescription, string, string> args)
		{
			OnCPCFileReady(args.value1, args.value2, args.value3);
		}

		private void OnCPCFileReady(StreamingManager.CcfFileDescription descr, string strAbsolutePath, string strName)
		{
			if (descr.Type != StreamingManager.CCFFileType.CPC)
				return;
			// The square index is parsed from the file name; the dictionary indexer throws
			// KeyNotFoundException if that index was not in the metadata.
			GlobalSquareIdx squidx = new GlobalSquareIdx(strName);
			SquareWrapper sq = _dicSquares[squidx];
		    string strCPC_path = strAbsolutePath;

			bool bDirty = false;
			lock(_dicAvailableSquares)
			{
				// Repeated notifications for a square that is already available are ignored.
				if (!_dicAvailableSquares.ContainsKey(squidx))
				{
					PointCloudSquare pcSquare = new PointCloudSquare(
						this, squidx, sq._s,
						sq.pos, sq.min, sq.max,
						strCPC_path,
						_matTranslation);
					_dicAvailableSquares.Add(squidx, pcSquare);
					bDirty = true;
				}
			}
			// The loader is woken outside the lock and only when a new square was added.
			if(bDirty)
				_runtime.Model.BlockManager.ModelLoader.SignalWorkLoadGeometryLoop(false, true);
		}

		#endregion

		private void OnPointcloudMetadataReady(object sender, EventArgs<Triple<String, String, Exception>> eventArgs)
		{
			try
			{
				Exception ex = eventArgs.Value.value3;
				String path = eventArgs.Value.value1;
				// On error the handler returns early; the finally block still raises
				// PointcloudReady with the current IsPointCloudLoaded value.
				if (ex != null)
				{
				    return;
				}
				bool bCompressed = (Path.GetFileName(path) == "pointcloud.zmetadata");
				// Extraction writes the uncompressed metadata and files into PointcloudDirectory,
				// which is why _strPathMetadataFile is read next in both cases.
				if (bCompressed)
				    Shared.Classes.CompressionHelper.Extract(path, PointcloudDirectory, Shared.Classes.OurSecretKeyProvider.getSecretKeyString("PASSPHRASE_PLACEHOLDER"));

                {
				    
					_Metadata = new Pointcloud.PointCloudMetaData();
					_Metadata.Load(_strPathMetadataFile);
				    VertexElements = null;
					RGBVertexByteIndex = -1;
					TimestampVertexByteIndex = -1;
					// A single XYZ field uses the stock position-color layout, whose color follows
					// the three position floats at byte 12.
					if (_Metadata._listMeta.Count == 1 && _Metadata._listMeta[0].Type == VertexFieldType.XYZ)
					{
						VertexElements = VertexPositionColor.VertexElements;
						RGBVertexByteIndex = 12;
                    } 
					else if (_Metadata._listMeta.Count > 0)
					{
						// Otherwise position takes bytes 0 to 11 and each field is appended at a
						// running offset. Example: BGRA then TimestampSingle puts color at 12 and
						// timestamp at 16, for a stride of 20.
						List<VertexElement> lstVertexElems = new List<VertexElement>();
						Int16 iVertexByteIndex = 0;
						lstVertexElems.Add(new VertexElement(0, iVertexByteIndex, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0));
						iVertexByteIndex += 12;

						foreach (VertexFieldDescription fld in _Metadata._listMeta)
						{
							switch (fld.Type)
							{
								case VertexFieldType.BGRA:
									RGBVertexByteIndex = iVertexByteIndex;
									lstVertexElems.Add(new VertexElement(0, iVertexByteIndex, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0));
									iVertexByteIndex += 4;
									break;
								case VertexFieldType.BGR:
									RGBVertexByteIndex = iVertexByteIndex;
									lstVertexElems.Add(new VertexElement(0, iVertexByteIndex, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.Color, 0));
									iVertexByteIndex += 3;
									break;
								case VertexFieldType.TimestampSingle:
									TimestampVertexByteIndex = iVertexByteIndex;
									lstVertexElems.Add(new VertexElement(0, iVertexByteIndex, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.Depth, 0));
									iVertexByteIndex += 4;
									break;
								default:
									// An unknown field type ends the handler before
									// IsPointCloudLoaded is set, so the finally block reports
									// false.
									return;
							}
						}

						VertexElements = lstVertexElems.ToArray();
					} else
						return;
					VertexDeclaration = new VertexDeclaration(_runtime.Device, VertexElements);
					_matTranslation = new Location(_Metadata.OriginX, _Metadata.OriginY, 0).Model;
					_rasteringHelper = new SquareRasteringHelper(new GeoVector3(_Metadata.OriginX, _Metadata.OriginY, 0), (decimal)_Metadata.SquareLength, Location.UpAxis == CoordinateSystemAxis.Y);
					// The stride is shared by all squares, since VertexStrideSize is static on
					// PointCloudSquare.
					PointCloudSquare.VertexStrideSize = VertexDeclaration.GetVertexStrideSize(0);
                    _maxDetailLevelFactor = _runtime.DeviceCaps.MaxStreamStride / PointCloudSquare.VertexStrideSize;

					// Half the square length on the two ground axes and zero on the height axis,
					// which each square then overwrites with its own height range.
					Vector3 square_axis;
					if (Location.UpAxis == CoordinateSystemAxis.Y)
					{
						square_axis = new Vector3((float)(_Metadata.SquareLength / 2.0), 0.0f, (float)(_Metadata.SquareLength / 2.0));
					}
					else
					{
						square_axis = new Vector3((float)(_Metadata.SquareLength / 2.0), (float)(_Metadata.SquareLength / 2.0), 0.0f);
					}

					_dicSquares = new Dictionary<GlobalSquareIdx, SquareWrapper>(_Metadata.Squares.Length);
					Dictionary<GlobalSquareIdx, IMissingFile> missingFiles = new Dictionary<GlobalSquareIdx, IMissingFile>(_Metadata.Squares.Length);
					ModelUrl url = null;
					// One wrapper per metadata square; url ends as the Url of the last wrapper, or
					// null if there are no squares.
					foreach (Square s in _Metadata.Squares)
					{
						GlobalSquareIdx squidx = new GlobalSquareIdx(s.IndexX, s.IndexY);
						SquareWrapper wr = new SquareWrapper(s);
						wr.pos = new Location(new GeoVector3(s.PositionCenterX, s.PositionCenterY,
								_Metadata.MinHeight));
						wr.min = wr.pos.Model - square_axis;
						wr.max = wr.pos.Model + square_axis;
						
						if (Location.UpAxis == CoordinateSystemAxis.Y)
						{
							wr.min.Y = s.MinHeight;
							wr.max.Y = s.MaxHeight;
						}
						else
						{
							wr.min.Z = s.MinHeight;
							wr.max.Z = s.MaxHeight;
						}
					    // The expected file name matches the metadata's compression, which is the
					    // name OnCPCFileReady parses back into an index.
					    if (bCompressed)
					        wr.name = squidx.ToString() + ".zpc";
					    else
					        wr.name = squidx.ToString() + ".cpc";
						wr.cchash = wr.name;
						wr.size = 0;
						url = wr.Url;
						missingFiles.Add(squidx, wr);
						_dicSquares.Add(squidx, wr);
					}
					// The handler is attached before streaming starts, and is the one Dispose
					// detaches.
					_runtime.StreamingManager.FileReady[StreamingManager.CCFFileType.CPC] += OnCPCFileReady;
					_runtime.Model.StreamingManager.StartCPCStreaming(url, missingFiles, this);
					// Must be set before UpdatePCFrustumBox, which returns false while the cloud
					// is not loaded.
					IsPointCloudLoaded = true;
					// This sets the first view rectangle and marks the region as updated; the loader's
					// first pass ran before the point cloud was read, so it is woken for another
					// LoadInterestingSquares pass that registers it with streaming.
					UpdatePCFrustumBox();
					_runtime.Model.BlockManager.ModelLoader.SignalWorkLoadGeometryLoop(false, true);
				}
			}
			finally
			{
				// Raised on success, early return and exception alike, carrying whether the load
				// completed.
				if (PointcloudReady != null)
					PointcloudReady(_runtime.Model.ServiceManager.TryActivateService<PointcloudService>(), new EventArgs<bool>(IsPointCloudLoaded));
			}
		}

        /// <summary>
        /// Returns each square's distance from the camera for streaming. With inRect false every
        /// metadata square in the full index range gets its distance; with inRect true only squares
        /// in the trimmed rectangle that are within the private radius and in the view frustum get
        /// it, and the rest get float.MaxValue. Index 0 is skipped on both axes, as in the other
        /// index loops here; minDist and maxDist stay at their initial values when no square
        /// qualifies.
        /// </summary>
        public Dictionary<StreamingManager.CcfFileDescription, float> GetDistances(bool inRect, out float minDist, out float maxDist)
		{
			minDist = float.MaxValue;
			maxDist = float.MinValue;
		    float dist;
            var to_stream = new Dictionary<StreamingManager.CcfFileDescription, float>();
		    bool bFirst = true;

			int minx, maxx, miny, maxy;
		    if (!inRect)
		    {
		        minx = _Metadata.MinIndexX;
		        maxx = _Metadata.MaxIndexX;
		        miny = _Metadata.MinIndexY;
		        maxy = _Metadata.MaxIndexY;
		    }
		    else
		    {
		        minx = _rectViewFrustum.MinX;
		        maxx = _rectViewFrustum.MaxX;
		        miny = _rectViewFrustum.MinY;
		        maxy = _rectViewFrustum.MaxY;
		    }
			ModelUrl url = null;
			Vector3 camPos = _camera.PositionVector;
			for (int x = minx; x <= maxx; ++x)
			{
			    if (x != 0)
			    {
			        for (int y = miny; y <= maxy; ++y)
			        {
			            if (y == 0)
			                continue;
			            GlobalSquareIdx idx = new GlobalSquareIdx(x, y);
			            SquareWrapper sq;
			            _dicSquares.TryGetValue(idx, out sq);
			            if (sq != null)
			            {
			                // Straight-line distance to the square center, which sits at the
			                // metadata's global minimum height.
			                dist = (camPos - sq.pos.Model).Length;
			                bool inViewfrustum = false;
			                if (inRect && dist <= _bVisibleRadiusPrivate)
			                {
			                    inViewfrustum = _camera.IsBoxInViewFrustum(sq.min, sq.max);
			                }

			                if (!inRect || inViewfrustum)
			                {
			                    if (bFirst)
			                    {
			                        minDist = dist;
			                        maxDist = dist;
			                        bFirst = false;
			                    }
			                    to_stream.Add(new StreamingManager.CcfFileDescription(StreamingManager.CCFFileType.CPC, new GlobalSquareIdx(x, y), url), dist);

			                    if (dist > maxDist)
			                        maxDist = dist;
			                    else if (dist < minDist)
			                        minDist = dist;
			                }
			                else
			                {
			                    to_stream.Add(new StreamingManager.CcfFileDescription(StreamingManager.CCFFileType.CPC, new GlobalSquareIdx(x, y), url), float.MaxValue);
			                }
			            }
			        }
			    }
			}
            return to_stream;
		}

		/// <summary>
		/// Bounds the camera frustum corners with an axis-aligned box, maps its min and max corners
		/// to square indices and clamps them. Returns whether the untrimmed rectangle changed and
		/// records that in _bRoiUpdated.
		/// </summary>
		internal bool UpdatePCFrustumBox()
		{
            try
            {
                if (!IsPointCloudLoaded)
                    return false;
                Microsoft.Xna.Framework.Vector3 minV = new Microsoft.Xna.Framework.Vector3(float.MaxValue);
                Microsoft.Xna.Framework.Vector3 maxV = new Microsoft.Xna.Framework.Vector3(float.MinValue);
                Microsoft.Xna.Framework.Vector3[] corners = _camera.BoundingFrustum.GetCorners();
                for (int i = 0; i < corners.Length; i++)
                {
                    minV = Microsoft.Xna.Framework.Vector3.Min(corners[i], minV);
                    maxV = Microsoft.Xna.Framework.Vector3.Max(corners[i], maxV);
                }
                // Still MaxValue means no corner was processed, so no rectangle can be built.
                if (minV.X == float.MaxValue)
                    return false;
                float Buffer = (float)Math.Ceiling((_Metadata.SquareLength / 2.0));
                Buffer = 0;
                int BufferIndex = 0;
                Shared.CCF3.GlobalSquareIdx mnIdx, mxIdx;
                // With Y up the ground plane is X/Z, otherwise X/Y; the height component is zeroed
                // before indexing.
                if (Location.UpAxis == CoordinateSystemAxis.Y)
                {
                    minV.Z -= Buffer;
                    maxV.Z += Buffer;
                    mnIdx = GetGlobalSquareIdx(new Location(new Vector3(minV.X, 0, minV.Z)));
                    mxIdx = GetGlobalSquareIdx(new Location(new Vector3(maxV.X, 0, maxV.Z)));
                }
                else
                {
                    minV.Y -= Buffer;
                    mnIdx = GetGlobalSquareIdx(new Location(new Vector3(minV.X, minV.Y, 0)));
                    mxIdx = GetGlobalSquareIdx(new Location(new Vector3(maxV.X, maxV.Y, 0)));
                }

                RectangleSquare oldRectViewFrustumUntrimmed = _rectViewFrustumUntrimmed;
                _rectViewFrustumUntrimmed = new RectangleSquare(
                    mnIdx,
                    mxIdx
                    );

                int minx = mnIdx.X - BufferIndex;
                int miny = mnIdx.Y - BufferIndex;
                int maxx = mxIdx.X + BufferIndex;
                int maxy = mxIdx.Y + BufferIndex;

                // Clamps both corners into the metadata range. Example: a frustum minimum X index
                // of -9 with MinIndexX -5 becomes -5.
                TrimSquareIdx(ref minx, ref miny);
                TrimSquareIdx(ref maxx, ref maxy);

                _rectViewFrustum = new RectangleSquare(new GlobalSquareIdx(minx, miny), new GlobalSquareIdx(maxx, maxy));

                // Return whether there was a change in viewing region
                bool bChangeInViewingRegion = (oldRectViewFrustumUntrimmed == null || !oldRectViewFrustumUntrimmed.Equals(_rectViewFrustumUntrimmed));
                // ORed so an update not yet handled stays pending until LoadInterestingSquares
                // clears it.
                _bRoiUpdated |= bChangeInViewingRegion;
                return bChangeInViewingRegion;
            }
            catch(Exception e)
            {
                log4net.LogManager.GetLogger(GetType()).Warn("(rethrow) UpdatePCFrustumBox failed", e); 
                // On failure the region is treated as changed so the loader re-registers the
                // rectangle on its next pass.
                _bRoiUpdated = true;
				return true;
            }
		}

        private void TrimSquareIdx(ref int iSquareX, ref int iSquareY)
        {
            if (iSquareX < _Metadata.MinIndexX)
                iSquareX = _Metadata.MinIndexX;
            if (iSquareY < _Metadata.MinIndexY)
                iSquareY = _Metadata.MinIndexY;
            if (iSquareX > _Metadata.MaxIndexX)
                iSquareX = _Metadata.MaxIndexX;
            if (iSquareY > _Metadata.MaxIndexY)
                iSquareY = _Metadata.MaxIndexY;
        }

	    /// <summary>
	    /// Drops loaded squares when an unload is forced, when they left the trimmed rectangle,
	    /// when their distance from the last AddToPendingList or render pass exceeds the private
	    /// radius, or when rendering is off. They are collected first because the dictionary cannot
	    /// be modified while it is enumerated.
	    /// </summary>
	    internal void UnloadUninterestingSquares()
	    {
            if (_dicLoadedSquares.Count > 0)
			{
				// ReSharper disable once InconsistentlySynchronizedField
				{
					List<PointCloudSquare> toUnload = new List<PointCloudSquare>();
					foreach (var square in _dicLoadedSquares)
					{
						if (_bUnloadAll || 
							!_rectViewFrustum.Contains(square.Key) ||
							square.Value.CameraDistance2D > _bVisibleRadiusPrivate ||
							!RenderPointCloud)
						{
							toUnload.Add(square.Value);
						}
					}
					if (toUnload.Count > 0)
					{
						foreach (PointCloudSquare sq in toUnload)
						{
							_dicLoadedSquares.Remove(sq.Index);
							sq.UnloadGeometry();
						}
					}
                }
            }
			// The forced-unload flag is cleared even when nothing was loaded, so it only affects
			// one pass.
			_bUnloadAll = false;
	    }

		/// <summary>
		/// Re-registers the view rectangle with streaming when it changed, walks rings outward from
		/// the camera's square to refresh visibility and queue loads nearest first, loads them, and
		/// publishes the sorted visible list.
		/// </summary>
		internal void LoadInterestingSquares()
		{
            if (!RenderPointCloud || !IsPointCloudLoaded)
				return;
            if (_bRoiUpdated)
            {
                _bRoiUpdated = false;
                var untrimmedRect = _rectViewFrustum;
                _runtime.StreamingManager.SetRectOfInterestCPC(untrimmedRect);

				// Without streaming no file notifications arrive, so existing .cpc files in the
				// rectangle are registered directly as available squares.
				if (!_runtime.StreamingManager.StreamingRequired)
				{
					// Complete set if no streaming
					lock (_dicAvailableSquares)
					lock (_dicLoadedSquares)
					{
						for (int x = untrimmedRect.MinX; x <= untrimmedRect.MaxX; ++x)
						{
							if (x == 0)
								continue;
							for (int y = untrimmedRect.MinY; y <= untrimmedRect.MaxY; ++y)
							{
								if (y == 0)
									continue;
								GlobalSquareIdx squidx = new GlobalSquareIdx(x, y);
								SquareWrapper sq;
								if (!_dicLoadedSquares.ContainsKey(squidx) &&
									!_dicAvailableSquares.ContainsKey(squidx) && 
									_dicSquares.TryGetValue(squidx, out sq))
								{
									string strCPC_Path = Path.Combine(PointcloudDirectory, squidx + ".cpc");
									if (File.Exists(strCPC_Path))
									{
										PointCloudSquare pcSquare = new PointCloudSquare(
											this, squidx, sq._s,
											sq.pos, sq.min, sq.max,
											strCPC_Path,
											_matTranslation);
										_dicAvailableSquares.Add(squidx, pcSquare);
									}
								}
							}
						}
					}
				}
			}

			// Get camera position and determine closest index from there
			GlobalSquareIdx centerIndex = GetGlobalSquareIdx(_camera.Position);
			var iCentreX = centerIndex.X;
			var iCentreY = centerIndex.Y;

			//check squares closest to camera first
			List<PointCloudSquare> pendingSquares = new List<PointCloudSquare>();
			var dicSquaresByIndex = new Dictionary<GlobalSquareIdx, PointCloudSquare>();
			lock (_dicAvailableSquares)
			{
				int iTrec = 0;
				// Each ring grows by one index per iteration with every side clamped to the
				// rectangle, and the walk stops once all four sides reach it. Example: center
				// (3,3) in a 1..5 rectangle visits (3,3), then the ring 2..4, then 1..5 and stops;
				// corners are visited twice but dicSquaresByIndex ignores repeats.
				for (iTrec = 0; ; iTrec++)
				{
					int iMinX = iCentreX - iTrec >= _rectViewFrustum.MinX ? iCentreX - iTrec : _rectViewFrustum.MinX;
					int iMinY = iCentreY - iTrec >= _rectViewFrustum.MinY ? iCentreY - iTrec : _rectViewFrustum.MinY;
					int iMaxX = iCentreX + iTrec <= _rectViewFrustum.MaxX ? iCentreX + iTrec : _rectViewFrustum.MaxX;
					int iMaxY = iCentreY + iTrec <= _rectViewFrustum.MaxY ? iCentreY + iTrec : _rectViewFrustum.MaxY;

					for (int iY = iMinY; iY <= iMaxY; ++iY)
						AddToPendingList(pendingSquares, dicSquaresByIndex, iMinX, iY);
					for (int iX = iMinX; iX <= iMaxX; ++iX)
						AddToPendingList(pendingSquares, dicSquaresByIndex, iX, iMaxY);
					for (int iY = iMaxY; iY >= iMinY; --iY)
						AddToPendingList(pendingSquares, dicSquaresByIndex, iMaxX, iY);
					for (int iX = iMaxX; iX >= iMinX; --iX)
						AddToPendingList(pendingSquares, dicSquaresByIndex, iX, iMinY);
					if (iMinX == _rectViewFrustum.MinX && iMinY == _rectViewFrustum.MinY && iMaxX == _rectViewFrustum.MaxX && iMaxY == _rectViewFrustum.MaxY)
						break;
				}
				// Covers the camera's own square even when it lies outside the rectangle; a repeat
				// is ignored.
				AddToPendingList(pendingSquares, dicSquaresByIndex, centerIndex.X, centerIndex.Y);
			}

			try
			{
				int cnt = 0;
				foreach (PointCloudSquare sq in pendingSquares)
				{
					// Squares are loaded nearest ring first, and loading stops under critical
					// memory, leaving farther squares for a later pass.
					if (MemoryManager.MemoryCritical) 
						break;
					if (!sq.LoadGeometry(_runtime.Device))
					{
						// A failed square leaves the available set, so it needs a new file
						// notification or scan to be tried again.
						lock (_dicAvailableSquares)
							_dicAvailableSquares.Remove(sq.Index);
					}
					else
					{
						_dicLoadedSquares.Add(sq.Index, sq);
						++cnt;
					}
				}
			}
			catch (OutOfMemoryException)
			{
			}
			// Rebuilt from all loaded squares using the Visible flag as last set by
			// AddToPendingList, then sorted nearest first by 2D distance.
			List<PointCloudSquare> visibleSquares = new List<PointCloudSquare>(_dicLoadedSquares.Count);
			foreach(PointCloudSquare sq in _dicLoadedSquares.Values)
				if (sq.Visible)
					visibleSquares.Add(sq);
			visibleSquares.Sort(PointCloudComparer.Instance);

			// A single reference assignment publishes the list that rendering and collision read.
			_listVisibleSquares = visibleSquares;
        }

		internal class PointCloudComparer : IComparer<PointCloudSquare>
		{
			public static PointCloudComparer Instance = new PointCloudComparer();

			public int Compare(PointCloudSquare x, PointCloudSquare y)
			{
                return Comparer<float>.Default.Compare(x.CameraDistance2D, y.CameraDistance2D);
			}
		}
		/// <summary>
		/// Orders collision results by their distance in value1, nearest first.
		/// </summary>
		internal class VectorDistanceComparer : IComparer<Pair<float, Vector3>>
		{
			public static VectorDistanceComparer Instance = new VectorDistanceComparer();

			public int Compare(Pair<float, Vector3> x, Pair<float, Vector3> y)
			{
				return Comparer<float>.Default.Compare(x.value1, y.value1);
			}
		}

		/// <summary>
		/// For an available square reached by the ring walk, updates its 2D camera distance and
		/// visibility, then queues it only if it is not loaded and lies within the private radius.
		/// The distance ignores height. Example with Y up: camera (0,50,0) and center (30,10,40)
		/// give (0,10,0) against the center, so distance 50.
		/// </summary>
		private void AddToPendingList(List<PointCloudSquare> listSquares, Dictionary<GlobalSquareIdx, PointCloudSquare> dicSquaresByIndex, int iX, int iZ)
		{
			if(iX == 0 || iZ == 0)
				return;
			GlobalSquareIdx idx = new GlobalSquareIdx(iX, iZ);
			if (dicSquaresByIndex.ContainsKey(idx))
				return;
			PointCloudSquare sq;
			if (!_dicAvailableSquares.TryGetValue(idx, out sq))
				return;
		    Vector3 vecCameraPos = _camera.PositionVector;
		    if (Location.UpAxis == CoordinateSystemAxis.Y)
		        vecCameraPos.Y = sq.ModelBoxCenter.Y;
		    else
		        vecCameraPos.Z = sq.ModelBoxCenter.Z;

		    sq.CameraDistance2D = (vecCameraPos - sq.ModelBoxCenter).Length;
			if(sq.CameraDistance2D <= _bVisibleRadiusPrivate)
			{
				Vector3 vMin = sq.ModelBoxMin;
				Vector3 vMax = sq.ModelBoxMax;
				// The frustum test box is raised by HeightOffset to match where RenderColored
				// draws the cloud.
				if (HeightOffset != 0)
				{
				    if (Location.UpAxis == CoordinateSystemAxis.Y)
				    {
				        vMin.Y += HeightOffset;
				        vMax.Y += HeightOffset;
				    }
				    else
				    {
				        vMin.Z += HeightOffset;
				        vMax.Z += HeightOffset;
				    }
				}
				bool inVF = _camera.IsBoxInViewFrustum(vMin, vMax);
				sq.Visible = inVF;
			}
			else
				sq.Visible = false;

		    // Squares already loaded still get distance and visibility refreshed above but are not
		    // queued again.
		    lock (_dicLoadedSquares)
		    {
		        if (_dicLoadedSquares.ContainsKey(idx))
		            return;
		    }
		    if (sq.CameraDistance2D <= _bVisibleRadiusPrivate)
		    {
		            listSquares.Add(sq);
		            dicSquaresByIndex.Add(sq.Index, sq);
		    }
		}

		private GlobalSquareIdx GetGlobalSquareIdx(Location loc)
		{
			IVertex geoCoord = new GeoVector3(loc.Geo);
			_rasteringHelper.TransformCoordinate_GeoToModel(geoCoord);
			return _rasteringHelper.GetIndex(geoCoord);
		}

        /// <summary>
        /// Switches the effect between the global view and a view offset by a square's translation.
        /// Returns true when effect parameters changed so the caller commits them; consecutive
        /// squares with the same offset, or consecutive global squares, cause no change.
        /// </summary>
        private static bool SetRasterEffectState(
            bool bIsTransformedToLocal, 
            ref Vector3 lastTranslation, 
            Vector3 translation, 
            Camera camera, 
            Effect effect, 
            ref bool bRenderedLocalBlock)
        {
            bool changed = false;
            // && binds tighter than ||, so this is (local and translation differs) or (local state
            // differs from the last one rendered).
            if (bIsTransformedToLocal && lastTranslation != translation || bIsTransformedToLocal != bRenderedLocalBlock)
            {
                if (bIsTransformedToLocal)
                {
                    lastTranslation = translation;
                    effect.Position = (camera.PositionVector - translation).V();
                    effect.ViewProjection = Matrix.Multiply(camera.ViewWithOffset(translation), camera.Projection);
                    changed = true;
                    bRenderedLocalBlock = true;
                }
                else if (bRenderedLocalBlock)
                {
                    // Returning to global only happens when the previous square was local, since
                    // the global state is already set otherwise.
                    lastTranslation = Vector3.Zero;
                    effect.Position = camera.PositionVector.V();
                    effect.ViewProjection = Matrix.Multiply(camera.View, camera.Projection);
                    changed = true;
                    bRenderedLocalBlock = false;
                }
            }
            return changed;
        }
		internal void RenderColored(BasicRuntime runtime, GraphicsDevice dxDevice, Camera cam, Effect effect)
		{
			// Every path, including the early return, pairs BeginRender with EndRender.
			_recentlyRenderedSomething.BeginRender();

		    if (!RenderPointCloud)
		    {
		        _recentlyRenderedSomething.EndRender();
		        return;
		    }
		    List<PointCloudSquare> visibleSquares = _listVisibleSquares;
		    if (visibleSquares != null && visibleSquares.Count > 0)
		    {
                // The world matrix is the camera world times a translation to the metadata origin
                // raised by HeightOffset.
                Matrix org = runtime.Camera.World;

                Location _origin = new Location(_Metadata.OriginX, _Metadata.OriginY, HeightOffset);

                Matrix mtx_origin = Matrix.CreateTranslation(_origin.Model.V());
                org = org * mtx_origin;

                effect.World = org;

			    Vector3 vecCameraPos = _camera.PositionVector;
			    Vector3 last_translation = Vector3.Zero;
				bool bRenderedLocalBlock = false;
				SetRenderStates(_runtime.Device);
				SetEffectStates(effect);


				// Half a square length is added to each thinning threshold, measuring distance
				// from the square's edge rather than its center.
				float blockCenterAdjust = (float)(_Metadata.SquareLength / 2.0);

				Vector3 translation = Vector3.Zero;
				VertexDeclaration dxOldVertexDeclaration = dxDevice.VertexDeclaration;
                dxDevice.VertexDeclaration = VertexDeclaration;

				foreach (PointCloudSquare sq in visibleSquares)
				{
					bool bIsTransformedToLocal;
					// A square with a nonzero offset is drawn in a local frame; the offset's Y
					// goes into the Z component. When a square is not local the translation keeps
					// its last value, but SetRasterEffectState ignores it then.
					if (sq._square.OffsetX != 0 || sq._square.OffsetY != 0)
					{
						bIsTransformedToLocal = true;
						translation = new Vector3((float)sq._square.OffsetX, 0, (float)sq._square.OffsetY);
					} else
						bIsTransformedToLocal = false;

					if (SetRasterEffectState(bIsTransformedToLocal, ref last_translation, translation, cam, effect,
						ref bRenderedLocalBlock))
						effect.CommitChanges();

                    if (Location.UpAxis == CoordinateSystemAxis.Y)
				        vecCameraPos.Y = sq.ModelBoxCenter.Y;
                    else
				        vecCameraPos.Z = sq.ModelBoxCenter.Z;

                    float cameraDistance2D;
                    // The 2D distance is recomputed and stored back on the square, which
                    // UnloadUninterestingSquares then reads.
                    float dist = cameraDistance2D = sq.CameraDistance2D = (vecCameraPos - sq.ModelBoxCenter).Length;

					float f = dist;
					int detailLevelFactor = 1;

					// Example: square length 100 gives an adjust of 50; at distance 125, 125 > 110
					// but not > 140, so the factor is 4. A ThinningFactor of 2 makes 8, movement
					// doubles it to 16, and _maxDetailLevelFactor may then lower it.
					if (DistanceThinning)
					{
						if (f > blockCenterAdjust + 150.0f)
							detailLevelFactor = 16;
						else if (f > blockCenterAdjust + 120.0f)
							detailLevelFactor = 12;
						else if (f > blockCenterAdjust + 90.0f)
							detailLevelFactor = 8;
						else if (f > blockCenterAdjust + 60.0f)
							detailLevelFactor = 4;
						else if (f > blockCenterAdjust + 40.0f)
							detailLevelFactor = 2;
						else
							detailLevelFactor = 1;
					}

				    detailLevelFactor *= ThinningFactor;

				    if (runtime.IsMoving && MovementThinning)
				    {
				        detailLevelFactor *= 2;
				    }

					if (detailLevelFactor > _maxDetailLevelFactor)
						detailLevelFactor = _maxDetailLevelFactor;
					_recentlyRenderedSomething.SetHasRenderedSomething();
				    sq.Render(dxDevice, detailLevelFactor);
				}
				// Restores the vertex declaration the device had before this pass.
				dxDevice.VertexDeclaration = dxOldVertexDeclaration;



				// Returns the effect to the global view if the last square was drawn locally.
				if (SetRasterEffectState(false, ref last_translation, Vector3.Zero, cam, effect, ref bRenderedLocalBlock))
					effect.CommitChanges();
			}
			_recentlyRenderedSomething.EndRender();
		}

		/// <summary>
		/// Each state is written only when it differs. Sets source-alpha blending, point size,
		/// depth test and depth writes, and clears the index buffer.
		/// </summary>
		private void SetRenderStates(GraphicsDevice dxDevice)
		{
			if (!dxDevice.RenderState.AlphaBlendEnable)
				dxDevice.RenderState.AlphaBlendEnable = true;
			if (dxDevice.RenderState.AlphaTestEnable)
				dxDevice.RenderState.AlphaTestEnable = false;
			if (dxDevice.RenderState.SourceBlend != Blend.SourceAlpha)
				dxDevice.RenderState.SourceBlend = Blend.SourceAlpha;
			if (dxDevice.RenderState.DestinationBlend != Blend.InverseSourceAlpha)
				dxDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
			if (dxDevice.RenderState.PointSize != PointSize)
                dxDevice.RenderState.PointSize = PointSize;
			if (!dxDevice.RenderState.DepthBufferEnable)
				dxDevice.RenderState.DepthBufferEnable = true;
			if (!dxDevice.RenderState.DepthBufferWriteEnable)
				dxDevice.RenderState.DepthBufferWriteEnable = true;
			dxDevice.Indices = null;
			if (VertexDeclaration != null)
				dxDevice.VertexDeclaration = VertexDeclaration;
		}

		/// <summary>
		/// Sets uniform material values for points: white diffuse, no emissive or specular, the
		/// environment's ambient light and the configured Alpha, then commits them once.
		/// </summary>
		private void SetEffectStates(Effect effect)
		{
		    effect.Alpha = Alpha;
			effect.AmbientLightColor = _runtime.EnvironmentManager.CurrentEnvironment.AmbientLightColor;
			effect.DiffuseColor = Color.White;
			effect.EmissiveColor = Color.Black;
			effect.SpecularColor = Color.Black;
			effect.SpecularPower = 16;
			if (effect.UntexturedColor != _runtime.UntexturedSurfaceColor)
				effect.UntexturedColor = _runtime.UntexturedSurfaceColor;
			effect.CommitChanges();
		}
		#region collision

		internal bool CollisionAnyPointWithingDistance(Ray ray, float distance, out Vector3 vec)
		{
			// The ray is moved down by HeightOffset into the cloud's unshifted space, and a hit is
			// moved back up before it is returned.
			if (HeightOffset != 0)
				ray.Position.Y -= HeightOffset;
			List<PointCloudSquare> visibleSquares = _listVisibleSquares;
			if (visibleSquares == null || visibleSquares.Count == 0)
			{
				vec = Vector3.Zero;
				return false;
			}
			// Squares are tested in published order, nearest first, and the first hit is returned;
			// each octree is prepared on demand.
			foreach (PointCloudSquare sq in visibleSquares)
			{
				sq.PrepareOctree(_runtime.Device);
				if (sq._Octree.CollisionAnyPointWithinDistance(ray, distance, out vec))
				{
					if (HeightOffset != 0)
						vec.Y += HeightOffset;
					return true;
				}
			}
			vec = Vector3.Zero;
			return false;
		}

		/// <summary>
		/// Collects matching points from every visible square into one list, sharing fRayDist
		/// across squares by reference, sorts them by distance and moves them back up by
		/// HeightOffset. Returns false with a null list when nothing is visible, and false with an
		/// empty list when no point matched.
		/// </summary>
		internal bool CollisionPointsWithinDistance(Ray ray, float distance, out List<Pair<float, Vector3>> listPointsWithinDistance, bool bOnlyPointsCloseToRayStartMatter, FuncOut<bool, object> isHit)
		{
			if (HeightOffset != 0)
				ray.Position.Y -= HeightOffset;
			List<PointCloudSquare> visibleSquares = _listVisibleSquares;
			if (visibleSquares == null || visibleSquares.Count == 0)
			{
				listPointsWithinDistance = null;
				return false;
			}
			listPointsWithinDistance = new List<Pair<float, Vector3>>();
			float fRayDist = float.MaxValue;
			foreach (PointCloudSquare sq in visibleSquares)
			{
				sq.PrepareOctree(_runtime.Device);
				sq._Octree.CollisionPointsWithinDistance(ray, distance, listPointsWithinDistance, ref fRayDist, bOnlyPointsCloseToRayStartMatter, isHit);
			}
			listPointsWithinDistance.Sort(VectorDistanceComparer.Instance);
			if (HeightOffset != 0)
			{
				for (int i = 0; i < listPointsWithinDistance.Count; i++)
				{
					Vector3 vecPoint = listPointsWithinDistance[i].value2;
					// The pair's value2 is replaced in place, so the list keeps the same elements
					// in the same sorted order.
					listPointsWithinDistance[i].value2 = new Vector3(vecPoint.X, vecPoint.Y + HeightOffset, vecPoint.Z);
				}
			}
			if(listPointsWithinDistance.Count > 0)
				return true;
			return false;
		}
		#endregion


		#region IMemoryUsageManager

        int IMemoryUsageManager.Priority { get { return 3; } }

		#region UseMemoryMode
		/// <summary>
		/// When the mode increases to Tiny or Medium, loaded squares outside the view rectangle or
		/// private radius are dropped; any other increase, and every decrease, sets the private
		/// radius to the public radius.
		/// </summary>
		public void UseMemoryMode(MemoryUsageMode newmode, MemoryUsageMode oldmode)
		{
			if (newmode > oldmode)
			{
				switch (newmode)
				{
					case MemoryUsageMode.Tiny:
						UnloadUninterestingSquares();
						break;
					case MemoryUsageMode.Medium:
						UnloadUninterestingSquares();
						break;
					default:
						_bVisibleRadiusPrivate = VisibleRadius;
						break;
				}
			}
			else
				_bVisibleRadiusPrivate = VisibleRadius;
		}
		#endregion

		#region ClearCaches
		public void ClearCaches()
		{
		}
		#endregion

		#region ReleaseMemory
		public void UseLessMemory(Func<bool> freeMoreMemory)
		{
		}
		#endregion

		#endregion

	}
	// ReSharper restore InconsistentlySynchronizedField
}
