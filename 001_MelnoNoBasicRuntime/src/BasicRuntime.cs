/*
 * Hosts a 3D city-model viewer on an XNA graphics device bound to a native window handle.
 * Construction picks the first adapter that meets the hardware, shader and depth-buffer checks,
 * creates the device and the managers that depend on it, and GetInstance keeps one shared runtime.
 * StreamModel starts an asynchronous header fetch, and the streaming manager's callbacks build the
 * CityModel, move the rest of the setup onto the window's thread and start loading and rendering.
 * Frames are requested through Render and drawn by InternalRender, either from Application.Idle or
 * from a background render thread when UseOnIdleRenderMode is false; both paths share the device
 * lock, the device-lost flag and the screenshot target. Resizes, multisample changes and lost
 * devices all go through ResetDevice, which wraps Device.Reset between OnLostDevice and the
 * device's reset event, and screenshots briefly resize the back buffer to render one offscreen
 * frame.
 */
using MelnoNo.BasicRuntime.Cache;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Content;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Environments;
using MelnoNo.BasicRuntime.Forms;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.BasicRuntime.Streaming;
using MelnoNo.BasicRuntime.Utils;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.CCF3;
using Shared.Classes;
using Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Effect = MelnoNo.BasicRuntime.Effects.Effect;
using Rectangle = System.Drawing.Rectangle;
using FillMode = Microsoft.Xna.Framework.Graphics.FillMode;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Blend = Microsoft.Xna.Framework.Graphics.Blend;
using Environment = System.Environment;

// ReSharper disable PossibleNullReferenceException

namespace MelnoNo.BasicRuntime
{
    /// <summary>
    /// The protected virtual Create methods let derived runtimes replace the camera, service, HUD
    /// and effect managers. The base constructor calls them, so an override runs before the derived
    /// constructor body and cannot rely on fields that body sets.
    /// </summary>
    public class BasicRuntime
    {
        #region Fields

        #region debugging

        /// <summary>
        /// Read only in OnModelHeaderFetched_invoke. When it is set before a model finishes
        /// loading, one randomly colored box overlay is added per block. Changing it later does not
        /// affect a model that is already loaded.
        /// </summary>
        public bool DebugShowBlockBoundarys { get; set; }

        /// <summary>
        /// Maps the camera position onto the block grid. The Y component of the block and segment
        /// indices is returned through the Z outputs, so the results read as ground X/Z indices.
        /// Throws when no model is loaded, because the block manager belongs to the model.
        /// </summary>
        public void DebugGetBlockAndSegment(out int iBlockX, out int iBlockZ, out int iSegmentX, out int iSegmentZ)
        {
            if (!IsModelLoaded)
                throw new Exceptions.RuntimeException("No model loaded!");

            var pos = Model.BlockManager.GetBlockSegmentIdx(Camera.PositionVector);
            iBlockX = pos.Block.X;
            iBlockZ = pos.Block.Y;
            iSegmentX = pos.X;
            iSegmentZ = pos.Y;
        }

        /// <summary>
        /// Same mapping as DebugGetBlockAndSegment, but through GetBlockTileIdx. The last two out
        /// parameters keep their segment names although they carry tile indices.
        /// </summary>
        public void DebugGetBlockAndTile(out int iBlockX, out int iBlockZ, out int iSegmentX, out int iSegmentZ)
        {
            if (!IsModelLoaded)
                throw new Exceptions.RuntimeException("No model loaded!");

            var pos = Model.BlockManager.GetBlockTileIdx(Camera.PositionVector);
            iBlockX = pos.Block.X;
            iBlockZ = pos.Block.Y;
            iSegmentX = pos.X;
            iSegmentZ = pos.Y;
        }

        /// <summary>
        /// Let Visual Studio break into the debugger whenever debugging is enabled and an exception occures
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebuggerBreak(Exception e)
        {
            // A break needs breaking enabled, an attached debugger and a non-null exception that
            // is not a ThreadAbortException. Setting DebuggerBreakOOMEnabled to true also skips
            // OutOfMemoryException. A null argument takes the else branch and breaks whatever the
            // switches say. With Conditional("DEBUG"), calls to it are dropped from non-DEBUG
            // builds.
            if(DebuggerBreakEnabled && System.Diagnostics.Debugger.IsAttached && e != null && !(e is ThreadAbortException) && (!DebuggerBreakOOMEnabled || (!(e is System.OutOfMemoryException))))
                Debugger.Break();
            else if (e == null)
                Debugger.Break();
        }

        [Conditional("DEBUG")]
        public static void DebuggerBreakTodo(bool bCondition)
        {
            if (DebuggerBreakEnabled && bCondition && System.Diagnostics.Debugger.IsAttached)
                Debugger.Break();
        }

        [Conditional("DEBUG")]
        public static void DebuggerBreakTodo()
        {
            if (DebuggerBreakEnabled && System.Diagnostics.Debugger.IsAttached)
                Debugger.Break();
        }

        [Conditional("DEBUG")]
        public static void DebuggerBreakWrongState(bool bCondition)
        {
            if (DebuggerBreakEnabled && bCondition && System.Diagnostics.Debugger.IsAttached)
                Debugger.Break();
        }

        [Conditional("DEBUG")]
        public static void DebuggerBreakWrongState()
        {
            if (DebuggerBreakEnabled && System.Diagnostics.Debugger.IsAttached)
                Debugger.Break();
        }

        #endregion

        #region Public static Members
        /// <summary>
        /// Set by GetInstance and cleared at the end of Dispose. While it is set, every GetInstance
        /// call returns this object and ignores its arguments.
        /// </summary>
        protected internal static BasicRuntime Instance;

        #endregion

        #region Private static Members

        /// <summary>
        /// Tri-state cache for the protected-mode stream loads in the two FromFile overloads. Null
        /// means not yet tried and false means a direct stream load worked. True means one threw,
        /// so later calls go straight to the temp-file path for the rest of the process. Each
        /// overload has its own flag.
        /// </summary>
        static bool? s_Texture2DFromFileFailsInProtectedMode1 = null;
        static bool? s_Texture2DFromFileFailsInProtectedMode2 = null;

        #endregion

        #region Private Members

        /// <summary>
        /// The thread exists only in thread mode. RenderLoop creates and disposes _evtRender on
        /// that thread, and Render and IsMoving signal it to wake the thread for the next frame.
        /// </summary>
        private Thread _threadRender;
        private EconomicResetEvent _evtRender;
        private bool _bRenderOnIdleLoopRegistered;
        /// <summary>
        /// Set when new geometry arrives or a model finishes loading. InternalRender passes it to
        /// the next ProcessRaster call and then clears it, so one forced pass happens per request.
        /// </summary>
        private bool _bForceRasterProcessing;
        /// <summary>
        /// Polled by RenderLoop after every wake-up. StopRenderThread sets it before signaling, so
        /// the loop ends without drawing another frame.
        /// </summary>
        private bool _bAbortRenderThread;
        /// <summary>
        /// Set at the start of Dispose so that any later InternalRender call returns immediately.
        /// </summary>
        private bool _bExiting;
        private bool _bIsMoving;
        /// <summary>
        /// Recomputed on each pass when shadows are off. It is false when alpha blending draws the
        /// point cloud before the city model, and true when RenderColoredComponents draws it
        /// afterwards.
        /// </summary>
        private bool _bRenderPointCloudAfterCityModel;
        /// <summary>
        /// This field, _iCheckResets and _timerCheckReset together hold back device resets during
        /// bursts of size events; OnRenderControlSizeChanged and OnTimerCheckResetTick maintain
        /// them.
        /// </summary>
        private DateTime _timeLastResetCheck;
        private int _iCheckResets = 0;
        private System.Windows.Forms.Timer _timerCheckReset;
        /// <summary>
        /// Guards _bRenderOnIdleLoopRegistered, which both RegisterRenderLoopOnIdle and
        /// RenderLoopOnIdle read and change.
        /// </summary>
        private readonly object _lockRenderOnIdleLoopRegistered = new object();

        /// <summary>
        /// Dark gray diffuse color for the light that follows the camera. InternalRender uses it
        /// only while CameraLightEnabled is true and sends black otherwise.
        /// </summary>
        internal readonly Color _colHeadLight = new Microsoft.Xna.Framework.Graphics.Color(64, 64, 64);

        /// <summary>
        /// Top-level ancestor of the render window, found once in the constructor. It stays
        /// IntPtr.Zero when the window has no parent. It is used to skip rendering and resizing
        /// while that window is minimized, and as the device window in full-screen resets.
        /// </summary>
        private readonly IntPtr _handleParent;
        private IntPtr _handleRender;
        /// <summary>
        /// Gives the native render window SizeChanged and Paint events plus Invoke and BeginInvoke
        /// for moving calls onto its thread. It also serves as the lock object while the
        /// constructor and InitializeGraphics wire it up.
        /// </summary>
        protected RenderWindowWrapper _wndRender;

        /// <summary>
        /// Client rectangle seen at the previous size event, compared with the current one to
        /// detect a real change.
        /// </summary>
        private Native.Rect _rectClient;
        private GraphicsDeviceCapabilities _deviceCaps;
        protected GraphicsDevice _dxDevice;
        private MultiSampleType _multisampleType;
        protected PresentationParameters _presentParams;
        private float _textureScaleFactor = 1f;

        /// <summary>
        /// At most one debug form is open at a time; its Closed handler sets this field back to
        /// null.
        /// </summary>
        private DebugForm _formDebug;

        // screenshot stuff
        protected RenderTarget2D _targetScreenshot;
        /// <summary>
        /// Screenshot request state. SaveScreenshot sets the target, format and filename, and
        /// ResolveScreenshot consumes and clears them after the frame is presented. While the
        /// filename is non-empty, OnResetDevice does not restart the render thread.
        /// </summary>
        private ImageFileFormat _iffScreenshot;
        private string _strScreenshotFilename;
        /// <summary>
        /// Back-buffer size from before a screenshot. Afterwards it decides whether a ResetDevice
        /// is needed to return to the window size.
        /// </summary>
        protected int _iSaveHeight;
        protected int _iSaveWidth;
        protected byte[] _arrScreenshotBytes;
        protected Bitmap _bmpScreenshot;
        /// <summary>
        /// HUD logo visibility saved before SaveScreenshot forces the logo on; ResolveScreenshot
        /// restores it.
        /// </summary>
        protected bool _bCvLogoState = false;
        /// <summary>
        /// Result reported by SaveScreenshot. It is cleared before the screenshot frame and set
        /// only by ResolveScreenshot.
        /// </summary>
        private bool _bScreenshotSucceeded;
        /// <summary>
        /// Index of the current stereo pass, 0 or 1. RenderAdditionals also reads it to pick the
        /// matching color mask.
        /// </summary>
        private int _iStereoPass;

        // handle device loss stuff
        private bool _bDeviceLost;
        /// <summary>
        /// Backs ResizingRenderControl. While it is true, InternalRender draws nothing and size
        /// changes set a pending reset instead of resetting at once.
        /// </summary>
        private bool _bResizing;
        /// <summary>
        /// When true, which is the default, frames are drawn by the Application.Idle handler on the
        /// window thread and StartRenderThread creates no thread.
        /// </summary>
        public bool UseOnIdleRenderMode = true;

        //states
        private TextureFilter _fltMagFilter;
        /// <summary>
        /// The best filters the device supports, chosen once in InitializeGraphics and applied to
        /// sampler 0 by every ResetRenderStates call.
        /// </summary>
        private TextureFilter _fltMinFilter;
        private TextureFilter _fltMipFilter;

        /// <summary>
        /// Backs MaxCollisionDistance and is copied into the loader of each newly loaded model.
        /// </summary>
        private float _fMaxCollisionDistance;
        /// <summary>
        /// Called at the start of every frame while IsMoving is true. While it is set and the
        /// camera moves, Render does not signal the render thread and RenderLoop draws frames back
        /// to back without waiting.
        /// </summary>
        public Shared.Classes.Func OnProcessInput;

        #endregion

        #region Events

        /// <summary>
        /// ModelLoading fires when StreamModel starts a fetch. ModelLoaded fires after setup, with
        /// a flag that tells whether the header came from cache. ModelLoadingFailed carries the URL
        /// and the exception, and ModelClosed fires at the end of OnModelClosing.
        /// </summary>
        public event EventHandler<EventArgs<string>> ModelLoading;
        public event EventHandler<EventArgs<bool>> ModelLoaded;
        public event EventHandler ModelClosed;
        public event EventHandler<EventArgs<Pair<string, Exception>>> ModelLoadingFailed;
        public event EventHandler<EventArgs<Pair<IGeometry>>> ModelBoundaryChanged;

        /// <summary>
        /// ErrorOccured and ModelBoundaryChanged are raised through the internal Fire methods.
        /// FrameRendered fires after each presented frame that is neither a screenshot nor part of
        /// a recording.
        /// </summary>
        public event EventHandler<EventArgs<Pair<string, Exception>>> ErrorOccured;
        public event EventHandler FrameRendered;

        /// <summary>
        /// The password and streaming events forward their handlers straight to the service or
        /// streaming manager. Subscribing therefore needs those managers, which exist after
        /// construction; Dispose sets StreamingManager to null.
        /// </summary>
        public event EventHandler<Services.ServiceAccessArgs> PasswordRequest
        {
            add { ServiceManager.PasswordRequest += value; }
            remove { ServiceManager.PasswordRequest -= value; }
        }
        public event EventHandler ProxyAuthenticationRequired
        {
            add { StreamingManager.ProxyRequired += value; }
            remove { StreamingManager.ProxyRequired -= value; }
        }
        /// <summary>
        /// Unlike the neighbouring forwarding events, adding or removing a handler is skipped
        /// silently when StreamingManager is null.
        /// </summary>
        public event EventHandler ProxyAuthenticationFailed
        {
            add { if (StreamingManager != null) StreamingManager.AuthenticationFailed += value; }
            remove { if (StreamingManager != null) StreamingManager.AuthenticationFailed -= value; }
        }

        public event EventHandler StreamingStarted
        {
            add { StreamingManager.DownloadingStarted += value; }
            remove { StreamingManager.DownloadingStarted -= value; }
        }
        public event EventHandler StreamingFinished
        {
            add { StreamingManager.DownloadingFinished += value; }
            remove { StreamingManager.DownloadingFinished -= value; }
        }

        /// <summary>
        /// Both overlay events are relayed from the model's CCO manager and keep that manager's
        /// sender and arguments.
        /// </summary>
        public event EventHandler<EventArgs<bool?>> OverlayLoadingStarted;

        public event EventHandler OverlayLoadingFinished;

        #endregion

        #region Public Members

        public string ApplicationId
        {
            get { return ServiceManager.ApplicationId; }
        }

        public bool IsModelLoaded
        {
            get { return Model != null; }
        }

        /// <summary>
        /// True only while OnModelClosing runs its teardown sequence.
        /// </summary>
        public bool IsModelClosing { get; protected set; }

        public bool IsRecording { get; set; }

        /// <summary>
        /// StreamModel refuses to open a model while this returns true.
        /// </summary>
        public bool IsCacheBusy
        {
            get { return CacheManager.IsCacheBusy; }
        }

        /// <summary>
        /// Setting it to true starts continuous rendering. A false-to-true change signals the
        /// render thread, the value goes to the model loader, and the idle loop is registered.
        /// Setting it to false lets RenderLoopOnIdle unregister itself after its next frame.
        /// </summary>
        public bool IsMoving
        {
            get { return _bIsMoving; }
            set
            {
                if (!_bIsMoving && value)
                    EconomicResetEvent.SignalWork(_evtRender);
                _bIsMoving = value;
                if (IsModelLoaded)
                    Model.BlockManager.ModelLoader.IsMoving = value;
                if (_bIsMoving)
                {
                    // Reset the FPU flags if they have been modified
                    Native._fpreset();
                    RegisterRenderLoopOnIdle(true);
                }
            }
        }

        /// <summary>
        /// Read by ResetRenderStates and InternalRender. With blending enabled the effect alpha is
        /// the smaller of Alpha and AlphaTerrain. Without blending, an alpha test discards texels
        /// below AlphaThreshold.
        /// </summary>
        public bool AlphaBlendingEnabled { get; set; }
        public int AlphaThreshold { get; set; }
        public float Alpha { get; set; }
        public float AlphaTerrain { get; set; }

        /// <summary>
        /// The setter also passes the value to the current model's loader when a model is loaded.
        /// </summary>
        public float TextureScaleFactor 
        {
            get
            {
                return _textureScaleFactor;
            }
            set
            {
                if (IsModelLoaded)
                    Model.BlockManager.ModelLoader.TextureScaleFactor = value;
                _textureScaleFactor = value;
            }
        }

        /// <summary>
        /// Binds the wrapper to a different window and resets the device so the back buffer follows
        /// it. A zero handle or the handle already in use changes nothing. _handleRender is updated
        /// before ResetDevice because the reset reads it as the device window.
        /// </summary>
        public IntPtr RenderControlHandle
        {
            get { return _handleRender; }
            set
            {
                if(_handleRender != value && value != IntPtr.Zero)
                {
                    _wndRender.ReleaseHandle();
                    _wndRender.AssignHandle(value);
                    _wndRender.Initialize();
                    _handleRender = value;
                    // The reset resizes the back buffer to the new window's client area.
                    ResetDevice();
                }
            }
        }

        public Camera Camera { get; private set; }

        public ReadOnlyCollection<MultiSampleType> MultiSampleCaps
        {
            get;
            protected set;
        }

        /// <summary>
        /// A new level is checked against the adapter for the current display format, stored with
        /// quality 0 in both fields, and applied through ResetDevice. An unsupported level throws
        /// and leaves the settings unchanged, and assigning the current level does nothing.
        /// </summary>
        public MultiSampleType MultiSampleType
        {
            get
            {
                return _multisampleType;
            }
            set
            {
                if(_presentParams.MultiSampleType != value)
                {
                    if(_dxDevice.CreationParameters.Adapter.CheckDeviceMultiSampleType(DeviceType, _dxDevice.CreationParameters.Adapter.CurrentDisplayMode.Format, false, value))
                    {
                        _multisampleType = value;
                        _presentParams.MultiSampleType = value;
                        _presentParams.MultiSampleQuality = 0;
                        ResetDevice();
                    }
                    else
                        throw new Exceptions.RuntimeException(Properties.Resources.strMultisampleTypeNotSupported);
                }
            }
        }

        /// <summary>
        /// Largest texture the device accepts; through CheckTextureSize it also limits screenshot
        /// size. Throws until InitializeGraphics has read the capabilities.
        /// </summary>
        public Size MaxScreenshotSize
        {
            get
            {
                if (_deviceCaps == null)
                    throw new Exceptions.RuntimeException(Properties.Resources.strDeviceNotInitialized);
                return new Size(_deviceCaps.MaxTextureWidth, _deviceCaps.MaxTextureHeight);
            }
        }

        /// <summary>
        /// Current back-buffer size. It can differ from the window size while a screenshot is
        /// rendered at another size.
        /// </summary>
        public Size CurrentRenderingSize
        {
            get
            {
                if (_dxDevice == null)
                    throw new Exceptions.RuntimeException(Properties.Resources.strDeviceNotInitialized);
                return new Size(_presentParams.BackBufferWidth, _presentParams.BackBufferHeight);
            }
        }

        public FillMode FillMode { get; set; }
        public CullMode CullMode { get; set; }
        /// <summary>
        /// Vertex-fog capability of the selected adapter. InitializeGraphics uses it as the
        /// environment's initial fog switch.
        /// </summary>
        public bool FogSupported { get { return _deviceCaps.RasterCapabilities.SupportsFogVertex; } }

        public Color UntexturedSurfaceColor { get; set; }
        public bool CameraLightEnabled { get; set; }

        public DeviceType DeviceType { get; protected set; }

        public bool UseMaxCollisionDistance { get; set; }

        public bool UseMaxCollisionDistanceForOverlays { get; set; }

        /// <summary>
        /// On a loaded model the setter also updates the loader and reprocesses the raster right
        /// away, carrying along any pending forced-processing request. The constructor assigns 600
        /// before any model exists, so at that point only the field changes.
        /// </summary>
        public float MaxCollisionDistance
        {
            get
            {
                return _fMaxCollisionDistance;
            }
            set
            {
                _fMaxCollisionDistance = value;
                if(IsModelLoaded)
                {
                    Model.BlockManager.ModelLoader.MaxCollisionDistance = value;
                    Model.BlockManager.ProcessRaster(_bForceRasterProcessing);
                }
            }
        }

        public RenderWindowWrapper RenderWindowWrapper
        {
            get
            {
                return _wndRender;
            }
        }

        /// <summary>
        /// internal member (non public), to avoid exposing DirectX
        /// </summary>
        internal GraphicsDevice Device
        {
            get
            {
                return _dxDevice;
            }
        }

        /// <summary>
        /// internal member (non public), to avoid exposing DirectX
        /// </summary>
        internal GraphicsDeviceCapabilities DeviceCaps
        {
            get
            {
                return _deviceCaps;
            }
        }

        /// <summary>
        /// Set in OnModelHeaderFetched and cleared by OnModelClosing or Dispose. IsModelLoaded and
        /// most render paths test it before touching model managers.
        /// </summary>
        public CCF.CityModel Model { get; internal set; }

        public CacheManager CacheManager { get; private set; }

        public EffectManager EffectManager { get; private set; }

        public EnvironmentManager EnvironmentManager { get; private set; }

        public Hud.HudManager Hud { get; private set; }

        /// <summary>
        /// Created first in the constructor, before any graphics work.
        /// </summary>
        internal ServiceManager ServiceManager { get; private set; }

        internal ContentManager ContentManager { get; private set; }
        
        internal StreamingManager StreamingManager { get; set; }

        #endregion Public Members

        #region Internal Members

        /// <summary>
        /// Both shortcuts dereference Model, so they need a loaded model.
        /// </summary>
        protected IOverlayFactory OverlayFactory
        {
            get
            {
                return Model.OverlayManager;
            }
        }

        protected Lines.LineManager LineManager
        {
            get
            {
                return Model.LineManager;
            }
        }

        #endregion
        #endregion
        #region Constructors
        /// <summary>
        /// Defaults are assigned first, while no model or device exists, so the property setters
        /// only store values. Camera, cache and streaming managers are created before
        /// InitializeGraphics because it calls Camera.Adjust and the streaming manager needs both.
        /// On any failure the partly built runtime is logged, disposed and the exception rethrown.
        /// </summary>
        protected BasicRuntime(string strApplicationId, List<string> listModelApplicationIds, IntPtr handleRender, int iAntialiasingLevel)
        {
            UntexturedSurfaceColor = new Color(238, 238, 219);
            CullMode = CullMode.CullClockwiseFace;
            FillMode = FillMode.Solid;
            Alpha = AlphaTerrain = 1.0f;
            AlphaThreshold = 128;
            TextureScaleFactor = 1.0f;

            UseMaxCollisionDistance = UseMaxCollisionDistanceForOverlays = true;
            // No model is loaded yet, so this only stores the value for later models.
            MaxCollisionDistance = 600;

            _handleRender = handleRender;

            // services
            ServiceManager = CreateServiceManager(strApplicationId, listModelApplicationIds);

            // find viewer
            IntPtr handleParent = Native.GetParent(_handleRender);
            if (handleParent != IntPtr.Zero)
            {
                // Climbs GetParent until the next parent is zero. For a control inside a panel
                // inside a form, it steps from the panel to the form and stops there.
                while (Native.GetParent(handleParent).ToInt32() != 0)
                    handleParent = Native.GetParent(handleParent);
                _handleParent = handleParent;
            }

            try
            {
                #region Initialize Managed DirectX device
                // An empty list keeps MultiSampleCaps usable even if the adapter checks later
                // throw.
                MultiSampleCaps = new List<MultiSampleType>().AsReadOnly();
                _wndRender = new RenderWindowWrapper();
                // InitializeGraphics subscribes the wrapper's SizeChanged and Paint events under
                // this same lock.
                lock(_wndRender)
                {
                    _wndRender.AssignHandle(_handleRender);
                    _wndRender.Initialize();

                    // camera
                    Camera = CreateCamera(this);
                    Camera.CameraModified += OnCameraModified;

                    // caching
                    CacheManager = new CacheManager();
                    StreamingManager = new StreamingManager(Camera, CacheManager);
                    // Header fetches started by StreamModel complete through these two handlers.
                    StreamingManager.ModelHeaderFetched += OnModelHeaderFetched;
                    StreamingManager.ModelHeaderFetchFailed += OnModelHeaderFetchFailed;

                    InitializeGraphics(iAntialiasingLevel);
                }
                #endregion
            }
            catch(Exception e)
            {
                // Dispose checks every manager for null, so it can run on this partly built
                // object.
                LogManager.GetLogger(GetType()).Fatal("(rethrow) BasicRuntime costructor failed", e);
                Dispose();
                throw;
            }
        }

        #endregion
        #region create managers

        /// <summary>
        /// Factory hooks. CreateCamera and CreateServiceManager run from the constructor, and the
        /// HUD and effect factories run from InitializeGraphics once the device exists.
        /// </summary>
        protected virtual Camera CreateCamera(BasicRuntime runtime)
        {
            return new Camera(runtime);
        }

        protected virtual ServiceManager CreateServiceManager(string strApplicationId, List<string> listModelApplicationIds)
        {
            return new ServiceManager(strApplicationId, listModelApplicationIds, this);
        }

        protected virtual Hud.HudManager CreateHudManager()
        {
            // The HUD receives Render as its callback for requesting frames.
            return new Hud.HudManager(_dxDevice, Render);
        }

        protected virtual EffectManager CreateEffectManager()
        {
            return new EffectManager(_dxDevice);
        }

        #endregion
        #region Initialize 3d device

        /// <summary>
        /// Chooses an adapter, builds presentation parameters from the window's client area,
        /// creates the device and then the managers that need it. Exceptions other than
        /// InitializeException are wrapped in one, so callers see a single failure type for device
        /// setup.
        /// </summary>
        protected void InitializeGraphics(int iAntialiasingLevel)
        {
            Native.Rect rect;
            try
            {
                if (_presentParams == null)
                    _presentParams = new PresentationParameters();

                #region find a suitable device

                GraphicsAdapter pMatchingAdapter = null;
                Exception exGraphicsEx = null;
                // One line per failed check per adapter is collected for the final error message.
                // exGraphicsEx keeps the last exception thrown while probing an adapter.
                string strAdapterErrors = "";

                foreach (GraphicsAdapter adapter in GraphicsAdapter.Adapters)
                {
                    try
                    {
                        // Mirror and remote display drivers are skipped by their description,
                        // compared in lower case.
                        if (adapter.Description.ToLower().Contains("mirror") || adapter.Description.ToLower().Contains("remote"))
                            continue;
                        DeviceType = DeviceType.Hardware;
                        // The loop breaks right after a match, so _deviceCaps ends up holding the
                        // capabilities of the selected adapter.
                        _deviceCaps = adapter.GetCapabilities(DeviceType);
                        // ReSharper disable JoinDeclarationAndInitializer

                        #region check requirements

                        bool bVertexProcessingSupported = _deviceCaps.DeviceCapabilities.SupportsHardwareTransformAndLight;
                        
                        #region Graphics card must support hardware rnd, no software filter must be loaded
                        bool bGraphicsHardwareInsufficient;
                        // This caps bit indicates that Drivers are optimized for the current desktop, and that the hardware 
                        // transform and light (T&L) entry points are used to implement vertex shaders, fixed function T&L 
                        // and indexed vertex blending. If TRUE then software emulation can not be performed.
                        if (_deviceCaps.DeviceCapabilities.SupportsDrawPrimitivesTransformedVertex)
                            bGraphicsHardwareInsufficient = true;
                        else
                            bGraphicsHardwareInsufficient = adapter.CheckDeviceType(DeviceType.Hardware, adapter.CurrentDisplayMode.Format, adapter.CurrentDisplayMode.Format, false);
                        #endregion
                        #region we need at least shader model 2
                        // Both version numbers and profiles must reach vertex shader 1.1 and pixel
                        // shader 2.0, and an Unknown profile fails the check.
                        Version minVs = new Version(1, 1);
                        Version minPs = new Version(2, 0);

                        bool bShaderSupported = ((int)_deviceCaps.MaxVertexShaderProfile >= (int)ShaderProfile.VS_1_1 &&
                                                    _deviceCaps.VertexShaderVersion >= minVs &&
                                                    _deviceCaps.PixelShaderVersion >= minPs &&
                                                    (int)_deviceCaps.MaxPixelShaderProfile >= (int)ShaderProfile.PS_2_0 &&
                                                    _deviceCaps.MaxPixelShaderProfile != ShaderProfile.Unknown &&
                                                    _deviceCaps.MaxVertexShaderProfile != ShaderProfile.Unknown);
                        #endregion
                        #region check if we support a 32 / 24 / 16 bit depth buffer!

                        // Depth formats are tried in the order Depth32, Depth24Stencil8, Depth16.
                        // Each must be supported as a depth-stencil surface and match the display
                        // format. For an accepted adapter, the format left in
                        // AutoDepthStencilFormat is the one whose match succeeded; for example, an
                        // adapter without Depth32 but with Depth24Stencil8 ends with
                        // Depth24Stencil8.
                        bool bDepthBufferSupported = adapter.CheckDeviceFormat(DeviceType, adapter.CurrentDisplayMode.Format, 0, QueryUsages.None, ResourceType.DepthStencilBuffer, DepthFormat.Depth32);

                        if (bDepthBufferSupported)
                        {
                            _presentParams.AutoDepthStencilFormat = DepthFormat.Depth32;
                            bDepthBufferSupported = adapter.CheckDepthStencilMatch(DeviceType, adapter.CurrentDisplayMode.Format, adapter.CurrentDisplayMode.Format, _presentParams.AutoDepthStencilFormat);
                        }
                        if (!bDepthBufferSupported)
                        {
                            bDepthBufferSupported = adapter.CheckDeviceFormat(DeviceType, adapter.CurrentDisplayMode.Format, 0, QueryUsages.None, ResourceType.DepthStencilBuffer, DepthFormat.Depth24Stencil8);
                            if (bDepthBufferSupported)
                            {
                                _presentParams.AutoDepthStencilFormat = DepthFormat.Depth24Stencil8;
                                bDepthBufferSupported = adapter.CheckDepthStencilMatch(DeviceType, adapter.CurrentDisplayMode.Format, adapter.CurrentDisplayMode.Format, _presentParams.AutoDepthStencilFormat);
                            }
                        }
                        if (!bDepthBufferSupported)
                        {
                            bDepthBufferSupported = adapter.CheckDeviceFormat(DeviceType, adapter.CurrentDisplayMode.Format, 0, QueryUsages.None, ResourceType.DepthStencilBuffer, DepthFormat.Depth16);
                            if (bDepthBufferSupported)
                            {
                                _presentParams.AutoDepthStencilFormat = DepthFormat.Depth16;
                                bDepthBufferSupported = adapter.CheckDepthStencilMatch(DeviceType, adapter.CurrentDisplayMode.Format, adapter.CurrentDisplayMode.Format, _presentParams.AutoDepthStencilFormat);
                            }
                        }
                        bool bDepthBufferCheckSucceed = bDepthBufferSupported;
                        #endregion

                        if (!bVertexProcessingSupported)
                            strAdapterErrors += adapter.Description + ", " + Properties.Resources.strVertexProcessingNotSupported + Environment.NewLine;
                        if (!bGraphicsHardwareInsufficient)
                            strAdapterErrors += adapter.Description + ", " + Properties.Resources.strGraphicsHardwareInsufficient + Environment.NewLine;
                        if (!bShaderSupported)
                            strAdapterErrors += adapter.Description + ", " + Properties.Resources.strShaderNotSupported + Environment.NewLine;
                        if (!bDepthBufferCheckSucceed)
                            strAdapterErrors += adapter.Description + ", " + Properties.Resources.strDepthBufferNotSupported + Environment.NewLine;
                        // The first adapter that passes all four checks wins and ends the loop.
                        // Otherwise every failed check adds a line with the adapter description
                        // and a reason, and the search moves on.
                        if (bVertexProcessingSupported && bGraphicsHardwareInsufficient && bShaderSupported && bDepthBufferCheckSucceed)
                        {
                            pMatchingAdapter = adapter;
                            break;
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        exGraphicsEx = ex;
                    }
                    // ReSharper restore JoinDeclarationAndInitializer
                }
                // With no accepted adapter, the exception message lists every adapter's failures,
                // and the last probing exception becomes the inner exception.
                if (pMatchingAdapter == null)
                    throw new Exceptions.InitializeException(Properties.Resources.strNoSuitableGraphicsAdapter + Environment.NewLine + Environment.NewLine + strAdapterErrors, exGraphicsEx);
                #endregion
                // calculate available multisampling capabilities
                List<MultiSampleType> multisampleCaps = new List<MultiSampleType>();

                // Every MultiSampleType except NonMaskable is tested for windowed use in the
                // display format, and the supported ones become MultiSampleCaps.
                foreach (MultiSampleType currentType in Enum.GetValues(typeof(MultiSampleType)))
                {
                    if (!currentType.Equals(MultiSampleType.NonMaskable))
                    {
                        int iQuality;
                        if (pMatchingAdapter.CheckDeviceMultiSampleType(DeviceType,
                            pMatchingAdapter.CurrentDisplayMode.Format, false, currentType, out iQuality))
                        {
                            multisampleCaps.Add(currentType);
                        }
                    }
                }
                MultiSampleCaps = multisampleCaps.AsReadOnly();
                #region try to create the device

                // GET THE WINDOW CLIENT AREA
               
                rect = new Native.Rect();
                Native.GetClientRect(_handleRender, ref rect);

 
                // A windowed back buffer the size of the client area, with discard swapping.
                // Windowed mode needs a refresh rate of 0, and since IsFullScreen was just set to
                // false the full-screen branch never applies here.
                _presentParams.BackBufferWidth = rect.Width;
                _presentParams.BackBufferHeight = rect.Height;
                _presentParams.IsFullScreen = false;
                _presentParams.EnableAutoDepthStencil = true;
                _presentParams.SwapEffect = SwapEffect.Discard;
                _presentParams.BackBufferFormat = pMatchingAdapter.CurrentDisplayMode.Format;
                _presentParams.DeviceWindowHandle = _handleRender;
                _presentParams.BackBufferCount = 1;
                _presentParams.MultiSampleQuality = 0;
                _presentParams.PresentationInterval = PresentInterval.Default;
                _presentParams.PresentOptions = PresentOptions.DiscardDepthStencil;
                _presentParams.FullScreenRefreshRateInHz = _presentParams.IsFullScreen ? pMatchingAdapter.CurrentDisplayMode.RefreshRate : 0;

                // If the converted level is not in MultiSampleCaps, None is used instead of
                // failing, and the chosen value is copied into _multisampleType.
                MultiSampleType multiSampleType = Shared.Classes.Converter.IntToEnum<MultiSampleType>(typeof(MultiSampleType), iAntialiasingLevel);

                if (MultiSampleCaps.Contains(multiSampleType))
                    _presentParams.MultiSampleType = multiSampleType;
                else
                    _presentParams.MultiSampleType = MultiSampleType.None;
                _multisampleType = _presentParams.MultiSampleType;

               
                // After creation, VertexPositionNormalTexture becomes the device's default vertex
                // layout.
                _dxDevice = new GraphicsDevice(pMatchingAdapter, DeviceType, _handleRender, _presentParams);
                _dxDevice.VertexDeclaration = new VertexDeclaration(_dxDevice, VertexPositionNormalTexture.VertexElements);

                #endregion Try create device
            }
            catch (Exception ex)
            {
                // The InitializeException from the adapter search passes through unchanged, and
                // any other exception is wrapped with its own message.
                if (ex is Exceptions.InitializeException)
                    throw;
                throw new Exceptions.InitializeException(ex.Message, ex);
            }

            // Each manager takes the device in its constructor, so they are created only now. The
            // lost and reset events are then wired so that they reach every manager.
            ContentManager = new ContentManager(_dxDevice);
            EffectManager = CreateEffectManager();
            EnvironmentManager = new EnvironmentManager(_dxDevice, ContentManager);
            Hud = CreateHudManager();
            _dxDevice.DeviceReset += OnResetDevice;
            _dxDevice.DeviceLost += OnLostDevice;

            // Size and paint events from the render window reach the runtime only from here on,
            // once the device exists.
            lock(_wndRender)
            {
                _wndRender.SizeChanged += OnRenderControlSizeChanged;
                _wndRender.Paint += OnRenderControlPaint;
            }

            #region determine texture filters

            // Each filter takes the best supported mode in the order anisotropic, linear, Gaussian
            // quad, pyramidal quad, point, none. Mip filtering chooses only between linear, point
            // and none.
            if (_deviceCaps.TextureFilterCapabilities.SupportsMagnifyAnisotropic)
                _fltMagFilter = TextureFilter.Anisotropic;
            else if (_deviceCaps.TextureFilterCapabilities.SupportsMagnifyLinear)
                _fltMagFilter = TextureFilter.Linear;
            else if (_deviceCaps.TextureFilterCapabilities.SupportsMagnifyGaussianQuad)
                _fltMagFilter = TextureFilter.GaussianQuad;
            else if (_deviceCaps.TextureFilterCapabilities.SupportsMagnifyPyramidalQuad)
                _fltMagFilter = TextureFilter.PyramidalQuad;
            else if (_deviceCaps.TextureFilterCapabilities.SupportsMagnifyPoint)
                _fltMagFilter = TextureFilter.Point;
            else
                _fltMagFilter = TextureFilter.None;

            if (_deviceCaps.TextureFilterCapabilities.SupportsMinifyAnisotropic)
                _fltMinFilter = TextureFilter.Anisotropic;
            else if (_deviceCaps.TextureFilterCapabilities.SupportsMinifyLinear)
                _fltMinFilter = TextureFilter.Linear;
            else if (_deviceCaps.TextureFilterCapabilities.SupportsMinifyGaussianQuad)
                _fltMinFilter = TextureFilter.GaussianQuad;
            else if (_deviceCaps.TextureFilterCapabilities.SupportsMinifyPyramidalQuad)
                _fltMinFilter = TextureFilter.PyramidalQuad;
            else if (_deviceCaps.TextureFilterCapabilities.SupportsMinifyPoint)
                _fltMinFilter = TextureFilter.Point;
            else
                _fltMinFilter = TextureFilter.None;

            if (_deviceCaps.TextureFilterCapabilities.SupportsMipMapLinear)
                _fltMipFilter = TextureFilter.Linear;
            else if (_deviceCaps.TextureFilterCapabilities.SupportsMipMapPoint)
                _fltMipFilter = TextureFilter.Point;
            else
                _fltMipFilter = TextureFilter.None;

            #endregion

            // Fog starts enabled exactly when the device supports vertex fog. The baseline render
            // states are applied next, and the camera is then given the window size.
            EnvironmentManager.CurrentEnvironment.FogEnabled = FogSupported;
            ResetRenderStates();

            // adjust projection matrix
            Camera.Adjust(rect.Width, rect.Height);
        }

        /// <summary>
        /// Brings the device to the runtime's baseline state. Each state is read and written only
        /// when it differs, to avoid redundant device calls. InternalRender runs it at the start of
        /// each stereo pass and RenderTexturedComponents runs it again, so render paths may change
        /// states in between.
        /// </summary>
        protected void ResetRenderStates()
        {
            if(!_dxDevice.RenderState.MultiSampleAntiAlias)
                _dxDevice.RenderState.MultiSampleAntiAlias = true;

            // culling
            if (_dxDevice.RenderState.CullMode != CullMode)
                _dxDevice.RenderState.CullMode = CullMode;

            if (_dxDevice.RenderState.FillMode != FillMode)
                _dxDevice.RenderState.FillMode = FillMode;

            // alpha blending
            if(AlphaBlendingEnabled)
            {
                // With blending: source alpha over inverse source alpha, and alpha test off so
                // translucent texels blend instead of being cut away.
                if (!_dxDevice.RenderState.AlphaBlendEnable)
                    _dxDevice.RenderState.AlphaBlendEnable = true;
                if (_dxDevice.RenderState.AlphaTestEnable)
                    _dxDevice.RenderState.AlphaTestEnable = false;
                if (_dxDevice.RenderState.SourceBlend != Blend.SourceAlpha)
                    _dxDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                if (_dxDevice.RenderState.DestinationBlend != Blend.InverseSourceAlpha)
                    _dxDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            }
            else
            {
                // Without blending, the alpha test keeps texels whose alpha is at least
                // AlphaThreshold. With the default 128, a texel of alpha 127 is discarded and one
                // of 128 is drawn.
                if (!_dxDevice.RenderState.AlphaTestEnable)
                    _dxDevice.RenderState.AlphaTestEnable = true;
                if (_dxDevice.RenderState.AlphaBlendEnable)
                    _dxDevice.RenderState.AlphaBlendEnable = false;
                if (_dxDevice.RenderState.ReferenceAlpha != AlphaThreshold)
                    _dxDevice.RenderState.ReferenceAlpha = AlphaThreshold;
                if (_dxDevice.RenderState.AlphaFunction != CompareFunction.GreaterEqual)
                    _dxDevice.RenderState.AlphaFunction = CompareFunction.GreaterEqual;
            }

            // point stuff
            if (_dxDevice.RenderState.PointSize != 2.0f)
                _dxDevice.RenderState.PointSize = 2.0f;

            // color
            if (_dxDevice.RenderState.FogColor != EnvironmentManager.CurrentEnvironment.FogColor)
                _dxDevice.RenderState.FogColor = EnvironmentManager.CurrentEnvironment.FogColor;

            // density
            if (_dxDevice.RenderState.FogDensity != 0.5f)
                _dxDevice.RenderState.FogDensity = 0.5f;

            // finally set our depth buffer
            if (!_dxDevice.RenderState.DepthBufferEnable)
                _dxDevice.RenderState.DepthBufferEnable = true;
            // Depth testing and depth writes are always switched back on, whatever an earlier
            // render path left.
            if (!_dxDevice.RenderState.DepthBufferWriteEnable)
                _dxDevice.RenderState.DepthBufferWriteEnable = true;

            // The stage 0 texture is cleared unless a loaded model has shadows enabled, in which
            // case it is left untouched.
            if(!IsModelLoaded || !Model.ShadowManager.Enabled)
                _dxDevice.Textures[0] = null;

            // texture filter
            if (_dxDevice.SamplerStates[0].MaxAnisotropy != _deviceCaps.MaxAnisotropy)
                _dxDevice.SamplerStates[0].MaxAnisotropy = _deviceCaps.MaxAnisotropy;
            if (_dxDevice.SamplerStates[0].MagFilter != _fltMagFilter)
                _dxDevice.SamplerStates[0].MagFilter = _fltMagFilter;
            if (_dxDevice.SamplerStates[0].MinFilter != _fltMinFilter)
                _dxDevice.SamplerStates[0].MinFilter = _fltMinFilter;
            if (_dxDevice.SamplerStates[0].MipFilter != _fltMipFilter)
                _dxDevice.SamplerStates[0].MipFilter = _fltMipFilter;

            // Texture coordinates wrap in both directions on sampler 0.
            if (_dxDevice.SamplerStates[0].AddressU != TextureAddressMode.Wrap)
                _dxDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            if (_dxDevice.SamplerStates[0].AddressV != TextureAddressMode.Wrap)
                _dxDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
        }

        #endregion
        #region handle user resize
        /// <summary>
        /// Size events are ignored while the top-level window is minimized. A burst of events
        /// starts a 250 ms timer: either the gap is under 0.3 s, or a fifth event arrives within 3
        /// s of the stored time. While the timer runs, a real size change only sets
        /// ResizingRenderControl. When events stop, the tick clears it and a single reset follows,
        /// while isolated changes reset at once. Errors are logged and not thrown into the window.
        /// </summary>
        private void OnRenderControlSizeChanged(object sender, EventArgs eventArgs)
        {
            try
            {
                if(_handleParent != IntPtr.Zero)
                {
                    #region prevent resizing if viewer is minimized
                    if(Native.IsIconic(_handleParent))
                        return;
                    #endregion
                }
                #region check if device is lost

                DateTime now = DateTime.Now;
                double dSeconds = (now - _timeLastResetCheck).TotalSeconds;
                // The stored time moves only after more than 3 s of quiet or while the timer runs.
                // For spread-out events, dSeconds therefore measures from the start of the current
                // 3-second window. Events 0.5, 1.0, 1.5, 2.0 and 2.5 s after it count up to five,
                // and the fifth starts the timer.
                if (dSeconds > 3 || _timerCheckReset != null)
                    _timeLastResetCheck = now;

                if (dSeconds < 3)
                {
                    if (_timerCheckReset == null && (dSeconds < 0.3 || ++_iCheckResets > 4))
                    {
                        _timerCheckReset = new System.Windows.Forms.Timer { Interval = 250 };
                        _timerCheckReset.Tick += OnTimerCheckResetTick;
                        _timerCheckReset.Start();
                    }
                }
                else
                    _iCheckResets = 0;

                #endregion

                // Skipped while resizing is already deferred or a recording is running. The back
                // buffer is compared as well, so one that is out of step with the window is
                // corrected even when the window rectangle did not change since the last event.
                if(!ResizingRenderControl && !IsRecording)
                {
                    Native.Rect rcClient = default(Native.Rect);
                    Native.GetClientRect(_handleRender, ref rcClient);

                    bool bClientChanged = _presentParams.BackBufferHeight != rcClient.Height || _presentParams.BackBufferWidth != rcClient.Width;
                    if ((rcClient.Height != _rectClient.Height || rcClient.Width != _rectClient.Width) || bClientChanged)
                    {
                        if (_timerCheckReset == null)
                            ResetDevice();
                        else
                            ResizingRenderControl = true;
                    }
                    _rectClient = rcClient;
                }
            }
            catch(Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("BasicRuntime.OnRenderControlSizeChanged() failed", ex);
            }
        }

        /// <summary>
        /// Keeps the timer running until a full 250 ms interval passes with no new size event. It
        /// then removes itself, clears the counters and ends deferred resizing, which runs the
        /// pending reset.
        /// </summary>
        private void OnTimerCheckResetTick(object sender, EventArgs eventArgs)
        {
            System.Windows.Forms.Timer timer = (System.Windows.Forms.Timer)sender;
            DateTime now = DateTime.Now;
            if((now - _timeLastResetCheck).TotalSeconds < timer.Interval / (double) 1000)
                return;
            timer.Tick -= OnTimerCheckResetTick;
            timer.Stop();
            _timerCheckReset = null;
            _iCheckResets = 0;
            ResizingRenderControl = false;
        }

        /// <summary>
        /// Going from true to false runs the deferred ResetDevice; any other assignment just stores
        /// the value.
        /// </summary>
        public bool ResizingRenderControl
        {
            get
            {
                return _bResizing;
            }
            set
            {
                if(_bResizing && !value)
                {
                    _bResizing = false;
                    ResetDevice();
                }
                else
                    _bResizing = value;
            }
        }

        /// <summary>
        /// Time of the last completed public ResetDevice call. A reset requested less than 100 ms
        /// later first sleeps 50 ms.
        /// </summary>
        private DateTime _lastReset = DateTime.MinValue;

        /// <summary>
        /// Retries on failure: ResetDevice(5) calls itself with 4, 3, 2, 1 and 0 after each logged
        /// error, so at most six attempts are made.
        /// </summary>
        public void ResetDevice()
        {
            if((DateTime.Now - _lastReset).TotalMilliseconds < 100)
                Thread.Sleep(50);
            ResetDevice(5);
            _lastReset = DateTime.Now;
        }

        /// <summary>
        /// Must run on the window thread. From another thread it is moved there: asynchronously
        /// when there is no render thread or the caller is the render thread, because OnLostDevice
        /// stops and joins that thread and a synchronous Invoke from it would wait forever. Any
        /// other thread uses Invoke and waits. The reset itself then runs under the runtime lock.
        /// </summary>
        private void ResetDevice(int iTry)
        {

            try
            {
                GraphicsDevice device = _dxDevice;
                // before device is created
                if (device == null)
                    return;

                #region invoke
                if (_wndRender != null && _wndRender.InvokeRequired)
                {
                    if (_threadRender == null || _threadRender != null && (Thread.CurrentThread.ManagedThreadId == _threadRender.ManagedThreadId))
                    {
                        LogManager.GetLogger(GetType()).Info("BeginInvoke ResetDevice");
                        _wndRender.BeginInvoke(new MethodInvoker(ResetDevice));
                    }
                    else
                    {
                        LogManager.GetLogger(GetType()).Info("Invoke ResetDevice");
                        _wndRender.Invoke(new MethodInvoker(ResetDevice));
                    }
                    return;
                }
                #endregion

                lock (this)
                {
                    try
                    {
                        #region get client area

                        Native.Rect rect;
                        try
                        {
                            rect = new Native.Rect();
                            Native.GetClientRect(_handleRender, ref rect);
                            // A client area smaller than 100 pixels in either direction, such as
                            // that of a minimized window, makes the reset return without changes.
                            if ((rect.Width < 100) || rect.Height < 100)
                                return;
                        }
                        catch (Exception ex)
                        {
                            throw new Exceptions.RuntimeException(Properties.Resources.strUnexpectedError, ex);
                        }
                        #endregion
                        // The render thread stops and every manager releases its device resources
                        // before Reset, since Direct3D cannot reset while such resources remain.
                        OnLostDevice(this, null);
                        #region fill present parameters

                        // A copy is reset, so _presentParams is replaced only after Reset
                        // succeeds. The back-buffer size, however, is written to both at once.
                        PresentationParameters presentParams = _presentParams.Clone();
                        presentParams.DeviceWindowHandle = presentParams.IsFullScreen ? _handleParent : _handleRender;

                        presentParams.FullScreenRefreshRateInHz = presentParams.IsFullScreen ? device.CreationParameters.Adapter.CurrentDisplayMode.RefreshRate : 0;
                        presentParams.BackBufferHeight = _presentParams.BackBufferHeight = presentParams.IsFullScreen ? device.CreationParameters.Adapter.CurrentDisplayMode.Height : rect.Height;
                        presentParams.BackBufferWidth = _presentParams.BackBufferWidth = presentParams.IsFullScreen ? device.CreationParameters.Adapter.CurrentDisplayMode.Width : rect.Width;

                        // The camera projection follows the new back-buffer size before the device
                        // is reset.
                        if (Camera != null)
                            Camera.Adjust(presentParams.BackBufferWidth, presentParams.BackBufferHeight);

                        #endregion Fill present parameters
                        // InternalRender and SaveScreenshot hold the same device monitor while
                        // they draw. Up to ten attempts 10 ms apart avoid resetting in the middle
                        // of a frame. ResetDeviceLock keeps texture creation in the second
                        // FromFile overload from overlapping Reset.
                        int iTryLock = 10;
                        
                        while (iTryLock-- > 0)
                        {
                            if (Monitor.TryEnter(device))
                            {
                                try
                                {
                                    lock (ResetDeviceLock)
                                        device.Reset(presentParams);
                                    _presentParams = presentParams;
                                }
                                finally
                                {
                                    Monitor.Exit(device);
                                }
                                
                                break;
                            }

                            Thread.Sleep(10);
                        }

                        // When the monitor could not be taken, another reset is queued on the
                        // window thread, or run directly when there is no wrapper, instead of
                        // blocking.
                        if (iTryLock <= 0)
                        {
                            LogManager.GetLogger(GetType()).Error("Monitor.Enter failed in ResetDevice. Skipped device reset.");
                            if (_wndRender != null)
                                _wndRender.BeginInvoke(new MethodInvoker(ResetDevice));
                            else
                                ResetDevice();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors go on to the retry logic only while the device still exists;
                        // after Dispose they are dropped.
                        if (_dxDevice != null)
                            throw new Exceptions.RuntimeException(Properties.Resources.strUnexpectedError, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error("Error in ResetDevice (Trys left " + iTry + ")", ex);
                if(iTry > 0)
                    ResetDevice(--iTry);
            }
        }


        #endregion
        #region device lost / reset

        /// <summary>
        /// Only the NotReset status can be repaired here, with a full reset. A Lost device must
        /// wait, and a later frame tries again because _bDeviceLost stays set.
        /// </summary>
        protected void RecoverDevice()
        {
            switch (_dxDevice.GraphicsDeviceStatus)
            {
                case GraphicsDeviceStatus.Lost:
                    break;
                case GraphicsDeviceStatus.NotReset:
                    try
                    {
                        ResetDevice();
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger(GetType()).Error("ResetDevice failed", ex);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs its teardown once per loss: _bDeviceLost blocks repeats until OnResetDevice clears
        /// it. The render thread is stopped first so no frame uses resources being released. Then
        /// each manager and model subsystem releases its device resources and managed resources are
        /// evicted. Failures are logged, not thrown.
        /// </summary>
        protected void OnLostDevice(object sender, EventArgs e)
        {
            lock (this)
            {
                try
                {
                    if (!_bDeviceLost)
                    {
                        _bDeviceLost = true;
                        StopRenderThread();
                        if (EffectManager != null)
                            EffectManager.OnLostDevice();
                        if (EnvironmentManager != null)
                            EnvironmentManager.OnLostDevice();
                        if (Hud != null)
                            Hud.OnLostDevice();
                        if (Model != null)
                        {
                            if (Model.ShadowManager != null)
                                Model.ShadowManager.OnLostDevice();
                            if (Model.StereoRenderer != null)
                                Model.StereoRenderer.OnLostDevice();
                            if (Model.BlockManager != null)
                                Model.BlockManager.OnLostDevice();
                            if (Model.TextManager != null)
                                Model.TextManager.OnLostDevice();
                        }
                        if (_dxDevice != null)
                        {
                            try
                            {
                                _dxDevice.EvictManagedResources();
                            }
                            catch (Exception ex)
                            {
                                LogManager.GetLogger(GetType()).Warn("GraphicsDevice.EvictManagedResources() failed", ex);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Error("Error in OnLostDevice", ex);
                }
            }
        }

        /// <summary>
        /// Raised by the device after Reset. The camera, managers and model subsystems restore
        /// their resources and the lost flag is cleared. The render thread is restarted only when a
        /// model is loaded and no screenshot is pending, because SaveScreenshot resets the device
        /// itself and restarts rendering when it finishes.
        /// </summary>
        protected void OnResetDevice(object sender, EventArgs e)
        {
            try
            {
                if (Camera != null)
                    Camera.Adjust(_presentParams.BackBufferWidth, _presentParams.BackBufferHeight);
                if (EnvironmentManager != null)
                    EnvironmentManager.OnResetDevice();
                if (EffectManager != null)
                    EffectManager.OnResetDevice();
                if (Hud != null)
                    Hud.OnResetDevice();
                if (Model != null)
                {
                    if (Model.ShadowManager != null)
                        Model.ShadowManager.OnResetDevice();
                    if (Model.StereoRenderer != null)
                        Model.StereoRenderer.OnResetDevice();
                    if (Model.BlockManager != null)
                        Model.BlockManager.OnResetDevice();
                    if (Model.TextManager != null)
                        Model.TextManager.OnResetDevice();
                }
                _bDeviceLost = false;

                if (IsModelLoaded && string.IsNullOrEmpty(_strScreenshotFilename))
                    StartRenderThread(true);
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error("Error in OnResetDevice", ex);
            }
        }
        #endregion

        #region render thread handling

        /// <summary>
        /// Acts only in thread mode and only when no thread exists. bInitialState becomes the
        /// thread's render-once-now flag. The caller spins until the thread has created its event
        /// or entered a wait, so that a Render signal sent right afterwards is not lost.
        /// </summary>
        protected void StartRenderThread(bool bInitialState)
        {
            lock (this)
            {
                if(!UseOnIdleRenderMode && (_threadRender == null))
                {
                    _bAbortRenderThread = false;
                    _threadRender = new Thread(RenderLoop);
                    _threadRender.Name = "RenderThread (" + Thread.CurrentThread.ManagedThreadId + ")";
                    _threadRender.Priority = ThreadPriority.BelowNormal;
                    _threadRender.IsBackground = true;
                    _threadRender.Start(bInitialState);
                    while(_evtRender == null && (_threadRender.ThreadState & (System.Threading.ThreadState.WaitSleepJoin)) == 0)
                        Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// From another thread it sets the abort flag, wakes the thread and waits two seconds. If
        /// the thread has not ended, it signals again and aborts it before a final join. Called on
        /// the render thread itself, it only drops the reference, since a thread cannot join
        /// itself.
        /// </summary>
        protected void StopRenderThread()
        {
            lock (this)
            {
                Thread currentThread = Thread.CurrentThread;
                if(_threadRender != null)
                {
                    if(currentThread.ManagedThreadId != _threadRender.ManagedThreadId)
                    {
                        _bAbortRenderThread = true;
                        if (_evtRender != null)
                            EconomicResetEvent.SignalWork(_evtRender);
                        if(!_threadRender.Join(2000))
                        {
                            if (_evtRender != null) EconomicResetEvent.SignalWork(_evtRender);
                            LogManager.GetLogger(GetType()).Debug("Calling" + _threadRender.Name + ".Abort() in BasicRuntime.StopRenderThread()");
                            _threadRender.Abort();
                        }
                        _threadRender.Join();
                    }
                    _threadRender = null;
                }
            }
        }

        #endregion

        #region Model management

        /// <summary>
        /// Stops the render thread before clearing Model, because frames dereference it. It then
        /// clears downloads, detaches the streaming manager from the old block manager, evicts
        /// managed resources and invalidates the whole client area so the window repaints without
        /// the model. ModelClosed fires last, and IsModelClosing stays true for the whole sequence.
        /// </summary>
        protected virtual void OnModelClosing(object sender, EventArgs eventArgs)
        {
            IsModelClosing = true;
            StopRenderThread();
            IsRecording = false;
            Model.CcoManager.CCOLoadingStarted -= CcoManagerOnCcoLoadingStarted;
            Model.CcoManager.CCOLoadingFinished -= CcoManagerOnCcoLoadingFinished;
            Model  = null;
            StreamingManager.ClearAllDownloads();
            StreamingManager.BlockManager = null;


            if (Hud != null)
                Hud.OnModelClosed();

            if (_dxDevice != null)
                _dxDevice.EvictManagedResources();

            Native.Rect rect;
            rect = new Native.Rect();
            Native.GetClientRect(_handleRender, ref rect);
            Native.InvalidateRect(_handleRender, ref rect, 1);
            Shared.CCF3.CCB.DisposeHeapFragmentationArrays();
            MemoryModeManager.ResetMemoryUsageMode();

            if (ModelClosed != null)
                ModelClosed(this, null);
            IsModelClosing = false;
        }

        /// <summary>
        /// Requests a frame. The render thread is signaled unless resizing is pending or the input
        /// callback is already rendering continuously. In idle mode the Application.Idle handler is
        /// registered, which draws at least one frame when the application next goes idle and
        /// unregisters once IsMoving is false.
        /// </summary>
        public virtual void Render()
        {
            if (!ResizingRenderControl && !(IsMoving && OnProcessInput != null))
            {
                //signal re-rendering to render thread
                EconomicResetEvent.SignalWork(_evtRender);
            }
            RegisterRenderLoopOnIdle(true);
        }

        #endregion

        #region The Render Method

        /// <summary>
        /// FogOptions holds on/off, start and end. Fog starts iFogExp units before the far plane
        /// and ends 150 units beyond it. A far plane of 1000 gives 125 (start 875, end 1150), 300
        /// gives 20 % = 60 (240, 450), and 10 clamps to 5 (5, 160). bCommit pushes the values into
        /// an effect already inside a pass.
        /// </summary>
        internal void SetEffectFogOptions(Effect effect, bool bDisable, bool bCommit)
        {
            int iFogExp = (Camera.Farplane > 800) ? (int)(1f * Camera.Farplane / 8)
                                                        : Math.Min(100, Math.Max(5, (int)(Camera.Farplane * 0.2)));

            effect.FogOptions = new Vector3((bDisable || !EnvironmentManager.CurrentEnvironment.FogEnabled) ? 0 : 1, Camera.Farplane - iFogExp, Camera.Farplane + 150);
            if (bCommit)
                effect.CommitChanges();
        }

        /// <summary>
        /// Draws one frame and is called by the render thread, the idle loop and SaveScreenshot. It
        /// returns early while exiting, without a model, while resizing, while the top-level window
        /// is minimized (unless recording), or when the device is still lost after a recovery
        /// attempt.
        /// </summary>
        protected virtual void InternalRender()
        {
            if (_bExiting || !IsModelLoaded)
                return;
            if (ResizingRenderControl)
                return;
            // prevent rendering if viewer is minimized
            if (_handleParent != IntPtr.Zero && Native.IsIconic(_handleParent) && !IsRecording)
                return;

            if(_bDeviceLost)
                RecoverDevice();
            if (_bDeviceLost)
                return;
            if(OnProcessInput != null && IsMoving)
                OnProcessInput();

            // Raster processing is skipped for screenshot frames unless recording, and a pending
            // forced request is consumed here.
            if (_targetScreenshot == null || IsRecording)
            {
                Model.BlockManager.ProcessRaster(_bForceRasterProcessing);
                _bForceRasterProcessing = false;
            }

            List<Loader.AbstractRaster> rasterList;
            // The visible rasters are copied under the loader's lock, so loading threads may
            // change the list while this frame works through the copy.
            lock (Model.BlockManager.ModelLoader.VisibleRasterRenderLock)
            {
                rasterList = new List<Loader.AbstractRaster>(Model.BlockManager.ModelLoader.VisibleRaster);
            }

            // With blending on, rasters are drawn in reverse order.
            if (AlphaBlendingEnabled)
                rasterList.Reverse();

            // Groups rasters that share an index buffer: value1 collects TIN tiles and value2
            // segments, each list pre-sized for a whole block (TilesPerBlock² and
            // SegmentsPerBlock²). Null rasters and rasters without indices are skipped, and each
            // raster is locked while it is read.
            IDictionary<IndexBuffer, Pair<IList<Loader.AbstractRaster>>> dicRasters =
                new Dictionary<IndexBuffer, Pair<IList<Loader.AbstractRaster>>>(10);

            // create list matrix
            foreach (Loader.AbstractRaster raster in rasterList)
            {
                if (raster == null)
                    continue;
                lock (raster)
                {
                    if (raster.Indices == null)
                        continue;
                    Pair<IList<Loader.AbstractRaster>> pair;
                    if (!dicRasters.ContainsKey(raster.Indices))
                    {
                        pair = new Pair<IList<Loader.AbstractRaster>>(
                            new List<Loader.AbstractRaster>(Model.TilesPerBlock*Model.TilesPerBlock),
                            new List<Loader.AbstractRaster>(Model.SegmentsPerBlock*Model.SegmentsPerBlock));
                        dicRasters.Add(raster.Indices, pair);
                    }
                    else
                        pair = dicRasters[raster.Indices];
                    if (raster is Loader.TINTile)
                        pair.value1.Add(raster);
                    else if (raster is Loader.Segment)
                        pair.value2.Add(raster);
                }
            }

            // The device lock covers the whole frame including Present and the screenshot save.
            // ResetDevice and SaveScreenshot take the same monitor.
            lock (_dxDevice)
            {
                try
                {
                    // applies to both stereo passes (only color mask differs here)
                    EnvironmentManager.CurrentEnvironment.Update(Camera);
                    // One pass normally and two while stereo is active. Pass 0 offsets the camera
                    // by +EyeDistance/2 and pass 1 by −EyeDistance/2, so an eye distance of 0.06
                    // gives ±0.03. Each pass draws into its own stereo target with its own color
                    // mask.
                    for (_iStereoPass = 0; _iStereoPass < 1 || (Model.StereoRenderer.Active && _iStereoPass < 2); _iStereoPass++)
                    {
                        // base
                        Camera.StereoEnabled = Model.StereoRenderer.Active;
                        if (Model.StereoRenderer.Active)
                            Camera.StereoAdjust(_iStereoPass == 0 ? Model.StereoRenderer.EyeDistance / 2 : 
                             -(Model.StereoRenderer.EyeDistance / 2), Model.StereoRenderer.FocalDistance);
                        EnvironmentManager.CurrentEnvironment.StereoActive = Model.StereoRenderer.Active;

                        lock (EffectManager)
                        {
                            ResetRenderStates();

                            // prefer shadow effect
                            Effect effect;
                            // The shadow manager's effect is used when shadows are on and it has
                            // one; otherwise the EffectManager's current effect is used.
                            if (Model.ShadowManager.Enabled && Model.ShadowManager.CurrentEffect != null)
                                effect = Model.ShadowManager.CurrentEffect;
                            else
                                effect = EffectManager.CurrentEffect;

                            // Per-frame effect parameters: camera matrices and position, head
                            // light, environment lighting and fog, stereo mask, and material
                            // defaults. The specular sun colour is black while the directional
                            // light is off or the sun is below the horizon.
                            effect.ViewProjection = Matrix.Multiply(Camera.View, Camera.Projection);
                            effect.World = Camera.World;

                            effect.HeadLightDirection = SlimToXna.V(Camera.Direction);
                            effect.HeadLightDiffuseColor = CameraLightEnabled ? _colHeadLight : Color.Black;
                            effect.AmbientLightColor = EnvironmentManager.CurrentEnvironment.AmbientLightColor;
                            effect.DirectionalLightDiffuseColor = EnvironmentManager.CurrentEnvironment.DirectionalLightDiffuseColor;
                            effect.DirectionalLightSpecularColor = EnvironmentManager.CurrentEnvironment.DirectionalLightEnabled && EnvironmentManager.CurrentEnvironment.SunAboveHorizon ?
                                EnvironmentManager.CurrentEnvironment.DirectionalLightSpecularColor : Color.Black;
                            effect.LightDirection = SlimToXna.V(EnvironmentManager.CurrentEnvironment.LightDirection);
                            SetEffectFogOptions(effect, false, false);
                            effect.FogColor = EnvironmentManager.CurrentEnvironment.FogColor;
                            effect.Position = SlimToXna.V(Camera.PositionVector);
                            Vector4 visColorMask = Model.StereoRenderer.Active ?
                                Model.StereoRenderer.ColorMask[_iStereoPass] :
                                Vector4.One;
                            effect.StereoMask = visColorMask;

                            effect.DiffuseColor = Color.White;
                            // Blended frames use the smaller alpha, so Alpha 0.8 and AlphaTerrain
                            // 0.5 give 0.5; opaque frames use 1.
                            effect.Alpha = AlphaBlendingEnabled ? Math.Min(Alpha, AlphaTerrain) : 1;
                            effect.EmissiveColor = Color.Black;
                            effect.SpecularColor = Color.Black;
                            effect.SpecularPower = 16;
                            effect.UntexturedColor = UntexturedSurfaceColor;
                            // Encodes the model renderer's texture and material switches as 0 or
                            // 1.
                            effect.MaterialOptions = new Vector2(Model.ModelRenderer.RenderModelTextures ? 1 : 0, Model.ModelRenderer.RenderModelMaterials ? 1 : 0);

                            // render models
                            lock (EnvironmentManager)
                            {
                                // With shadows enabled, the shadow manager receives every render
                                // callback and the target. Without shadows, the point cloud goes
                                // first only when blending is on and points exist; otherwise
                                // RenderColoredComponents draws it after the city model. The
                                // target is the current stereo pass target or the screenshot
                                // target.
                                if (Model.ShadowManager.Enabled)
                                {
                                    Model.ShadowManager.Render(RenderPreColoredComponents, RenderTexturedComponents, RenderTexturedOnTop,
                                                               dicRasters, RenderColoredComponents, RenderAdditionals,
                                                               EnvironmentManager.CurrentEnvironment, Camera,
                                                               Model.StereoRenderer.Active ? Model.StereoRenderer.Target[_iStereoPass] : _targetScreenshot,
                                                               IsMoving);
                                }
                                else
                                {
                                    ColoredRenderDelegate preColoredRenderDelegate = null;
                                    _bRenderPointCloudAfterCityModel = true;
                                    if (AlphaBlendingEnabled && Model.PointCloudManager != null && Model.PointCloudManager.HasPointsToRender)
                                    {
                                        preColoredRenderDelegate = RenderPreColoredComponents;
                                        _bRenderPointCloudAfterCityModel = false;
                                    }
                                    EffectManager.CurrentEffect.Render(preColoredRenderDelegate, RenderTexturedComponents, dicRasters, RenderColoredComponents,
                                               RenderAdditionals, RenderTexturedOnTop, EnvironmentManager.CurrentEnvironment,
                                               Camera, Model.StereoRenderer.Active ? Model.StereoRenderer.Target[_iStereoPass] : _targetScreenshot);
                                }
                            }
                        }
                    }

                    // After both passes, the stereo renderer merges them, into _targetScreenshot
                    // when a screenshot is pending.
                    if(Model.StereoRenderer.Active)
                        Model.StereoRenderer.CombinePasses(_targetScreenshot);

                }
                catch (InvalidOperationException ex)
                {
                    // On a normal frame an InvalidOperationException requests another frame; on a
                    // screenshot frame it is only logged.
                    if (_targetScreenshot == null)
                        Render();
                    else
                        LogManager.GetLogger(GetType()).Warn("Skipped frame in InternalRender", ex);
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn("Skipped frame in InternalRender", ex);
                }
                finally
                {
                    try
                    {
                        // Present runs even after a failed frame. If it throws, the device is
                        // marked lost so the next frame tries RecoverDevice. Unless recording, a
                        // screenshot frame is then resolved, marked failed if the device was lost,
                        // and other frames raise FrameRendered.
                        _dxDevice.Present();
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger(GetType()).Warn("Device lost due to Present()", ex);
                        _bDeviceLost = true;
                    }
                    finally
                    {
                        if (!IsRecording)
                        {
                            if (_targetScreenshot != null)
                                ResolveScreenshot(_bDeviceLost);
                            else if (FrameRendered != null)
                                FrameRendered(this, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the screenshot target and saves its texture in the requested file and format.
        /// The finally block always disposes the target, restores the HUD logo and clears the
        /// filename, which lets OnResetDevice restart rendering again. The result is left in
        /// _bScreenshotSucceeded for SaveScreenshot.
        /// </summary>
        private void ResolveScreenshot(bool bFailedRender)
        {
            Texture2D texture2D = null;
            _bScreenshotSucceeded = !bFailedRender;
            try
            {
                _dxDevice.SetRenderTarget(0, null);
                #region resolve

                if (!bFailedRender)
                {
                    texture2D = _targetScreenshot.GetTexture();
                    texture2D.Save(_strScreenshotFilename, _iffScreenshot);
                }

                #endregion
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Error("Screenshot failed", ex);
                _bScreenshotSucceeded = false;
            }
            finally
            {
                _targetScreenshot.Dispose();
                _targetScreenshot = null;
                if (texture2D != null)
                    texture2D.Dispose();
                Hud.ShowCvLogo = _bCvLogoState;
                _strScreenshotFilename = null;
                
            }
        }

        /// <summary>
        /// Billboards use the same stereo color mask as the current pass.
        /// </summary>
        private void RenderAdditionals()
        {
            Model.BillboardManager.StereoMask = Model.StereoRenderer.Active ?
                Model.StereoRenderer.ColorMask[_iStereoPass] :
                Vector4.One;
            Model.BillboardManager.Render(Camera);
        }

        /// <summary>
        /// Panorama on-top content, text and the HUD, always drawn with the EffectManager's effect
        /// even when shadows are on.
        /// </summary>
        private void RenderTexturedOnTop()
        {
            if (Model.PanoramaManager != null) Model.PanoramaManager.RenderTextured(EffectManager.CurrentEffect, true);
            Model.TextManager.Render(EffectManager.CurrentEffect);
            Hud.Render(EffectManager.CurrentEffect, Model.VertexDeclaration, Camera);
        }

        /// <summary>
        /// Draws the point cloud before the city model, with the shadow effect whenever shadows are
        /// enabled.
        /// </summary>
        private void RenderPreColoredComponents()
        {
            Effect effect = Model.ShadowManager.Enabled ? Model.ShadowManager.CurrentEffect : EffectManager.CurrentEffect;

            if(Model.PointCloudManager != null)
                Model.PointCloudManager.RenderColored(this, _dxDevice, Camera, effect);
        }

        /// <summary>
        /// In the shadow depth pass, point cloud and lines are skipped and the overlay manager is
        /// told so through its last argument. Otherwise the point cloud is drawn here only when
        /// InternalRender did not put it first.
        /// </summary>
        private void RenderColoredComponents()
        {
            Effect effect = Model.ShadowManager.Enabled && Model.ShadowManager.CurrentEffect != null ? Model.ShadowManager.CurrentEffect : EffectManager.CurrentEffect;

            bool b = Model.ShadowManager.Enabled && Model.ShadowManager.InDepthPass;
            if (!b)
            {
                if (_bRenderPointCloudAfterCityModel && Model.PointCloudManager != null)
                    Model.PointCloudManager.RenderColored(this, _dxDevice, Camera, effect);

                Model.LineManager.Render(effect, Camera);
            }
            Model.OverlayManager.RenderColored(this, _dxDevice, Camera, effect, b);
        }

        /// <summary>
        /// Draw order: background panorama, rasters (only when blending is off), foreground
        /// panorama, overlays, then the rasters last when blending so they blend over the overlays.
        /// In the shadow depth pass panoramas are skipped, and overlay textures and materials are
        /// switched off for the call and restored afterwards.
        /// </summary>
        private void RenderTexturedComponents(IDictionary<IndexBuffer, Pair<IList<Loader.AbstractRaster>>> dicRaster)
        {
            ResetRenderStates();
            Effect effect = Model.ShadowManager.Enabled && Model.ShadowManager.CurrentEffect != null ? Model.ShadowManager.CurrentEffect : EffectManager.CurrentEffect;

            bool b = Model.ShadowManager.Enabled && Model.ShadowManager.InDepthPass;
            if (!b && Model.PanoramaManager != null && Model.PanoramaManager.RenderInBackground)
                Model.PanoramaManager.RenderTextured(effect, false);
            // only if alpha blending is disabled
            if (!AlphaBlendingEnabled)
                Model.ModelRenderer.RenderTextured(dicRaster, !b, effect);
            if (!b && Model.PanoramaManager != null && !Model.PanoramaManager.RenderInBackground)
                Model.PanoramaManager.RenderTextured(effect, false);

            bool bRenderOverlayTextures = Model.OverlayManager.RenderOverlayTextures;
            bool bRenderOverlayMaterials = Model.OverlayManager.RenderOverlayMaterials;
            if (b)
                Model.OverlayManager.RenderOverlayMaterials = Model.OverlayManager.RenderOverlayTextures = false;

            Model.OverlayManager.RenderTextured(this, _dxDevice, Camera, effect);

            // alpha blending
            if (AlphaBlendingEnabled)
                Model.ModelRenderer.RenderTextured(dicRaster, !b, effect);

            Model.OverlayManager.RenderOverlayMaterials = bRenderOverlayMaterials;
            Model.OverlayManager.RenderOverlayTextures = bRenderOverlayTextures;
        }

        /// <summary>
        /// Body of the render thread, which creates its own event. bInitialState draws one frame
        /// before the first wait. After each wake-up the abort flag is checked before drawing.
        /// While the user moves and an input callback exists, the wait is skipped and frames follow
        /// back to back. Any exception ends the loop with a warning, and the event is always
        /// disposed.
        /// </summary>
        private void RenderLoop(object objParam)
        {
            try
            {
                if (_evtRender != null)
                    _evtRender.Dispose();
                _evtRender = new EconomicResetEvent(false);
                if ((bool)objParam)
                    InternalRender();
                while(!_bAbortRenderThread)
                {
                    // wait for signal
                    if (!IsMoving || OnProcessInput == null) // while user is interacting the main loop will render, no need to wake up for nothing
                        _evtRender.WaitForWork();

                    if (_bAbortRenderThread)
                        return;

                    InternalRender();
                }
            }
            catch(Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("Renderloop shutdown", ex);
            }
            finally
            {
                if (_evtRender != null)
                    _evtRender.Dispose();
                _evtRender = null;
            }
        }

        /// <summary>
        /// Adds or removes the Application.Idle handler on the window thread. From another thread,
        /// the call is posted with BeginInvoke only when the state would change. The return inside
        /// try still runs the finally block, so registration happens before the method returns.
        /// Outside idle mode it does nothing.
        /// </summary>
        private void RegisterRenderLoopOnIdle(bool bRegister)
        {
            if (!UseOnIdleRenderMode)
                return;
            lock(_lockRenderOnIdleLoopRegistered)
            {
                if(RenderWindowWrapper.InvokeRequired)
                {
                    if(_bRenderOnIdleLoopRegistered != bRegister)
                        RenderWindowWrapper.BeginInvoke(new FuncIn<bool>(RegisterRenderLoopOnIdle), bRegister);
                }
                else
                {
                    if(bRegister)
                    {
                        if(!_bRenderOnIdleLoopRegistered)
                        {
                            try
                            {
                                return;
                            }
                            finally
                            {
                                Application.Idle += RenderLoopOnIdle;
                                _bRenderOnIdleLoopRegistered = true;
                            }
                        }
                    }
                    else if(_bRenderOnIdleLoopRegistered)
                    {
                        try
                        {
                            return;
                        }
                        finally
                        {
                            Application.Idle -= RenderLoopOnIdle;
                            _bRenderOnIdleLoopRegistered = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draws frames back to back until a window message is waiting; PeekMessage without a
        /// remove flag only inspects the queue, so input is handled between frames. When IsMoving
        /// is false after a frame, the handler unregisters itself, and a later Render registers it
        /// again. Errors are logged, not thrown.
        /// </summary>
        private void RenderLoopOnIdle(object sender, EventArgs eventArgs)
        {
            lock (_lockRenderOnIdleLoopRegistered)
            {
                int iRendercount = 0;
                try
                {
                    Native.Message message = default(Native.Message);
                    do
                    {
                        // InternalRender runs inside a TemporaryReleaseExistingLock scope on the
                        // registration lock.
                        using (new TemporaryReleaseExistingLock(_lockRenderOnIdleLoopRegistered))
                            InternalRender();
                        if(!IsMoving)
                        {
                            RegisterRenderLoopOnIdle(false);
                            return;
                        }

                        ++iRendercount;
                    } while (!Native.PeekMessage(ref message, default(IntPtr), 0, 0, 0));
                }
                catch(Exception ex)
                {
                    LogManager.GetLogger(GetType()).Error("Error in RenderLoopOnIdle", ex);
                }

            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// A loaded texture triggers a redraw only when the flag is true and neither a screenshot
        /// nor camera movement is in progress.
        /// </summary>
        private void OnTextureLoaded(object sender, EventArgs<bool> eventArgs)
        {
            if (_targetScreenshot != null || IsMoving) return;
            if (eventArgs.Value)
                Render();
        }

        /// <summary>
        /// New geometry also forces the next raster pass before the frame is requested.
        /// </summary>
        private void OnGeometryLoaded(object sender, EventArgs<bool> eventArgs)
        {
            if (_targetScreenshot != null || IsMoving) return;
            if (eventArgs.Value)
            {
                _bForceRasterProcessing = true;
                Render();
            }
        }

        /// <summary>
        /// Ignored during screenshots and before the camera and device exist; the flag decides
        /// whether a frame is requested.
        /// </summary>
        protected virtual void OnCameraModified(object sender, EventArgs<bool> eventArgs)
        {
            if (_targetScreenshot != null) return;
            if(Camera == null || _dxDevice == null)
                return;
            if (eventArgs.Value)
                Render();
        }

        #endregion

        #region Accessible Members

        /// <summary>
        /// A second call brings the open form to the front instead of creating another.
        /// </summary>
        public void ShowDebugForm()
        {
            if (_formDebug == null)
            {
                _formDebug = new DebugForm(this);
                _formDebug.Closed += delegate { _formDebug = null; };
                _formDebug.Show();
            }
            else
                _formDebug.Activate();
        }

        private void OnRenderControlPaint(object sender, EventArgs eventArgs)
        {
            Render();
        }


        #endregion


        #region screenshooting

        /// <summary>
        /// Uses the current back-buffer size as the screenshot size.
        /// </summary>
        public bool SaveScreenshot(string strFilename, ImageFileFormat format)
        {
            return SaveScreenshot(strFilename, format, _presentParams.BackBufferWidth, _presentParams.BackBufferHeight);
        }

        /// <summary>
        /// Used to move SaveScreenshot onto the window thread and wait for its result.
        /// </summary>
        internal delegate bool ScreenshotDelegate(string strFilename, ImageFileFormat format, int iWidth, int iHeight);

        /// <summary>
        /// Runs on the window thread; other threads Invoke and wait. It clears caches, stops the
        /// render thread under the device lock and forces the HUD logo on. It fits the size to
        /// texture limits and, when the back buffer differs, resets the device to that size
        /// directly. After one frame it restores the window size through ResetDevice or restarts
        /// the render thread. Returns false without a model or on failure.
        /// </summary>
        public bool SaveScreenshot(string strFilename, ImageFileFormat format, int iWidth, int iHeight)
        {
            if(IsModelLoaded)
            {
                if(_wndRender.InvokeRequired)
                    return (bool)_wndRender.Invoke(new ScreenshotDelegate(SaveScreenshot), new object[] { strFilename, format, iWidth, iHeight });
                else
                {
                    _strScreenshotFilename = strFilename;
                    _iffScreenshot = format;
                    _iSaveHeight = _presentParams.BackBufferHeight;
                    _iSaveWidth = _presentParams.BackBufferWidth;
                    bool bThreadStopped = false;
                    try
                    {
                        MemoryModeManager.ClearCaches();
                        lock(_dxDevice)
                        {
                            StopRenderThread();
                            bThreadStopped = true;
                            _bCvLogoState = Hud.ShowCvLogo;
                            Hud.ShowCvLogo = true;

                            int iScreenshotWidth, iScreenshotHeight;
                            CheckTextureSize(_dxDevice, iWidth, iHeight, out iScreenshotWidth, out iScreenshotHeight);
                            if (_presentParams.BackBufferHeight != iScreenshotHeight || _presentParams.BackBufferWidth != iScreenshotWidth)
                            {
                                _presentParams.BackBufferWidth = iScreenshotWidth;
                                _presentParams.BackBufferHeight = iScreenshotHeight;
                                // Resources are released and Reset called directly. The reset
                                // event skips restarting the render thread because a filename is
                                // set.
                                OnLostDevice(this, null);
                                _dxDevice.Reset(_presentParams);
                                _targetScreenshot = new RenderTarget2D(_dxDevice, iScreenshotWidth, iScreenshotHeight, 0, _presentParams.BackBufferFormat, _presentParams.MultiSampleType, _presentParams.MultiSampleQuality);
                                Camera.Adjust(_presentParams.BackBufferWidth, _presentParams.BackBufferHeight);
                                Camera.ViewportHeight = _presentParams.BackBufferHeight;
                                Camera.ViewportWidth = _presentParams.BackBufferWidth;
                            }
                            else
                                _targetScreenshot = new RenderTarget2D(_dxDevice, iScreenshotWidth, iScreenshotHeight, 0, _presentParams.BackBufferFormat, _presentParams.MultiSampleType, _presentParams.MultiSampleQuality);
                        }
                        _bScreenshotSucceeded = false;
                        InternalRender();
                        // The back buffer is returned to its saved size only when the screenshot
                        // changed it.
                        if(_iSaveHeight != _presentParams.BackBufferHeight || _iSaveWidth != _presentParams.BackBufferWidth)
                            ResetDevice();
                        else
                            StartRenderThread(true);
                        Render();
                        return _bScreenshotSucceeded;
                    }
                    catch(Exception ex)
                    {
                        LogManager.GetLogger(GetType()).Error("SaveScreenshot failed", ex);
                        if(bThreadStopped && IsModelLoaded)
                            StartRenderThread(true);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fits a size to the device's texture rules. With power-of-two required, each side rounds
        /// up, so 1000×600 becomes 1024×1024. With square-only and no power rule, both sides take
        /// the larger, so 800×600 becomes 800×800. The result is then clipped to the maximum
        /// texture size. The return value reports whether a rule applied, not whether the numbers
        /// changed.
        /// </summary>
        protected static bool CheckTextureSize(GraphicsDevice dxDevice, int iWidth, int iHeight, out int iNewWidth, out int iNewHeight)
        {
            bool bTextureSizeChanged = false;

            GraphicsDeviceCapabilities caps = dxDevice.GraphicsDeviceCapabilities;

            // adapt width / height to supported texture sizes
            if(caps.TextureCapabilities.RequiresPower2)
            {
                bTextureSizeChanged = true;
                double power = Math.Ceiling(Math.Log(iWidth) / Math.Log(2));
                iWidth = (int)Math.Pow(2, power);
                power = Math.Ceiling(Math.Log(iHeight) / Math.Log(2));
                iHeight = (int)Math.Pow(2, power);
            }
            if(caps.TextureCapabilities.RequiresSquareOnly)
            {
                bTextureSizeChanged = true;
                iWidth = Math.Max(iWidth, iHeight);
                iHeight = iWidth;
            }

            // make sure textures do not exceed max supported sizes.
            iNewWidth = Math.Min(caps.MaxTextureWidth, iWidth);
            iNewHeight = Math.Min(caps.MaxTextureHeight, iHeight);

            return bTextureSizeChanged;
        }

        #endregion

        #region IModelStreamer Members

        /// <summary>
        /// Throws while the cache is busy. Otherwise it disposes any loaded model, logs the
        /// request, normalizes the URL and starts an asynchronous header fetch whose result arrives
        /// in OnModelHeaderFetched or OnModelHeaderFetchFailed. The start locations are cloned into
        /// the fetch context, so later changes by the caller do not affect loading.
        /// </summary>
        public virtual void StreamModel(string strUrl, Location locStart, 
            Location locStartLookAtTarget, string strJumptoId = null, string strHighlightId = null)
        {
            if (IsCacheBusy) throw new Exceptions.RuntimeException(Properties.Resources.strCacheBusy);

            if (IsModelLoaded)
                Model.Dispose(); 
            
            StringBuilder sb = new StringBuilder();
            sb.AppendLine();
            if (locStart != null)
                sb.Append(" pos=").AppendLine(locStart.Geo.ToString());
            if (locStartLookAtTarget != null)
                sb.Append(" target=").AppendLine(locStartLookAtTarget.Geo.ToString());
            if (strJumptoId != null)
                sb.Append(" jumptoID=").AppendLine(strJumptoId);
            if (strHighlightId != null)
                sb.Append(" highlightID=").AppendLine(strHighlightId);
            LogManager.GetLogger(GetType()).Info("Opening model (" + strUrl + ")" + sb);

            #region try to make a valid uri
            try
            {
                #region Clean uri from unneeded characters

                // Null becomes empty, surrounding quotes are trimmed and percent escapes are
                // decoded before the Uri test.
                if (strUrl == null)
                    strUrl = string.Empty;
                strUrl = strUrl.Trim(new[] { '"', '\'' });
                strUrl = Uri.UnescapeDataString(strUrl);

                #endregion

                // if Uri cannot be created --> Exception catched and continued in catch block
                new Uri(strUrl);
            }
            catch (UriFormatException)
            {
                // improve existing relative URL
                if (!strUrl.ToLower().StartsWith("http://"))
                {
                    string tryStr = "http://" + strUrl;

                    try
                    {
                        new Uri(tryStr);
                        strUrl = tryStr;
                    }
                    catch (Exception)
                    {
                        // do nothing. Original strUrl stays unchanged is used.
                    }
                }
            }  
            #endregion

            FetchModelContext context = new FetchModelContext(strUrl,
                                                              locStart != null ? locStart.Clone() : null,
                                                              locStartLookAtTarget != null ? locStartLookAtTarget.Clone() : null,
                                                              strJumptoId, strHighlightId);
            if (ModelLoading != null)
                ModelLoading(this, new EventArgs<string>(strUrl));
            StreamingManager.LoadModelHeader(context);
        }

        public virtual void StreamModel(string strUrl, string strJumptoId = null, string strHighlightId = null)
        {
            StreamModel(strUrl, null, null, strJumptoId, strHighlightId);
        }

        /// <summary>
        /// Stops a header fetch started by StreamModel.
        /// </summary>
        public void CancelStreamModel()
        {
            StreamingManager.StopLoadModelHeader();
        }

        /// <summary>
        /// Posted asynchronously to the window thread. It clears pending downloads and raises
        /// ModelLoadingFailed with the requested URL, or null when there is no context.
        /// </summary>
        private void OnModelHeaderFetchFailed(FetchModelContext context, Exception ex)
        {
            if (_wndRender.InvokeRequired)
            {
                _wndRender.BeginInvoke(new StreamingManager.ModelHeaderFetchFailedDelegate(OnModelHeaderFetchFailed), new object[] {context, ex});
                return;
            }
            StreamingManager.ClearAllDownloads();
            if (ModelLoadingFailed != null)
                ModelLoadingFailed(this, new EventArgs<Pair<string, Exception>>(new Pair<string, Exception>(context != null ? context.Url : null, ex)));
        }

        /// <summary>
        /// The model is built on the calling thread after a device recovery attempt, and its CCO
        /// events are wired. The rest of the setup then runs synchronously on the window thread.
        /// Any failure clears downloads and raises ModelLoadingFailed.
        /// </summary>
        private void OnModelHeaderFetched(FetchModelContext context, string strCcfFile, Pair<string, ICompactCityModel> ccmFile,
                                         List<Triple<string, ModelUrl, ICompactCityModel>> ccmFiles, bool bFromCache)
        {
            try
            {
                RecoverDevice();
                Model = CCF.CityModel.Load(this, _dxDevice, Camera, ServiceManager, StreamingManager, strCcfFile, ccmFile, ccmFiles, context);
                Model.CcoManager.CCOLoadingStarted += CcoManagerOnCcoLoadingStarted;
                Model.CcoManager.CCOLoadingFinished += CcoManagerOnCcoLoadingFinished;
                if (_wndRender.InvokeRequired)
                {
                    _wndRender.Invoke(new StreamingManager.ModelHeaderFetchedDelegate(OnModelHeaderFetched_invoke),
                                      context, strCcfFile, ccmFile, ccmFiles, bFromCache);
                    return;
                }
                OnModelHeaderFetched_invoke(context, strCcfFile, ccmFile, ccmFiles, bFromCache);
            }
            catch (Exception ex)
            {
                StreamingManager.ClearAllDownloads();
                if (ModelLoadingFailed != null)
                    ModelLoadingFailed(this, new EventArgs<Pair<string, Exception>>(new Pair<string, Exception>(context.Url, ex)));
            }
        }

        private void CcoManagerOnCcoLoadingFinished(object sender, EventArgs eventArgs)
        {
            if (OverlayLoadingFinished != null)
                OverlayLoadingFinished(sender, eventArgs);
        }

        private void CcoManagerOnCcoLoadingStarted(object sender, EventArgs<bool?> eventArgs)
        {
            if (OverlayLoadingStarted != null)
                OverlayLoadingStarted(sender, eventArgs);
        }

        /// <summary>
        /// Finishes setup in this order: loader settings and event wiring, zero-size areas of
        /// interest, the initial camera view, the render thread, then loading and streaming.
        /// ModelLoaded fires once the HUD knows the model. User CCOs, panoramas and point clouds
        /// load afterwards, and a forced raster frame is requested. Returns quietly if the model
        /// was closed in the meantime.
        /// </summary>
        private void OnModelHeaderFetched_invoke(
            FetchModelContext context, string strCcfFile, Pair<string, ICompactCityModel> ccmFile,
            List<Triple<string, ModelUrl, ICompactCityModel>> ccmFiles, bool bFromCache)
        {
            try
            {
                if (Model == null)
                    return;

                Model.BlockManager.ModelLoader.MaxCollisionDistance = _fMaxCollisionDistance;
                Model.ModelClosing += OnModelClosing;
                Model.BlockManager.ModelLoader.TextureLoaded += OnTextureLoaded;
                Model.BlockManager.ModelLoader.GeometryLoaded += OnGeometryLoaded;

                StreamingManager.SetRectOfInterest(new Geometry.RectangleBlockGrid(0,0,0,0));
                StreamingManager.SetRectOfInterestCPC(new Geometry.RectangleSquare(0, 0, 0, 0));

                // The camera starts at the requested position and target when the caller gave
                // them, otherwise at the model's own start values.
                Camera.InitView(_dxDevice, Model.BlockManager, Model.BoundingBox, context.Start ?? Model.StartPosition,
                                context.StartLookAtTarget == null ? Model.StartLookAtTarget : context.StartLookAtTarget);

                StartRenderThread(false);

                Model.BlockManager.ModelLoader.InitRectOfInterest();
                Model.BlockManager.ModelLoader.StartLoading();
                StreamingManager.StartStreaming();

                if (DebugShowBlockBoundarys)
                {
                    // The fixed seed 997 gives the same block colors on every load. Each box takes
                    // its horizontal extent from the block region and its vertical extent from the
                    // block's bounding box along the up axis.
                    Random rand = new Random(997);
                    foreach (IBlock block in Model.BlockManager.Blocks.Values)
                    {
                        SlimMath.Vector3 blockMin, blockMax;
                        Model.BlockManager.GetRegion(block.BlockIdx, out blockMin, out blockMax);
                        if (Location.UpAxis == CoordinateSystemAxis.Y)
                        {
                            blockMin.Y = block.Box.LowerLeft.Y;
                            blockMax.Y = block.Box.UpperRight.Y;
                        }
                        else
                        {
                            blockMin.Z = block.Box.LowerLeft.Z;
                            blockMax.Z = block.Box.UpperRight.Z;
                        }
                        Geometry.BoundingBox3D box = new Geometry.BoundingBox3D(blockMin, blockMax);
                        Overlay overlay = Model.OverlayManager.CreateBox(box, new Color((byte)rand.Next(0, 255), (byte)rand.Next(0, 255), (byte)rand.Next(0, 255)),
                                                                         BoxGeometryCenterPosition.Center, Overlay.OverlayKind.Stock);
                        Model.OverlayManager.Add(overlay);
                    }
                }

                Hud.OnModelLoaded(Model.ExtraManager);
                
                if(ModelLoaded != null)
                    ModelLoaded(this, new EventArgs<bool>(bFromCache));

                Model.CcoManager.LoadAllUserCcos();
                Model.LoadPanoramaAndPointcloud();
                Camera.FireOnModelLoaded();
                _bForceRasterProcessing = true;
                Render();
            }
            catch (Exception ex)
            {
                StreamingManager.ClearAllDownloads();
                if (ModelLoadingFailed != null)
                    ModelLoadingFailed(this, new EventArgs<Pair<string, Exception>>(new Pair<string, Exception>(context.Url, ex)));
            }
        }

        #endregion

        /// <summary>
        /// Raises ErrorOccured with a description and exception pair.
        /// </summary>
        internal void FireErrorOccuredEvent(string description, Exception ex)
        {
            if (ErrorOccured != null)
                ErrorOccured(this, new EventArgs<Pair<string, Exception>>(new Pair<string, Exception>(description, ex)));
        }

        /// <summary>
        /// Raises ModelBoundaryChanged with the geometry pair.
        /// </summary>
        internal void FireModelBoundaryChangedEvent(Pair<IGeometry> geom)
        {
            if (ModelBoundaryChanged != null)
                ModelBoundaryChanged(this, new EventArgs<Pair<IGeometry>>(geom));
        }

        /// <summary>
        /// Callback shapes handed to the effect and shadow renderers for colored and textured
        /// drawing.
        /// </summary>
        public delegate void ColoredRenderDelegate();

        public delegate void TexturedRenderDelegate(IDictionary<IndexBuffer, Pair<IList<Loader.AbstractRaster>>> dicRaster);

        #region IDisposable Members

        /// <summary>
        /// Sets _bExiting first so frames stop, stops the render thread and unhooks the device
        /// events. It then disposes the model and managers, and finally the device and the window
        /// binding. Errors are logged, not thrown, so the constructor can call it on a partly built
        /// runtime. Clearing Instance lets GetInstance create a new runtime.
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                _bExiting = true;
                StopRenderThread();
                if (_wndRender != null)
                    _wndRender.ReleaseHandle();

                if (_dxDevice != null)
                {
                    _dxDevice.DeviceLost -= OnLostDevice;
                    _dxDevice.DeviceReset -= OnResetDevice;
                }
                if(Model != null)
                {
                    Model.Dispose();
                    Model = null;
                }
                if (StreamingManager != null)
                {
                    StreamingManager.Dispose();
                    StreamingManager = null;
                }
                if(EffectManager != null)
                {
                    EffectManager.Dispose();
                    EffectManager = null;
                }
                if (EnvironmentManager != null)
                {
                    EnvironmentManager.Dispose();
                    EnvironmentManager = null;
                }
                if (Hud != null)
                    Hud.Dispose();
                if (ServiceManager != null)
                {
                    ServiceManager.Dispose();
                    ServiceManager = null;
                }
                if (ContentManager != null)
                {
                    ContentManager.Dispose();
                    ContentManager = null;
                }

                if (_dxDevice != null)
                {
                    _dxDevice.Dispose();
                    _dxDevice = null;
                }
                if (_wndRender != null)
                {
                    _wndRender.ReleaseHandle();
                    _wndRender = null;
                }
                if (_evtRender != null)
                {
                    _evtRender.Dispose();
                    _evtRender = null;
                }
                Instance = null;
            }
            catch(Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn(null, ex);
            }
        }

        #endregion

        /// <summary>
        /// Switches read by DebuggerBreak and its variants.
        /// </summary>
        public static bool DebuggerBreakEnabled = true;
        public static bool DebuggerBreakOOMEnabled = false;

        /// <summary>
        /// Returns the shared runtime and creates it on first use, with the application id as its
        /// only model application id. Later calls ignore all arguments.
        /// </summary>
        public static BasicRuntime GetInstance(
            string strApplicationId, IntPtr handleTarget, int iAntialiasingLevel)
        {
            if (Instance == null)
                Instance = new BasicRuntime(strApplicationId, new List<string>(new[] { strApplicationId }),
                                            handleTarget, iAntialiasingLevel);
            return Instance;
        }

        /// <summary>
        /// Same shared runtime, created with an explicit list of model application ids.
        /// </summary>
        public static BasicRuntime GetInstance(
            string strApplicationId, List<string> listModelApplicationIds, IntPtr handleTarget, int iAntialiasingLevel)
        {
            if (Instance == null)
                Instance = new BasicRuntime(strApplicationId, listModelApplicationIds, handleTarget, iAntialiasingLevel);
            return Instance;
        }


        internal delegate void ResetDeviceDelegate(IntPtr handleRenderTarget);

        #region Override texture loading functions that fail in IE protected mode

        /// <summary>
        /// The second FromFile overload takes this lock around its texture creation from a file
        /// name or a stream, and ResetDevice takes it around Reset, so those calls do not overlap.
        /// </summary>
        internal static object ResetDeviceLock = new object();

        /// <summary>
        /// Outside protected mode it loads straight from the stream. Inside, a FileStream at
        /// position 0 is loaded by its file name. Other streams are loaded directly until that
        /// fails once; from then on they are copied to a temp file, loaded by name, and the file is
        /// always deleted.
        /// </summary>
        public static Texture2D FromFile(GraphicsDevice dxDevice, Stream s)
        {
            if (InternetExplorer.IsInProtecteMode)
            {
                // read the entire file
                if (s is FileStream && s.Position == 0)
                {
                    FileStream fs = (FileStream)s;
                    return Texture2D.FromFile(dxDevice, fs.Name);
                }

                Texture2D tex = null;
                // The direct stream load is tried while the flag is null or false, and a failure
                // switches it to true for every later call.
                if (!s_Texture2DFromFileFailsInProtectedMode1.HasValue || !s_Texture2DFromFileFailsInProtectedMode1.Value)
                {
                    try
                    {
                        tex = Texture2D.FromFile(dxDevice, s);
                        s_Texture2DFromFileFailsInProtectedMode1 = false;
                    }
                    catch (Exception)
                    {
                        s_Texture2DFromFileFailsInProtectedMode1 = true;
                    }
                }
                if (tex == null)
                {
                    string strTempFilename = InternetExplorer.GetTempFileName(".tmp");
                    try
                    {
                        using (FileStream fsTemp = new FileStream(strTempFilename, FileMode.Create))
                        {
                            Tools.CopyStream(s, fsTemp);
                        }
                        tex = Texture2D.FromFile(dxDevice, strTempFilename);
                    }
                    finally
                    {
                        if (System.IO.File.Exists(strTempFilename))
                            System.IO.File.Delete(strTempFilename);
                    }
                }
                return tex;
            }
            return Texture2D.FromFile(dxDevice, s);
        }

        /// <summary>
        /// Same protected-mode strategy for sized loads with creation parameters, with its own
        /// failure flag. The temp-file path loads with the parameters but without the size
        /// argument.
        /// </summary>
        public static Texture2D FromFile(GraphicsDevice dxDevice, Stream s, int iTextureSize,
                                         TextureCreationParameters parameters)
        {
            if (InternetExplorer.IsInProtecteMode)
            {
                // read the entire file
                if (s is FileStream && s.Position == 0)
                {
                    FileStream fs = (FileStream)s;
                    lock (ResetDeviceLock)
                        return Texture2D.FromFile(dxDevice, fs.Name);
                }

                // this apparently works some times and does not work at other
                Texture2D tex = null;
                // Whether this direct stream load succeeds varies between calls, so its first
                // outcome is cached in the flag and decides every later call.
                if (!s_Texture2DFromFileFailsInProtectedMode2.HasValue || !s_Texture2DFromFileFailsInProtectedMode2.Value)
                {
                    try
                    {
                        lock (ResetDeviceLock)
                            tex = Texture2D.FromFile(dxDevice, s, iTextureSize, parameters);
                        s_Texture2DFromFileFailsInProtectedMode2 = false;
                    }
                    catch (Exception)
                    {
                        s_Texture2DFromFileFailsInProtectedMode2 = true;
                    }
                }
                if (tex == null)
                {
                    string strTempFilename = InternetExplorer.GetTempFileName(".tmp");
                    try
                    {
                        using (FileStream fsTemp = new FileStream(strTempFilename, FileMode.Create))
                        {
                            Tools.CopyStream(s, fsTemp);
                        }
                        tex = Texture2D.FromFile(dxDevice, strTempFilename, parameters);
                    }
                    finally
                    {
                        if (System.IO.File.Exists(strTempFilename))
                            System.IO.File.Delete(strTempFilename);
                    }
                }
                return tex;
            }
            return Texture2D.FromFile(dxDevice, s, iTextureSize, parameters);
        }

        #endregion
    }
}
