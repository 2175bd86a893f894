/*
 * A flight is split into legs, each with a start and end position, a start and end direction and a
 * duration. Start queues the legs and starts a System.Threading.Timer whose OnTick runs every 30
 * ms on pool threads, takes legs in turn, eases along each one and sets the camera. When the queue
 * runs out, Finish stops the timer, clears the state, calls the one-shot callback and raises
 * NavigationStopped. _lock guards the queue, the current leg, the timer, the status and the
 * callback; the callback and the event are raised outside the lock. Every navigation starts with
 * Finish(false), so a running flight is ended (and reported) before a new one begins, and route
 * playback is handed to a RouteManager that is created on first use.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Utils;
using Shared.Classes;
using Shared.Interfaces;
using Shared.Interfaces.Delegates;
using SlimMath;
using ModelPermission = Shared.XML.CompactCityFeature.ModelPermission;

namespace MelnoNo.BasicRuntime.Services
{
    /// <summary>
    /// Moves the runtime's camera to a place: at once (jump) or as a flight that interpolates
    /// position and viewing direction over the animation time, and through a list of waypoints.
    /// Needs no permission.
    /// </summary>
    public sealed class FlightService : FeaturedService
    {
        /// <summary>
        /// About 33 camera updates per second.
        /// </summary>
        private const int TickMilliseconds = 30;
        /// <summary>
        /// Leg duration used when the caller gives none.
        /// </summary>
        private const float DefaultDurationSeconds = 1.5f;

        private readonly object _lock = new object();
        private BasicRuntime _runtime;
        private Timer _timer;
        /// <summary>
        /// Each leg starts where the one before it ends.
        /// </summary>
        private Queue<Leg> _queueLegs = new Queue<Leg>();
        private Leg _legCurrent;
        /// <summary>
        /// One-shot: Finish clears it before calling it.
        /// </summary>
        private SimpleVoid _delOnStopped;

        private class Leg
        {
            public Vector3 From, To, DirFrom, DirTo;
            public float Seconds;
            /// <summary>
            /// Set when the leg is dequeued, not when it is queued, so each leg's time counts from
            /// the moment it actually begins.
            /// </summary>
            public DateTime Start;
        }

        /// <summary>Whether a flight to a focused box ends looking north.</summary>
        public static bool OrientateNorthAfterNavigation { get; set; }

        /// <summary>Raised when a flight or jump has ended or was stopped.</summary>
        public event EventHandler NavigationStopped;

        private ViewerState _status = ViewerState.Deactive;
        private RouteManager _route;

        /// <summary>Active while a flight runs; while a route plays (Play with a listener) the route's status.</summary>
        public ViewerState Status
        {
            // A running flight takes precedence; otherwise, once a route manager exists, its
            // status is reported.
            get { return _status == ViewerState.Deactive && _route != null ? _route.Status : _status; }
            private set { _status = value; }
        }

        internal FlightService(CityModel model, BasicRuntime runtime) : base(ModelPermission.None, model)
        {
            _runtime = runtime;
        }

        private Camera Camera { get { return _runtime.Camera; } }

        #region Navigation

        public void NavigateTo(Location position, Vector3? direction = null, bool bJump = false, SimpleVoid delOnStopped = null, float? fDuration = null)
        {
            // Without a direction the current viewing direction is kept; fDuration is in seconds
            // per leg.
            Start(new[] { position }, new[] { direction ?? Camera.Direction }, bJump, delOnStopped, fDuration);
        }

        public void NavigateTo(Location position, SimpleVoid delOnStopped, bool bJump)
        {
            NavigateTo(position, (Vector3?)null, bJump, delOnStopped);
        }

        /// <summary>Keeps the viewing direction, or turns it north when bOrientateNorth is true.</summary>
        public void NavigateTo(Location position, bool? bOrientateNorth, bool bJump, SimpleVoid delOnStopped = null)
        {
            // Null and false both keep the current direction.
            NavigateTo(position, bOrientateNorth == true ? NorthDirection(position) : Camera.Direction, bJump, delOnStopped);
        }

        public void NavigateTo(BoundingBox3D box, SimpleVoid delOnStopped = null)
        {
            NavigateTo(box, false, delOnStopped);
        }

        public void NavigateTo(BoundingBox3D box, bool bJump)
        {
            NavigateTo(box, bJump, null);
        }

        private void NavigateTo(BoundingBox3D box, bool bJump, SimpleVoid delOnStopped)
        {
            Location pos;
            Vector3 dir;
            // The camera works out the position and direction that frame the box, facing north
            // when OrientateNorthAfterNavigation is set.
            Camera.GetFocusBoxValues(box, Camera.Position, out pos, out dir, OrientateNorthAfterNavigation);
            NavigateTo(pos, dir, bJump, delOnStopped);
        }

        /// <summary>Places the camera at the start and flies to the destination, looking at the target.</summary>
        public void Navigate(Location start, Vector3 startDirection, Location destination, Location lookAtTarget, bool bAnimate)
        {
            Camera.SetPositionAndDirection(start, startDirection);
            // The end direction points from the destination towards lookAtTarget; without a target
            // the start direction is kept, and bAnimate false makes the move a jump.
            Vector3 dir = lookAtTarget != null ? Vector3.Normalize(lookAtTarget.Model - destination.Model) : startDirection;
            NavigateTo(destination, dir, !bAnimate);
        }

        /// <summary>Flies through the waypoints, each leg taking fMillisecondsPerLeg (as the viewer
        /// setting FlightServiceAnimationTime gives it); without bUseDirections the camera looks
        /// along the route.</summary>
        public void Play(FlightService service, IList<Pair<Location, Vector3>> listWaypoints, bool bUseDirections, float fMillisecondsPerLeg)
        {
            var positions = new List<Location>();
            var directions = new List<Vector3>();
            // Route directions are measured from the previous waypoint, starting at the camera's
            // current position.
            Vector3 last = Camera.Position.Model;
            foreach (Pair<Location, Vector3> wp in listWaypoints)
            {
                positions.Add(wp.value1);
                Vector3 along = wp.value1.Model - last;
                // For example, with the camera at (0,0,0) and a waypoint at (10,0,0) the leg looks
                // along (1,0,0); a waypoint that repeats the previous one falls back to its own
                // given direction.
                directions.Add(bUseDirections || along.Length < 1e-6f ? wp.value2 : Vector3.Normalize(along));
                last = wp.value1.Model;
            }
            (service ?? this).Start(positions, directions, false, null, fMillisecondsPerLeg / 1000f);
        }

        public void Stop()
        {
            // Finish(false) reports only when a flight was actually running.
            Finish(false);
            _route?.Stop();
        }

        #endregion
        #region Route playing (handed on to the RouteManager)

        private RouteManager Route
        {
            // Created on first use and kept until Dispose.
            get { return _route ?? (_route = RouteManager.GetInstance(_runtime)); }
        }

        /// <summary>Camera speed of a played route in m/s.</summary>
        public float CameraSpeed
        {
            get { return Route.CameraSpeed; }
            set { Route.CameraSpeed = value; }
        }

        /// <summary>Plays a route through the waypoints at CameraSpeed; the listener gets the frames and status changes.</summary>
        public void Play(RouteManager.IRouteManagerListener listener, IList<Location> wayPoints)
        {
            // Any flight and any route that is playing are both stopped before the new waypoints
            // are set; the waypoints are copied into a new list.
            Finish(false);
            Route.Stop();
            Route.SetWaypoints(new List<Location>(wayPoints));
            Route.Play(listener);
        }

        public void Pause()
        {
            // Pause and Resume do nothing until a route manager has been created.
            _route?.Pause();
        }

        public void Resume()
        {
            _route?.Resume();
        }

        #endregion
        #region Animation

        private Vector3 NorthDirection(Location position)
        {
            GeoVector3 geo = position.Geo;
            // The model-space step from the position to the point one unit further in geo Y; when
            // it is degenerate, the current direction is kept.
            Vector3 north = new Location(new GeoVector3(geo.X, geo.Y + 1, geo.Z)).Model - position.Model;
            return north.Length < 1e-6f ? Camera.Direction : Vector3.Normalize(north);
        }

        private void Start(IList<Location> positions, IList<Vector3> directions, bool bJump, SimpleVoid delOnStopped, float? fSeconds)
        {
            // Clears whatever flight is running, reporting it if it was active.
            Finish(false);
            // A jump, or an empty list, sets only the final waypoint (if there is one) and then
            // reports the end at once.
            if (bJump || positions.Count == 0)
            {
                if (positions.Count > 0)
                    Camera.SetPositionAndDirection(positions[positions.Count - 1], directions[directions.Count - 1]);
                // The callback is set before Finish(true), so Finish calls it and clears it.
                _delOnStopped = delOnStopped;
                Finish(true);
                return;
            }
            lock (_lock)
            {
                // The first leg starts from the camera's current position and direction.
                Vector3 from = Camera.Position.Model, dirFrom = Camera.Direction;
                for (int i = 0; i < positions.Count; i++)
                {
                    Vector3 to = positions[i].Model;
                    // Every leg gets the same duration.
                    _queueLegs.Enqueue(new Leg { From = from, To = to, DirFrom = dirFrom, DirTo = directions[i], Seconds = fSeconds ?? DefaultDurationSeconds });
                    from = to;
                    dirFrom = directions[i];
                }
                _delOnStopped = delOnStopped;
                Status = ViewerState.Active;
                // A due time of 0 fires the first tick at once; a tick that arrives while this
                // lock is held waits until the setup is complete.
                _timer = new Timer(OnTick, null, 0, TickMilliseconds);
            }
        }

        private void OnTick(object state)
        {
            Leg leg;
            float t;
            lock (_lock)
            {
                // Drops ticks that arrive after Finish, since a timer callback can still be
                // running when the timer is disposed.
                if (Status != ViewerState.Active)
                    return;
                if (_legCurrent == null)
                {
                    if (_queueLegs.Count == 0)
                    {
                        // Finish is queued to the pool rather than called here; until it runs,
                        // each further tick finds no leg and returns this way.
                        ThreadPool.QueueUserWorkItem(delegate { Finish(true); });
                        return;
                    }
                    _legCurrent = _queueLegs.Dequeue();
                    _legCurrent.Start = DateTime.Now;
                }
                leg = _legCurrent;
                // For example, 0.75 s into a 1.5 s leg gives t = 0.5; a duration of zero or less
                // jumps straight to the end of the leg.
                t = leg.Seconds <= 0 ? 1f : (float)Math.Min(1.0, (DateTime.Now - leg.Start).TotalSeconds / leg.Seconds);
                // Clearing the finished leg lets the next tick dequeue the next one, while this
                // tick still places the camera exactly at the leg's end.
                if (t >= 1f)
                    _legCurrent = null;
            }
            // smooth start and end of each leg
            float s = t * t * (3f - 2f * t);
            // Smoothstep gives s = 0.156 at t = 0.25 and s = 0.5 at t = 0.5. Directions are
            // blended linearly and then normalised; when opposite directions cancel out, the end
            // direction is used instead.
            Vector3 dir = Vector3.Lerp(leg.DirFrom, leg.DirTo, s);
            if (dir.Length < 1e-6f)
                dir = leg.DirTo;
            // Runs outside the lock, on the timer's pool thread.
            Camera.SetPositionAndDirection(new Location(Vector3.Lerp(leg.From, leg.To, s)), Vector3.Normalize(dir));
        }

        /// <summary>Ends a running flight; reports the end when one ran or bReport is set.</summary>
        private void Finish(bool bReport)
        {
            SimpleVoid del;
            lock (_lock)
            {
                // A report is made only when a flight was running or the caller asks for one.
                bool bWasActive = Status == ViewerState.Active;
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
                _queueLegs.Clear();
                _legCurrent = null;
                Status = ViewerState.Deactive;
                // Without a running flight and without bReport, the method ends here with no
                // callback and no event.
                if (!bWasActive && !bReport)
                    return;
                del = _delOnStopped;
                _delOnStopped = null;
            }
            // Called after the lock is released; the callback runs first, then the event.
            del?.Invoke();
            NavigationStopped?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        protected internal override void Dispose()
        {
            // Ends any flight, reporting it if it was active, then stops and releases the route
            // manager.
            Finish(false);
            if (_route != null)
            {
                _route.Stop();
                _route.Dispose();
                _route = null;
            }
            _runtime = null;
            base.Dispose();
        }
    }
}
