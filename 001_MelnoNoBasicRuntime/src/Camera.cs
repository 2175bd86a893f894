/*
 * Holds the 3D viewer's camera: position, heading, up vector and projection settings for the
 * perspective exploration modes, a top-down orthographic Topological map view and a Custom mode
 * whose matrices come from an ICameraMatrixProvider. Setters only clear the view, projection and
 * clipping validity flags, and the View and Projection getters and the visibility queries rebuild
 * the matrices lazily under _lockUpdates. A clipping rebuild refreshes BoundingFrustum and the
 * block-grid rectangle it covers, raising RoIModified when that rectangle changes. The perspective
 * and map positions are kept apart and copied across by the Mode setter. InitView supplies the
 * device and block manager that mode switches, walking and visibility checks dereference.
 */
using System;
using System.Threading;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Loader;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.BasicRuntime.Utils;
using CityViewer.XML.Types;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using Shared.CCF3;
using Shared.Interfaces;
using Ray = SlimMath.Ray;
using BoundingFrustum = Microsoft.Xna.Framework.BoundingFrustum;

namespace MelnoNo.BasicRuntime
{
    /// <summary>
    /// One camera object serves all modes; most members switch on _mode and read either the
    /// perspective fields or the map (ortho) fields.
    /// </summary>
    public class Camera : ICamera
    {
        /// <summary>
        /// While false, FireCameraModifiedEvent raises nothing; SetPositionAndDirection clears it
        /// while it sets both values, and the other events are not gated by it.
        /// </summary>
        private bool _bFireModifiedEvent = true;
        /// <summary>
        /// Set by every constructor to the newest camera; the static GetFocusBoxValues reads its
        /// Farplane to cap the focus radius.
        /// </summary>
        private static Camera _instance;
        /// <summary>
        /// Width divided by height, written only by Adjust; both ortho window heights are derived
        /// from it.
        /// </summary>
        private float _fAspectRatio = 1.0f;
        /// <summary>
        /// Far clipping distance; in Exploration_Orbit the eye is also placed half this distance
        /// behind the target along the heading.
        /// </summary>
        private float _fFarPlane = 600.0f;
        private float _fFieldOfView = MathHelper.PiOver4;
        /// <summary>
        /// Near clipping distance; the map camera's minimum height is the model top plus twice this
        /// value.
        /// </summary>
        private float _fNearPlane = 1.5f;
        /// <summary>
        /// Orthographic window of the Topological map view, in model units; the height is kept
        /// equal to width divided by the aspect ratio.
        /// </summary>
        private float _fOrthoWindowHeight = 500;
        private float _fOrthoWindowWidth = 260;
        /// <summary>
        /// Orthographic window used by Exploration_Orbit; UpdateViewMatrix recomputes both sizes
        /// from _fOrthoPlaneZoom and the heading.
        /// </summary>
        private float _fOrthoPlaneWindowHeight = 600;
        private float _fOrthoPlaneWindowWidth = 600;
        /// <summary>
        /// Offset added to the Exploration_Orbit window width; the Mode setter estimates it from
        /// the terrain and Zoom shifts it.
        /// </summary>
        private float _fOrthoPlaneZoom = 1;
        /// <summary>
        /// Map-view position; readonly, so mode switches and moves change its coordinates in place
        /// rather than replacing the object.
        /// </summary>
        private readonly Location _locOrthoPosition = new Location();
        /// <summary>
        /// Position for the perspective modes and Custom; InitView and Reset may replace the whole
        /// object.
        /// </summary>
        private Location _locPerspectivePosition = new Location();
        /// <summary>
        /// Clipping state (BoundingFrustum and the block rectangle) depends on both the view and
        /// the projection, so it is cleared whenever either is cleared.
        /// </summary>
        private bool _bIsClippingValid;
        private bool _bIsProjectionValid;
        private bool _bIsViewValid;
        /// <summary>
        /// Map-view up vector, which is the heading shown as screen-up; its vertical component is
        /// kept at zero by the code that writes it.
        /// </summary>
        private SlimMath.Vector3 _vecOrthoUp = new SlimMath.Vector3(0, 0, 1);
        /// <summary>
        /// Perspective up vector; Reset sets it back to UpDirection.
        /// </summary>
        private SlimMath.Vector3 _vecPerspectiveUp = new SlimMath.Vector3(0, 1, 0);
        private readonly BasicRuntime _runtime;
        
        /// <summary>
        /// Copy of the model bounds taken by InitView; the map position is confined to its
        /// footprint and held above its top.
        /// </summary>
        private BoundingBox3D _bbModel;
        /// <summary>
        /// True once a start position usable by Reset exists; InitStartPos and InitView decide it.
        /// </summary>
        private bool _bStartLocationSet;
        private Location _locStart;
        private Location _locStartTargetLookAt;

        /// <summary>
        /// Both stay null until InitView; UpdateFrustumBox returns early while either is null, and
        /// the Mode setter skips its position transfers while the block manager is null.
        /// </summary>
        private GraphicsDevice _dxDevice;
        private BlockManager _blockManager;
        /// <summary>
        /// Monitor lock guarding the matrix rebuilds; callers that already hold it pass bLock false
        /// to the update methods.
        /// </summary>
        private readonly object _lockUpdates = new object();
        private Matrix _matProjection;
        private Matrix _matView;
        private Matrix _matWorld;
        private CameraMode _mode;
        /// <summary>
        /// Last height correction applied in walk mode; CorrectPedestrianHeight compares each new
        /// correction with it to damp sudden jumps, and mode or height changes reset it to zero.
        /// </summary>
        private float _fPreviousHeightCorrection;
        /// <summary>
        /// Desired eye height above the surface hit below the camera in Exploration_Walk.
        /// </summary>
        private float _fPedestrianHeight;
        /// <summary>
        /// Heading toward the stereo focal point, computed by StereoAdjust and used in place of
        /// _vecDirection while StereoEnabled is true.
        /// </summary>
        private SlimMath.Vector3 _vecStereoDirection;

        /// <summary>
        /// Created on the first clipping update and then updated in place by assigning its Matrix.
        /// </summary>
        internal BoundingFrustum BoundingFrustum { get; set; }
        /// <summary>
        /// When true, the view matrices use _vecStereoDirection instead of _vecDirection.
        /// </summary>
        internal bool StereoEnabled { get; set; }
        private SlimMath.Vector3 _vecDirection;
        /// <summary>
        /// Block-grid rectangle covering the frustum after trimming to the block and grid ranges;
        /// the Min/Max bound properties expose it, its Y being the second grid axis.
        /// </summary>
        private RectangleBlockGrid _rectViewFrustum;
        /// <summary>
        /// The same rectangle before trimming, exposed through the internal *Untrimmed properties.
        /// </summary>
        private RectangleBlockGrid _rectViewFrustumUntrimmed;

        /// <summary>
        /// Parameter set for the move-blocking collision checks in Zoom and Modify.
        /// </summary>
        private static readonly CollisionParam CollisionDetectionParam =
            new CollisionParam(true, true, false, true, true, true);
        /// <summary>
        /// The two sets CorrectPedestrianHeight uses: the first for the downward ray, the second as
        /// a fallback when the first finds nothing.
        /// </summary>
        private static readonly CollisionParam CorrectPedestrianHeightParamTerrain = new CollisionParam(false, true, false);
        private static readonly CollisionParam CorrectPedestrianHeightParamBuilding = new CollisionParam(true, false, false);

        /// <summary>
        /// The bool argument asks listeners to force a render; it is true for mode, far plane,
        /// reset and model-load changes.
        /// </summary>
        public event EventHandler<EventArgs<bool>> CameraModified;
        /// <summary>
        /// The argument is the position before the change, not the new one.
        /// </summary>
        public event EventHandler<EventArgs<Location>> CameraPositionModified;
        public event EventHandler FrustumModified;
        /// <summary>
        /// The argument holds the previous width and height; Adjust raises it only when the size
        /// really changes.
        /// </summary>
        public event EventHandler<EventArgs<Pair<int>>> ViewPortModified;
        /// <summary>
        /// The argument is the new trimmed block rectangle of the view frustum.
        /// </summary>
        public event EventHandler<EventArgs<RectangleBlockGrid>> RoIModified;

        public int ViewportHeight { get; set; }
        public int ViewportWidth { get; set; }
        /// <summary>
        /// Supplies view, projection and world matrices in Custom mode; it must be set before Mode
        /// is switched to Custom.
        /// </summary>
        public ICameraMatrixProvider MatrixProvider { get; set; }

        /// <summary>
        /// Only clears flags; nothing is rebuilt and no event fires, so the next View or Projection
        /// read or clipping update does the work.
        /// </summary>
        public void InvalidateMatrices(bool bInvalidateView, bool bInvalidateProj)
        {
            if (bInvalidateView)
            {
                _bIsViewValid = false;
            }
            if (bInvalidateProj)
            {
                _bIsProjectionValid = false;
            }
            // Clipping is dropped whenever either matrix is now invalid, including one that was
            // already invalid before this call.
            if (_bIsClippingValid)
            {
                if (!_bIsViewValid || !_bIsProjectionValid)
                {
                    _bIsClippingValid = false;
                }
            }
        }
        /// <summary>
        /// Switching mode transfers position and heading between the perspective and map states,
        /// then invalidates everything and raises CameraModified with forced rendering and
        /// FrustumModified. Reset assigns the current mode to itself to rerun this transfer.
        /// </summary>
        public CameraMode Mode
        {
            get { return _mode; }
            set
            {
                // Captured under the old mode, so the position events raised below report where
                // the camera was before the switch.
                Location oldPos = Position;
                CameraMode oldMode = Mode;
                _mode = value;
                // A fresh mode starts walking corrections without comparing against a stale
                // previous correction.
                _fPreviousHeightCorrection = 0.0f;
                // Before InitView there is no block manager and only the mode field changes.
                if (_blockManager != null)
                {
                    switch (_mode)
                    {
                        case CameraMode.Exploration_Orbit:
                        case CameraMode.Exploration_Orbit_Model:
                        case CameraMode.Exploration_Walk:
                            // Coming from the map view, the horizontal coordinates are copied into
                            // the perspective position while its height is kept, and the
                            // horizontal part of the map heading becomes the horizontal part of
                            // the direction.
                            if (oldMode == CameraMode.Topological)
                            {
                                _locPerspectivePosition.ModelX = _locOrthoPosition.ModelX;
                                if (Location.UpAxis == CoordinateSystemAxis.Y)
                                {
                                    _locPerspectivePosition.ModelZ = _locOrthoPosition.ModelZ;
                                }
                                else
                                {
                                    _locPerspectivePosition.ModelY = _locOrthoPosition.ModelY;
                                }
                                FirePositionModifiedEvent(oldPos);
                                _vecDirection.X = _vecOrthoUp.X;
                                if (Location.UpAxis == CoordinateSystemAxis.Y)
                                {
                                    _vecDirection.Z = _vecOrthoUp.Z;
                                }
                                else
                                {
                                    _vecDirection.Y = _vecOrthoUp.Y;
                                }
                            }
                            // Walking snaps the eye to PedestrianHeight above the surface below
                            // and flattens the heading; for example, with Y up, (0.6, -0.8, 0)
                            // becomes (0.6, 0, 0) and then (1, 0, 0) after normalizing.
                            if (_mode == CameraMode.Exploration_Walk)
                            {
                                _fPreviousHeightCorrection = 0.0f;
                                var movedPosition = _locPerspectivePosition.Model;
                                CorrectPedestrianHeight(ref movedPosition);
                                _locPerspectivePosition.Model = movedPosition;
                                FirePositionModifiedEvent(oldPos);
                                if (Location.UpAxis == CoordinateSystemAxis.Y)
                                {
                                    _vecDirection = new SlimMath.Vector3(_vecDirection.X, 0.0f, _vecDirection.Z);
                                }
                                else
                                {
                                    _vecDirection = new SlimMath.Vector3(_vecDirection.X, _vecDirection.Y, 0.0f);
                                }
                                _vecDirection.Normalize();
                            }
                            // Exploration_Orbit renders orthographically, so its zoom is estimated
                            // from how wide the terrain looks at the screen middle under a
                            // temporary perspective view; the view built here is also stored in
                            // _matView. The device from InitView is dereferenced here.
                            if (_mode == CameraMode.Exploration_Orbit)
                            {
                                _fOrthoPlaneZoom = 0;
                                Matrix matView = _matView = Matrix.CreateLookAt(_locPerspectivePosition.Model.V(), (_locPerspectivePosition.Model + _vecDirection).V(), _vecPerspectiveUp.V());
                                Matrix matproj = Matrix.CreatePerspectiveFieldOfView(_fFieldOfView, _fAspectRatio, _fNearPlane, _fFarPlane);

                                // Find where the middle of the screen maps to in 3D
                                int h = _dxDevice.Viewport.Height;
                                // The viewport size gives the pixels whose rays are cast into the
                                // scene.
                                int w = _dxDevice.Viewport.Width;
                                float m;
                                if (Location.UpAxis == CoordinateSystemAxis.Y)
                                {
                                    m = _vecDirection.Y;
                                }
                                else
                                {
                                    m = _vecDirection.Z;
                                }

                                // Starting row shifted by the vertical component of the heading;
                                // with h = 800 and a component of -0.5 it is 400 - 200 = 200.
                                int hh = (int)(h / 2.0f + m * h / 2.0f);
                                SlimMath.Vector3 back = SlimMath.Vector3.Zero;
                                SlimMath.Vector3 front = SlimMath.Vector3.Zero;

                                // Where x = border, travel from the middle of the screen up/down until either in front of the camera or above the terrain
                                int x = (int)(0.05f * w);
                                // The rays are cast at columns 5% in from each side; for w = 1000
                                // these are x = 50 and xx = 950.
                                int xx = w - x;
                                bool collisiob = false, collisioo = false;

                                // Rows are tried alternately above and below hh at growing
                                // offsets: hh, hh-5, hh+10, hh-15, and so on, stopping once either
                                // column's ray hits or the offset reaches the screen height.
                                int step = 5, t = 0;
                                int dir_switch = -1;
                                while (!collisioo && !collisiob && t < h)
                                {
                                    int y = hh - dir_switch * t;
                                    dir_switch *= -1;
                                    t += step;

                                    // Rows outside the viewport are skipped, but they still use up
                                    // a step of the search.
                                    if (y >= 0 && y <= h)
                                    {
                                        // Unprojecting depths 0 and 1 of the same pixel gives the
                                        // ray's direction; the ray itself starts at the camera
                                        // position.
                                        Vector3 p1 = new Vector3(x, y, 0);
                                        Vector3 p2 = new Vector3(x, y, 1);
                                        p1 = _dxDevice.Viewport.Unproject(p1, matproj, matView, World);
                                        p2 = _dxDevice.Viewport.Unproject(p2, matproj, matView, World);
                                        SlimMath.Vector3 dir = (p2 - p1).V();
                                        dir.Normalize();
                                        float dist;
                                        // A hit point is the camera position plus the hit distance
                                        // along the normalized direction.
                                        collisiob = _blockManager.CollisionManager.Collision(new Ray(_locPerspectivePosition.Model, dir),
                                            new CollisionParam(true, true, false), out dist) != null;

                                        if (collisiob)
                                            back = _locPerspectivePosition.Model + dist * dir;

                                        Vector3 pp1 = new Vector3(xx, y, 0);
                                        Vector3 pp2 = new Vector3(xx, y, 1);
                                        pp1 = _dxDevice.Viewport.Unproject(pp1, matproj, matView, World);
                                        pp2 = _dxDevice.Viewport.Unproject(pp2, matproj, matView, World);
                                        SlimMath.Vector3 dir2 = (pp2 - pp1).V();
                                        dir2.Normalize();
                                        float dist2;
                                        collisioo = _blockManager.CollisionManager.Collision(new Ray(_locPerspectivePosition.Model, dir2), new CollisionParam(true, true, false), out dist2) !=
                                            null;

                                        if (collisioo)
                                            front = _locPerspectivePosition.Model + dist2 * dir2;
                                    }                                    
                                }

                                // The zoom is set only when both columns hit; for a hit span of
                                // 900 it becomes (900 - 700) / 2 = 100, otherwise it stays at the
                                // zero set above.
                                if (collisiob && collisioo)
                                {
                                    float distance = (back - front).Length;
                                    _fOrthoPlaneZoom = -700 + distance;
                                    _fOrthoPlaneZoom *= 0.5f;
                                }
                            }

                            break;
                        // Entering the map view copies the horizontal coordinates, and the height
                        // becomes the larger of the model top plus twice the near plane and the
                        // perspective Geo.Z; with a top of 120, a near plane of 1.5 and Geo.Z of
                        // 80 it is 123.
                        case CameraMode.Topological:
                            _locOrthoPosition.ModelX = _locPerspectivePosition.ModelX;
                            if (Location.UpAxis == CoordinateSystemAxis.Y)
                            {
                                var yMin = _bbModel.LeftUpperBack.ModelY + 2 * Nearplane;
                                _locOrthoPosition.ModelY = Math.Max(yMin, (float) _locPerspectivePosition.Geo.Z);
                                _locOrthoPosition.ModelZ = _locPerspectivePosition.ModelZ;
                            }
                            else
                            {
                                _locOrthoPosition.ModelY = _locPerspectivePosition.ModelY;
                                var zMin = _bbModel.LeftUpperBack.ModelZ + 2 * Nearplane;
                                _locOrthoPosition.ModelZ = Math.Max(zMin, (float)_locPerspectivePosition.Geo.Z);
                            }
                            FirePositionModifiedEvent(oldPos);
                            // The map is turned to match the horizontal part of the heading; the
                            // result is not normalized here.
                            _vecOrthoUp.X = _vecDirection.X;
                            if (Location.UpAxis == CoordinateSystemAxis.Y)
                            {
                                _vecOrthoUp.Y = 0;
                                _vecOrthoUp.Z = _vecDirection.Z;
                            }
                            else
                            {
                                _vecOrthoUp.Y = _vecDirection.Y;
                                _vecOrthoUp.Z = 0;
                            }
                            // Keeps the map window matched to the current aspect ratio.
                            _fOrthoWindowHeight = _fOrthoWindowWidth / _fAspectRatio;
                            break;
                        // _mode has already been assigned when this throws, and the invalidation
                        // and events below are skipped.
                        case CameraMode.Custom:
                            if (MatrixProvider == null)
                            {
                                throw new RuntimeException("Set MatrixProvider before changing CameraMode to " + _mode);
                            }
                            break;
                    }
                }
                // Every mode change invalidates all three states, since each mode builds its
                // matrices differently.
                _bIsProjectionValid = false;
                _bIsViewValid = false;
                _bIsClippingValid = false;
                FireCameraModifiedEvent(true);
                FireFrustumModifiedEvend();
            }
        }

        /// <summary>
        /// Height of the walking eye above the surface hit below it.
        /// </summary>
        public float PedestrianHeight
        {
            get { return _fPedestrianHeight; }
            set
            {
                // Negative values are ignored without an event.
                if (value < 0)
                {
                    return;
                }
                _fPedestrianHeight = value;
                // Also clears the damping history so the next correction is not judged against the
                // old height.
                _fPreviousHeightCorrection = 0.0f;
                // The camera is not moved here; the new height takes effect on the next walking
                // correction.
                if (_mode == CameraMode.Exploration_Walk)
                {
                    _bIsViewValid = false;
                    FireCameraModifiedEvent();
                }
            }
        }

        /// <summary>
        /// Sets the heading before the position, so a map-mode heading is in place when the
        /// position changes.
        /// </summary>
        public void SetPositionAndDirection(Location locPosition, SlimMath.Vector3 vecDirection)
        {
            try
            {
                // Suppresses CameraModified from the Direction and Position setters;
                // CameraPositionModified is still raised by the Position setter.
                _bFireModifiedEvent = false;
                Direction = vecDirection;
                Position = locPosition;
                FireCameraModifiedEvent();
            }
            finally
            {
                // Restored in finally so a throwing setter cannot leave the events muted.
                _bFireModifiedEvent = true;
            }
        }

        /// <summary>
        /// In the map view the heading is the map up vector, so reading and writing Direction there
        /// goes through _vecOrthoUp.
        /// </summary>
        public SlimMath.Vector3 Direction
        {
            get
            {
                // Returns the stored struct, so callers get their own copy of the vector.
                switch (_mode)
                {
                    case CameraMode.Exploration_Orbit:
                    case CameraMode.Exploration_Orbit_Model:
                    case CameraMode.Exploration_Walk:
                    case CameraMode.Custom:
                        return _vecDirection;
                    default:
                        return _vecOrthoUp;
                }
            }
            // Perspective and Custom modes filter the value: near-zero and near-vertical headings
            // are rejected once a heading exists, since a look-at along the up axis has no defined
            // orientation. In the map view the value is passed to Up. Rejected values return
            // before any event.
            set
            {
                switch (_mode)
                {
                    case CameraMode.Exploration_Orbit:
                    case CameraMode.Exploration_Orbit_Model:
                    case CameraMode.Exploration_Walk:
                    case CameraMode.Custom:
                        // Vectors shorter than this threshold cannot be normalized usefully and
                        // are ignored.
                        if (value.Length < 1.401e-42f)
                        {
                            return;
                        }
                        SlimMath.Vector3 direction = value;
                        direction.Normalize();
                        // A NaN after normalizing is kept out of the state: with no heading yet a
                        // near-vertical default is used, otherwise the value is dropped.
                        if (float.IsNaN(direction.X) || float.IsNaN(direction.Y) || float.IsNaN(direction.Z))
                        {
                            if (_vecDirection == SlimMath.Vector3.Zero)
                            {
                                if (Location.UpAxis == CoordinateSystemAxis.Y)
                                {
                                    // Comparisons with NaN are false, so this picks -1, looking
                                    // down, unless the component is a positive number; the 1e-3
                                    // tilt keeps it off the up axis.
                                    direction = new SlimMath.Vector3(0, direction.Y > 0 ? 1 : -1, 1e-3f);
                                }
                                else
                                {
                                    direction = new SlimMath.Vector3(0, 1e-3f, direction.Z > 0 ? 1 : -1);
                                }
                            }
                            else
                            {
                                return;
                            }
                        }
                        // Y-up test for a heading close to vertical: both horizontal components
                        // are within about 2e-3 of zero; for example (0.0005, -1, 0.0002) is
                        // rejected when a heading already exists.
                        if (Location.UpAxis == CoordinateSystemAxis.Y)
                        {
                            if (Math.Abs(direction.X - direction.Z) < 1e-3f && (Math.Abs(direction.X) < 1e-3f || Math.Abs(direction.Z) < 1e-3f))//collinear
                            {
                                // Only the very first heading, still zero, is replaced by a
                                // slightly tilted vertical one; later vertical requests leave the
                                // old heading.
                                if (_vecDirection == SlimMath.Vector3.Zero)
                                {
                                    direction = new SlimMath.Vector3(0, direction.Y > 0 ? 1 : -1, 1e-3f);
                                }
                                else
                                {
                                    return;
                                }
                                direction.Normalize();
                            }
                        }
                        else
                        {
                            // Same near-vertical test for Z up, using the X and Y components.
                            if (Math.Abs(direction.X - direction.Y) < 1e-3f)//collinear
                                {
                                    if (Math.Abs(direction.X) < 1e-3f || Math.Abs(direction.Y) < 1e-3f)
                                {
                                    if (_vecDirection == SlimMath.Vector3.Zero)
                                    {
                                        direction = new SlimMath.Vector3(0, 1e-3f, direction.Z > 0 ? 1 : -1);
                                    }
                                    else
                                    {
                                        return;
                                    }
                                    direction.Normalize();
                                }
                            }
                        }
                        // An accepted heading is stored normalized and invalidates the view.
                        _bIsViewValid = false;
                        _vecDirection = direction;
                        break;
                    // Up raises its own CameraModified, so the map view raises that event twice.
                    case CameraMode.Topological:
                        Up = value;
                        break;
                }
                FireCameraModifiedEvent();
            }
        }

        /// <summary>
        /// Returns the live model vector of the active position without cloning the Location.
        /// </summary>
        internal SlimMath.Vector3 PositionVector
        {
            get
            {
                switch (_mode)
                {
                    case CameraMode.Exploration_Orbit:
                    case CameraMode.Exploration_Orbit_Model:
                    case CameraMode.Exploration_Walk:
                    case CameraMode.Custom:
                        return _locPerspectivePosition.Model;
                    default:
                        return _locOrthoPosition.Model;
                }
            }
        }

        /// <summary>
        /// The getter clones, so changing the returned Location does not move the camera; assign
        /// Position to move it.
        /// </summary>
        public Location Position
        {
            get
            {
                switch (_mode)
                {
                    case CameraMode.Exploration_Orbit:
                    case CameraMode.Exploration_Orbit_Model:
                    case CameraMode.Exploration_Walk:
                    case CameraMode.Custom:
                        return _locPerspectivePosition.Clone();
                    default:
                        return _locOrthoPosition.Clone();
                }
            }

            // Only the model coordinates of the value are copied; the stored Location objects stay
            // the same, and an unchanged position raises no events.
            set
            {
                switch (_mode)
                {
                    case CameraMode.Exploration_Orbit:
                    case CameraMode.Exploration_Orbit_Model:
                    case CameraMode.Exploration_Walk:
                    case CameraMode.Custom:
                        if (_locPerspectivePosition.Model != value.Model)
                        {
                            Location oldPos = _locPerspectivePosition.Clone();
                            _locPerspectivePosition.Model = value.Model;
                            _bIsViewValid = false;
                            FireCameraModifiedEvent();
                            FirePositionModifiedEvent(oldPos);
                        }
                        break;
                    default:
                        // Map positions outside the model footprint are ignored without an event.
                        if (_locOrthoPosition.Model != value.Model)
                        {
                            Location oldPos = _locOrthoPosition.Clone();
                            if (Location.UpAxis == CoordinateSystemAxis.Y)
                            {
                                if (_bbModel.GetRectangle(CoordinateSystemPlane.XZ).Contains(value.Model))
                                {
                                    // The map camera can be raised but not lowered this way: at
                                    // height 123, a request for 50 keeps 123 and a request for 200
                                    // gives 200.
                                    float fMinY = _locOrthoPosition.ModelY;
                                    _locOrthoPosition.Model = value.Model;
                                    _locOrthoPosition.ModelY = Math.Max(fMinY, value.ModelY);
                                    _bIsViewValid = false;
                                    FireCameraModifiedEvent();
                                    FirePositionModifiedEvent(oldPos);
                                }
                            }
                            else
                            {
                                if (_bbModel.GetRectangle(CoordinateSystemPlane.XY).Contains(value.Model))
                                {
                                    float fMinZ = _locOrthoPosition.ModelZ;
                                    _locOrthoPosition.Model = value.Model;
                                    _locOrthoPosition.ModelZ = Math.Max(fMinZ, value.ModelZ);
                                    _bIsViewValid = false;
                                    FireCameraModifiedEvent();
                                    FirePositionModifiedEvent(oldPos);
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The horizontal axis that counts as north: +Z when Y is up, +Y when Z is up.
        /// </summary>
        public SlimMath.Vector3 NorthDirection { get { return Location.UpAxis == CoordinateSystemAxis.Y ? SlimMath.Vector3.UnitZ : SlimMath.Vector3.UnitY; } }

        /// <summary>
        /// Unit vector along the vertical axis of the current coordinate system.
        /// </summary>
        public SlimMath.Vector3 UpDirection { get { return Location.UpAxis == CoordinateSystemAxis.Y ? SlimMath.Vector3.UnitY : SlimMath.Vector3.UnitZ; } }

        /// <summary>
        /// Map view and perspective modes keep separate up vectors; this exposes the one for the
        /// current mode.
        /// </summary>
        public SlimMath.Vector3 Up
        {
            get
            {
                if (_mode == CameraMode.Topological)
                {
                    return _vecOrthoUp;
                }
                return _vecPerspectiveUp;
            }
            set
            {
                // In the map view the vertical component is zeroed and the vector is not
                // normalized.
                if (_mode == CameraMode.Topological)
                {
                    _vecOrthoUp = value;
                    if (Location.UpAxis == CoordinateSystemAxis.Y)
                    {
                        _vecOrthoUp.Y = 0;
                    }
                    else
                    {
                        _vecOrthoUp.Z = 0;
                    }
                }
                else
                {
                    // Perspective up vectors are normalized and invalidate the view.
                    _vecPerspectiveUp = value;
                    _vecPerspectiveUp.Normalize();
                    _bIsViewValid = false;
                }
                FireCameraModifiedEvent();
            }
        }

        /// <summary>
        /// Vertical angle of the perspective projection in radians.
        /// </summary>
        public float FieldOfView
        {
            get { return _fFieldOfView; }
            set
            {
                // Clamped to one degree up to pi; for example 0 becomes pi/180 and 4 becomes pi.
                _fFieldOfView = Math.Max(value, MathHelper.Pi / 180f);
                if (_fFieldOfView > Math.PI)
                {
                    _fFieldOfView = MathHelper.Pi;
                }
                _bIsViewValid = false;
                _bIsProjectionValid = false;
                _bIsClippingValid = false;
                FireCameraModifiedEvent();
                FireFrustumModifiedEvend();
            }
        }

        /// <summary>
        /// Non-positive values are ignored without an event.
        /// </summary>
        public float Nearplane
        {
            get { return _fNearPlane; }
            set
            {
                if (value > 0)
                {
                    _fNearPlane = value;
                    _bIsProjectionValid = false;
                    _bIsClippingValid = false;
                    FireCameraModifiedEvent();
                    FireFrustumModifiedEvend();
                }
            }
        }

        /// <summary>
        /// Values of 1 or less are ignored without an event; accepted values force rendering.
        /// </summary>
        public float Farplane
        {
            get { return _fFarPlane; }
            set
            {
                if (value > 1)
                {
                    _fFarPlane = value;
                    _bIsProjectionValid = false;
                    _bIsClippingValid = false;
                    FireCameraModifiedEvent(true);
                    FireFrustumModifiedEvend();
                }
            }
        }

	    /// <summary>
	    /// Builds a view matrix as if the camera were shifted by minus trans, without changing the
	    /// cached matrix or its flag.
	    /// </summary>
	    internal Matrix ViewWithOffset(SlimMath.Vector3 trans)
	    {
            return UpdateViewMatrix(trans);
	    }

        /// <summary>
        /// Rebuilds the cached view under the lock when it is invalid.
        /// </summary>
        internal Matrix View
        {
            get
            {
                if (!_bIsViewValid)
                {
                    UpdateViewMatrix(true);
                }
                return _matView;
            }
        }

        /// <summary>
        /// Rebuilds the cached projection under the lock when it is invalid.
        /// </summary>
        internal Matrix Projection
        {
            get
            {
                if (!_bIsProjectionValid)
                {
                    UpdateProjectionMatrix(true);
                }
                return _matProjection;
            }
        }

        /// <summary>
        /// Identity, set by the constructor, unless Custom mode has a provider.
        /// </summary>
        internal Matrix World { get { if (Mode == CameraMode.Custom && MatrixProvider != null) return MatrixProvider.GetWorld(); return _matWorld; } }

        /// <summary>
        /// The MaxZ and MinZ bounds come from the rectangle's Y, its second grid axis.
        /// </summary>
        public int MaxXBound
        {
            get { return _rectViewFrustum.MaxX; }
        }

        public int MaxZBound
        {
            get { return _rectViewFrustum.MaxY; }
        }

        public int MinXBound
        {
            get { return _rectViewFrustum.MinX; }
        }

        public int MinZBound
        {
            get { return _rectViewFrustum.MinY; }
        }

        /// <summary>
        /// When true, Zoom and Modify refuse moves in the perspective modes that would end closer
        /// than max(1, near plane) to the first hit.
        /// </summary>
        public bool CollisionDetection { get; set; }

        /// <summary>
        /// Clones so callers cannot change the stored start; null when none was given.
        /// </summary>
        public Location StartPosition
        {
            get
            {
                if (_locStart != null)
                {
                    return _locStart.Clone();
                }
                return null;
            }
        }

        public Location StartDirection
        {
            get
            {
                if (_locStartTargetLookAt != null)
                {
                    return _locStartTargetLookAt.Clone();
                }
                return null;
            }
        }
        /// <summary>
        /// Changed only through Adjust.
        /// </summary>
        public float AspectRatio
        {
            get { return _fAspectRatio; }
        }

        /// <summary>
        /// Untrimmed bounds may extend beyond the block and grid ranges.
        /// </summary>
        internal int MinXBoundUntrimmed
        {
            get { return _rectViewFrustumUntrimmed.MinX; }
        }

        internal int MinZBoundUntrimmed
        {
            get { return _rectViewFrustumUntrimmed.MinY; }
        }

        internal int MaxXBoundUntrimmed
        {
            get { return _rectViewFrustumUntrimmed.MaxX; }
        }

        internal int MaxZBoundUntrimmed
        {
            get { return _rectViewFrustumUntrimmed.MaxY; }
        }
        
        /// <summary>
        /// The runtime is needed later for model queries and the fog check in the projection.
        /// </summary>
        protected internal Camera(BasicRuntime runtime)
        {
            // The newest camera replaces any earlier one for the static focus helper.
            _instance = this;
            _runtime = runtime;
            _matWorld = Matrix.Identity;
            _mode = CameraMode.Exploration_Orbit_Model;
            _fPedestrianHeight = 1.8f;
            _fFieldOfView = Convert.ToSingle(Math.PI / 4);
            // Clears any subscribers of the event.
            CameraModified = null;
            CollisionDetection = false;

            // The clipping update runs before InitView, so UpdateFrustumBox returns early and the
            // rectangles stay empty.
            ClearRect();
            UpdateClippingMatrix(true);
        }

        /// <summary>
        /// Rebroadcasts the current state after a model load; the position event receives the
        /// current position as its old position.
        /// </summary>
        internal void FireOnModelLoaded()
        {
            FirePositionModifiedEvent(Position);
            FireFrustumModifiedEvend();
            FireCameraModifiedEvent(true);
            FireRoIModifiedEvent(_rectViewFrustum);
        }

        /// <summary>
        /// Assigns the fields directly, bypassing the Direction and Up setters, so the vectors are
        /// stored as passed, without normalization or the near-vertical checks.
        /// </summary>
        protected internal Camera(BasicRuntime runtime, SlimMath.Vector3 vecPos, SlimMath.Vector3 vecDir, SlimMath.Vector3 vecUp)
            : this(runtime)
        {
            _locPerspectivePosition.Model = vecPos;
            _vecDirection = vecDir;
            _vecPerspectiveUp = vecUp;
            UpdateClippingMatrix(true);
        }

        /// <summary>
        /// Replaces both rectangles with empty ones without raising RoIModified.
        /// </summary>
        internal void ClearRect()
        {
            _rectViewFrustum = new RectangleBlockGrid();
            _rectViewFrustumUntrimmed = new RectangleBlockGrid();
        }

        /// <summary>
        /// Visibility of the whole block's box.
        /// </summary>
        public bool IsBlockVisible(IBlock block)
        {
            return IsBlockVisible(block.Box);
        }

        /// <summary>
        /// Tests a bounding sphere on the box centre; for a box from (0,0,0) to (100,20,100) the
        /// centre is (50,10,50) and the half-diagonal about 71.4, and the radius is the larger of
        /// that and BlockRadius.
        /// </summary>
        public bool IsBlockVisible(IModelBox box)
        {
            UpdateClippingMatrix(true);
            SlimMath.Vector3 vecCenter = box.LowerLeft + (box.UpperRight - box.LowerLeft) * 0.5f;
            float fRadius = Math.Max(_blockManager.BlockRadius, (box.LowerLeft - vecCenter).Length);
            return IsSphereInViewFrustum(vecCenter, fRadius);
        }

        /// <summary>
        /// Loaded geometry is tested segment by segment; an unloaded block falls back to a sphere
        /// at the estimated segment centre.
        /// </summary>
        public bool IsSegmentVisible(IBlock block, LocalSegmentIdx idx)
        {
            UpdateClippingMatrix(true);
            BlockGeometry bgeo;
            // The dictionary is locked for the lookup only; the geometry is used after the lock is
            // released.
            lock (_blockManager.BlocksLoaded)
                _blockManager.BlocksLoaded.TryGetValue(block.BlockIdx, out bgeo);
            if (bgeo != null)
            {
                bool[] enabledVariants = _blockManager.ModelLoader.Model.EnabledVariants;
                // Any non-empty segment of an enabled variant, from any of the geometry's Urls,
                // whose sphere meets the frustum makes the segment visible.
                for (int v = 0; v < enabledVariants.Length; ++v)
                {
                    if (enabledVariants[v])
                    {
                        foreach (var u in bgeo.Urls)
                        {
                            Segment segm = bgeo.GetSegment(v, idx, u);
                            if (segm != null && segm.VertexCount > 0)
                            {
                                float fRadius = Math.Max(_blockManager.SegmentRadius, segm.GeometryBox.SphereRadius);
                                if (IsSphereInViewFrustum(segm.GeometryBox.CenterVector, fRadius))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                // Loaded geometry with no visible non-empty segment counts as invisible, even when
                // no segment data is present.
                return false;
            }
            // The index's Y is the second horizontal axis whatever the up axis is.
            int iX = idx.X;
            int iZ = idx.Y;
            SlimMath.Vector3 lowerleft = new SlimMath.Vector3(block.Box.LowerLeft.X,
                                                       block.Box.LowerLeft.Y,
                                                       block.Box.LowerLeft.Z);
            // Cell centres lie at odd multiples of half a segment; with a dimension of 50 and iX =
            // 2 the offset is 125, the middle of the third cell. The vertical coordinate is the
            // middle of the block.
            lowerleft.X += (1 + 2 * iX) * _blockManager.SegmentDimension / 2;
            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
                lowerleft.Y += (block.Box.UpperRight.Y - block.Box.LowerLeft.Y) / 2;
                lowerleft.Z += (1 + 2 * iZ) * _blockManager.SegmentDimension / 2;
            }
            else
            {
                lowerleft.Y += (1 + 2 * iZ) * _blockManager.SegmentDimension / 2;
                lowerleft.Z += (block.Box.UpperRight.Z - block.Box.LowerLeft.Z) / 2;
            }
            return IsSphereInViewFrustum(lowerleft, _blockManager.SegmentRadius);
        }
        /// <summary>
        /// Same scheme as IsSegmentVisible for TIN tiles; the fallback sphere uses TileDimension as
        /// its radius.
        /// </summary>
        public bool IsTileVisible(IBlock block, LocalTileIdx idx)
        {
            UpdateClippingMatrix(true);
            BlockGeometry bgeo;
            lock (_blockManager.BlocksLoaded)
                _blockManager.BlocksLoaded.TryGetValue(block.BlockIdx, out bgeo);
            if (bgeo != null)
            {
                bool[] enabledVariants = _blockManager.ModelLoader.Model.EnabledVariants;
                for (int v = 0; v < enabledVariants.Length; ++v)
                {
                    if (enabledVariants[v])
                    {
                        foreach (var u in bgeo.Urls)
                        {
                            TINTile tinf = bgeo.GetTINTile(v, idx, u);
                            if (tinf != null && tinf.VertexCount > 0)
                            {
                                float fRadius = Math.Max(_blockManager.TileRadius, tinf.GeometryBox.SphereRadius);
                                if (IsSphereInViewFrustum(tinf.GeometryBox.CenterVector, fRadius))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }
            int iX = idx.X;
            int iZ = idx.Y;
            SlimMath.Vector3 lowerleft = new SlimMath.Vector3(block.Box.LowerLeft.X,
                                                       block.Box.LowerLeft.Y,
                                                       block.Box.LowerLeft.Z);
            lowerleft.X += (1 + 2 * iX) * _blockManager.TileDimension / 2;
            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
                lowerleft.Y += (block.Box.UpperRight.Y - block.Box.LowerLeft.Y) / 2;
                lowerleft.Z += (1 + 2 * iZ) * _blockManager.TileDimension / 2;
            }
            else
            {
                lowerleft.Y += (1 + 2 * iZ) * _blockManager.TileDimension / 2;
                lowerleft.Z += (block.Box.UpperRight.Z - block.Box.LowerLeft.Z) / 2;
            }

            return IsSphereInViewFrustum(lowerleft, _blockManager.TileDimension);
        }

        /// <summary>
        /// Height of the camera above the ground below it, or null when no model is loaded, the
        /// camera's Geo.Z is negative, the ground lookup is invalid, or the camera is not above the
        /// ground.
        /// </summary>
        public float? GetCameraHeightAboveGround()
        {
            if (_runtime != null && _runtime.IsModelLoaded)
            {
                var loc = Position;
                if (loc.Geo.Z < 0)
                {
                    return null;
                }
                HeightReturnQuality returnQuality;
                float groundHeightAtCameraPos = _runtime.Model.GetLevelAboveMeanSea(loc, out returnQuality);
                if (returnQuality != HeightReturnQuality.Invalid)
                {
                    float diff = (float)loc.Geo.Z - groundHeightAtCameraPos;
                    // Geo.Z 150 over ground at 120 gives 30; zero or negative differences give
                    // null.
                    if (diff > 0)
                    {
                        return diff;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Distance from the camera to the centre of the block's box.
        /// </summary>
        public float GetDistanceToCam(IBlock block)
        {
            return GetDistanceToCam(block.Box);
        }

        /// <summary>
        /// Returns 0 when the block index is unknown, the same value as a camera exactly at the
        /// centre.
        /// </summary>
        public float GetDistanceToCam(BlockIdx idx)
        {
            float dist = 0.0f;
            IBlock block;
            if (_blockManager.Blocks.TryGetValue(idx, out block))
            {
                dist = GetDistanceToCam(block.Box);
            }
            return dist;
        }

        /// <summary>
        /// Straight-line distance from the active mode's position to the box centre.
        /// </summary>
        public float GetDistanceToCam(IModelBox box)
        {
            SlimMath.Vector3 vecCenter = box.LowerLeft + (box.UpperRight - box.LowerLeft) * 0.5f;
            return (PositionVector - vecCenter).Length;
        }

        /// <summary>
        /// Uses the centre of the first non-empty tile found among enabled variants and Urls, not
        /// the nearest one; without one it uses the estimated tile centre as in IsTileVisible.
        /// </summary>
        public float GetDistanceToCam_streaming(IBlock block, LocalTileIdx idx)
        {
            BlockGeometry bgeo;
            lock (_blockManager.BlocksLoaded)
                _blockManager.BlocksLoaded.TryGetValue(block.BlockIdx, out bgeo);

            if (bgeo != null)
            {
                bool[] enabledVariants = _blockManager.ModelLoader.Model.EnabledVariants;
                for (int v = 0; v < enabledVariants.Length; ++v)
                {
                    if (enabledVariants[v])
                    {
                        foreach (var u in bgeo.Urls)
                        {
                            TINTile tinf = bgeo.GetTINTile(v, idx, u);
                            if (tinf != null && tinf.VertexCount > 0)
                            {                                
                                return (PositionVector - tinf.GeometryBox.CenterVector).Length;
                            }
                        }
                    }
                }
            }

            int iX = idx.X;
            int iZ = idx.Y;
            SlimMath.Vector3 lowerleft = new SlimMath.Vector3(block.Box.LowerLeft.X,
                                                       block.Box.LowerLeft.Y,
                                                       block.Box.LowerLeft.Z);
            lowerleft.X += (1 + 2 * iX) * _blockManager.TileDimension / 2;
            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
                lowerleft.Y += (block.Box.UpperRight.Y - block.Box.LowerLeft.Y) / 2;
                lowerleft.Z += (1 + 2 * iZ) * _blockManager.TileDimension / 2;
            }
            else
            {
                lowerleft.Y += (1 + 2 * iZ) * _blockManager.TileDimension / 2;
                lowerleft.Z += (block.Box.UpperRight.Z - block.Box.LowerLeft.Z) / 2;
            }

            return (PositionVector - lowerleft).Length;
        }

        /// <summary>
        /// Segment counterpart of the tile distance above, with the same fallback.
        /// </summary>
        public float GetDistanceToCam_streaming(IBlock block, LocalSegmentIdx idx)
        {
            BlockGeometry bgeo;
            lock (_blockManager.BlocksLoaded)
                _blockManager.BlocksLoaded.TryGetValue(block.BlockIdx, out bgeo);

            if (bgeo != null)
            {
                bool[] enabledVariants = _blockManager.ModelLoader.Model.EnabledVariants;
                for (int v = 0; v < enabledVariants.Length; ++v)
                {
                    if (enabledVariants[v])
                    {
                        foreach (var u in bgeo.Urls)
                        {                            
                            Segment segm = bgeo.GetSegment(v, idx, u);
                            if (segm != null && segm.VertexCount > 0)
                            {
                                return (PositionVector - segm.GeometryBox.CenterVector).Length;
                            }
                        }
                    }
                }
            }

            int iX = idx.X;
            int iZ = idx.Y;
            SlimMath.Vector3 lowerleft = new SlimMath.Vector3(block.Box.LowerLeft.X,
                                                       block.Box.LowerLeft.Y,
                                                       block.Box.LowerLeft.Z);
            lowerleft.X += (1 + 2 * iX) * _blockManager.SegmentDimension / 2;
            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
                lowerleft.Y += (block.Box.UpperRight.Y - block.Box.LowerLeft.Y) / 2;
                lowerleft.Z += (1 + 2 * iZ) * _blockManager.SegmentDimension / 2;
            }
            else
            {
                lowerleft.Y += (1 + 2 * iZ) * _blockManager.SegmentDimension / 2;
                lowerleft.Z += (block.Box.UpperRight.Z - block.Box.LowerLeft.Z) / 2;
            }

            return (PositionVector - lowerleft).Length;
        }

        /// <summary>
        /// Goes through the setters, so in the map view the footprint limit still applies and the
        /// heading becomes the map up vector.
        /// </summary>
        public void FocusBox(BoundingBox3D box)
        {
            Location pos;
            SlimMath.Vector3 dir;
            GetFocusBoxValues(box, out pos, out dir);
            Position = pos;
            Direction = dir;
        }

        /// <summary>
        /// Starts from the current position and takes the north option from FlightService.
        /// </summary>
        public void GetFocusBoxValues(BoundingBox3D box, out Location locPosition, out SlimMath.Vector3 vecDirection)
        {
            GetFocusBoxValues(box, Position, out locPosition, out vecDirection, FlightService.OrientateNorthAfterNavigation);
        }

        /// <summary>
        /// Static so it can be used without a camera. The Farplane cap reads the most recently
        /// constructed camera, if there is one.
        /// </summary>
        /// <param name="forcePerspective">The values are those of the perspective camera, whatever
        /// mode the camera is in; a caller that sets up a new view asks for that explicitly.</param>
        public static void GetFocusBoxValues(BoundingBox3D box, Location start, out Location locPosition, out SlimMath.Vector3 vecDirection, bool bOrientateNorthAfterNavigation = false, bool forcePerspective = false)
        {
            // The radius is capped at a quarter of the far plane; the height is at least
            // max(radius, 5, box height) and the distance twice the radius but at least 5. For
            // radius 40, far plane 600 and box height 30: height 40, distance 80.
            SlimMath.Vector3 center = box.Center.Model;
            var radius = box.SphereRadius;
            if (_instance != null && radius > _instance.Farplane / 4.0f)
            {
                radius = _instance.Farplane / 4.0f;
            }
            var height = Math.Max(Math.Max(radius, 5.0f), box.Height);
            var distance = Math.Max(5.0f, (0.5f + 1.5f) * radius);

            SlimMath.Vector3 camPos;
            // use north if no position is passed via function
            if (bOrientateNorthAfterNavigation || start == null)
            {
                // Looks north: the eye sits distance units along -Z from the centre.
                camPos = center - new SlimMath.Vector3(0, 0, distance);
            }
            else
            {
                // Moves along the line from start to centre and stops distance short of the
                // centre; starting 300 away it moves 220, starting 50 away the length is -30 and
                // it backs off to 80.
                SlimMath.Vector3 dir = center - start.Model;
                float length = dir.Length - distance;
                dir.Normalize();
                dir *= length;
                camPos = start.Model + dir;
            }
            // The Y component is then overwritten with the centre's Y plus the height, and the
            // heading points from there to the centre.
            camPos.Y = center.Y + height;
            vecDirection = center - camPos;
            vecDirection.Normalize();
            locPosition = (new Location(camPos));
        }

        /// <summary>
        /// A point on the frustum boundary counts as inside.
        /// </summary>
        internal bool IsPointInViewFrustum(SlimMath.Vector3 vecPos)
        {
            UpdateClippingMatrix(true);
            return BoundingFrustum.Contains(vecPos.V()) != ContainmentType.Disjoint;
        }

        /// <summary>
        /// Partial overlap counts as visible; only Disjoint is rejected.
        /// </summary>
        internal bool IsBoxInViewFrustum(BoundingBox3D box)
        {
            return IsBoxInViewFrustum(box.vecLeftLowerFront, box.vecRightUpperBack);
        }

        internal bool IsBoxInViewFrustum(SlimMath.Vector3 vecLeftLowerFront, SlimMath.Vector3 vecRightUpperBack)
        {
            UpdateClippingMatrix(true);
            var box = new Microsoft.Xna.Framework.BoundingBox(vecLeftLowerFront.V(), vecRightUpperBack.V());
            return BoundingFrustum.Contains(box) != ContainmentType.Disjoint;
        }

        /// <summary>
        /// Virtual so a derived camera can change the sphere test used by the block, segment and
        /// tile checks.
        /// </summary>
        internal virtual bool IsSphereInViewFrustum(SlimMath.Vector3 vecPos, float fRadius)
        {
            UpdateClippingMatrix(true);
            var sphere = new Microsoft.Xna.Framework.BoundingSphere(vecPos.V(), fRadius);
            return BoundingFrustum.Contains(sphere) != ContainmentType.Disjoint;
        }

        /// <summary>
        /// Negative Geo.Z on the start or its look target is read as height above ground and
        /// resolved against the model; Reset runs once a usable start exists.
        /// </summary>
        internal void InitStartPos()
        {
            // Runs when no start is set yet or either point still has a negative height.
            if (!_bStartLocationSet || 
                (_locStart != null && _locStart.Geo.Z < 0) ||
                _locStartTargetLookAt != null && _locStartTargetLookAt.Geo.Z < 0)
            {
                if (_locStart != null)
                {
                    // A ground height of exactly zero is treated as missing data and the point is
                    // left unresolved.
                    if (_locStart.Geo.Z < 0 && _blockManager != null && _blockManager.ModelLoader != null && _blockManager.ModelLoader.Model != null)
                    {
                        float newH = _blockManager.ModelLoader.Model.GetLevelAboveMeanSea(_locStart);
                        if (Math.Abs(newH - 0) > float.Epsilon)
                        {
                            // The point is raised to ground minus its negative height; ground at
                            // 100 with Geo.Z = -2 gives 102.
                            var diff = (decimal)newH - _locStart.Geo.Z;
                            _locStart = new Location(_locStart.Geo.X, _locStart.Geo.Y, diff);
                            _bStartLocationSet = true;
                        }
                    }
                    // Without a look target the camera looks one unit north of the start.
                    if (_locStartTargetLookAt == null)
                    {
                        _locStartTargetLookAt = new Location(_locStart.Model + (Location.UpAxis == CoordinateSystemAxis.Y ? SlimMath.Vector3.UnitZ : SlimMath.Vector3.UnitY));
                    }
                    if (_locStartTargetLookAt.Geo.Z < 0 && _blockManager != null && _blockManager.ModelLoader != null && _blockManager.ModelLoader.Model != null)
                    {
                        float newH = _blockManager.ModelLoader.Model.GetLevelAboveMeanSea(_locStartTargetLookAt);
                        if (Math.Abs(newH - 0) > float.Epsilon)
                        {
                            var diff = (decimal)newH - _locStartTargetLookAt.Geo.Z;
                            _locStartTargetLookAt = new Location(_locStartTargetLookAt.Geo.X, _locStartTargetLookAt.Geo.Y, diff);
                            _bStartLocationSet = true;
                        }
                    }
                    // Both points with non-negative heights (the target strictly positive) also
                    // count as a usable start.
                    _bStartLocationSet |= (_locStart.Geo.Z >= 0 && _locStartTargetLookAt.Geo.Z > 0);
                    if (_bStartLocationSet)
                    {
                        Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Must run before the mode switches, walking and visibility queries that use the device
        /// and block manager.
        /// </summary>
        internal void InitView(GraphicsDevice dxDevice, BlockManager blockManager, BoundingBox3D bbModel, Location locStart, Location locStartLookAtTarget)
        {
            _dxDevice = dxDevice;
            _blockManager = blockManager;
            // A copy, so later changes to the model's box do not move the camera's limits.
            _bbModel = new BoundingBox3D(bbModel);

            if (locStart != null)
            {
                // The given Location object itself becomes the perspective position, not a clone.
                _locPerspectivePosition = locStart;
                if (locStartLookAtTarget != null)
                {
                    Direction = locStartLookAtTarget.Model - locStart.Model;
                }
            }

            // A start is taken as set when it differs, by this comparison, from the model's own
            // StartPosition.
            _bStartLocationSet = locStart != blockManager.ModelLoader.Model.StartPosition;
            _locStart = locStart;
            _locStartTargetLookAt = locStartLookAtTarget;

            // May already call Reset; the Reset below then runs again with the heading reset to
            // north.
            InitStartPos();
            // Reset derives the map (Topological) view's up vector from this heading, which a camera
            // first used in the map view never got; a perspective start sets it again in Reset.
            _vecDirection = NorthDirection;
            Reset();

            // Tells listeners the frustum may have changed for the new model.
            FireFrustumModifiedEvend();
        }

        /// <summary>
        /// Recomputes the perspective position and heading from the start data, resynchronises the
        /// map state, restores the default map zoom, and raises the position and forced-render
        /// events.
        /// </summary>
        public void Reset()
        {
            // Captured before anything moves so the position event reports the earlier place.
            Location oldPos = Position;

            
            // With a usable start, a new Location is built from its geographic coordinates.
            if (_bStartLocationSet)
            {
                _locPerspectivePosition = new Location(_locStart.Geo);
                if (_locStartTargetLookAt != null)
                {
                    Direction = (_locStartTargetLookAt.Model - _locStart.Model);
                }
                else
                {
                    Direction = NorthDirection;
                }                
            }
            else if (_bbModel != null)
            {
                // Without a usable start, missing coordinates fall back to 0 and the height on the
                // up axis to the model's top.
                if (Location.UpAxis == CoordinateSystemAxis.Y)
                {
                    float startX = _locStart != null ? _locStart.ModelX : 0;
                    float startY = _locStart != null ? _locStart.ModelY : _bbModel.RightUpperBack.Model.Y;
                    float startZ = _locStart != null ? _locStart.ModelZ : 0;
                    _locPerspectivePosition.Model = new SlimMath.Vector3(startX, startY, startZ);
                    Direction = _locStartTargetLookAt == null ? NorthDirection : _locStartTargetLookAt.Model - _locPerspectivePosition.Model;
                }
                else
                {
                    float startX = _locStart != null ? _locStart.ModelX : 0;
                    float startY = _locStart != null ? _locStart.ModelY : 0;
                    float startZ = _locStart != null ? _locStart.ModelZ : _bbModel.RightUpperBack.Model.Z;
                    _locPerspectivePosition.Model = new SlimMath.Vector3(startX, startY, startZ);
                    Direction = _locStartTargetLookAt == null ? NorthDirection : _locStartTargetLookAt.Model - _locPerspectivePosition.Model;
                }                
            }
            else
            {
                // With no bounds at all the camera sits at the origin facing north; the field is
                // set directly, skipping the Direction checks.
                _locPerspectivePosition.Model = new SlimMath.Vector3(0, 0, 0);
                _vecDirection = NorthDirection;
            }

            // The perspective up vector is set back to the vertical axis.
            _vecPerspectiveUp = UpDirection;

            // Reapplies the current mode's transfer: walking snaps to the ground, orbit
            // re-estimates its zoom, the map copies the position.
            Mode = _mode;

            // The map height is then set to the model top plus twice the near plane, or 200
            // without bounds, overriding the transfer.
            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
                _locOrthoPosition.ModelX = _locPerspectivePosition.ModelX;
                _locOrthoPosition.ModelY = _bbModel != null ? _bbModel.LeftUpperBack.ModelY + 2 * Nearplane : 200;
                _locOrthoPosition.ModelZ = _locPerspectivePosition.ModelZ;
            }
            else
            {
                _locOrthoPosition.ModelX = _locPerspectivePosition.ModelX;
                _locOrthoPosition.ModelY = _locPerspectivePosition.ModelY;
                _locOrthoPosition.ModelZ = _bbModel != null ? _bbModel.LeftUpperBack.ModelZ + 2 * Nearplane : 200;
            }
            // The map is turned to the horizontal part of the heading.
            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
                _vecOrthoUp.X = _vecDirection.X;
                _vecOrthoUp.Y = 0;
                _vecOrthoUp.Z = _vecDirection.Z;
            }
            else
            {
                _vecOrthoUp.X = _vecDirection.X;
                _vecOrthoUp.Y = _vecDirection.Y;
                _vecOrthoUp.Z = 0;
            }
            // Default map zoom: a window 260 units wide.
            _fOrthoWindowWidth = 260;
            _fOrthoWindowHeight = _fOrthoWindowWidth / _fAspectRatio;
            _bIsViewValid = false;
            _bIsProjectionValid = false;
            _bIsClippingValid = false;
            FirePositionModifiedEvent(oldPos);
            FireCameraModifiedEvent(true);
        }

        /// <summary>
        /// Positive factors move forward in the perspective modes and narrow the map window; with
        /// bMode and a pixel (x, y) the move follows the pick ray through that pixel, or the map
        /// keeps the terrain point under it fixed.
        /// </summary>
        public void Zoom(float fFactor, bool bMode = false, int x = -1, int y = -1)
        {
            Location oldPos;
            SlimMath.Vector3 pDir;
            switch (_mode)
            {
                case CameraMode.Exploration_Orbit:
                case CameraMode.Exploration_Orbit_Model:
                case CameraMode.Exploration_Walk:
                case CameraMode.Custom:
                    oldPos = Position;
                    pDir = _vecDirection;
                    // The pick ray replaces the heading only when a pixel is given and a model is
                    // loaded.
                    if (bMode && x != -1 && y != -1 && _runtime.IsModelLoaded)
                    {
                        Location l;
                        _runtime.Model.GetPickRay(x, y, out l, out pDir);
                    }
                    SlimMath.Vector3 newpos = PositionVector + pDir * fFactor;
                    // Walking keeps the eye at pedestrian height after the move.
                    if (_mode == CameraMode.Exploration_Walk)
                    {
                        CorrectPedestrianHeight(ref newpos);
                    }
                    SlimMath.Vector3 movement = newpos - PositionVector;
                    float fDistance;
                    if (CollisionDetection && _blockManager != null && _blockManager.CollisionManager.Collision(new Ray(PositionVector, movement), CollisionDetectionParam, out fDistance) != null)
                    {
                        float diff = (newpos - PositionVector).Length;
                        // With a hit 10 units away and a near plane of 1.5, any move longer than
                        // 8.5 is refused; a refused move returns before any event.
                        if (diff > fDistance - Math.Max(1.0f, _fNearPlane))
                        {
                            return;
                        }
                    }
                    _locPerspectivePosition.Model = newpos;

                    _bIsViewValid = false;
                    FirePositionModifiedEvent(oldPos);
                    break;
                // The map view zooms by resizing the orthographic window, not by moving the
                // camera.
                case CameraMode.Topological:
                    Location pointOnTerrain = null;
                    if (bMode && x != -1 && y != -1 && _runtime.IsModelLoaded)
                    {
                        _runtime.Model.GetPickRay(x, y, out pointOnTerrain, out pDir);
                    }
                    // We directly do the orthographic zoom
                    float newWindowWidth = _fOrthoWindowWidth - 2.0f * fFactor;
                    // Windows narrower than 10 units are refused, so zooming in stops there; 260
                    // with a factor of 20 gives 220.
                    if (newWindowWidth < 10)
                    {
                        return;
                    }
                    _fOrthoWindowWidth = newWindowWidth;
                    _fOrthoWindowHeight = _fOrthoWindowWidth / _fAspectRatio;
                    _bIsProjectionValid = false;
                    _bIsViewValid = false;

                    // Check if the location of the mouse click corresponds to the new position
                    Location mousePointOnTerrain = null;
                    // The terrain point under the cursor is picked again after the resize, and the
                    // camera is shifted by the difference so the same point stays under the
                    // cursor.
                    if (bMode && x != -1 && y != -1 && _runtime.IsModelLoaded)
                    {
                        _runtime.Model.GetPickRay(x, y, out mousePointOnTerrain, out pDir);
                        var diff = mousePointOnTerrain - pointOnTerrain;
                        // Goes through the Position setter, so the footprint limit and the
                        // no-lowering rule apply.
                        Position -= diff;
                    }
                    break;
            }
            // Exploration_Orbit also narrows its orthographic window; a factor of 10 reduces the
            // zoom offset by 25.
            if (_mode == CameraMode.Exploration_Orbit)
            {
                _fOrthoPlaneZoom -= 2.5f * fFactor;
            }
            _bIsViewValid = false;
            FireCameraModifiedEvent();
        }

        /// <summary>
        /// Applies pitch, then yaw, then a move relative to the resulting heading; walking re-snaps
        /// to the ground and collision can cancel the move. Pitch is applied only in the
        /// perspective modes and Custom.
        /// </summary>
        public void Modify(float fMoveUpDown, float fMoveLeftRight, float fMoveForwardBackward, float fLookLeftRight, float fLookUpDown)
        {
            Vector3 rotaxis;
            Matrix rot;

            #region "Looking above/below"
            if (Math.Abs(fLookUpDown) > Single.Epsilon)
            {
                switch (_mode)
                {
                    case CameraMode.Exploration_Orbit:
                    case CameraMode.Exploration_Orbit_Model:
                    case CameraMode.Exploration_Walk:
                    case CameraMode.Custom:
                        // Pitches about the camera's right axis, direction cross up; the Direction
                        // setter rejects results near vertical.
                        rotaxis = Vector3.Cross(_vecDirection.V(), _vecPerspectiveUp.V());
                        rot = Matrix.CreateFromAxisAngle(rotaxis, fLookUpDown);
                        Direction = Vector3.Transform(_vecDirection.V(), rot).V();

                        // The angle between the heading and its horizontal projection is clamped
                        // to the limit by rotating back the excess.
                        if (Location.UpAxis == CoordinateSystemAxis.Y)
                        {
                            var dirCorr = new SlimMath.Vector3(_vecDirection.X, 0, _vecDirection.Z);
                            // A vertical heading has a zero-length projection; nudging X keeps the
                            // division finite.
                            if (Math.Abs(dirCorr.X - dirCorr.Z) < Single.Epsilon && Math.Abs(dirCorr.X) < Single.Epsilon)
                            {
                                dirCorr.X = Single.Epsilon;
                            }
                            float fAngle = (float)Math.Acos(SlimMath.Vector3.Dot(dirCorr, _vecDirection) / (dirCorr.Length * _vecDirection.Length));
                            if (_vecDirection.Y > 0 && fAngle > 1.5358897f)// 88° 
                            {
                                rot = Matrix.CreateFromAxisAngle(rotaxis, 1.5358897f - fAngle);
                                _vecDirection = Vector3.Transform(_vecDirection.V(), rot).V();
                            }
                            if (_vecDirection.Y < 0 && fAngle > 1.5358897f)
                            {
                                rot = Matrix.CreateFromAxisAngle(rotaxis, fAngle - 1.5358897f);
                                _vecDirection = Vector3.Transform(_vecDirection.V(), rot).V();
                            }
                        }
                        else
                        {
                            var dirCorr = new SlimMath.Vector3(_vecDirection.X, _vecDirection.Y, 0);
                            if (Math.Abs(dirCorr.X - dirCorr.Y) < Single.Epsilon && Math.Abs(dirCorr.X) < Single.Epsilon)
                            {
                                dirCorr.X = Single.Epsilon;
                            }
                            float fAngle = (float)Math.Acos(SlimMath.Vector3.Dot(dirCorr, _vecDirection) / (dirCorr.Length * _vecDirection.Length));
                            if (_vecDirection.Z > 0 && fAngle > 1.5358897f)
                            {
                                rot = Matrix.CreateFromAxisAngle(rotaxis, 1.5358897f - fAngle);
                                _vecDirection = Vector3.Transform(_vecDirection.V(), rot).V();
                            }
                            if (_vecDirection.Z < 0 && fAngle > 1.5358897f)
                            {
                                rot = Matrix.CreateFromAxisAngle(rotaxis, fAngle - 1.5358897f);
                                _vecDirection = Vector3.Transform(_vecDirection.V(), rot).V();
                            }
                        }
                        break;
                }

            }
            #endregion
            #region "Looking left/right"
            if (Math.Abs(fLookLeftRight) > Single.Epsilon)
            {
                // Yaw turns about the vertical axis; the map view turns its up vector, and Custom
                // headings are not turned.
                rot = Location.UpAxis == CoordinateSystemAxis.Y ? Matrix.CreateRotationY(fLookLeftRight) : Matrix.CreateRotationZ(fLookLeftRight);
                switch (_mode)
                {
                    case CameraMode.Exploration_Orbit:
                    case CameraMode.Exploration_Orbit_Model:
                    case CameraMode.Exploration_Walk:
                        _vecDirection = Vector3.Transform(_vecDirection.V(), rot).V();
                        break;
                    case CameraMode.Topological:
                        _vecOrthoUp = Vector3.Transform(_vecOrthoUp.V(), rot).V();
                        break;
                }
            }
            #endregion

            // Clears the drift from the rotations; the view is invalidated at the end.
            _vecDirection.Normalize();
            Location oldPos = Position;
            SlimMath.Vector3 up;
            // rotaxis now holds the forward vector: the heading in perspective modes, straight
            // down in the map view.
            switch (_mode)
            {
                case CameraMode.Exploration_Orbit:
                case CameraMode.Exploration_Orbit_Model:
                case CameraMode.Exploration_Walk:
                case CameraMode.Custom:
                    rotaxis = _vecDirection.V();
                    up = _vecPerspectiveUp;
                    break;
                default:
                    rotaxis = OrthoDirection.V();
                    up = _vecOrthoUp;
                    break;
            }
            // Starts from the current position and accumulates the requested offsets.
            SlimMath.Vector3 movement = PositionVector;
            bool fDidMove = false;
            #region "Moving up/down"
            // Height changes apply to the orbit modes and Custom; walking and the map view ignore
            // the offset but still count it as a move, so walking re-snaps.
            if (Math.Abs(fMoveUpDown) > Single.Epsilon)
            {
                switch (_mode)
                {
                    case CameraMode.Exploration_Orbit:
                    case CameraMode.Exploration_Orbit_Model:
                    case CameraMode.Custom:
                        if (Location.UpAxis == CoordinateSystemAxis.Y)
                        {
                            movement += new SlimMath.Vector3(0, fMoveUpDown, 0);
                        }
                        else
                        {
                            movement += new SlimMath.Vector3(0, 0, fMoveUpDown);
                        }
                        break;
                }
                fDidMove = true;
            }
            #endregion

            #region "Moving left/right"
            // forward cross up points to the right, so positive values move left; for forward
            // (0,0,-1) and up (0,1,0) the right vector is (1,0,0).
            if (Math.Abs(fMoveLeftRight) > Single.Epsilon)
            {
                SlimMath.Vector3 local = SlimMath.Vector3.Cross(rotaxis.V(), up);
                local.Normalize();
                movement -= fMoveLeftRight * local;
                fDidMove = true;
            }
            #endregion

            #region "Moving forward/backward"
            // Forward moves follow the horizontal part of the heading, or the map up vector in the
            // map view.
            if (Math.Abs(fMoveForwardBackward) > Single.Epsilon)
            {
                SlimMath.Vector3 movementDir;
                if (Location.UpAxis == CoordinateSystemAxis.Y)
                {
                    movementDir = _mode == CameraMode.Topological ? _vecOrthoUp : new SlimMath.Vector3(rotaxis.X, 0, rotaxis.Z);
                }
                else
                {
                    movementDir = _mode == CameraMode.Topological ? _vecOrthoUp : new SlimMath.Vector3(rotaxis.X, rotaxis.Y, 0);
                }
                movementDir.Normalize();
                movement += fMoveForwardBackward * movementDir;
                fDidMove = true;
            }
            #endregion

            if (fDidMove && _mode == CameraMode.Exploration_Walk)
            {
                CorrectPedestrianHeight(ref movement);
            }

            // rotaxis is reused as the movement vector for the collision ray.
            rotaxis = (movement - PositionVector).V();
            float fDistance;
            CollisionParam colParam = CollisionDetectionParam;
            // No collision check happens in the map view.
            if (_mode != CameraMode.Topological && CollisionDetection && _blockManager != null &&
                _blockManager.CollisionManager.Collision(new Ray(PositionVector, rotaxis.V()), colParam, out fDistance) != null)
            {
                float diff = (movement - PositionVector).Length;
                if (diff > fDistance - Math.Max(1.0f, _fNearPlane))
                {
                    return;
                }
            }

            switch (_mode)
            {
                case CameraMode.Exploration_Orbit:
                case CameraMode.Exploration_Orbit_Model:
                case CameraMode.Exploration_Walk:
                case CameraMode.Custom:
                    _locPerspectivePosition.Model = movement;
                    break;
                // The map position is assigned directly, without the footprint limit of the
                // Position setter.
                case CameraMode.Topological:
                    _locOrthoPosition.Model = movement;
                    break;
            }

            // A position event is raised only for a requested move; pure rotations raise just
            // CameraModified.
            if (fDidMove)
            {
                FirePositionModifiedEvent(oldPos);
            }
            _bIsViewValid = false;
            FireCameraModifiedEvent();
        }

        /// <summary>
        /// The map camera looks straight down the vertical axis; Down is the same vector, used by
        /// the ground rays.
        /// </summary>
        private static readonly SlimMath.Vector3 OrthoDirectionY=new SlimMath.Vector3(0, -1, 0);
        private static readonly SlimMath.Vector3 OrthoDirectionZ=new SlimMath.Vector3(0, 0, -1);
        private static readonly SlimMath.Vector3 DownZ = new SlimMath.Vector3(0, 0, -1);
        private static readonly SlimMath.Vector3 DownY = new SlimMath.Vector3(0, -1, 0);
        private static SlimMath.Vector3 OrthoDirection { get { return Location.UpAxis == CoordinateSystemAxis.Y ? OrthoDirectionY : OrthoDirectionZ; } }
        private static SlimMath.Vector3 Down { get { return Location.UpAxis == CoordinateSystemAxis.Y ? DownY : DownZ; } }

        /// <summary>
        /// Casts a ray down from the model's top at the position's horizontal coordinates and moves
        /// the position so it ends PedestrianHeight above the first hit; with no hit the height is
        /// unchanged.
        /// </summary>
        private void CorrectPedestrianHeight(ref SlimMath.Vector3 vecPosition)
        {
            // Without a model nothing is cast and the position stays as passed.
            if (_blockManager.ModelLoader == null || _blockManager.ModelLoader.Model == null)
            {
                return;
            }

            float fDistance, fHeightCorrection;

            float fVal = 0;
            float fCurCorr = 0;
            SlimMath.Vector3 pos = vecPosition;

            // fCurCorr is the drop from the model top to the current height, removed from the ray
            // distance to measure from the current height instead.
            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
                fVal = pos.Y;
                pos.Y = _blockManager.ModelLoader.Model.BoundingBox.vecLeftUpperBack.Y;
                fCurCorr = pos.Y - fVal;
            }
            else
            {
                fVal = pos.Z;
                pos.Z = _blockManager.ModelLoader.Model.BoundingBox.vecLeftUpperBack.Z;
                fCurCorr = pos.Z - fVal;
            }

            // Worked case: top 100, eye at 12, ground at 10: ray distance 90, fCurCorr 88,
            // distance 2, correction 2 - 1.8 = 0.2, new height 11.8.
            IObjectId obj = _blockManager.CollisionManager.Collision(new Ray(pos, Down), CorrectPedestrianHeightParamTerrain, out fDistance);
            fDistance = fDistance - fCurCorr;

            // The second parameter set is tried only when the first ray finds nothing.
            if (obj == null)
            {
                if (_blockManager.CollisionManager.Collision(new Ray(pos, Down), CorrectPedestrianHeightParamBuilding, out fDistance) == null)
                {
                    fHeightCorrection = 0;
                }
                else
                {
                    fDistance -= fCurCorr;
                    fHeightCorrection = fDistance - PedestrianHeight;
                }
            }
            else
            {
                fHeightCorrection = fDistance - PedestrianHeight;
            }
            // A correction over 2 units that differs in size by more than 2 from a non-zero
            // previous one is replaced by the previous one; previous 0.5 and new 5 keep 0.5.
            if (Math.Abs(Math.Abs(fHeightCorrection) - Math.Abs(_fPreviousHeightCorrection)) > 2
                && Math.Abs(_fPreviousHeightCorrection - 0) > Single.Epsilon && Math.Abs(fHeightCorrection) > 2)
            {
                fHeightCorrection = _fPreviousHeightCorrection;
            }
            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
                vecPosition.Y -= fHeightCorrection;
            }
            else
            {
                vecPosition.Z -= fHeightCorrection;
            }
            // Remembered so the next call can damp a jump.
            _fPreviousHeightCorrection = fHeightCorrection;
        }

        #region Internal updates
        /// <summary>
        /// Holds the lock for the whole update and returns a copy, so callers cannot change the
        /// stored rectangle.
        /// </summary>
        internal RectangleBlockGrid GetFrustumBlockBounds()
        {
            RectangleBlockGrid rect;
            lock (_lockUpdates)
            {
                UpdateClippingMatrix(false);
                rect = new RectangleBlockGrid(_rectViewFrustum);
            }
            return rect;
        }

        /// <summary>
        /// Builds the frustum corners used for shadows from the cached view without revalidating
        /// it; the map view and orbit use the map window, the perspective modes use fRange as the
        /// far distance.
        /// </summary>
        internal void GetShadowFrustum(float fRange, out Vector3[] arrCorners, out Matrix matProjection)
        {
            if (Mode == CameraMode.Topological || Mode == CameraMode.Exploration_Orbit)
            {
                matProjection = Matrix.CreateOrthographic(_fOrthoWindowWidth, _fOrthoWindowHeight, _fNearPlane, _fFarPlane);
            }
            else
            {
                matProjection = Matrix.CreatePerspectiveFieldOfView(FieldOfView, AspectRatio, Nearplane, fRange);
            }
            // XNA returns the eight corners of the combined view and projection frustum.
            BoundingFrustum boundingFrustum = new BoundingFrustum(_matView * matProjection);
            arrCorners = boundingFrustum.GetCorners();
        }

        /// <summary>
        /// Turns the frustum's model-space extent into a range of block indices and raises
        /// RoIModified when that range changes.
        /// </summary>
        protected void UpdateFrustumBox(SlimMath.Vector3 positionVec, BoundingFrustum boundingFrustum)
        {
            // Does nothing before InitView.
            if (_dxDevice == null || _blockManager == null)
            {
                return;
            }

            // Starts from the camera position so the eye is inside the bounds even when the
            // frustum is missing.
            Vector3 min;
            Vector3 max;
            min = positionVec.V();
            max = min;
            if (boundingFrustum != null)
            {
                Vector3[] corners = boundingFrustum.GetCorners();
                for (int m = 0; m < corners.Length; ++m)
                {
                    min = Vector3.Min(corners[m], min);
                    max = Vector3.Max(corners[m], max);
                }
            }

            #region Calculate the bounds

            // Pads by half a block, rounded up; a block dimension of 125 gives 63.
            float fDx = (float)Math.Ceiling(_blockManager.BlockDimension / 2.0f);

            int segOffset = 0;
            min.X -= fDx;
            max.X += fDx;
            BlockIdx idxLower;
            BlockIdx idxUpper;
            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
                min.Z -= fDx;
                max.Z += fDx;
                idxLower = _blockManager.GetBlockSegmentIdx(new SlimMath.Vector3(min.X, 0, min.Z)).Block;
                idxUpper = _blockManager.GetBlockSegmentIdx(new SlimMath.Vector3(max.X, 0, max.Z)).Block;
            }
            else
            {
                min.Y -= fDx;
                max.Y += fDx;
                idxLower = _blockManager.GetBlockSegmentIdx(new SlimMath.Vector3(min.X, min.Y, 0)).Block;
                idxUpper = _blockManager.GetBlockSegmentIdx(new SlimMath.Vector3(max.X, max.Y, 0)).Block;
            }

            // Stored before trimming.
            _rectViewFrustumUntrimmed = new RectangleBlockGrid(idxLower, idxUpper);

            // segOffset is zero, so the block-trimmed and grid-trimmed copies start from the same
            // indices.
            int testMinX = idxLower.X - segOffset;
            int testMinZ = idxLower.Y - segOffset;
            int testMaxX = idxUpper.X + segOffset;
            int testMaxZ = idxUpper.Y + segOffset;
            int gridMinX = testMinX;
            int gridMinZ = testMinZ;
            int gridMaxX = testMaxX;
            int gridMaxZ = testMaxZ;
            _blockManager.TrimBlockIndex(ref testMinX, ref testMinZ);
            _blockManager.TrimBlockIndex(ref testMaxX, ref testMaxZ);

            _blockManager.TrimGridIndex(ref gridMinX, ref gridMinZ);
            _blockManager.TrimGridIndex(ref gridMaxX, ref gridMaxZ);

            // The result spans both trimmed ranges: the smaller minimum and larger maximum on each
            // axis.
            BlockIdx newMinIdx = new BlockIdx(Math.Min(testMinX, gridMinX), Math.Min(testMinZ, gridMinZ));
            BlockIdx newMaxIdx = new BlockIdx(Math.Max(testMaxX, gridMaxX), Math.Max(testMaxZ, gridMaxZ));
            RectangleBlockGrid rect = _rectViewFrustum;
            // Listeners hear only real changes.
            if (rect.MinX != newMinIdx.X || rect.MinY != newMinIdx.Y || rect.MaxX != newMaxIdx.X || rect.MaxY != newMaxIdx.Y)
            {
                _rectViewFrustum = rect = new RectangleBlockGrid(newMinIdx, newMaxIdx);
                FireRoIModifiedEvent(rect);
            }
            #endregion
        }

        /// <summary>
        /// Stateless variant used by ViewWithOffset: the same camera as the cached view, moved by
        /// minus trans, computed in double before narrowing to float.
        /// </summary>
        protected Matrix UpdateViewMatrix(SlimMath.Vector3 trans)
        {
            double x = -trans.X;
            double y = -trans.Y;
            double z = -trans.Z;
            switch (_mode)
            {
                case CameraMode.Exploration_Orbit_Model:
                case CameraMode.Exploration_Walk:
                    x += _locPerspectivePosition.Model.X;
                    y += _locPerspectivePosition.Model.Y;
                    z += _locPerspectivePosition.Model.Z;
                    var v0 = new Vector3((float)x, (float)y, (float)z);
                    return Matrix.CreateLookAt(v0, v0 + (StereoEnabled ? _vecStereoDirection : _vecDirection).V(), _vecPerspectiveUp.V());
                // The orbit eye sits half the far plane behind the position, looking at it.
                case CameraMode.Exploration_Orbit:
                    var dirVec = (StereoEnabled ? _vecStereoDirection : _vecDirection).V();
                    x += _locPerspectivePosition.Model.X;
                    y += _locPerspectivePosition.Model.Y;
                    z += _locPerspectivePosition.Model.Z;
                    var v = new Vector3((float)x, (float)y, (float)z);
                    return Matrix.CreateLookAt(v - (dirVec) * (_fFarPlane / 2.0f), v, _vecPerspectiveUp.V());
                // The map camera looks straight down at its position projected to height zero,
                // with the target shifted by the same offset.
                case CameraMode.Topological:
                    SlimMath.Vector3 ground = _locOrthoPosition.Model;

                    if (Location.UpAxis == CoordinateSystemAxis.Y)
                    {
                        ground.Y = 0;
                    }
                    else
                    {
                        ground.Z = 0;
                    }
                    var target = new Vector3((float)(x + ground.X), (float)(y + ground.Y), (float)(z + ground.Z));
                    x += _locOrthoPosition.Model.X;
                    y += _locOrthoPosition.Model.Y;
                    z += _locOrthoPosition.Model.Z;
                    var v2 = new Vector3((float)x, (float)y, (float)z);
                    return Matrix.CreateLookAt(v2, target, _vecOrthoUp.V());
            }
            // Custom mode reaches this throw.
            throw new NotImplementedException(_mode.ToString());
        }

        /// <summary>
        /// Rebuilds _matView when it is invalid; bLock is false when the caller already holds
        /// _lockUpdates.
        /// </summary>
        protected virtual void UpdateViewMatrix(bool bLock)
        {
            if (!_bIsViewValid)
            {
                if (bLock)
                {
                    Monitor.Enter(_lockUpdates);
                }
                try
                {
                    switch (_mode)
                    {
                        case CameraMode.Exploration_Orbit_Model:
                        case CameraMode.Exploration_Walk:
                            _matView = Matrix.CreateLookAt(_locPerspectivePosition.Model.V(), (_locPerspectivePosition.Model +
                                    (StereoEnabled ? _vecStereoDirection : _vecDirection)).V(),
                                _vecPerspectiveUp.V());
                            break;
                        // Orbit also resizes its orthographic window from the zoom and heading, so
                        // its projection is rebuilt together with the view.
                        case CameraMode.Exploration_Orbit:
                            var dir2 = StereoEnabled ? _vecStereoDirection : _vecDirection;
                            _matView = Matrix.CreateLookAt((_locPerspectivePosition.Model - dir2 * (_fFarPlane / 2.0f)).V(), _locPerspectivePosition.Model.V(),
                                _vecPerspectiveUp.V());

                            // Zoom Level Hack
                            float depthDif = 0.7f * _vecDirection.Y;

                            float longestDim = 0.3f * (float)Math.Tan(_fFieldOfView / 2) * (_fNearPlane + (_fFarPlane / 2));

                            longestDim = 700;
                            // Width is (700 + zoom) times (1 + 0.7 times the Y component of the
                            // heading); zoom 100 with Y = -0.5 gives 800 times 0.65 = 520, and the
                            // height is width divided by the aspect ratio.
                            _fOrthoPlaneWindowWidth = longestDim;
                            _fOrthoPlaneWindowWidth += _fOrthoPlaneZoom;
                            _fOrthoPlaneWindowWidth += depthDif * _fOrthoPlaneWindowWidth;
                            _fOrthoPlaneWindowHeight = _fOrthoPlaneWindowWidth / _fAspectRatio;

                            _bIsProjectionValid = false;
                            UpdateProjectionMatrix(false);
                            break;
                        case CameraMode.Topological:
                            Vector3 remnant = _locOrthoPosition.Model.V();
                            if (Location.UpAxis == CoordinateSystemAxis.Y)
                            {
                                remnant.Y = 0;
                            }
                            else
                            {
                                remnant.Z = 0;
                            }
                            _matView = Matrix.CreateLookAt(_locOrthoPosition.Model.V(), remnant, _vecOrthoUp.V());
                            break;
                        // Without a provider the previous matrix stays but is marked valid.
                        case CameraMode.Custom:
                            ICameraMatrixProvider provider = MatrixProvider;
                            if (provider != null)
                            {
                                _matView = provider.GetView(_locPerspectivePosition, StereoEnabled ? _vecStereoDirection : _vecDirection);
                            }
                            break;
                    }
                    // Every rebuilt view makes the clipping state stale.
                    _bIsViewValid = true;
                    _bIsClippingValid = false;
                }
                finally
                {
                    if (bLock)
                    {
                        Monitor.Exit(_lockUpdates);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds _matProjection when it is invalid, under the lock unless the caller holds it.
        /// </summary>
        protected virtual void UpdateProjectionMatrix(bool bLock)
        {
            if (!_bIsProjectionValid)
            {
                if (bLock)
                {
                    Monitor.Enter(_lockUpdates);
                }
                try
                {
                    switch (_mode)
                    {
                        // Both the map view and orbit are orthographic, each with its own window.
                        case CameraMode.Topological:
                            _matProjection = Matrix.CreateOrthographic(_fOrthoWindowWidth, _fOrthoWindowHeight, _fNearPlane, _fFarPlane);
                            break;
                        case CameraMode.Exploration_Orbit:
                            _matProjection = Matrix.CreateOrthographic(_fOrthoPlaneWindowWidth, _fOrthoPlaneWindowHeight, _fNearPlane, _fFarPlane);
                            break;
                        case CameraMode.Exploration_Orbit_Model:
                        case CameraMode.Exploration_Walk:
                            // With fog enabled the far distance grows by 100.
                            _matProjection = Matrix.CreatePerspectiveFieldOfView(_fFieldOfView, _fAspectRatio, _fNearPlane, _fFarPlane +
                                (_runtime.EnvironmentManager != null && _runtime.EnvironmentManager.CurrentEnvironment.FogEnabled ? 100 : 0));
                            break;
                        case CameraMode.Custom:
                            ICameraMatrixProvider provider = MatrixProvider;
                            if (provider != null)
                            {
                                _matProjection = provider.GetProjection();
                            }
                            break;
                    }
                    // Every rebuilt projection makes the clipping state stale.
                    _bIsProjectionValid = true;
                    _bIsClippingValid = false;
                }
                finally
                {
                    if (bLock)
                    {
                        Monitor.Exit(_lockUpdates);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds any stale matrices inside the lock, refreshes BoundingFrustum, then updates the
        /// block rectangle after the lock is released.
        /// </summary>
        internal void UpdateClippingMatrix(bool bLock)
        {
            // Checks all three flags, so a cleared view or projection flag alone also forces the
            // update.
            if (!_bIsClippingValid || !_bIsProjectionValid || !_bIsViewValid)
            {
                if (bLock)
                {
                    Monitor.Enter(_lockUpdates);
                }
                SlimMath.Vector3 vecPos;
                BoundingFrustum boundingFrustum;
                try
                {
                    // UPDATE THESE MATRICES
                    if (!_bIsViewValid)
                    {
                        UpdateViewMatrix(false);
                    }
                    if (!_bIsProjectionValid)
                    {
                        UpdateProjectionMatrix(false);
                    }
                    // XNA's row-vector order: view first, then projection.
                    Matrix matClipping = _matView * _matProjection;

                    // UPDATE BOUNDING FRUSTUM
                    if (BoundingFrustum == null)
                    {
                        // Later updates reuse the same frustum object.
                        BoundingFrustum = new BoundingFrustum(matClipping);
                    }
                    else
                    {
                        BoundingFrustum.Matrix = matClipping;
                    }
                    // Captured inside the lock so the block update works from a matching pair.
                    vecPos = PositionVector;
                    boundingFrustum = BoundingFrustum;

                    _bIsClippingValid = true;
                }
                finally
                {
                    if (bLock)
                    {
                        Monitor.Exit(_lockUpdates);
                    }
                }
                // Runs outside the lock when this call took it; from GetFrustumBlockBounds it runs
                // while the caller still holds it.
                UpdateFrustumBox(vecPos, boundingFrustum);
            }
        }
        #endregion

        /// <summary>
        /// Gated by _bFireModifiedEvent, unlike the other raisers.
        /// </summary>
        private void FireCameraModifiedEvent(bool bForceRendering = false)
        {
            if (CameraModified != null && _bFireModifiedEvent)
            {
                CameraModified(this, new EventArgs<bool>(bForceRendering));
            }
        }

        /// <summary>
        /// Raised for any subscriber; the argument is the earlier position.
        /// </summary>
        private void FirePositionModifiedEvent(Location oldPosition)
        {
            if (CameraPositionModified != null)
            {
                CameraPositionModified(this, new EventArgs<Location>(oldPosition));
            }
        }

        /// <summary>
        /// Sends null as the event arguments.
        /// </summary>
        private void FireFrustumModifiedEvend()
        {
            if (FrustumModified != null)
            {
                FrustumModified(this, null);
            }
        }

        /// <summary>
        /// Carries the new trimmed rectangle.
        /// </summary>
        private void FireRoIModifiedEvent(RectangleBlockGrid frust)
        {
            if (RoIModified != null)
            {
                RoIModified(this, new EventArgs<RectangleBlockGrid>(frust));
            }
        }

        /// <summary>
        /// Carries the previous viewport size.
        /// </summary>
        private void FireViewPortChanged(Pair<int> oldViewPort)
        {
            if (ViewPortModified != null)
            {
                ViewPortModified(this, new EventArgs<Pair<int>>(oldViewPort));
            }
        }

        /// Adjust the aspect ratio
        public void Adjust(int iWidth, int iHeight)
        {
            // Records the old size only when it changes, so ViewPortModified is raised only for
            // real resizes and after CameraModified.
            Pair<int> oldViewPort = null;
            if (iWidth != ViewportWidth || iHeight != ViewportHeight)
            {
                oldViewPort = new Pair<int>(ViewportWidth, ViewportHeight);
            }
            ViewportWidth = iWidth;
            ViewportHeight = iHeight;
            // Float division does not throw, so a zero height yields an infinite or NaN ratio;
            // 1600 by 900 gives about 1.778.
            _fAspectRatio = (((float)iWidth) / ((float)iHeight));
            // The map window height follows the ratio; a width of 260 at 1.778 gives 146.25.
            if (_mode == CameraMode.Topological || _mode == CameraMode.Exploration_Orbit)
            {
                _fOrthoWindowHeight = _fOrthoWindowWidth / _fAspectRatio;
            }
            // A new ratio changes the projection, so all three states are invalidated.
            _bIsViewValid = false;
            _bIsProjectionValid = false;
            _bIsClippingValid = false;
            FireCameraModifiedEvent();
            if (oldViewPort != null)
            {
                FireViewPortChanged(oldViewPort);
            }
        }

        /// <summary>
        /// Shifts the eye sideways by fOffset for one stereo view and, in Exploration_Orbit_Model
        /// and Walk, aims it at the point fFocalDistance ahead of the original position. It
        /// invalidates the view but raises no CameraModified.
        /// </summary>
        internal void StereoAdjust(float fOffset, float fFocalDistance)
        {
            // Captured before the shift for the position event.
            var oldLoc = Position;
            SlimMath.Vector3 rotaxis = PositionVector;
            // Only those two modes use the perspective heading and up vector; the others use
            // straight down and the map up vector.
            SlimMath.Vector3 dir = Mode == CameraMode.Exploration_Orbit_Model ||
                                        Mode == CameraMode.Exploration_Walk
                                        ? _vecDirection
                                        : OrthoDirection;
            SlimMath.Vector3 up = Mode == CameraMode.Exploration_Orbit_Model ||
                                       Mode == CameraMode.Exploration_Walk
                                       ? _vecPerspectiveUp
                                       : _vecOrthoUp;
            // Right vector; subtracting it moves the eye left by fOffset.
            SlimMath.Vector3 local = SlimMath.Vector3.Cross(dir, up);
            local.Normalize();

            SlimMath.Vector3 pos = PositionVector;
            pos -= fOffset * local;
            // Orbit and Custom take the shifted position without re-aiming.
            switch (_mode)
            {
                case CameraMode.Exploration_Orbit:
                case CameraMode.Exploration_Orbit_Model:
                case CameraMode.Exploration_Walk:
                case CameraMode.Custom:
                    _locPerspectivePosition.Model = pos;
                    break;
                // A shifted map position outside the footprint is ignored, and an accepted one is
                // placed at the model top plus twice the near plane.
                default:
                    if (Location.UpAxis == CoordinateSystemAxis.Y)
                    {
                        if (_bbModel.GetRectangle(CoordinateSystemPlane.XZ).Contains(pos))
                        {
                            _locOrthoPosition.Model = pos;
                            _locOrthoPosition.ModelY = _bbModel.LeftUpperBack.ModelY + 2 * Nearplane;
                        }
                    }
                    else
                    {
                        if (_bbModel.GetRectangle(CoordinateSystemPlane.XY).Contains(pos))
                        {
                            _locOrthoPosition.Model = pos;
                            _locOrthoPosition.ModelZ = _bbModel.LeftUpperBack.ModelZ + 2 * Nearplane;
                        }
                    }
                    break;
            }
            FirePositionModifiedEvent(oldLoc);
            // Eye at the origin facing (0,0,-1), offset 0.03, focal distance 10: the new eye is
            // (-0.03,0,0) and the stereo heading is normalize(0.03, 0, -10).
            if (_mode == CameraMode.Exploration_Orbit_Model ||
                _mode == CameraMode.Exploration_Walk)
            {
                dir.Normalize();
                dir = rotaxis + fFocalDistance * dir -
                                pos;
                dir.Normalize();
                _vecStereoDirection = dir;
            }
            // The view rebuild picks up _vecStereoDirection when StereoEnabled is true.
            _bIsViewValid = false;
        }
    }
}
