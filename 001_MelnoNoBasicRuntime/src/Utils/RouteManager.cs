using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Windows.Forms;
using System.Collections.ObjectModel;

using MelnoNo.BasicRuntime.Domain;
using CityViewer.XML.Types;
using log4net;
using Shared.Classes;
using Vector3 = SlimMath.Vector3;
using Matrix = SlimMath.Matrix;

namespace MelnoNo.BasicRuntime.Utils
{
    /// <summary>
    /// Used to animate a route. Timer based
    /// <remarks>Singleton</remarks>
    /// </summary>
    public sealed class RouteManager
    {
        #region Constants

        /// <summary>
        /// Frames per second
        /// </summary>
        public static float Framerate { get; set; } = 30f;

        #endregion

        #region Subclasses

        /// <summary>
        /// Status of the route manager
        /// </summary>
        public enum RouteStatus
        {
            Stopped,
            Navigating,
            Paused,
            // the name that the desktop runtime's recorder uses
            Playing = Navigating,
            // the names that the desktop viewer's road condition view uses (p002)
            Started = Navigating,
            NeverStarted = Stopped,
            // the names that the first commit's FlightService status (ViewerState) uses
            Deactive = Stopped,
            Active = Navigating
        }

        /// <summary>
        /// Describes a frame of the animation
        /// </summary>
        public class FrameValues
        {
            public int Frame { get; internal set; }
            public Vector3 Position { get; internal set; }
            /// <summary>
            /// Use later 'Position'            
            /// </summary>
            public Location Pos {
                get { return new Location(Position); }
            }
            public Vector3 Direction { get; set; }

            internal FrameValues(int iFrame, Vector3 vecPosition, Vector3 vecDirection)
            {
                Frame = iFrame;
                Position = vecPosition;
                Direction = vecDirection;
            }
        }

        /// <summary>
        /// Interface for the route manager. Notifies about each frame and Status changes
        /// </summary>
        public interface IRouteManagerListener
        {
            /// <summary>
            /// Called when a new frame is ready
            /// </summary>
            /// <param name="value">Animation values (Position, Angle, reference to camera)</param>
            void OnFrameReady(FrameValues value);
            /// <summary>
            /// Called when Status changed
            /// </summary>
            /// <param name="status">New status</param>
            void OnStatusChanged(RouteStatus status);
            /// <summary>
            /// Called when an exception occured during animation. The RM
            /// automatically stops after this
            /// </summary>
            /// <param name="ex">The exception</param>
            void OnExceptionOccured(Exception ex);
        }

        #endregion

        #region private stuff

        /// <summary>
        /// One shared instance for all callers; GetInstance and Dispose count references, and the
        /// instance is dropped only when the count returns to zero.
        /// </summary>
        private static RouteManager _instance = null;
        private static int _iRefCount = 0;
        /// <summary>
        /// Shared collision settings used for every ground and obstacle probe made during the
        /// animation.
        /// </summary>
        private static readonly CollisionParam GetDistanceToObstacleParam =
            new CollisionParam(true, true, false, true, true, false);

        private BasicRuntime _runtime;
        private RouteStatus _status;
        private IRouteManagerListener _listener;
        private readonly List<Pair<Location, Vector3>> _listWaypoints;
        
        /// <summary>
        /// Camera mode in effect before the route started; it is restored when the status changes
        /// to Stopped or Navigating.
        /// </summary>
        private CameraMode _saveCameraMode;
        // only used in complex route mode:
        private float _fPreviousCorrection = 0;
        private Timer _timAnimation = null;
        /// <summary>
        /// One entry per route segment (waypoints minus one); after UpdateComplexRouteStatistics
        /// each holds the per-frame movement vector, not the full segment.
        /// </summary>
        private Vector3[] _arrDirections;
        private int[] _arrSteps;
        /// <summary>
        /// Leftover distance in meters per segment that did not fit into whole frames; it is added
        /// on the last step of that segment.
        /// </summary>
        private float[] _arrRemainingSteps;
        private int _iCurrentDirection = 0;
        private int _iCurrentStep = 0;
        private bool _bRotating = false;
        /// <summary>
        /// Per-frame rotation applied to the view direction while turning.
        /// </summary>
        private Matrix _matRotation;
        /// <summary>
        /// Reused for every frame and handed to the listener, so listeners see the same object
        /// updated in place.
        /// </summary>
        private FrameValues _frame = null;

        // only used in simple route mode:
        private bool _bUseSimpleAnimation = false;
        /// <summary>
        /// Counts timer ticks since the start; in simple mode the animation ends once it passes
        /// _iSteps.
        /// </summary>
        private int _iCurrentFrame;
        private Vector3 _vecStart;
        private Vector3 _vecStartDirection;
        private Vector3 _vecDestination;
        private Vector3 _vecDestinationDirection;
        private float _fSimpleSpeed;
        private int _iSteps;

        #endregion

        #region Constructor and factory

        /// <summary>
        /// (internal) Constructor
        /// </summary>
        /// <param name="runtime"></param>
        private RouteManager(BasicRuntime runtime)
        {
            // Nothing else is created here; waypoints, timer and listener are filled in by later
            // calls.
            _runtime = runtime;
            _listWaypoints = new List<Pair<Location, Vector3>>();
            _status = RouteStatus.Stopped;
            _listener = null;
            CameraSpeed = 5.0f;
        }

        public static RouteManager GetInstance(BasicRuntime runtime)
        {
            if (_instance == null)
            {
                _instance = new RouteManager(runtime);
            }
            // Every call increments the count, including the first, so each GetInstance needs a
            // matching Dispose.
            _iRefCount++;
            return _instance;
        }

        public void Dispose()
        {
            _iRefCount--;
            // Only the last Dispose clears state; earlier calls just decrement the count.
            if (_iRefCount == 0)
            {
                if (_listWaypoints != null)
                {
                    _listWaypoints.Clear();
                }
                _runtime = null;
                _instance = null;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// If true, the height of the camers is auto adjusted to ground + HeightAboveGround
        /// </summary>
        public bool MaintainHeightAboveGround { get; set; }
        /// <summary>
        /// Describes the height above the ground. Works only if MaintainHeightAboveGround is true
        /// </summary>
        public float HeightAboveGround { get; set; }

        private int FrameInterval
        {
            get 
            { 
                // Timer interval in whole milliseconds, truncated: 30 fps gives 33 ms, so the real
                // rate is slightly above Framerate.
                return (int)(1000f / Framerate);
            }
        }

        /// <summary>
        /// Defines the speed of the camera in complex route mode in km/h
        /// </summary>
        public float CameraSpeed { get; set; }

        /// <summary>
        /// (Estimated) length of the route in seconds
        /// </summary>
        public float RouteLengthSeconds { get; private set; }
        /// <summary>
        /// (Estimated) length of the route in meter
        /// </summary>
        public float RouteLengthMeter { get; private set; }

        /// <summary>
        /// Automatically rotates the camera facing the next waypoint.
        /// This overwrites waypoint.Direction
        /// </summary>
        public bool DynamicPanning { get; set; }

        /// <summary>
        /// Used in complex mode. Describes the overall frames of the animation
        /// </summary>
        public int OverallFrames { get; private set; }

        internal RouteStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                // Paused keeps ROUTE_NAV mode; only Stopped and Navigating restore the saved mode,
                // so the saved mode must already be set before the first Navigating.
                if (value == RouteStatus.Stopped || value == RouteStatus.Navigating)
                {
                    _runtime.Camera.Mode = _saveCameraMode;
                }
                if (_listener != null)
                {
                    _listener.OnStatusChanged(_status);
                }
            }
        }

        #endregion

        #region Waypoints

        internal ReadOnlyCollection<Pair<Location, Vector3>> Waypoints
        {
            get { return _listWaypoints.AsReadOnly(); }
        }

        /// <summary>
        /// Adds a waypoint
        /// </summary>
        /// <param name="location">Position of the camera(?) to the correct location</param>
        internal void AddWaypoint(Location location)
        {
            _listWaypoints.Add(new Pair<Location, Vector3>(location, Vector3.Zero));
            UpdateComplexRouteStatistics();
        }

        /// <summary>
        /// Adds a waypoint with a direction
        /// </summary>
        /// <param name="location">Position of the camera(?)</param>
        /// <param name="direction">view direction of the camera</param>
        internal void AddWaypoint(Location location, Vector3 direction)
        {
            this._listWaypoints.Add(new Pair<Location, Vector3>(location, direction));
            UpdateComplexRouteStatistics();
        }

        /// <summary>
        /// Removes the given waypoint from the list of waypoints
        /// </summary>
        /// <param name="location"></param>
        internal void RemoveWaypoint(Location location)
        {
            for (int a = 0; a < _listWaypoints.Count; a++)
            {
                // Compared with ==, so every matching entry is removed, not just the first.
                if (_listWaypoints[a].value1 == location)
                {
                    // The index is decremented after removal so the element that moves into this
                    // slot is still checked.
                    _listWaypoints.RemoveAt(a--);
                }
            }
            UpdateComplexRouteStatistics();
        }

        /// <summary>
        /// Sets the entire list of waypoints
        /// </summary>
        /// <param name="listWaypoints"></param>
        internal void SetWaypoints(List<Location> listWaypoints)
        {
            _listWaypoints.Clear();

            foreach (Location loc in listWaypoints)
            {
                this._listWaypoints.Add(new Pair<Location,Vector3>(loc, Vector3.Zero));
            }
            UpdateComplexRouteStatistics();
        }

        /// <summary>
        /// Sets the entire list of waypoints
        /// </summary>
        /// <param name="listWaypoints"></param>
        public void SetWaypoints(List<Pair<Location,Vector3>> listWaypoints)
        {
            _listWaypoints.Clear();
            _listWaypoints.AddRange(listWaypoints);
            UpdateComplexRouteStatistics();
        }

        /// <summary>
        /// Clears the Waypoints
        /// </summary>
        public void ClearWaypoints()
        {
            if (_listWaypoints != null)
            {
                _listWaypoints.Clear();
            }
            UpdateComplexRouteStatistics();
        }
        #endregion

        #region private functions

        private bool GetDistanceToGround(Location loc, out float fDistance)
        {
            // Probes straight down along negative Y, which is treated as the vertical axis here.
            return GetDistanceToObstacle(loc, new Vector3(0f, -1f, 0f), out fDistance);
        }

        private bool GetDistanceToObstacle(Location loc, Vector3 vecDirection, out float fDistance)
        {
            try
            {
                return _runtime.Model.Collision(loc, vecDirection, GetDistanceToObstacleParam, out fDistance) != null;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(GetType()).Warn("Collision failed", ex);            
            }
            // A failed collision query is logged and reported as no hit, with the distance set to
            // float.MaxValue.
            fDistance = float.MaxValue;
            return false;
        }

        public void UpdateSimpleRouteStatistics(float fDuration)
        {
            float fTotalDistance = (_vecDestination - _vecStart).Length;
            // Rounded to the nearest frame: 2.5 s at 30 fps gives 75 steps.
            this._iSteps = Convert.ToInt32(fDuration * Framerate);
            // Distance per frame; with a duration that rounds to 0 steps this divides by zero.
            _fSimpleSpeed = fTotalDistance / _iSteps;
            // When neither position nor direction changes, no steps are run and the next tick ends
            // the animation.
            if (fTotalDistance == 0f && _vecStartDirection == _vecDestinationDirection)
            {
                _iSteps = 0;
            }

            this.CalcRotationMatrix(_vecStartDirection, _vecDestinationDirection, _iSteps);

            _iCurrentFrame = 0;
            this._iCurrentDirection = 0;
            this._iCurrentStep = 0;
            this._bRotating = false;
        }

        public void UpdateComplexRouteStatistics()
        {
            this._fPreviousCorrection = 0f;
            // Converts km/h to m/s: the default of 5 km/h gives about 1.39 m/s.
            float fSpeedMperS = this.CameraSpeed * (1000f/3600f);
            RouteLengthMeter = 0;
            // With fewer than two waypoints there are no segments; the arrays and OverallFrames
            // are left as they were.
            if (_listWaypoints.Count < 2)
            {
                return;
            }

            this._arrDirections = new Vector3[_listWaypoints.Count-1];
            this._arrSteps = new int[_listWaypoints.Count-1];
            this._arrRemainingSteps = new float[_listWaypoints.Count-1];

            // aktuelle Animation (bzw. deren Berechnung für das Routing)
            var waypoints = new Vector3[_listWaypoints.Count];
                        
            for (int i = 0; i < _listWaypoints.Count; i++)
            {
                waypoints[i] = _listWaypoints[i].value1.Model;
            }
            _vecDestination = _listWaypoints[_listWaypoints.Count - 1].value1.Model;

            // einige Male iterieren, da die Längenberechnung mit einer anderen Abtastrate als die zur Laufzeit des Routings ist

            const int itr = 10;

            // The route is simulated repeatedly because each segment's end point comes from the
            // discrete steps of the one before, so per-frame vectors settle over several passes.
            for (int i = 0; i < itr; i++)
            {
                // Totals are reset on each pass so that only the last pass counts.
                OverallFrames = 0;
                RouteLengthSeconds = 0f;
                RouteLengthMeter = 0f;
                for (int a = 0; a < _listWaypoints.Count - 1; a++)
                {
                    var iDest = a + 1;
                    var diffVector = waypoints[iDest] - waypoints[a];

                    // Länge der Richtung berechnen und zum Gesamtroutine aufaddieren
                    var rLength = diffVector.Length;
                    _arrDirections[a] = diffVector;
                    RouteLengthMeter += rLength;

                    if(fSpeedMperS != 0f)
                        _arrSteps[a] = (int)(rLength  / fSpeedMperS * Framerate);
                    else
                        _arrSteps[a] = 0;
                    OverallFrames += _arrSteps[a];
                    // Distance not covered by whole frames, in meters; it is taken before a zero
                    // step count is forced up to 1.
                    _arrRemainingSteps[a] = rLength - (_arrSteps[a] / Framerate) * fSpeedMperS;
                    
                    // avoid a hang if two waypoints are too close together
                    if (_arrSteps[a] == 0)
                    {
                         // A segment always has at least one step, so the step counter can reach
                         // the end of it.
                         _arrSteps[a] = 1;
                    }
                    // Normalizing a zero vector would give NaN, so zero-length segments keep the
                    // zero vector.
                    if (rLength != 0f)
                    {
                        diffVector.Normalize();
                        _arrDirections[a].Normalize();
                    }
                    if(fSpeedMperS != 0f)
                    {
                        diffVector *= (fSpeedMperS / Framerate);
                        _arrDirections[a] *= (fSpeedMperS / Framerate);
                    }           
                    
                    // Moves the next waypoint to where the stepped animation will actually arrive,
                    // so the following segment starts from there.
                    waypoints[iDest] = waypoints[a] + (float)_arrSteps[a] * diffVector + _arrRemainingSteps[a] * Vector3.Normalize(diffVector);
                }
                // The last waypoint always stays exactly at the real destination.
                waypoints[waypoints.Length - 1] = _vecDestination;
            }

            // Seconds taken from the summed frame counts before the minimum of one step per
            // segment is applied.
            RouteLengthSeconds = OverallFrames / Framerate;

            // Horizontales Panning besteht, wenn es mehr als einen Wegpunkt gibt
            if (_listWaypoints.Count > 0)
            {
                _vecDestinationDirection = _listWaypoints[_listWaypoints.Count - 1].value2;
            }
            else
            {
                _vecDestinationDirection = Vector3.Zero;
            }

            _iCurrentFrame = 0;
            this._iCurrentDirection = 0;
            this._iCurrentStep = 0;
            this._bRotating = false;
        }

        private void StartTimerAnimation()
        {
            // A Windows Forms timer must be created and started on the UI thread, so the call is
            // marshalled there.
            if ((_runtime.RenderWindowWrapper.InvokeRequired))
            {
                _runtime.RenderWindowWrapper.Invoke(new MethodInvoker(this.StartTimerAnimation), null);
                return;
            }

            // Saved once, on the UI thread, so the invoke above cannot save ROUTE_NAV over it.
            _saveCameraMode = _runtime.Camera.Mode;
            _runtime.Camera.Mode = CameraMode.ROUTE_NAV;

            if (_runtime.IsModelLoaded)
                _runtime.Model.BlockManager.ModelLoader.IsMoving = true;
            if (_timAnimation == null)
            {
                this._timAnimation = new Timer();
                _timAnimation.Tick += this.OnAnimationTimerTick;
                // Framerate is read only when the timer is created; later changes affect only new
                // timers.
                _timAnimation.Interval = FrameInterval;
                _timAnimation.Start();
            }
            else
            {
                _timAnimation.Start();
            }
        }

        private void StopTimerAnimation()
        {
            if (_runtime.IsModelLoaded)
            {
                // Restores the loader's moving flag from the runtime instead of simply clearing
                // it.
                _runtime.Model.BlockManager.ModelLoader.IsMoving = _runtime.IsMoving;
            }
            if (_timAnimation != null)
            {
                _timAnimation.Stop();
                // The timer is dropped after stopping, so the next start creates a new one.
                _timAnimation = null;
            }
        }

        private void DoSimpleAnimation(out Vector3 vecPosition, out Vector3 vecDirection)
        {
            vecPosition = _runtime.Camera.PositionVector;
            vecDirection = _runtime.Camera.Direction;

            // Frame 0 through _iSteps are computed; past that the camera is snapped to the exact
            // target and the animation stops.
            if (_iCurrentFrame > _iSteps)
            {
                vecPosition = _vecDestination;
                vecDirection = _vecDestinationDirection;
                this.Stop();
                return;
            }

            var vecDirectionDelta = _vecDestination - _vecStart;
            // Skips movement when start and destination (nearly) coincide, which avoids
            // normalizing a zero vector.
            if (vecDirectionDelta.Length > 1.401e-42f)
            {
                vecDirectionDelta.Normalize();
                // Position is computed from the start each frame rather than added up, so rounding
                // errors do not build up.
                vecPosition = _vecStart + vecDirectionDelta * (_iCurrentFrame * _fSimpleSpeed);
            }

            // Starts from the current camera direction each frame, so the rotation adds up across
            // frames.
            vecDirection = (Vector3)Vector3.Transform(vecDirection, _matRotation);
        }

        private void DoComplexAnimation(out Vector3 vecPosition, out Vector3 vecDirection)
        {
            // The first call of a run places the camera on the first waypoint and sets up the
            // shared frame.
            if (_iCurrentStep == 0 && _iCurrentDirection == 0)
            {
                _runtime.Camera.Position = _listWaypoints[0].value1;

                if (this.DynamicPanning)
                {
                    var vecDirectionTmp = _listWaypoints[0].value2;
                    // A waypoint without a direction (zero vector) faces along its first segment.
                    if (vecDirectionTmp == Vector3.Zero)
                    {
                        vecDirectionTmp = _arrDirections[0];
                    }
                    _frame = new FrameValues(0, _listWaypoints[0].value1.Model, vecDirectionTmp);
                    _runtime.Camera.Direction = vecDirectionTmp;
                }
                else
                {
                    _frame = new FrameValues(0, _listWaypoints[0].value1.Model, _arrDirections[0]);
                    _runtime.Camera.Direction = _arrDirections[0];
                }
            }
            vecPosition = _frame.Position;
            vecDirection = _frame.Direction;
            vecDirection.Normalize();
            
            // rausgehen, wenns rum ist
            if (_iCurrentDirection == _listWaypoints.Count - 1 && _iCurrentStep == 0)
            {
                vecPosition = _vecDestination;

                // mit Winkelzusatz?
                if (_vecDestinationDirection != Vector3.Zero)
                {
                    vecDirection = _vecDestinationDirection;
                }
                this.Stop();
                return;
            }

            // Falls der Weg nicht genau aufgeteilt werden kann, den Rest jeweils auf den
            // letzten Schritt der Richtung addieren
            if (_iCurrentStep == _arrSteps[_iCurrentDirection] - 1 )
            {
                vecPosition += (_arrDirections[_iCurrentDirection] + _arrRemainingSteps[_iCurrentDirection] * Vector3.Normalize(_arrDirections[_iCurrentDirection]));
            }
            else
            {
                vecPosition += _arrDirections[_iCurrentDirection];
            }

            this._iCurrentStep++;

            // Wraps to 0 after the last waypoint; that index is caught by the end check above
            // before being used.
            var iNextDirection = (_iCurrentDirection + 1) % _listWaypoints.Count;

            if (_bRotating)
            {
                var vecDirectionNew = (Vector3)Vector3.Transform(vecDirection, _matRotation);
                // Results with NaN are thrown away and the previous direction is kept.
                if (!float.IsNaN(vecDirectionNew.X) && !float.IsNaN(vecDirectionNew.Y) && !float.IsNaN(vecDirectionNew.Z))
                {
                    vecDirection = vecDirectionNew;
                }
            }
            else
            {
                var bDynamicPanning = this.DynamicPanning;
                var iSteps = 0;
                // With dynamic panning the next waypoint's own direction is the target; otherwise
                // the next segment's heading, and the last segment is reused past the end.
                var vecDirectionNext = bDynamicPanning ? _listWaypoints[iNextDirection].value2 :
                    (iNextDirection < _arrDirections.GetLength(0) ?
                         _arrDirections[iNextDirection] : _arrDirections[_arrDirections.GetLength(0) - 1]);

                // A waypoint without its own direction falls back to the segment heading and turns
                // off the panning-only rotation rule for this step.
                if (vecDirectionNext == Vector3.Zero && bDynamicPanning)
                {
                    bDynamicPanning = false;
                    if (iNextDirection < _arrDirections.Length)
                    {
                        vecDirectionNext = _arrDirections[iNextDirection];
                    }
                }
                // Turning starts within the last 40 frames of a segment, spread over the frames
                // left, unless the next waypoint is the final one.
                if (40 >= _arrSteps[_iCurrentDirection] - _iCurrentStep && iNextDirection < _listWaypoints.Count -1)
                {
                    _bRotating = true;
                    iSteps = _arrSteps[_iCurrentDirection] - _iCurrentStep;
                }
                else if (_frame.Direction != vecDirectionNext && bDynamicPanning)
                {
                    _bRotating = true;
                    iSteps = (_arrSteps[_iCurrentDirection] - _iCurrentStep);
                }
                if (_bRotating)
                {
                    // The matrix spreads the turn evenly over the remaining steps of the current
                    // segment.
                    CalcRotationMatrix(_frame.Direction, vecDirectionNext, iSteps);
                }
            }

            // zu Boden richten? laueft hier raus und immer entlang
            if (this.MaintainHeightAboveGround)
            {
                float fDistanceToObstacle;
                float fCorrection = 0f;

                // The probe starts from the top of the model's bounding box so the downward ray
                // finds the highest surface below.
                vecPosition.Y = _runtime.Model.BoundingBox.LeftUpperBack.ModelY;
                var loc = new Location(vecPosition);

                if (GetDistanceToGround(loc, out fDistanceToObstacle))
                {
                    fCorrection = fDistanceToObstacle - this.HeightAboveGround;
                }
                else
                {
                    // When nothing is hit below, the previous height correction is kept.
                    fCorrection = _fPreviousCorrection;
                }

                //Don't allow fast changes in height
                if (Math.Abs(Math.Abs(fCorrection) - Math.Abs(_fPreviousCorrection)) > 2f && Math.Abs(_fPreviousCorrection - 0f) > float.Epsilon)
                {
                    fCorrection = _fPreviousCorrection;
                }

                // Ground height is the probe start minus the hit distance, plus HeightAboveGround.
                vecPosition.Y = loc.ModelY - fCorrection;
                _fPreviousCorrection = fCorrection;
            }
            // Moving to the next segment ends any turn in progress and starts its step counter at
            // 0.
            if (this._iCurrentStep >= this._arrSteps[this._iCurrentDirection])
            {
                this._bRotating = false;
                this._iCurrentStep = 0;
                this._iCurrentDirection = iNextDirection;
            }
        }

        private void OnAnimationTimerTick(object sender, EventArgs e)
        {
            try
            {
                // Incremented before computing, so the first reported frame is 1.
                _iCurrentFrame++;

                Vector3 vecPosition, vecDirection;
                if(_bUseSimpleAnimation)
                {
                    DoSimpleAnimation(out vecPosition, out vecDirection);
                }
                else
                {
                    DoComplexAnimation(out vecPosition, out vecDirection);
                }

                if (this._listener != null)
                {
                    // just show it
                    vecDirection.Normalize();
                    // Simple mode creates the frame here on its first tick; complex mode has
                    // already set it.
                    if (_frame == null)
                    {
                        this._frame = new FrameValues(_iCurrentFrame, vecPosition, vecDirection);
                    }
                    else
                    {
                        this._frame.Frame = this._iCurrentFrame;
                        this._frame.Direction = vecDirection;
                        this._frame.Position = vecPosition;
                    }
                    this._listener.OnFrameReady(this._frame);
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the animation; errors from Stop and from the listener are
                // swallowed so the timer handler never throws.
                try
                {
                    this.Stop();
                }
                catch (Exception) { }

                try
                {                  
                    if (_listener != null)
                    {
                        _listener.OnExceptionOccured(ex);
                    }
                }
                catch(Exception) {}
            }
        }

        private void CalcRotationMatrix(Vector3 vecOldDirection, Vector3 vecNewDirection, int iSteps)
        {
            // Zero steps means no rotation; this also avoids dividing the angle by zero.
            if (iSteps == 0)
            {
                _matRotation = Matrix.Identity;
                return;
            }
            vecOldDirection.Normalize();
            vecNewDirection.Normalize();

            // Acos of a dot product slightly above 1 from rounding gives NaN; that case is handled
            // as no rotation below.
            var rAngle = Convert.ToSingle(Math.Acos(Vector3.Dot(vecOldDirection, vecNewDirection)));
            if (vecOldDirection != vecNewDirection && !Single.IsNaN(rAngle))
            {
                var vecCross = Vector3.Cross(vecOldDirection, vecNewDirection);
                // Opposite directions have a zero cross product, so the camera's up vector is used
                // as the turning axis.
                if (vecCross == Vector3.Zero)
                {
                    vecCross = _runtime.Camera.Up;
                }
                vecCross.Normalize();

                // Rotates by an equal share of the total angle each step: 90 degrees over 45 steps
                // gives 2 degrees a frame.
                _matRotation = Matrix.RotationAxis(vecCross, rAngle / iSteps);
            }
            else
            {
                _matRotation = Matrix.Identity;
            }
        }

        #endregion

        /// <summary>
        /// Starts animation with fixed speed from one to another location/view direction
        /// </summary>
        /// <param name="listener">Object with functions that are called by timer</param>
        /// <param name="vecStart">Starting point of the animation</param>
        /// <param name="vecStartDirection">Direction the camera directs to at the beginning</param>
        /// <param name="vecDestination">Destination point of the animation</param>
        /// <param name="vecDestinationDirection">Direction the camera directs to at the end</param>
		/// <param name="fDuration"></param>
        public void Play(IRouteManagerListener listener, Vector3 vecStart, Vector3 vecStartDirection,
            Vector3 vecDestination, Vector3 vecDestinationDirection, float fDuration)
        {
            // New start and target values are only taken when stopped; otherwise this acts like
            // the single-argument Play.
            if (Status == RouteStatus.Stopped)
            {
                this._vecStart = vecStart;
                this._vecStartDirection = vecStartDirection;
                this._vecDestination = vecDestination;
                // A NaN component in the destination direction means none was given, so the
                // starting direction is kept.
                if (float.IsNaN(vecDestinationDirection.X) || float.IsNaN(vecDestinationDirection.Y) || float.IsNaN(vecDestinationDirection.Z))
                {
                    // copy relative view direction
                    vecDestinationDirection = vecStartDirection;
                }
                this._vecDestinationDirection = vecDestinationDirection;

                // Translation und Rotation müssen separat betrachtet werden, weil das Umrechnen von Directions zwischen LLA und {X,Y,Z} abweichend voneinander sind
                _runtime.Camera.Position = new Location(vecStart);
                _runtime.Camera.Direction = vecStartDirection;

                UpdateSimpleRouteStatistics(fDuration);

                _listener = listener;
                _bUseSimpleAnimation = true;
                StartTimerAnimation();
                
                Status = RouteStatus.Navigating;
            }
            // After the start above, status is Navigating, so this call has no effect unless the
            // manager was paused.
            Play(listener);
        }


        /// <summary>
        /// Starts animation at unregular speed through previously defined waypoints. If a speed is required, use CameraSpeed
        /// </summary>
        /// <param name="listener">Object with functions that are called by timer</param>
        public void Play(IRouteManagerListener listener)
        {
            switch (_status)
            {
                case RouteStatus.Stopped:
                    _listener = listener;
                    _bUseSimpleAnimation = false;
                    // Recalculated at each start so changes to CameraSpeed or the waypoints take
                    // effect.
                    UpdateComplexRouteStatistics();
                    StartTimerAnimation();
                    Status = RouteStatus.Navigating;
                    break;
                case RouteStatus.Paused:
                    Resume();
                    // Resume already sets Navigating; this sets it again and notifies the listener
                    // a second time.
                    Status = RouteStatus.Navigating;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resumes an animation
        /// </summary>
        public void Resume()
        {
            if (Status != RouteStatus.Paused) return;
            StartTimerAnimation();
            Status = RouteStatus.Navigating;
        }

        /// <summary>
        /// Pauses an animation
        /// </summary>
        public void Pause()
        {
            if (Status != RouteStatus.Navigating) return;
            StopTimerAnimation();
            Status = RouteStatus.Paused;
        }

        /// <summary>
        /// Stops an animation
        /// </summary>
        public void Stop()
        {
            if (Status != RouteStatus.Stopped)
            {
                StopTimerAnimation();
                // Dynamic panning is turned off on every stop and must be set again for the next
                // route.
                this.DynamicPanning = false;
                Status = RouteStatus.Stopped;
            }
        }
    } // RouterManager

} // Namespace
