/*
 * Keeps a list of camera waypoints, draws them as overlays, and plays or records the camera route
 * through a RouteManager. Each waypoint edit resends the whole list to the RouteManager and
 * rebuilds every overlay in Update. Play and Record register this service as the RouteManager's
 * listener. The RouteManager then calls OnFrameReady for each frame and OnStatusChanged when its
 * state changes. While recording, each frame is grabbed from the runtime, optionally cross-faded
 * with an intro or extro image, and written to the chosen VideoWriter. The Stopped callback
 * finishes the video and restores the saved frame rate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Utils;
using Shared.Classes;
using Shared.XML.CompactCityFeature;
using SlimMath;
using log4net;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Lines;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.DesktopRuntime.Video.Formats;
using MelnoNo.DesktopRuntime.Video;
using MelnoNo.BasicRuntime.Utils.Xna;
using System.Drawing;
using CityViewer.XML.Tools;

namespace MelnoNo.DesktopRuntime.Services
{
    /// <summary>
    /// As IRouteManagerListener, this class receives OnStatusChanged, OnFrameReady and
    /// OnExceptionOccured calls from the RouteManager it passes itself to in Play and Record.
    /// </summary>
    public sealed class RecorderService : FeaturedService, RouteManager.IRouteManagerListener
    {
        #region Properties

        /// <summary>
        /// Holds the value to indicate if the camera should maintain its height above ground while recording a route. Forwards that to the underlying RouteManager.
        /// </summary>
        public bool MaintainHeightAboveGround
        {
            get { return _routeManager.MaintainHeightAboveGround; }
            set { _routeManager.MaintainHeightAboveGround = value; }
        }

        /// <summary>
        /// Holds the value of the height above ground while maintaining said height, when recording a route. Forwards that to the underlying RouteManager.
        /// </summary>
        public float HeightAboveGround
        {
            get { return _routeManager.HeightAboveGround; }
            set { _routeManager.HeightAboveGround = value; }
        }

        /// <summary>
        /// The index of the highlighted waypoint.
        /// </summary>
        ///  <value>
        /// The index of the highlighted waypoint. Set to -1 if no waypoints are highlighted.
        ///  </value>
        public int HighlightedWaypoint {
            get {
                // The overlay's Tag holds the index stored by the setter below, so no separate
                // index field is kept.
                if (_ovHighlight == null) return -1;
                return (int)_ovHighlight.Tag;
            }
            set {
                // Any current highlight box is always disposed first. An out-of-range value, such
                // as -1 or 3 when there are three overlays, therefore just clears the highlight.
                // Indexes refer to _listWaypointOverlays, which is empty while ShowWaypoints is
                // false.
                if (_ovHighlight != null) { _ovHighlight.Dispose(); _ovHighlight = null; }
                if (value >= 0 && value < _listWaypointOverlays.Count)
                {
                    _ovHighlight = _overlayFactory.CreateBorderedBox(_listWaypointOverlays[value].value1.BoundingBox, Microsoft.Xna.Framework.Graphics.Color.Yellow);
                    _ovHighlight.Tag = value;
                }
            }
        }

        private RecorderStatus _status;
        public RecorderStatus Status {
            get { return _status; }
            // Every assignment raises StatusChanged, even when the value does not change.
            private set
            {
                _status = value;
                if (StatusChanged != null)
                    StatusChanged(this, new Shared.Classes.EventArgs<RecorderStatus>(_status));
            }
        }
        public float CameraSpeed {
            get { return _routeManager.CameraSpeed; }
            set
            {
                // After each speed change, UpdateComplexRouteStatistics is called on the route
                // manager.
                _routeManager.CameraSpeed = value;
                _routeManager.UpdateComplexRouteStatistics();
            }
        }
        public float VideoLength
        {
              get { return _routeManager.RouteLengthSeconds; }
        }
        public float RouteLengthMeter
        {
            get { return _routeManager.RouteLengthMeter; }
        }
        public bool DynamicPanning {
            get { return _routeManager.DynamicPanning; }
            set { _routeManager.DynamicPanning = value; }
   
        }
        /// <summary>
        /// Both setters rebuild all waypoint and route overlays through Update, even when the value
        /// is unchanged.
        /// </summary>
        public bool ShowRoute { get { return _bShowRoute; }                 set { _bShowRoute = value; Update();} }
        public bool ShowWaypoints { get { return _bShowWaypoints; }         set { _bShowWaypoints = value;Update(); }}
        public int OverallFrames { get { return _routeManager.OverallFrames; } }

        /// <summary>
        /// Each call wraps the live list in a new ReadOnlyCollection, so later edits to the
        /// waypoints show through it. It is not a snapshot.
        /// </summary>
        public ReadOnlyCollection<Pair<Location, Vector3>> Waypoints { get { return new ReadOnlyCollection<Pair<Location, Vector3>>(_listWaypoints); } }

        public int VideoWidth { get; private set; }
        public int VideoHeight { get; private set; }
        
        /// <summary>
        /// This is a read-only view of the seven writers created in the constructor, which this
        /// service disposes.
        /// </summary>
        public ReadOnlyCollection<VideoWriter> VideoWriter {
            get {
                return _listWriters.AsReadOnly();
            }
        }

        #endregion

        #region Constructors / Destructors

        internal RecorderService(CityModel model, DesktopRuntime runtime) :
            base(ModelPermission.SetCameraToLocation, model)
        {
            _runtime = runtime;
            _overlayFactory = runtime.GetOverlayFactory();
            _lineManager = runtime.GetLineManager();

            _listWaypointOverlays = new List<Pair<Overlay, Line>>();
            _listWaypoints = new List<Pair<Location, Vector3>>();
            
            _routeManager = RouteManager.GetInstance(runtime);
            
            // The field is set directly rather than through Status, so no StatusChanged event
            // fires during construction.
            _status = RecorderStatus.Stopped;

            _listWriters = new List<VideoWriter>();
            _listWriters.Add(new Mp4Writer());
            _listWriters.Add(new WmvWriter());
            _listWriters.Add(new FlvWriter());
            _listWriters.Add(new MkvWriter());
            _listWriters.Add(new AviWriter());
            _listWriters.Add(new SingleFramePngWriter());
            _listWriters.Add(new SingleFrameJpgWriter());

            _writer = null;

            _bIntroBlend = _bExtroBlend = false;
        }

        /// <summary>
        /// Each resource is released in its own try block, so one failing Dispose is logged as a
        /// warning and does not stop the rest from being released.
        /// </summary>
        protected override void Dispose()
        {
            base.Dispose();
            _runtime = null;
            _overlayFactory = null;
            _lineManager = null;
            try { if (_routeManager != null) { _routeManager.Dispose(); _routeManager = null; } }
            catch (Exception ex) { LogManager.GetLogger(GetType()).Warn(null, ex); }
            try { if (_listWriters != null) { foreach (VideoWriter vw in _listWriters) vw.Dispose(); _listWriters.Clear(); _listWriters = null; } }
            catch (Exception ex) { LogManager.GetLogger(GetType()).Warn(null, ex); }
            try { if (_ovHighlight != null) { _ovHighlight.Dispose(); _ovHighlight = null; } }
            catch (Exception ex) { LogManager.GetLogger(GetType()).Warn(null, ex); }
            if (_listWaypointOverlays != null) {
                foreach (Pair<Overlay, Line> pair in _listWaypointOverlays)
                {
                    try { if(pair.value1 != null) pair.value1.Dispose(); }
                    catch (Exception ex) { LogManager.GetLogger(GetType()).Warn(null, ex); }
                    try { if (pair.value2 != null) pair.value2.Dispose(); }
                    catch (Exception ex) { LogManager.GetLogger(GetType()).Warn(null, ex); }
                }
                _listWaypointOverlays.Clear();
                _listWaypointOverlays = null;
            }
            try { if (_listWaypoints != null) { _listWaypoints.Clear(); _listWaypoints=null;} }
            catch (Exception ex) { LogManager.GetLogger(GetType()).Warn(null, ex); }
            try { if (_lineRoute != null) { _lineRoute.Dispose(); _lineRoute = null; } }
            catch (Exception ex) { LogManager.GetLogger(GetType()).Warn(null, ex); }

        }
        #endregion

        #region Public functions

        /// <summary>
        /// The waypoint gets a zero direction, which Update treats as "draw no direction line".
        /// </summary>
        public void AddWaypoint(Location location)
        {
            _listWaypoints.Add(new Pair<Location, Vector3>(location, new Vector3()));
            _routeManager.SetWaypoints(_listWaypoints);
            Update();
        }

        public void AddWaypoint(Location location, Vector3 direction)
        {
            _listWaypoints.Add(new Pair<Location, Vector3>(location, direction));
            _routeManager.SetWaypoints(_listWaypoints);
            Update();
        }

        public void RemoveWaypoint(Location location)
        {
            for (int i = 0; i < _listWaypoints.Count; i++) {
                // Every entry whose location equals the argument under == is removed. i-- makes
                // the loop recheck the element that shifted into slot i. For [A, A, B] with A
                // removed, both A entries go and B stays.
                if (_listWaypoints[i].value1 == location) _listWaypoints.RemoveAt(i--);
            }
            _routeManager.SetWaypoints(_listWaypoints);
            Update();
        }

        /// <summary>
        /// Entries are copied into the internal list. Play and Record later resend that internal
        /// list to the route manager.
        /// </summary>
        public void SetWaypoints(List<Pair<Location, Vector3>> listWaypoints)
        {
            _listWaypoints.Clear();
            foreach (Pair<Location, Vector3> pair in listWaypoints)
            {
                _listWaypoints.Add(pair);
            }
            _routeManager.SetWaypoints(listWaypoints);
            Update();
        }

        public void ClearWaypoints()
        {
            if (_listWaypoints != null)
                _listWaypoints.Clear();
            if (_routeManager != null)
                _routeManager.ClearWaypoints();
            Update();
        }

        /// <summary>
        /// Rebuilds all waypoint visuals from scratch. It disposes every sphere and direction line,
        /// clears the highlight, recreates the visuals from Waypoints, and rebuilds the route
        /// polyline. Finally it drops the intro and extro blend flags if the route is too short for
        /// them.
        /// </summary>
        private void Update()
        {
            foreach (Pair<Overlay, Line> pair in _listWaypointOverlays)
            {
                if (pair.value1 != null)
                    pair.value1.Dispose();
                if (pair.value2 != null)
                    pair.value2.Dispose();
            }
            _listWaypointOverlays.Clear();
            // The highlight box belongs to an overlay about to be replaced, so its index is kept
            // and reapplied after the new overlays exist. It is reapplied only when waypoints are
            // shown.
            int iHelp = HighlightedWaypoint;
            HighlightedWaypoint = -1;

            if (ShowWaypoints)
            {
                Microsoft.Xna.Framework.Graphics.Color clRouteWaypoint = new Microsoft.Xna.Framework.Graphics.Color(255, 0, 0, 100);
                Microsoft.Xna.Framework.Graphics.Color clRouteWaypointDir = ConverterXna.DrawingColorToXnaColor(System.Drawing.Color.Orange);
                foreach (Pair<Location, Vector3> pair in Waypoints)
                {
                    float fWaypointSize = 0.8f;
                    Overlay ov = _overlayFactory.CreateSphere(fWaypointSize, clRouteWaypoint);
                    ov.Position = pair.value1;
                    Line lineDir = null;
                    // A zero direction is skipped because normalizing it has no defined result.
                    if (pair.value2 != Vector3.Zero)
                        lineDir = _lineManager.CreateSingleLine(pair.value1.Model, pair.value1.Model + 3.0f * fWaypointSize * Vector3.Normalize(pair.value2), clRouteWaypointDir, fWaypointSize / 10.0f);
                    _listWaypointOverlays.Add(new Pair<Overlay, Line>(ov, lineDir));
                }
                HighlightedWaypoint = iHelp;
            }

            // The previous route line is disposed on every call. A new one is built only when the
            // route is shown and there are at least two points to connect.
            if (_lineRoute != null) _lineRoute.Dispose();
            if (ShowRoute && this.Waypoints.Count > 1) {
                IList<Vector3> listVecs = new List<Vector3>();
                foreach (Pair<Location, Vector3> pair in Waypoints) listVecs.Add(pair.value1.Model);
                _lineRoute = _lineManager.CreateLine(listVecs, new Microsoft.Xna.Framework.Graphics.Color(255, 0, 0), 0.2f);
            }

            // Each enabled blend takes 90 frames, which is 3 seconds at the 30 fps used while
            // recording.
            int iBlendIn = 0;
            if (_bIntroBlend) iBlendIn = Convert.ToInt32(90.0f);
            int iBlendOut = 0;
            if (_bExtroBlend) iBlendOut = Convert.ToInt32(90.0f);
            // If the route has fewer frames than the enabled blends need, both blends are turned
            // off. For example, with both blends on, 180 frames are needed, so a 150-frame route
            // gets neither.
            if (OverallFrames < iBlendIn + iBlendOut) _bExtroBlend = _bIntroBlend = false;

        }

        #endregion
        #region Internal functions

        public void OnStatusChanged(RouteManager.RouteStatus status){
            switch (status)
            {
                case RouteManager.RouteStatus.Stopped:
                    // The flag is captured before it is cleared, so only a stop that ends a
                    // recording finishes the video. A stop that ends plain playback does not.
                    bool bFinishVideo = _bRecording;
                    _bRecording = false;
                    // This restores the frame rate saved by Play or Record, which Record had
                    // forced to 30.
                    RouteManager.Framerate = _fSavedFramerate;
                    if (bFinishVideo)
                    {
                        _writer.Dispose();
                        _bmCurrent = BlendMode.None;
                        _iBlendFrames = 0;
                        // An extro blend that has not used all 90 of its frames by the last route
                        // frame still holds a locked bitmap. That bitmap is unlocked and disposed
                        // here.
                        if (_bdBlendBitmap != null)
                        {
                            _bmpBlend.UnlockBits(_bdBlendBitmap);
                            _bdBlendBitmap = null;
                            _bmpBlend.Dispose();
                            _bmpBlend = null;
                        }
                        _runtime.FinishRecording();
                        if (RecordingFinished != null)
                            RecordingFinished(this, EventArgs.Empty);
                    }
                    // Status changes only after RecordingFinished, so subscribers see the finished
                    // event first.
                    Status = RecorderStatus.Stopped;
                    break;
                case RouteManager.RouteStatus.Paused:
                    Status = RecorderStatus.Paused;
                    break;
                case RouteManager.RouteStatus.Playing:
                    // Record sets _bRecording before starting playback, so its Playing
                    // notification becomes Recording.
                    Status = _bRecording ? RecorderStatus.Recording : RecorderStatus.Playing;
                    break;
            }
        }

        internal enum BlendMode { IntroBlend, ExtroBlend, None };

        public void OnFrameReady(RouteManager.FrameValues frame)
        {
            // Frames are written to the video only once Status is Recording, which is set by the
            // Playing callback above.
            if (Status == RecorderStatus.Recording)
                RecordFrame(frame.Frame, frame.Position, frame.Direction);
            else
                PresentFrame(frame.Frame, frame.Position, frame.Direction);
        }

        /// <summary>
        /// The exception is only forwarded to ExceptionOccured subscribers; recorder state is left
        /// unchanged.
        /// </summary>
        public void OnExceptionOccured(Exception e) {
            if (ExceptionOccured != null) ExceptionOccured(this, new EventArgs<Exception>(e));
        }

        #endregion

        #region Private functions

        private void PresentFrame(int iFrame, Vector3 vecPosition, Vector3 vecDirection) {
            // The camera is moved and rendered live; nothing is written to a file.
            _runtime.Camera.Position = new Location(vecPosition);
            _runtime.Camera.Direction = vecDirection;
            _runtime.Render();
            if (FrameRendered != null) FrameRendered(this, new EventArgs<int>(iFrame));
        }

        /// <summary>
        /// Writes one route frame to the video, preceded on frame 1 by the held intro image and
        /// followed on the last frame by the held extro image. Up to 90 frames at the start or end
        /// are cross-faded with those images.
        /// </summary>
        private void RecordFrame(int iFrame, Vector3 vecPosition, Vector3 vecDirection) {
            _runtime.Camera.Position = new Location(vecPosition);
            _runtime.Camera.Direction = vecDirection;
            Bitmap bmp;

            if (iFrame == 1 && !string.IsNullOrEmpty(_strIntroImage))
            {
                // Durations are converted at a fixed 30 frames per second, matching the rate
                // Record sets. For example, 2.5 s gives 75 identical intro frames.
                int iFramesIntro = Convert.ToInt32(_fIntroDuration * 30);
                Bitmap bmpIntro = new Bitmap(_strIntroImage);
                // An image that is not exactly the video size is stretched to VideoWidth ×
                // VideoHeight.
                if (bmpIntro.Width != VideoWidth || bmpIntro.Height != VideoHeight) {
                    Bitmap bmpHelp = new Bitmap(VideoWidth, VideoHeight);
                    Graphics.FromImage(bmpHelp).DrawImage(bmpIntro,new Rectangle(0,0,VideoWidth,VideoHeight),new Rectangle(0,0,bmpIntro.Width,bmpIntro.Height),GraphicsUnit.Pixel);
                    bmpIntro.Dispose();
                    bmpIntro = bmpHelp;
                }
                bmpIntro = VideoUtils.CreateCompatibleBitmap(bmpIntro, _writer.RequiredPixelFormat);
                for (int i = 0; i < iFramesIntro; i++)
                {
                    _writer.AddFrame(bmpIntro);
                }
                // For an intro blend, the intro bitmap is kept and locked read-only across the
                // next 90 route frames. Otherwise it is released at once.
                if (_bIntroBlend)
                {
                    _bmCurrent = BlendMode.IntroBlend;
                    _bmpBlend = bmpIntro;
                    _iBlendFrames = Convert.ToInt32(90.0f);
                    _bdBlendBitmap = _bmpBlend.LockBits(new Rectangle(0, 0, _bmpBlend.Width, _bmpBlend.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, _writer.RequiredPixelFormat);
                }
                else bmpIntro.Dispose();
            }

            bmp = _runtime.GetRecorderFrame(_writer.RequiredPixelFormat);

            if (_iBlendFrames > 0)
            { 
                // The factor is the remaining blend frames over 90. With 45 left, the factor is
                // 0.5, which averages each channel of image and frame.
                float fFactor = _iBlendFrames / 90.0f;
                System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, _writer.RequiredPixelFormat);
                switch (_bmCurrent) { 
                    case BlendMode.IntroBlend:
                        // The intro starts fully as the image (factor 90/90) and fades toward the
                        // live frame.
                        ApplyAlphaBlend(_bdBlendBitmap, bmpData, bmp.Width, bmp.Height, fFactor);
                        break;
                    case BlendMode.ExtroBlend:
                        // The extro weight 1 − factor starts at 0 (pure frame) and rises toward
                        // the image.
                        ApplyAlphaBlend(_bdBlendBitmap, bmpData, bmp.Width, bmp.Height, 1.0f - fFactor);
                        break;
                }
                bmp.UnlockBits(bmpData);
                _iBlendFrames--;
                // When the count reaches zero, the blend bitmap must be unlocked before disposal,
                // and clearing _bmpBlend lets a later extro blend start.
                if (_iBlendFrames == 0)
                { 
                    _bmpBlend.UnlockBits(_bdBlendBitmap);
                    _bmpBlend.Dispose();
                    _bmpBlend = null;
                    _bdBlendBitmap = null;
                    _bmCurrent = BlendMode.None;
                }
            }

            // Setup happens at frame OverallFrames + 1 − 90, for example frame 211 of 300. The
            // blend step above has already run for that frame, so blending begins on the next
            // frame. The null check keeps an unfinished intro blend from being overwritten.
            if (_bExtroBlend && iFrame == Convert.ToInt32(OverallFrames + 1 - 90.0f) && _bmpBlend == null) {
                Bitmap bmpHelp = new Bitmap(_strExtroImage);
                if (bmpHelp.Width != VideoWidth || bmpHelp.Height != VideoHeight) {
                    Bitmap bmpHelp2 = new Bitmap(VideoWidth, VideoHeight);
                    Graphics.FromImage(bmpHelp2).DrawImage(bmpHelp, new Rectangle(0, 0, VideoWidth, VideoHeight), new Rectangle(0, 0, bmpHelp.Width, bmpHelp.Height),GraphicsUnit.Pixel);
                    bmpHelp.Dispose();
                    bmpHelp = bmpHelp2;
                }

                _bmCurrent = BlendMode.ExtroBlend;
                _bmpBlend = bmpHelp;
                _iBlendFrames = Convert.ToInt32(90.0f);
                _bdBlendBitmap = _bmpBlend.LockBits(new Rectangle(0, 0, _bmpBlend.Width, _bmpBlend.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, _writer.RequiredPixelFormat);
            }

            _writer.AddFrame(bmp);

            // After the last route frame, the extro image is held for duration × 30 frames. For
            // example, 3 s gives 90 frames.
            if (iFrame == OverallFrames && !string.IsNullOrEmpty(_strExtroImage)){
                int iFramesExtro = Convert.ToInt32(_fExtroDuration*30);
                Bitmap bmpExtro = new Bitmap(_strExtroImage);
                if (bmpExtro.Width != VideoWidth || bmpExtro.Height != VideoHeight) {
                    Bitmap bmpHelp = new Bitmap(VideoWidth, VideoHeight);
                    Graphics.FromImage(bmpHelp).DrawImage(bmpExtro, new Rectangle(0, 0, VideoWidth, VideoHeight), new Rectangle(0, 0, bmpExtro.Width, bmpExtro.Height),GraphicsUnit.Pixel);
                    bmpExtro.Dispose();
                    bmpExtro = bmpHelp;
                }
                bmpExtro = VideoUtils.CreateCompatibleBitmap(bmpExtro, _writer.RequiredPixelFormat);
                for (int i = 0; i < iFramesExtro; i++)
                {
                    _writer.AddFrame(bmpExtro);
                }
                bmpExtro.Dispose();
            }

            if (FrameRendered != null) FrameRendered(this, new EventArgs<int>(iFrame));
        }

        #endregion

        #region Public functions

        public void Play()
        {
            // The current rate is saved so the Stopped callback can restore it.
            _fSavedFramerate = RouteManager.Framerate;
            _routeManager.SetWaypoints(_listWaypoints);
            _routeManager.Play(this);
        }

        public void Resume()
        {
            _routeManager.Resume();
        }

        public void Pause()
        {
            _routeManager.Pause();
        }

        public void Stop()
        {
            _routeManager.Stop();
        }

        public event EventHandler RecordingFinished;

        public event EventHandler<EventArgs<int>> FrameRendered;

        public event EventHandler<EventArgs<RecorderStatus>> StatusChanged;

        public event EventHandler<EventArgs<Exception>> ExceptionOccured;

        public void Record(VideoWriter writer, string strVideoFile, Size size, IList<CityViewer.XML.Tools.RecorderLogo> listLogos) {
            // Records with no intro or extro images and no blends.
            Record(writer, strVideoFile, size, listLogos, null, 0.0f, false, null, 0.0f, false);
        }

        public void Record(VideoWriter writer, string strVideoFile, Size size, IList<CityViewer.XML.Tools.RecorderLogo> listLogos, string strIntroImage, float fIntroDuration, bool bDoIntroBlend, string strExtroImage, float fExtroDuration,bool bDoExtroBlend)
        {
            // If the camera is not already at the first waypoint, it is moved there, and the
            // calling thread pauses 100 ms before recording setup continues.
            if (_listWaypoints.Count > 0 && _runtime.Camera.Position != _listWaypoints[0].value1)
            {
                _runtime.Camera.Position = _listWaypoints[0].value1;
                _runtime.Camera.Direction = _listWaypoints[0].value2;
                System.Threading.Thread.Sleep(100);
            }
            _strExtroImage = strExtroImage;
            _strIntroImage = strIntroImage;
            _fExtroDuration = fExtroDuration;
            _fIntroDuration = fIntroDuration;
            // Each blend flag is set only when its image path is non-empty, so later frame code
            // can open the file without a further check.
            _bIntroBlend = bDoIntroBlend && !string.IsNullOrEmpty(strIntroImage);
            _bExtroBlend = bDoExtroBlend && !string.IsNullOrEmpty(strExtroImage);
            // Only a stopped recorder starts recording; in other states just the settings above
            // change, and a running recording keeps its writer.
            if (Status != RecorderStatus.Stopped)
                return;
            _writer = writer;
            // VideoWidth and VideoHeight set below are the target size used to stretch intro and
            // extro images.
            _writer.Initialize(strVideoFile, size.Width, size.Height);
            VideoWidth = size.Width;
            VideoHeight = size.Height;

            _runtime.PrepareRecording(size.Width, size.Height, listLogos);

            _routeManager.SetWaypoints(_listWaypoints);
            // Update runs after the blend flags are set, so a route too short for them turns the
            // blends off before recording starts.
            Update();
            // This must be set before Play, so the Playing callback reports Recording and frames
            // go to RecordFrame.
            _bRecording = true;

            _fSavedFramerate = RouteManager.Framerate;
            // This fixed 30 fps is what the intro and extro durations and the 90-frame blends are
            // computed against.
            RouteManager.Framerate = 30;
            _routeManager.Play(this);
        }
        #endregion

        private DesktopRuntime _runtime;
        private IOverlayFactory _overlayFactory;
        private LineManager _lineManager;
        private RouteManager _routeManager;

        /// <summary>
        /// This is the frame rate in effect before Play or Record. Every Stopped callback restores
        /// it.
        /// </summary>
        private float _fSavedFramerate;

        public enum RecorderStatus { Stopped, Playing, Paused, Recording };
        
        #region Waypoints management

        private Line _lineRoute;
        private IList<Pair<Overlay, Line>> _listWaypointOverlays;
        private List<Pair<Location, Vector3>> _listWaypoints;
        private Overlay _ovHighlight;
        private bool _bShowRoute, _bShowWaypoints;

        #endregion

        #region Video Recording Vars

        /// <summary>
        /// True only between Record and the next Stopped callback. It decides between recording and
        /// plain playback.
        /// </summary>
        private bool _bRecording;

        /// <summary>
        /// This counts down from 90, one per route frame, while an intro or extro blend is active.
        /// </summary>
        private int _iBlendFrames;
        /// <summary>
        /// This lock on _bmpBlend is held across frames and must be unlocked before _bmpBlend is
        /// disposed.
        /// </summary>
        private System.Drawing.Imaging.BitmapData _bdBlendBitmap;
        private Bitmap _bmpBlend;
        private BlendMode _bmCurrent;

        private bool _bExtroBlend, _bIntroBlend;            
        private float _fExtroDuration;
        private string _strExtroImage;
        private float _fIntroDuration;
        private string _strIntroImage;

        private List<VideoWriter> _listWriters;
        /// <summary>
        /// This is the writer given to the last Record call. It is disposed when that recording
        /// stops.
        /// </summary>
        private VideoWriter _writer;

        #endregion
        #region Blending

        /// <summary>
        /// Assumes 3 bytes per pixel, each row a stride after the last (rows may be padded):
        /// src * fFactor + dest * (1 - fFactor) per channel, written back into dest. Factor 0.25
        /// with src 200 and dest 40 gives 80.
        /// </summary>
        private static unsafe void ApplyAlphaBlend(System.Drawing.Imaging.BitmapData bdSrc, System.Drawing.Imaging.BitmapData bdDest, int iWidth, int iHeight, float fFactor) {
            for (int y = 0; y < iHeight; y++) {
                // Each row starts Stride bytes after the previous one, and the long cast keeps y ×
                // Stride from overflowing int.
                byte* pixelSrc = (byte*)bdSrc.Scan0.ToPointer() + (long)y * bdSrc.Stride;
                byte* pixelDest = (byte*)bdDest.Scan0.ToPointer() + (long)y * bdDest.Stride;
                for (int i = 0; i < iWidth; i++) {
                    float val = (pixelSrc[i * 3 + 0] * fFactor + pixelDest[i * 3 + 0] * (1.0f - fFactor));
                    // The blend factors used above stay between 0 and 1, so each result stays
                    // within 0–255, and Convert.ToByte rounds it to the nearest byte.
                    pixelDest[i * 3 + 0] = Convert.ToByte(val);
                    val = (pixelSrc[i * 3 + 1] * fFactor + pixelDest[i * 3 + 1] * (1.0f - fFactor));
                    pixelDest[i * 3 + 1] = Convert.ToByte(val);
                    val = (pixelSrc[i * 3 + 2] * fFactor + pixelDest[i * 3 + 2] * (1.0f - fFactor));
                    pixelDest[i * 3 + 2] = Convert.ToByte(val);
                }
            }
        }

        #endregion

    }
}
