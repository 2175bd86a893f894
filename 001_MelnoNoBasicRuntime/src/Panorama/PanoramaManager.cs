/*
 * Manages the panorama pictures of a city model. LoadPanoramas fetches the metadata through the
 * ExtraManager. OnPanoramaReady registers one lazy entry per picture with the overlay manager,
 * which later calls LoadLazy and UnloadLazy to create or drop each picture's placemark overlay.
 * TryActivate, TrySelect and TryHover map screen hits back to pictures through the placemark
 * dictionary and a bounding sphere around the active panorama. Activation queues a texture request
 * whose callback builds the shared sphere mesh and loads textures on a worker thread.
 * RenderTextured then draws the active picture on that mesh under the same lock that guards
 * rebuilding it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.BasicRuntime.Utils.Xna;
using Microsoft.Xna.Framework.Graphics;
using log4net;
using Matrix = SlimMath.Matrix;
using Vector3 = SlimMath.Vector3;
using Shared.Classes;
using Shared.CCF3;
using Shared.FeedbackClient;
using Shared.MemoryMapping;
using Color=Microsoft.Xna.Framework.Graphics.Color;
using IndexBuffer=Microsoft.Xna.Framework.Graphics.IndexBuffer;
using Effect=MelnoNo.BasicRuntime.Effects.Effect;
using Triple = Shared.Classes.Triple<string, string, System.Exception>;
using SphereType = MelnoNo.BasicRuntime.Panorama.PanoramaMetaData.SphereType;

namespace MelnoNo.BasicRuntime.Panorama
{
	/// <summary>
	/// Owns the pictures, their placemark overlays and the shared sphere buffers. Dispose releases
	/// these and is also the first step of LoadPanoramas, so every reload starts with no pictures,
	/// no active picture and no mesh.
	/// </summary>
	internal class PanoramaManager:ILazyManager, IDisposable
	{
		
		
		
		internal readonly BasicRuntime _runtime;

		
		/// <summary>
		/// Used as a set (key equals value) of picture subdirectories that LoadLazy has already
		/// scanned, so each directory is listed from disk at most once.
		/// </summary>
		private readonly Dictionary<string,string> _dicPanoramaDirectoryNames = new Dictionary<string, string>();
		
		/// <summary>
		/// Used as a set (values are always null) of relative picture file names known to exist.
		/// LoadLazy fills it from directory listings, and a successfully streamed picture is added
		/// after loading.
		/// </summary>
		private readonly Dictionary<string,string> _dicExistingPanoramaFilenames= new Dictionary<string, string>();
		
		
		/// <summary>
		/// Keyed by the requested tile path and guarded by locking the dictionary itself. A picture
		/// that is still in flight is not requested twice, and the ready callback uses the key to
		/// find which picture its data belongs to.
		/// </summary>
		private readonly Dictionary<string,PanoramaPicture> _dicPicturesInStreamingQueue = new Dictionary<string, PanoramaPicture>();
		
		
		
		protected readonly CityModel _model;
		
		
		
		protected readonly GraphicsDevice _dxDevice;
		
		
		
		/// <summary>
		/// Bracketed by BeginRender and EndRender in RenderTextured on every call, including the
		/// early exits.
		/// </summary>
		private readonly RecentlyRenderedSomething _recentlyRenderedSomething;

		
		public bool HasRecentlyRenderedPanorama
		{
			get
			{
				return _recentlyRenderedSomething.HasRecentlyRenderedSomething;
			}
		}
		
		
		
		public string PanoramaPictureDirectory{get;protected set;}
		
		
		
		

		#region Overlays

		private readonly OverlayManager _overlayManager;

		/// <summary>
		/// Maps each lazy entry to its live picture, or to null after UnloadLazy. It is created per
		/// load in OnPanoramaReady and dropped by Dispose.
		/// </summary>
		private Dictionary<LazyPanoramaPicture,PanoramaPicture> _dicLazys;
		
		
		//index für LoadLazy/Unload-Aufrufe; belegt bei LoadLazy Array-Feld mit dem angegebenen Index
		private LazyPanoramaPicture[] _dicLazysIndex;
		
		
		
		/// <summary>
		/// Indexed by picture index from the metadata. A slot stays null until LoadLazy fills it
		/// and goes back to null in UnloadLazy, so every loop over it checks for null.
		/// </summary>
		internal PanoramaPicture[] _arrPanoramas;
		/// <summary>
		/// Maps a placemark overlay back to its picture, because collision tests return overlays.
		/// It must be re-keyed whenever a placemark is replaced.
		/// </summary>
		private readonly Dictionary<Overlay,PanoramaPicture> _dicPanoramas;
		
		
		/// <summary>
		/// Local path of the uncompressed metadata file, read after either metadata variant has
		/// been fetched.
		/// </summary>
		private readonly String _strPathMetadataFile;
		
		private PanoramaPicture _curHover;
		private PanoramaPicture _curSelected;
		private PanoramaPicture _curActivated;

		private void SetDefaultColor(PanoramaPicture pic)
		{
			OverlayMaterial mat=pic.Placemark.GetPartMaterial(0);
			pic.Placemark.SetPartMaterial(0, new OverlayMaterial(PlacemarkColor.XnaColorToDrawingColor(), mat.Alpha));
			
			//auch wenn ich etwas anderes denke, irgendwas irgendwo renderd immer ...
			_runtime.Render();
		}

		/// <summary>
		/// Last picture handed to the loader. It is passed as the previous picture in
		/// BeforePictureLoaded before being replaced.
		/// </summary>
		private PanoramaPicture _curActivatedAsync;
		

		private static readonly Color PlacemarkColor = Color.Yellow;
		private static readonly Color PlacemarkFileNotFoundColor = Color.OrangeRed;
		private static readonly Color PlacemarkHoverColor = Color.LightYellow;
		private static readonly Color PlacemarkSelectedColor = Color.LightBlue;
		
		private readonly static CollisionParam GetPanoramaSphereParam = new CollisionParam(false, false, true, false, false, false);
		
		private VertexBuffer _SphereVertices;
		private IndexBuffer _SphereIndices;
		private VertexDeclaration _VertexDeclaration;
		private int _VertexStrideSize;
		
		/// <summary>
		/// One entry per indexed draw call of the sphere mesh, filled by GetPanoramaSphere.
		/// RenderTextured binds texture i of the active picture for entry i.
		/// </summary>
		private PanoramaSphereDrawIndexedPrimitivesParam[] _arrDrawParams;

		/// <summary>
		/// Size of the current panorama source image. CubeBox rebuilds of the mesh are triggered
		/// when a new image differs from it.
		/// </summary>
		private int _PanoramaTextureHeight;
		private int _PanoramaTextureWidth;
		/// <summary>
		/// Upper bound for a single texture tile, set only on the first mesh build.
		/// </summary>
		private int _MaxTextureHeight;
		private int _MaxTextureWidth;

		internal PanoramaMetaData _Metadata;
		#endregion

		#region panorama business
		
		private bool _renderPlaceMarks;
		private float _panoramaBrightness;
		private float _panoramaGamma=1f;
		
		
		private float _panoramaContrast=1f;

		
		
		internal event EventHandler<EventArgs<Pair<PanoramaPicture>>> BeforePictureLoaded;

		
		
		internal event EventHandler<EventArgs<bool>> PanoramaReady;

		
		
		internal event EventHandler<EventArgs<Pair<PanoramaPicture,Exception>>> PanoramaFailed;
		
		
		
		private bool _usePanoramaCircles;
		private float _placemarkRadius;
		private float _placemarkOffset;
		private float _heightOffset;
		
		
		/// <summary>
		/// SetPlacemarkStyle compares against the current property values and returns early when
		/// nothing changed, so the field must be stored only after the call. Otherwise the rebuild
		/// would be skipped.
		/// </summary>
		public bool UsePanoramaCircles
		{
			get {return _usePanoramaCircles;}
			set
			{
				if(_usePanoramaCircles!=value)
				{
					SetPlacemarkStyle(value,PlacemarkRadius);
					_usePanoramaCircles = value;
				}
			}
		}
		
		
		/// <summary>
		/// Same ordering as UsePanoramaCircles: SetPlacemarkStyle must see the old radius to detect
		/// the change and apply the scaling.
		/// </summary>
		public float PlacemarkRadius
		{
			get {return _placemarkRadius;}
			set
			{
				if(_placemarkRadius!=value)
				{
					SetPlacemarkStyle(UsePanoramaCircles,value);
					_placemarkRadius = value;
				}
			}
		}

		
		
		public float PanoramaHeightAboveGround
		{
			get { return 	_Metadata.CameraHeightAboveGround; }
		
		}
		
		
		/// <summary>
		/// Only the difference is applied to loaded placemarks. For example, going from 0 to 2
		/// moves each loaded placemark up by 2. Pictures loaded later read the new value in
		/// LoadLazy.
		/// </summary>
		public float PlacemarkOffset
		{
			get {return _placemarkOffset;}
			set
			{
				float d = value-_placemarkOffset;
				if(d != 0)
				{
					_placemarkOffset = value;
					UpdatePlacemarkHeight(d);
				}
			}
		}
		
		
		/// <summary>
		/// Moves both the placemarks and the picture positions by the difference and invalidates
		/// each world matrix, so the sphere drawn around a picture follows it.
		/// </summary>
		public float HeightOffset
		{
			get {return _heightOffset;}
			set
			{
				float d = value-_heightOffset;
				if(d!=0)
				{
					_heightOffset = value;
					UpdatePlacemarkHeight(d);
					
					foreach(PanoramaPicture pic in _dicPanoramas.Values)
					{
						pic.Position=pic.Position+new Vector3(0,d,0);
						pic.InvalidateWorldMatrix();
					}
				}
			}
		}
		
		/// <summary>
		/// Used both as the radius of the sphere mesh and as the picking sphere around the active
		/// panorama.
		/// </summary>
		public float PanoramaRadius
		{
			get {return 3.5f;}
		}

		public int TotalPanoramaCount
		{
			get {return _arrPanoramas.Length;}
		}
		
		/// <summary>
		/// Wraps the live array, so entries are null for pictures that are not currently loaded.
		/// </summary>
		public ReadOnlyCollection<PanoramaPicture> Panoramas
		{
			get {return new ReadOnlyCollection<PanoramaPicture>(_arrPanoramas);}
		}

		public int CurrentActivatedIndex
		{
			get { return (_curActivated == null) ? -1 : _curActivated.Index; }
		}
		
		public string CurrentActivatedName
		{
			get { return (_curActivated == null) ? "" : _curActivated.PanoramaFile; }
		}
		
		public DateTime CurrentActiveTimestamp
		{
			get { return (_curActivated == null) ? (new DateTime()) : _curActivated.Date; }
		}

		public bool ArePanoramaPicturesLoaded { get; private set; }

		/// <summary>
		/// Placemark visibility is pushed to loaded pictures only on a change. LoadLazy applies the
		/// stored value to pictures created later.
		/// </summary>
		public bool RenderPlaceMarks
		{
			get {return _renderPlaceMarks;}
			set
			{
				if(value!=RenderPlaceMarks)
				{
					UpdateShowPlacemarks(value);
				}
				_renderPlaceMarks = value;
			}
		}
		
		public bool RenderActivated
		{ get; set; }
		
		
		public float PanoramaAlpha
		{ get; set; }
		
		public bool RenderInBackground
		{ get; set; }

		public float PanoramaGamma
		{
			get {return _panoramaGamma;}
			set
			{
				SetPanoramaAttributes(value,
				                      _panoramaBrightness,
				                      _panoramaContrast);
				
			}
		}
		
		public float PanoramaBrightness
		{
			get {return _panoramaBrightness;}
			set
			{
				SetPanoramaAttributes(_panoramaGamma,
				                      value, 
				                      _panoramaContrast);
				
			}
		}
		
		public float PanoramaContrast
		{
			get {return _panoramaContrast;}
			set
			{
				SetPanoramaAttributes(_panoramaGamma,
				                      _panoramaBrightness,
				                      value);
				
			}
		}
		
		/// <summary>
		/// Returns before clamping when the raw inputs equal the stored values. Otherwise gamma is
		/// clamped to 0.1..5, brightness to -1..1 and contrast to at least 0 with no upper bound.
		/// For example, (7, -3, -0.5) is stored as (5, -1, 0). An active picture is deactivated and
		/// requested again so its textures are rebuilt with the new values.
		/// </summary>
		public void SetPanoramaAttributes(float gamma, float brightness, float contrast)
		{
			if(gamma==_panoramaGamma && 
			   brightness==_panoramaBrightness && 
			   contrast==_panoramaContrast)
				return;
			
			
			if(gamma<0.1f)
				gamma=0.1f;
			if(gamma>5)
				gamma=5;
			
			if(contrast<0)
				contrast=0;
			
			if(brightness<-1)
				brightness=-1;
			if(brightness>1)
				brightness=1;
			
			
			_panoramaGamma = gamma;
			_panoramaBrightness = brightness;
			_panoramaContrast = contrast;
			
			if(_curActivated!=null)
			{
				_curActivated.Deactivate();
				ActivatePicture(_curActivated);
			}
		}
		#endregion
		
		
		#region texture tile loading
		/// <summary>
		/// The request key is the preview file under the panorama path. The check and the
		/// ExtraManager request happen under one lock, so a second activation of a queued picture
		/// adds nothing and waits for the first result.
		/// </summary>
		private void ActivatePicture(PanoramaPicture pic)
		{
			string tilePath = Path.Combine(CCF3Helper.PanoramaPath,pic.PreviewPanoramaFile);
			lock(this._dicPicturesInStreamingQueue)
			{
				if(_dicPicturesInStreamingQueue.ContainsKey(tilePath)==false)
				{
					_dicPicturesInStreamingQueue.Add(tilePath,pic);

					// Auch zum Laden eines Panorama wird ein Bild angefordert. (Bild="tilePath")
					// Vom ExtraManager wird ueber den Eventhandler die Methode OnPanoramaPictureReady aufgerufen.
					_runtime.Model.ExtraManager.GetExtra(
						tilePath,
						OnPanoramaPictureReady);
				}
			}
		}
		
		
		/// <summary>
		/// Passes tile requests from pictures straight to the ExtraManager.
		/// </summary>
		internal void GetTile(string tileKey, EventHandler<EventArgs<Triple>> evHandler)
		{
			_runtime.Model.ExtraManager.GetExtra(tileKey, evHandler);
		}
		
		/// <summary>
		/// Moves the heavy work (image probing, mesh rebuild, thread start) off the thread that
		/// delivers the ExtraManager callback.
		/// </summary>
		private void OnPanoramaPictureReady(object sender, EventArgs<Triple> eventArgs)
		{
			// Asynchrones Laden ausführen
			ThreadPool.QueueUserWorkItem(this.OnPanoramaPictureReady_async, eventArgs);
		}

		/// <summary>
		/// Handles one streamed picture. The key in value2 identifies the queued picture and is
		/// removed at once; unknown keys are ignored. A failure in value3 raises PanoramaFailed. On
		/// success the sphere mesh is built on first use, or rebuilt for CubeBox data when the
		/// image size changed. Then, under the activation lock, the previous loader thread is
		/// joined and a new load starts.
		/// </summary>
		private void OnPanoramaPictureReady_async(object o)
		{
			try
			{
				
				
				EventArgs<Triple> eventArgs = (EventArgs<Triple>)o;
				
				
				PanoramaPicture pic;
				lock(this._dicPicturesInStreamingQueue)
				{
					if(_dicPicturesInStreamingQueue.TryGetValue(eventArgs.Value.value2, out pic)==false)
					{
						return;
					}
					_dicPicturesInStreamingQueue.Remove(eventArgs.Value.value2);
				}
				
				Exception ex = eventArgs.Value.value3;
				if (ex != null)
				{
					// The sender of both panorama events is the PanoramaService instance from the
					// service manager, not this manager.
					if (PanoramaFailed != null)
					{
						PanoramaFailed(
							_runtime.Model.ServiceManager.TryActivateService<PanoramaService>(),
							new EventArgs<Pair<PanoramaPicture,Exception>>(
								new Pair<PanoramaPicture, Exception>(
									pic,
									ex)));
					}
					return;
				}
				
				
				if(this._SphereVertices==null)
				{
					CreatePanoramaSphere(pic.PanoramaPath);
				}
				else
				{
					// Only CubeBox meshes depend on the image size. Other sphere types take their
					// size from the metadata, so they are never rebuilt here.
					if(_Metadata._SphereType==SphereType.CubeBox)
					{
						bool adaptSphere = false;
						try
						{
							// Image.FromFile reports unreadable image formats as
							// OutOfMemoryException. In that case adaptSphere stays false and the
							// existing mesh is kept.
							using(Image testImage=Image.FromFile(pic.PanoramaPath))
							{
								adaptSphere = 
									testImage.Height!=this._PanoramaTextureHeight 
										|| testImage.Width !=this._PanoramaTextureWidth;
							}
						}
						catch(OutOfMemoryException)
						{
							
						}
						
						if(adaptSphere)
						{

							CreatePanoramaSphere(pic.PanoramaPath);
						}
					}
				}
				
				OverlayMaterial om = pic.Placemark.GetPartMaterial(0);
				pic.Placemark.SetPartMaterial(0, new OverlayMaterial(PlacemarkColor.XnaColorToDrawingColor(), om.Alpha));
				
				if(!MemoryManager.MemoryCritical)
					MemoryModeManager.ResetMemoryUsageMode();

				// Joining the previous thread inside this lock keeps at most one TryLoad running,
				// so two loads never write the device or the active picture at the same time.
				lock(this._activatePanoramaLock)
				{

				var thread = this._threadActivatePanorama;
				if (thread!=null)
				{
					thread.Join();
				}
				
				if(BeforePictureLoaded!=null)
				{
					BeforePictureLoaded(
						_runtime.Model.ServiceManager.TryActivateService<PanoramaService>(),
						new EventArgs<Pair<PanoramaPicture>>(
							new Pair<PanoramaPicture>(
								_curActivatedAsync,
								pic)));
				}
				
				this._curActivatedAsync = pic;
				
				
				// A dedicated background thread is started only when the render window needs no
				// marshalling. Otherwise TryLoad runs synchronously on this pool thread.
				if (!_runtime.RenderWindowWrapper.InvokeRequired)
				{
					this._threadActivatePanorama = new Thread(TryLoad);
					this._threadActivatePanorama.Name = "ActivatePanorama (" + Thread.CurrentThread.ManagedThreadId + ")";
					this._threadActivatePanorama.IsBackground = true;
					this._threadActivatePanorama.Start(pic);
				}
				else
				{
					TryLoad(pic);
				}
				}
					
				
				// Marks the file as present, so later LoadLazy calls for this file use the normal
				// placemark color.
				_dicExistingPanoramaFilenames[pic.PanoramaFile]=null;
				
				}
				catch (Exception ex)
				{
					ILog logger = LogManager.GetLogger(GetType());
                logger.Error("Error in LoadtextureTile_async", ex);
					LastChanceExceptionHandler.ProcessException(ex);
				}
			}
			
			/// <summary>
			/// Makes up to three attempts to activate the picture's textures. Each
			/// OutOfMemoryException lowers the memory usage mode and forces a collection before
			/// retrying. After the third failure the exception is reported through
			/// OnPanoramaLoaded. The thread field is cleared in every case so the next activation
			/// does not join a finished thread.
			/// </summary>
			private void TryLoad(object o)
			{
				try
				{
				PanoramaPicture pic = (PanoramaPicture)o;
				int numRetry = 3;
				while(numRetry>0)
				{
					try
					{
						float gamma;
						float brightness;
						float contrast;
						// A picture's own attributes override the manager-wide values. Note that
						// the tuple order is brightness, gamma, contrast, which differs from the
						// parameter order of Activate.
						if(pic.TagImageAttributes!=null)
						{
							brightness=pic.TagImageAttributes.value1;
							gamma = pic.TagImageAttributes.value2;
							contrast = pic.TagImageAttributes.value3;
						}
						else
						{
							gamma = _panoramaGamma;
							brightness = _panoramaBrightness;
							contrast = _panoramaContrast;
						}
						
						
						// OnPanoramaLoaded is passed as the completion callback, so rendering and
						// error reporting also run when Activate finishes asynchronously.
						pic.Activate(_dxDevice,
						             gamma,
						             brightness,
						             contrast,
						             _PanoramaTextureHeight, _PanoramaTextureWidth,
						             _MaxTextureHeight, _MaxTextureWidth,
						             OnPanoramaLoaded);
						
						break;
					}
					catch(OutOfMemoryException ex)
					{
						MemoryModeManager.DecrementUsageMode();
						System.GC.Collect();
						numRetry--;
						
						if(numRetry==0)
						{
							this.OnPanoramaLoaded(ex);
						}
					}
				}

				}
				catch (Exception ex)
				{
					ILog logger = LogManager.GetLogger(GetType());
                logger.Error("TryLoad failed", ex);
				}
				finally
				{
					_threadActivatePanorama = null;
				}
			}

		#endregion

		private bool _innerPanoramaView;
		
		/// <summary>
		/// Decides in which render pass the panorama is drawn and whether IsHit filters by
		/// timestamp. Leaving the inner view resets the memory usage mode.
		/// </summary>
		public bool InnerPanoramaView
		{
			get{return _innerPanoramaView;}
			set
			{
				_innerPanoramaView=value;
				if(!value)
					MemoryModeManager.ResetMemoryUsageMode();
			}
		}
		
		public Location CurrentPanoramaPosition
		{
			get {return _curActivated == null ? null : _curActivated.Position;}
		}

		/// <summary>
		/// The metadata path is the model path, then the panorama path, then panorama.metadata. Its
		/// directory is the initial picture directory, which OnPanoramaReady may replace through a
		/// redirect file. Placemarks default to circles with radius 1.25.
		/// </summary>
		internal PanoramaManager(string modelPath, BasicRuntime runtime, GraphicsDevice dxDevice, OverlayManager overlayManager, CityModel model)
		{
			_strPathMetadataFile =
				Path.Combine(
						modelPath,
						Path.Combine(CCF3Helper.PanoramaPath,"panorama.metadata"));
			
			PanoramaPictureDirectory=Path.GetDirectoryName(_strPathMetadataFile);
			
			_recentlyRenderedSomething = new RecentlyRenderedSomething();
			
			_runtime = runtime;
			_dxDevice = dxDevice;
			
			this._overlayManager = overlayManager;
			this._model = model;
			
			_arrPanoramas = new PanoramaPicture[0];
			_dicPanoramas = new Dictionary<Overlay, PanoramaPicture>();
			
			this.PanoramaAlpha = 1;
			
			// The offset is already 0 here, so this assignment has a difference of 0 and moves
			// nothing.
			this.PlacemarkOffset = 0;
			this.RenderActivated = true;
				
			_usePanoramaCircles = true;
			_placemarkRadius = 1.25f;

		}

		public void Dispose()
		{
			foreach (PanoramaPicture pic in this._arrPanoramas)
			{
				if (pic != null)
				{
					pic.Dispose();
				}
			}

			// The field is read into a local and cleared before aborting, so TryLoad's finally and
			// this method do not race on a stale reference.
			var thread = this._threadActivatePanorama;
			this._threadActivatePanorama = null;
			if (thread != null)
			{
				LogManager.GetLogger(GetType()).Debug("Calling" + thread.Name + ".Abort() in PanoramaManager.Dispose()");
				thread.Abort();
			}

			this._dicLazys = null;
			this._dicLazysIndex = null;
			this._arrPanoramas = new PanoramaPicture[0];
			this._dicPanoramas.Clear();
			this._curActivated = null;
			
			this._curActivatedAsync = null;

			if (this._SphereVertices != null)
			{
				this._SphereVertices.Dispose();
				this._SphereVertices = null;
			}

			if (this._SphereIndices != null)
			{
				this._SphereIndices.Dispose();
				this._SphereIndices = null;
			}

			if (this._VertexDeclaration != null)
			{
				this._VertexDeclaration.Dispose();
				this._VertexDeclaration = null;
			}
			
			ArePanoramaPicturesLoaded = false;
		}
		
		/// <summary>
		/// Called by the overlay manager when the grid drops this entry. The array slot becomes
		/// null and the placemark is removed from the map and disposed. The lazy key stays in the
		/// dictionary with a null picture, so LoadLazy can fill it again.
		/// </summary>
		private void UnloadLazy(Object o)
		{
			LazyPanoramaPicture lazy = (LazyPanoramaPicture)o;
			PanoramaPicture pic;
			if(_dicLazys.TryGetValue(lazy,out pic))
			{
				_arrPanoramas[lazy._index]=null;
				_dicPanoramas.Remove(pic.Placemark);
				pic.Placemark.Dispose();
				pic.Placemark=null;
				
				
				_dicLazys[lazy] = null;
			}
		}
		
		
		/// <summary>
		/// Called by the overlay manager, or by Activate for an index that is not loaded. It builds
		/// the picture, scans its directory once to learn which panorama files exist, creates a
		/// circle or sphere placemark, and registers the picture in the array, the overlay map and
		/// the lazy map.
		/// </summary>
		private void LoadLazy(Object o)
		{
			LazyPanoramaPicture lazy = (LazyPanoramaPicture)o;
			PanoramaPicture pic = new PanoramaPicture(lazy._index, this, lazy._pic);
			

			string dirname=Path.GetDirectoryName(lazy._pic.FileName);
			if(dirname==null)
				dirname="";
			
			if(!_dicPanoramaDirectoryNames.ContainsKey(dirname))
			{
				_dicPanoramaDirectoryNames.Add(dirname,dirname);
				string path;
				
				if(string.IsNullOrEmpty(dirname))
					path=PanoramaPictureDirectory;
				else
				{
					path = Path.Combine(PanoramaPictureDirectory, dirname);
				}
				
				if(Directory.Exists(path))
				{
					// CubeBox pictures are single files, so file names are recorded. Other types
					// store each panorama as a subdirectory, so a name is built from the
					// subdirectory name plus the metadata file's extension. For example,
					// subdirectory p001 under a, with metadata file a\p000.jpg, records
					// a\p001.jpg.
					if(_Metadata._SphereType==SphereType.CubeBox)
					{
						foreach(string pathFile in Directory.GetFiles(path))
						{
							
							string realtiveFilenameIncludingPath=
								Path.Combine(dirname, Path.GetFileName(pathFile));
							_dicExistingPanoramaFilenames.Add(
								realtiveFilenameIncludingPath,
								null);
						}
					}
					else
					{
						foreach(string pathDir in Directory.GetDirectories(path))
						{

							string realtiveFilenameIncludingPath=
								Path.Combine(
									dirname, 
									Path.GetFileName(pathDir) + Path.GetExtension(lazy._pic.FileName));
							_dicExistingPanoramaFilenames.Add(
								realtiveFilenameIncludingPath,
								null);
						}					 
					}
				}
			}


			// The not-found color is chosen here and passed to the overlay factory when the
			// placemark is created.
			Color overlayColor = PlacemarkColor;
			if(!_dicExistingPanoramaFilenames.ContainsKey(pic.PanoramaFile))
			{
				overlayColor=PlacemarkFileNotFoundColor;
			}
			
			
			// Adding the current HeightOffset here keeps pictures loaded after an offset change
			// consistent with those moved by the HeightOffset setter.
			pic.Position = lazy._pos+new Vector3(0,HeightOffset,0);
			
			if(UsePanoramaCircles)
			{
				// The flat circle lies in the XZ plane at ground level: the camera height above
				// ground is subtracted from the picture position before the placemark offset is
				// added.
				pic.Placemark = _overlayManager.CreateCircle(PlacemarkRadius,20,Geometry.CoordinateSystemPlane.XZ, overlayColor);
				
				// The small negative depth bias shifts the flat circle slightly toward the viewer
				// in depth tests, so it is less likely to be hidden by the ground it lies on.
				pic.Placemark.Prototype.DepthBias = -0.00001f;
				pic.Placemark.Position = pic.Position
						                 +new Vector3(0,-PanoramaHeightAboveGround
						                              +PlacemarkOffset,0);
				
			}
			else
			{
				pic.Placemark = _overlayManager.CreateSphere(PlacemarkRadius,overlayColor);
				pic.Placemark.Position = pic.Position+new Vector3(0,PlacemarkOffset,0);
			}

			pic.Placemark.SetPartMaterial(0,
			                              new OverlayMaterial(PlacemarkColor.XnaColorToDrawingColor(), 1.0f));			
			
			pic.Placemark.Visible = this._renderPlaceMarks;
			
			_arrPanoramas[lazy._index]=pic;
			_dicPanoramas.Add(pic.Placemark,pic);
			
			_dicLazys[lazy] = pic;

		}		
		
		#region laden
		/// <summary>
		/// Clears all state, then requests the compressed metadata when streaming is required and
		/// the plain file otherwise. OnPanoramaReady continues when the ExtraManager delivers it.
		/// </summary>
		public void LoadPanoramas()
		{
			this.Dispose();

			String relativeMetadataPath;
			if(_runtime.StreamingManager.StreamingRequired)
				relativeMetadataPath=Path.Combine(CCF3Helper.PanoramaPath,"panorama.zmetadata");
			else
				relativeMetadataPath=Path.Combine(CCF3Helper.PanoramaPath,"panorama.metadata");
			_runtime.Model.ExtraManager.GetExtra(
				relativeMetadataPath,
				OnPanoramaReady);
		}

		/**
		 * 
		 * Vom ExtraManager aufgerufene Methode nachdem die Metadaten und die
		 * Verzeichnisstruktur der Panoramen bereit zum Auslesen ist.
		 * 
		 */
		private void OnPanoramaReady(object sender, EventArgs<Triple> eventArgs)
		{
			// PanoramaReady is raised in the finally block on every path, including the early
			// return and thrown exceptions. Its flag is true only when the load reached the end,
			// because Dispose reset it beforehand.
			try
			{
				Exception ex = eventArgs.Value.value3;
				String pathLocalMetadata = eventArgs.Value.value1;
				if(ex!=null)
				{
					// Wegen Änderungsdatum null oder andere Ausnahme. Dann kann
					// es keine Panoramen geben.
					// (Wird auch aufgerufen wenn zuvor leere Metadaten an den
					// ExtraManager übergeben wurden)
					return;
				}
				
				// The compressed variant is unpacked into the picture directory. Metadata is then
				// always read from the plain file path, whichever variant was fetched.
				if(Path.GetFileName(pathLocalMetadata)=="panorama.zmetadata")
				{
					CompressionHelper.Extract(
						pathLocalMetadata,
						PanoramaPictureDirectory,
						Shared.Classes.OurSecretKeyProvider.getSecretKeyString("<secret-key>"));
				}
				
				
				
				_Metadata = new PanoramaMetaData();
				_Metadata.Load(_strPathMetadataFile);
				
				
				
				// Wenn dies (lokale) PanoramaAlternatePath- file gefunden wird, wird das Programm darauf
				// hinweisen, dass das Panorama von dem uebergebenen Pfad geladen wird.
				if (File.Exists(Path.Combine(PanoramaPictureDirectory, CCF3Helper.PanoramaPathRedirectFile)))
				{
					using
						(
						Stream pathRedirectStream = 
							FileStreamFactory.GetNewFileStream(
								Path.Combine(PanoramaPictureDirectory, CCF3Helper.PanoramaPathRedirectFile),
								FileMode.Open,
								FileAccess.Read,
								FileShare.Read)
						)
					{
						// Only the first line of the redirect file is used. Trailing backslashes
						// are stripped, so C:\pics\\ becomes C:\pics. The redirect is applied only
						// if that directory exists.
						String tmpPath = new StreamReader(pathRedirectStream).ReadLine();
						
						while (!String.IsNullOrEmpty(tmpPath) && tmpPath.EndsWith(@"\"))
						{
							// Man kann (noch) nicht 1:1 suchen, da ggbf. der letzte Backslash entfernt werden muss.
							tmpPath = tmpPath.Remove(tmpPath.Length-1, 1);
						}
						
						if(Directory.Exists(tmpPath))
						{
							PanoramaPictureDirectory = tmpPath;
						}
					}
				}
				
				// Sized to the metadata picture count with every slot empty; slots are filled as
				// the overlay grid loads entries.
				this._arrPanoramas = new PanoramaPicture[_Metadata._Pictures.Length];
				
				int iPanorama=0;
				_dicLazys=new Dictionary<LazyPanoramaPicture, PanoramaPicture>();
				_dicLazysIndex = new LazyPanoramaPicture[_Metadata._Pictures.Length];
				// Begin and End of the bulk insert are paired through finally, so a bad metadata
				// entry cannot leave the overlay grid in bulk mode.
				this._overlayManager.BeginBulkGridInsert();
				try
				{
					foreach(PictureMeta meta in _Metadata._Pictures)
					{
						Location loc=new Location(meta.PositionX, meta.PositionY, meta.PositionZ);
						// Indices run from 0 in metadata order and serve as both the array slot
						// and the lookup index for Activate.
						LazyPanoramaPicture lazy=new LazyPanoramaPicture(iPanorama++,loc,meta);
						_dicLazysIndex[lazy._index]=lazy;
						this._overlayManager.AddLazy(this,loc,lazy,
						                             this.LoadLazy,
						                             this.UnloadLazy);//loc-Objekt ist Schlüssel
					}
				}
				finally
				{
					this._overlayManager.EndBulkGridInsert();
				}
				
				
				this.ArePanoramaPicturesLoaded = true;
			}
			finally
			{
				if (PanoramaReady != null)
				{
					PanoramaReady(
							_runtime.Model.ServiceManager.TryActivateService<PanoramaService>(),
							new EventArgs<bool>(this.ArePanoramaPicturesLoaded));
				}
			}
		}
		#endregion
		
		
		#region interaction

		public void InvalidatePanoramaWorldMatrices()
		{
			foreach(PanoramaPicture pic in this._arrPanoramas)
			{
				if(pic!=null)
				{
					pic.InvalidateWorldMatrix();
				}
			}
		}
		
		
		

		/// <summary>
		/// First checks whether the ray hits the 3.5 sphere around the active panorama, then tests
		/// placemark collisions. A placemark of the active picture is returned without reloading. A
		/// different placemark deactivates the old picture and queues the new one. The returned
		/// picture may still be loading.
		/// </summary>
		public PanoramaPicture TryActivate(int iX, int iY)
		{
			Overlay overlay = null;
			
			bool bHitsActivated=false;
			float f;
			if(_curActivated!=null)
			{
				Location pos;
				Vector3 dir;
				this._model.GetPickRay(iX, iY, out pos,out dir);
				
				SlimMath.Ray ray=new SlimMath.Ray(pos.Model,dir);
				SlimMath.BoundingSphere bs=new SlimMath.BoundingSphere(_curActivated.Position.Model,this.PanoramaRadius);
				bHitsActivated=bs.Intersects(ref ray,out f);
			}
			
			PanoramaPicture pic=null;
			float dist;
			overlay = this._model.TestCollision(iX,iY,GetPanoramaSphereParam,out dist) as Overlay;
			if(overlay ==null || 
			   this._dicPanoramas.TryGetValue(overlay, out pic)==false)
			{
				if(bHitsActivated)
				{
					// The camera already sits at the active panorama's position, so a hit on its
					// own sphere does not count as a new activation.
					if(_runtime.Camera.Position == _curActivated.Position)
						return null;
					return _curActivated;
				}
				return null;
			}
			
			
			
			if (_curActivated != null)
			{
				if(_curActivated== pic)
				{
					return pic;
				}
				_curActivated.Deactivate();
				_curActivated.Placemark.Visible = RenderPlaceMarks;
			}
			
			ActivatePicture(pic);
			pic.Placemark.Visible = this._renderPlaceMarks;
			_curActivated = pic;
			

			return pic;
		}

		
		
		
		
		/// <summary>
		/// Requests a render for both success and failure, then raises the runtime's error event
		/// only when an exception was passed.
		/// </summary>
		internal void OnPanoramaLoaded(Exception ex)
		{

			//Render bezieht sich auch auf render das vom PanoramaPicture selbst aufgerufen wird
			_runtime.Render();

			if (ex != null)
			{
				_runtime.FireErrorOccuredEvent("Failed to load panorama picture", ex);
			}

			
		}


		/// <summary>
		/// Uses the same picking rules as TryActivate but only changes colors. The previous
		/// selection is reset to the default color, the new one turns light blue, and any hover
		/// state is cleared so hover coloring cannot overwrite the selection.
		/// </summary>
		public PanoramaPicture TrySelect(int iX, int iY)
		{
			Overlay overlay = null;
			float f;
			
			bool bHitsActivated=false;
			if(_curActivated!=null)
			{
				Location pos;
				Vector3 dir;
				this._model.GetPickRay(iX, iY, out pos,out dir);
				
				SlimMath.Ray ray=new SlimMath.Ray(pos.Model,dir);
				SlimMath.BoundingSphere bs=new SlimMath.BoundingSphere(_curActivated.Position.Model,this.PanoramaRadius);
				bHitsActivated=bs.Intersects(ref ray,out f);
			}
			
			PanoramaPicture pic=null;
			float dist;
			overlay = this._model.TestCollision(iX, iY,GetPanoramaSphereParam,out dist) as Overlay;
			if(overlay==null || 
			   this._dicPanoramas.TryGetValue(overlay, out pic)==false)
			{
				if(bHitsActivated)
				{
					pic=_curActivated;
				}
			}
			
			
			
			if (_curSelected != null)
			{
				SetDefaultColor(_curSelected);
			}
			

			_curSelected = pic;
			
			if (_curSelected != null)
			{
				
				_curSelected.Placemark.SetPartMaterial(0,
				                                       new OverlayMaterial(PlacemarkSelectedColor.XnaColorToDrawingColor()));
				
				
				if(_curHover != null)
				{
					if(_curHover != _curSelected)
						this.SetDefaultColor(_curHover);
					_curHover = null;
				}

			}
			

			return _curSelected;
		}


		/// <summary>
		/// Placemark collisions take priority. The picking ray against the active panorama's sphere
		/// is computed only when no placemark was hit. The previous hover is reset to the default
		/// color before the new one is tinted with its alpha kept.
		/// </summary>
		public PanoramaPicture TryHover(int iX, int iY)
		{
			Overlay overlay = null;
			PanoramaPicture pic = null;
			
			
			float dist;
			
			overlay = this._model.TestCollision(iX, iY,GetPanoramaSphereParam,out dist) as Overlay;
			if(overlay==null || 
			   this._dicPanoramas.TryGetValue(overlay, out pic)==false)
			{
				overlay = null;
			}
			
			if(pic==null && _curActivated!=null)
			{
				Location pos;
				Vector3 dir;
				this._model.GetPickRay(iX, iY, out pos,out dir);
				
				SlimMath.Ray ray=new SlimMath.Ray(pos.Model,dir);
				SlimMath.BoundingSphere bs=new SlimMath.BoundingSphere(_curActivated.Position.Model,this.PanoramaRadius);
				if(bs.Intersects(ref ray))
				{
					pic=_curActivated;
				}
			}
			
			if (_curHover != null)
			{
				SetDefaultColor(_curHover);
			}

			_curHover = pic;
			
			if (_curHover != null)
			{
				OverlayMaterial mat=_curHover.Placemark.GetPartMaterial(0);
				_curHover.Placemark.SetPartMaterial(0,
				                                       new OverlayMaterial(PlacemarkHoverColor.XnaColorToDrawingColor(), mat.Alpha));
			}
			

			return _curHover;
		}

		public void Unselect()
		{
			if (_curHover != null)
			{
				SetDefaultColor(_curHover);
				_curHover = null;
			}

			if (_curSelected != null)
			{
				SetDefaultColor(_curSelected);
				_curSelected = null;
			}
		}


		
		
		
		/// <summary>
		/// The current picture is deactivated first. A valid index whose slot is empty is loaded on
		/// demand through its lazy entry before activation. An out-of-range index returns null.
		/// </summary>
		public PanoramaPicture Activate(int iIndex)
		{
			
			if (_curActivated != null)
			{
				_curActivated.Deactivate();
				_curActivated.Placemark.Visible = RenderPlaceMarks;
			}
			
			
			PanoramaPicture pic = null;
			if(iIndex>=0 && iIndex<_arrPanoramas.Length)
			{
				pic=_arrPanoramas[iIndex];
				if(pic==null)
				{
					if(_dicLazysIndex!=null && _dicLazysIndex[iIndex]!=null)
					{
						LoadLazy(_dicLazysIndex[iIndex]);
						pic=_arrPanoramas[iIndex];
					}
				}
			}
			if(pic!=null)
			{
				
				ActivatePicture(pic);
				pic.Placemark.Visible = this._renderPlaceMarks;
				_curActivated = pic;

				return pic;
			}

			return null;
		}

		/// <summary>
		/// Steps from the active index by iNext with wraparound. For example, with 5 pictures at
		/// index 3, a step of 4 lands on 2 and a step of -7 lands on 1. If that slot is empty,
		/// later steps shrink to plus or minus 1 so unloaded slots are skipped one by one. The
		/// count stops the search after as many steps as there are slots. Returns null when nothing
		/// is active.
		/// </summary>
		public PanoramaPicture ActivateNext(int iNext)
		{
			if (_curActivated != null)
			{
				_curActivated.Deactivate();
				_curActivated.Placemark.Visible = RenderPlaceMarks;
				
				//
				// Bei falsch installierten Panoramen tritt dies ein (1.9.0 inkl.)
				//
				int countPanoramas = _arrPanoramas.Length;
				PanoramaPicture pic = null;
				int iIndex=_curActivated.Index;
				while(pic == null)
				{
					iIndex+=iNext;
					while(iIndex>=_arrPanoramas.Length)
					{
						iIndex-=_arrPanoramas.Length;
					}
					while(iIndex<0)
					{
						iIndex=_arrPanoramas.Length+iIndex;
					}
					pic=_arrPanoramas[iIndex];
					
					if(--countPanoramas <= 0)
					{
						// Alle Panoramen wurden ohne Erfolg durchgegangen.
						break;
					}

					// Die PanoramaPictures haben keine setter-Methoden für die Indizes ihrer Nachfolger und Vorgänger
					// Daher wird die First-In-First-Out Methode geändert, so dass das Keyframe-Panorama angesprungen wird.
					if (iNext > 1)
					{
						// Keyframe-Panorama wird gesucht.
						iNext = 1;
					}
					else if((iNext < -1))
					{
						// Keyframe-Panorama wird gesucht.
						iNext = -1;
						
					}
				}
				
				if(pic!=null)
				{
					ActivatePicture(pic);
					pic.Placemark.Visible = this._renderPlaceMarks;
					_curActivated = pic;
					
					return pic;
				}
			}
			return null;
		}

		
		
		
		private void UpdateShowPlacemarks(bool bShow)
		{
			foreach (PanoramaPicture pic in _arrPanoramas)
			{
				if (pic != null)
				{
					pic.Placemark.Visible = bShow;
				}
			}
		}
		
		
		/// <summary>
		/// Does nothing when neither setting changes. Switching between circle and sphere rebuilds
		/// each loaded placemark with its current color and position rule, re-keys the overlay map
		/// and disposes the old overlay. A radius change applies scaling. The fields are stored
		/// only at the end, because the loop compares against the old values.
		/// </summary>
		public void SetPlacemarkStyle(bool bCircles, float fRadius)
		{
			if(bCircles==UsePanoramaCircles &&
			   fRadius==PlacemarkRadius)
			   	return;
			
			_overlayManager.BeginBulkGridManipulation();
			
			if(bCircles!=UsePanoramaCircles)
				_overlayManager.BeginBulkGridInsert();
			
			try
			{
				foreach(PanoramaPicture pic in _arrPanoramas)
				{
					if(pic!=null)
					{
						if(bCircles!=UsePanoramaCircles) //rebuild overlay
						{
							Location pos=pic.Position;
							Color color=pic.Placemark.GetPartMaterial(0).DiffuseMaterial;
							Overlay o=pic.Placemark;
							if(bCircles)
							{
								pic.Placemark = this._overlayManager.CreateCircle(fRadius,20,
								                                                  Geometry.CoordinateSystemPlane.XZ, 
								                                                  color);
								
								
								pic.Placemark.Position = pos+new Vector3(0,-PanoramaHeightAboveGround
								                                         +PlacemarkOffset,0);
							}
							else
							{
								pic.Placemark = this._overlayManager.CreateSphere(PlacemarkRadius,color);
								pic.Placemark.Position = pos+new Vector3(0,PlacemarkOffset,0);
							}
							
							OverlayMaterial mat=pic.Placemark.GetPartMaterial(0);
							
							mat.Alpha=0.5f/(bCircles?2:1);
							mat.Alpha=1;
							pic.Placemark.SetPartMaterial(0,mat);
							
							// The dictionary is keyed by overlay, so the replaced placemark must
							// be moved to the new key. Otherwise later collision hits would not
							// find the picture.
							PanoramaPicture pic2=_dicPanoramas[o];
							_dicPanoramas.Remove(o);
							_dicPanoramas[pic.Placemark]=pic2;
							
							
							
							o.Dispose();
						}
						if(fRadius!=PlacemarkRadius)
						{
							pic.Placemark.Scaling = new Vector3(fRadius);
						}
					}
				}
			}
			finally
			{

				if(bCircles!=UsePanoramaCircles)
					_overlayManager.EndBulkGridInsert();
			}
			
			

			
			this._overlayManager.EndBulkGridManipulation();
			
			this._usePanoramaCircles=bCircles;
			this._placemarkRadius=fRadius;
		}

		/// <summary>
		/// Shifts loaded placemarks by the given difference inside a bulk grid manipulation.
		/// Unloaded pictures receive the current offsets when LoadLazy creates them.
		/// </summary>
		private void UpdatePlacemarkHeight(float offset)
		{
			if(offset==0)
				return;
			_overlayManager.BeginBulkGridManipulation();
			try
			{
				foreach(PanoramaPicture pic in _arrPanoramas)
				{
					if(pic!=null)
					{
						pic.Placemark.Position = pic.Placemark.Position+new Vector3(0,offset,0);
					}
				}
			}
			finally
			{
				_overlayManager.EndBulkGridManipulation();
			}
		}


		#endregion

		#region render
		
		
		
		


		
		/// <summary>
		/// Draws the active panorama in the first pass when inside the panorama view, and in the
		/// second pass otherwise. It is skipped when the mesh is missing. Fog and the device states
		/// touched here are saved, changed for drawing and restored afterwards. Outside the inner
		/// view no textures are bound and alpha drops to 0.3.
		/// </summary>
		internal void RenderTextured(Effect effect, bool bSecondPass)
		{
			
			this._recentlyRenderedSomething.BeginRender();
			
			bool dontRender=false;
			
			if(this.InnerPanoramaView && bSecondPass)
				dontRender=true;
			else if(!InnerPanoramaView && !bSecondPass)
				dontRender=true;
			
			if(_SphereVertices==null)
				dontRender=true;
			
			if(this._VertexDeclaration==null)
				dontRender=true;
			
			if(dontRender)
			{
				this._recentlyRenderedSomething.EndRender();
				return;
			}
			
			PanoramaPicture pic = _curActivated;

			if (pic != null)
			{
				if (this.RenderActivated || this.InnerPanoramaView)
				{
					
					bool fogEnabled;
					fogEnabled=_runtime.EnvironmentManager.CurrentEnvironment.FogEnabled;
					_runtime.EnvironmentManager.CurrentEnvironment.FogEnabled=false;
					
					bool depthBufferEnable;
					bool depthBufferWriteEnable;
					TextureAddressMode uAddressModeOld;
					TextureAddressMode vAddressModeOld;
					CullMode cullModeOld;
					bool alphaBlendEnable;
					bool alphaTestEnable;
					
					depthBufferEnable=_dxDevice.RenderState.DepthBufferEnable;
					depthBufferWriteEnable=_dxDevice.RenderState.DepthBufferWriteEnable;
					uAddressModeOld=_dxDevice.SamplerStates[0].AddressU;
					vAddressModeOld=_dxDevice.SamplerStates[0].AddressV;
					cullModeOld =_dxDevice.RenderState.CullMode;
					alphaBlendEnable = _dxDevice.RenderState.AlphaBlendEnable;
					alphaTestEnable = _dxDevice.RenderState.AlphaTestEnable;
					
					this.SetRenderStates(bSecondPass);
					this.SetEffectStates(effect);
					
					Texture[] arrTex = (this.InnerPanoramaView)?pic.Textures:null;
					
					// This overrides the 0.9 set by SetEffectStates, so the untextured outer view
					// always draws at 0.3.
					if(arrTex==null)
						effect.Alpha = 0.3f;
					
					effect.World = pic.World;
					
					// Takes the sphere lock so CreatePanoramaSphere, which takes the same lock,
					// cannot dispose the buffers during drawing.
					lock(this._sphereLock)
					{
					
						this._dxDevice.Indices=this._SphereIndices;
						this._dxDevice.Vertices[0].SetSource(this._SphereVertices, 0, this._VertexStrideSize);				
						this._dxDevice.VertexDeclaration=this._VertexDeclaration;
						effect.CommitChanges();
						
						// Draw entries with no primitives are skipped, but the index still
						// advances, so texture i stays paired with draw entry i.
						for (int iDraw = 0; iDraw < this._arrDrawParams.Length; iDraw++)
						{
							PanoramaSphereDrawIndexedPrimitivesParam drawParam = this._arrDrawParams[iDraw];
							
							if (drawParam.iPrimitiveCount == 0)
							{
								continue;
							}
							
							if (arrTex != null)
							{
								this._dxDevice.Textures[0] = arrTex[iDraw];
							}
							
							this._dxDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
							                                     0,
							                                     drawParam.iMinVertexIndex,
							                                     drawParam.iNumVertices,
							                                     drawParam.iStartIndex,
							                                     drawParam.iPrimitiveCount);
						}
						// Buffers are unbound while still holding the lock, so the device holds no
						// reference when CreatePanoramaSphere disposes them.
						this._dxDevice.Indices = null;
						this._dxDevice.Vertices[0].SetSource(null, 0, 0);
					}
					this._dxDevice.Textures[0] = null;
					
					//reset render states
					if(cullModeOld != _dxDevice.RenderState.CullMode)
						_dxDevice.RenderState.CullMode = cullModeOld;
					
					if(uAddressModeOld != _dxDevice.SamplerStates[0].AddressU)
						_dxDevice.SamplerStates[0].AddressU = uAddressModeOld;
					
					if(vAddressModeOld != _dxDevice.SamplerStates[0].AddressV)
						_dxDevice.SamplerStates[0].AddressV = vAddressModeOld;
					
					if(depthBufferEnable != _dxDevice.RenderState.DepthBufferEnable)
						_dxDevice.RenderState.DepthBufferEnable = depthBufferEnable;
					
					if(depthBufferWriteEnable
					   != _dxDevice.RenderState.DepthBufferWriteEnable)
						_dxDevice.RenderState.DepthBufferWriteEnable = depthBufferWriteEnable;
					
					if(alphaBlendEnable!=_dxDevice.RenderState.AlphaBlendEnable)
						_dxDevice.RenderState.AlphaBlendEnable = alphaBlendEnable;
					
					if(alphaTestEnable!=_dxDevice.RenderState.AlphaTestEnable)
						_dxDevice.RenderState.AlphaTestEnable = alphaTestEnable;
					
					_runtime.EnvironmentManager.CurrentEnvironment.FogEnabled=fogEnabled;
					
					// commit reset
					effect.CommitChanges();
				}

			}
			
			this._recentlyRenderedSomething.EndRender();
		}
		
		/// <summary>
		/// Sets standard alpha blending (source alpha, inverse source alpha), turns off alpha test,
		/// depth test and depth writes so the sphere does not occlude the scene by depth, clamps
		/// texture addressing and culls counter-clockwise faces. Each state is written only when it
		/// differs.
		/// </summary>
		private void SetRenderStates(bool bSecondPass)
		{
			if(!_dxDevice.RenderState.AlphaBlendEnable)
			   _dxDevice.RenderState.AlphaBlendEnable=true;
			if(_dxDevice.RenderState.AlphaTestEnable)
				_dxDevice.RenderState.AlphaTestEnable=false;
			if(_dxDevice.RenderState.SourceBlend!=Blend.SourceAlpha)
				_dxDevice.RenderState.SourceBlend = Blend.SourceAlpha;

			if(_dxDevice.RenderState.DestinationBlend!=Blend.InverseSourceAlpha)
				_dxDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
			
			if(_dxDevice.RenderState.DepthBufferWriteEnable)
				_dxDevice.RenderState.DepthBufferWriteEnable=false;
			
			if(this._dxDevice.RenderState.DepthBufferEnable)
				this._dxDevice.RenderState.DepthBufferEnable=false;
			
			if(this._dxDevice.SamplerStates[0].AddressU!=TextureAddressMode.Clamp)
				this._dxDevice.SamplerStates[0].AddressU=TextureAddressMode.Clamp;
			if(this._dxDevice.SamplerStates[0].AddressV!=TextureAddressMode.Clamp)
				this._dxDevice.SamplerStates[0].AddressV=TextureAddressMode.Clamp;
			
			if(this._dxDevice.RenderState.CullMode!=CullMode.CullCounterClockwiseFace)
				this._dxDevice.RenderState.CullMode=CullMode.CullCounterClockwiseFace;
		}
		
		/// <summary>
		/// Alpha is the configurable PanoramaAlpha in the inner view and 0.9 otherwise. The
		/// material is set to white emissive, black diffuse and black specular, with texture use on
		/// and material use off.
		/// </summary>
		private void SetEffectStates(Effect effect)
		{
			
			effect.Alpha = (this.InnerPanoramaView)?PanoramaAlpha:0.9f; //@transparentPanorama
			
			effect.AmbientLightColor = _runtime.EnvironmentManager.CurrentEnvironment.AmbientLightColor;
			effect.SpecularColor = Color.Black;
			effect.SpecularPower = 16;
			

			if(effect.UntexturedColor!=_runtime.UntexturedSurfaceColor)
			{
				effect.UntexturedColor=_runtime.UntexturedSurfaceColor;
			}
			
			effect.DiffuseColor = Color.Black;
			effect.EmissiveColor = Color.White;
			
			effect.SetUseTextureUseMaterial(true,false);

		}
		#endregion


		/// <summary>
		/// The tag must be a boxed float timestamp. In the inner view it counts as a hit when it
		/// lies within 0.03 before or 0.04 after the active picture's timestamp. For example,
		/// active 10.00 accepts 9.98 and 10.03 but rejects 10.05. Outside the inner view every tag
		/// is a hit.
		/// </summary>
		public bool IsHit(object tag)
		{
			if(_curActivated!=null && this.InnerPanoramaView)
			{
				float timestamp = (float)tag;
				float fTimestampActivated = this._curActivated.Timestamp;
				float fDiff=timestamp-fTimestampActivated;
				
				if(fDiff<0)
				{
				
					if(fDiff>-0.03f)
						return true;
				}
				else
				{
					if(fDiff<0.04f)
						return true;
				}
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Current loader thread: set under the activation lock, cleared by TryLoad's finally and
		/// by Dispose.
		/// </summary>
		private Thread _threadActivatePanorama;

		private readonly object _activatePanoramaLock = new object();

		/// <summary>
		/// Shared by RenderTextured and CreatePanoramaSphere so the buffers are never disposed or
		/// replaced during a draw.
		/// </summary>
		private readonly object _sphereLock = new object();



		/// <summary>
		/// The lock object is the sphere lock, the same object RenderTextured locks.
		/// </summary>
		private void CreatePanoramaSphere(string pathTestPicture)
		{
			// Akquiriere das Lock zu Beginn und gebe das Lock am Ende dieser Methode wieder frei.
			Monitor.Enter(this._sphereLock);

			// Replaces all mesh buffers. The tile limits are computed only on the first build,
			// while the texture height is still 0: they are capped at 1024 or taken from the
			// metadata TileSize when it is non-zero. The texture size then comes from the test
			// image for CubeBox, or from the metadata otherwise, with height set to half of
			// OriginalWidth (8000 gives 4000).
			try
			{

				if (this._SphereVertices != null)
				{
					this._SphereVertices.Dispose();
					this._SphereVertices = null;
				}

				if (this._SphereIndices != null)
				{
					this._SphereIndices.Dispose();
					this._SphereIndices = null;
				}

				if (this._VertexDeclaration != null)
				{
					this._VertexDeclaration.Dispose();
					this._VertexDeclaration = null;
				}

				this._VertexDeclaration = new VertexDeclaration(this._dxDevice, VertexPositionNormalTexture.VertexElements);
				this._VertexStrideSize = this._VertexDeclaration.GetVertexStrideSize(0);

				if (_PanoramaTextureHeight == 0)
				{
					this._MaxTextureHeight = this._dxDevice.GraphicsDeviceCapabilities.MaxTextureHeight;
					this._MaxTextureWidth = this._dxDevice.GraphicsDeviceCapabilities.MaxTextureWidth;


					// limit texture height to 1024 because it's not supported by all graphic cards
					this._MaxTextureHeight = 
						Math.Min(this._MaxTextureHeight,1024);
					
					this._MaxTextureWidth = 
						Math.Min(this._MaxTextureWidth,1024);

					if(_Metadata.TileSize!=0)
					{
						_MaxTextureHeight=_Metadata.TileSize;
						_MaxTextureWidth=_Metadata.TileSize;
						
					}
				}
				
				VertexPositionNormalTexture[] arrVertices;
				ushort[] arrIndices;
				
				if(_Metadata._SphereType==SphereType.CubeBox)
				{
					if(File.Exists(pathTestPicture))
					{
						using(Image image=Image.FromFile(pathTestPicture))
						{
							this._PanoramaTextureHeight = 
								image.Height;
							
							this._PanoramaTextureWidth =
								image.Width;
						}
					}
					else //works as dummy to show something
					{//different sizes can't be handled due to sphere grid computing
						// Used when the test image is missing, so a mesh can still be built and
						// something is shown.
						this._PanoramaTextureHeight =
							2700; //27
						
						this._PanoramaTextureWidth =
							5400; //54
					}
				}
				else
				{
				 	_PanoramaTextureWidth=_Metadata.OriginalWidth;
				 	_PanoramaTextureHeight=_Metadata.OriginalWidth/2;
				}
				
				// GetPanoramaSphere splits the mesh into the draw entries stored in the draw
				// parameter array, using the texture and tile sizes, the panorama radius and the
				// two fixed counts passed here.
				this._Metadata.GetPanoramaSphere(
						this._PanoramaTextureHeight, 
						this._PanoramaTextureWidth,
						this._MaxTextureHeight, 
						this._MaxTextureWidth,
						(double)this.PanoramaRadius,
						54,
						72,
						out arrVertices, 
						out arrIndices,
						out this._arrDrawParams);

				this._SphereVertices = new VertexBuffer(this._dxDevice, typeof(VertexPositionNormalTexture), arrVertices.Length, BufferUsage.None);

				this._SphereVertices.SetData(arrVertices, 0, arrVertices.Length);
				
				this._SphereIndices = new IndexBuffer(this._dxDevice, typeof(ushort), arrIndices.Length, BufferUsage.None);
				
				this._SphereIndices.SetData(arrIndices, 0, arrIndices.Length);
			}
			finally
			{
				Monitor.Exit(this._sphereLock);
			}
		}
		
		#region implementation IPictureManager
		/// <summary>
		/// Called around a batch of LoadLazy calls, so all placemark inserts land in one bulk grid
		/// insert.
		/// </summary>
		public void OnBeginLoadLazy()
		{
			this._overlayManager.BeginBulkGridInsert();
		}
		
		public void OnEndLoadLazy()
		{
			this._overlayManager.EndBulkGridInsert();
		}
		
		/// <summary>
		/// Called around a batch of UnloadLazy calls, so the placemark removals are grouped into
		/// one bulk grid manipulation.
		/// </summary>
		public void OnBeginUnloadLazy()
		{
			this._overlayManager.BeginBulkGridManipulation();
		}
		
		public void OnEndUnloadLazy()
		{
			this._overlayManager.EndBulkGridManipulation();
		}
		#endregion
	}
}
