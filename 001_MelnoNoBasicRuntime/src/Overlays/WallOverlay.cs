using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using Shared.Classes;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.CCF;
using Microsoft.Xna.Framework;
using SlimMath;
using MelnoNo.BasicRuntime.Utils;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Vector3 = SlimMath.Vector3;
using Ray = SlimMath.Ray;

namespace MelnoNo.BasicRuntime.Overlays
{
	/// <summary>
	/// A closed wall chain through corner points. Each consecutive pair, plus the last-to-first
	/// pair, gets one matrix in WallMatrices.
	/// </summary>
	public class WallOverlay : Overlay
	{

		private IList<Location> _listNodes;
		#region public accessors
		/// <summary>
		/// Exposes the live list; GetPoints returns clones.
		/// </summary>
		public IList<Location> Corners { get { return this._listNodes; } }
		public IList<Location> GetPoints()
		{
			IList<Location> newbase = new List<Location>();
			foreach (Location l in this._listNodes)
			{
				newbase.Add(l.Clone());
			}
			return newbase;
		}

		/// <summary>
		/// transformation matrices for the walls, calculated on construction
		/// </summary>
		public List<Matrix> WallMatrices { get; private set; }
		#region wall edit properties
		public float WallLength
		{
			get
			{
				float a = 0;
				for (int i = 0; i < this._listNodes.Count - 1; i++)
				{
					a += (_listNodes[i + 1].Model - _listNodes[i].Model).Length;
				}
				if (this._listNodes.Count > 2)
				{
					a += (_listNodes[0].Model - _listNodes[this._listNodes.Count - 1].Model).Length;
				}
				return a;
			}
		}
		/// <summary>
		/// Height is stored as the scaling component along the up axis, so it follows
		/// Location.UpAxis.
		/// </summary>
		public float WallHeight
		{
			get
			{
				if (Location.UpAxis == CoordinateSystemAxis.Y)
				{
					return Scaling.Y;
				}
				return Scaling.Z;
			}
			set
			{
				var vec = Scaling;
				if (Location.UpAxis == CoordinateSystemAxis.Y)
				{
					vec.Y = value;
				}
				else
				{
					vec.Z = value;
				}
				Scaling = vec;
			}
		}
		public float WallWidth
		{
			get
			{
				return Scaling.X;
			}
			set
			{
				var vec = Scaling;
				vec.X = value;
				Scaling = vec;
			}
		}
		public float WallBottom
		{
			get
			{
				if (Location.UpAxis == CoordinateSystemAxis.Y)
				{
					return Y;
				}
				return Z;
			}
			set
			{
				if (Location.UpAxis == CoordinateSystemAxis.Y)
				{
					Y = value;
				}
				else
				{
					Z = value;
				}
			}
		}

		/// <summary>
		/// The color property will reset alpha to 0.25 and assign the new ((A)RGB) value to (alpha) material
		/// </summary>
		public Color WallColor
		{
			get
			{
				lock (this)
				{
					return this.GetPartMaterial(0).AmbientColor;
				}
			}
			set
			{
				// The incoming alpha is dropped here and reapplied below, so the stored colors are
				// opaque RGB.
				Color c = Color.FromArgb(value.R, value.G, value.B);
				lock (this)
				{
					var m = this.GetPartMaterial(0);
					// The 0.25 is immediately replaced by the incoming alpha before the material
					// is stored.
					m.Alpha = 0.25f;
					m.AmbientColor = m.SpecularColor = m.DiffuseColor = c;
					m.Alpha = value.A / 255f;
					this.SetPartMaterial(0, m);
				}
			}
		}
		#endregion
		#endregion
		// catches a ray with the wallbottom-plane
		public Location Snap(Ray ray, double dMaxDistance)
		{
			// Throws only for an empty list; a single node is accepted.
			if (_listNodes.Count < 1)
			{
				throw new Exception("You need at least two points in the walloverlay to snap.");
			}

			// if a snapPoint gets too far away from a node, go with the node
			Location vector = new Location(ray.Position);
			Location direction = new Location(ray.Direction);

			// Squared so it can be compared with the squared horizontal distances below without a
			// square root.
			dMaxDistance = Math.Pow(dMaxDistance, 2);

			// Intersects the ray with the horizontal plane at WallBottom using the up-axis component. A
			// ray parallel to that plane divides by zero.
			bool bUpY = Location.UpAxis == CoordinateSystemAxis.Y;
			var t = bUpY
				? (this.WallBottom - vector.ModelY) / (direction.ModelY)
				: (this.WallBottom - vector.ModelZ) / (direction.ModelZ);
			Location snapPoint = new Location();
			snapPoint.ModelY = vector.ModelY + t * direction.ModelY;
			snapPoint.ModelX = vector.ModelX + t * direction.ModelX;
			snapPoint.ModelZ = vector.ModelZ + t * direction.ModelZ;

			double dDistance = double.MaxValue;
			// Returned unchanged as a fresh empty Location when no node lies within dMaxDistance.
			Location l_Node = new Location();

			// find closest point 
			foreach (Location l in _listNodes)
			{
				// Only the two ground-plane axes are compared, so height differences do not affect which corner is
				// chosen.
				double dX = Math.Pow(Math.Abs(l.ModelX - snapPoint.ModelX), 2);
				dX += bUpY
					? Math.Pow(Math.Abs(l.ModelZ - snapPoint.ModelZ), 2)
					: Math.Pow(Math.Abs(l.ModelY - snapPoint.ModelY), 2);
				if (dX < dDistance && dX < dMaxDistance)
				{
					dDistance = dX;
					l_Node = l;
				}
			}


			return l_Node;
		}
		

		/// <summary>
		/// constructor for a new wall overlay object
		/// </summary>
		/// <param name="listNodes">points, they need only y coordinates, x and z are defined in IList along with further defintion about the wall itself</param>
		/// <param name="fHeightOffset"></param>
		/// <param name="strName"></param>
		internal WallOverlay(
			IList<Location> listNodes, float fHeightOffset,
			string strName, IOverlayGridManager overlayManager, OverlayPrototype prototype, EventHandler evDisposed)
			: base(strName, overlayManager, prototype, evDisposed, OverlayKind.Stock)
		{
			_listNodes = new List<Location>();
			WallMatrices = new List<Matrix>();
			foreach (Location l in listNodes)
			{
				// Nodes are cloned, so later changes to the caller's list do not move the wall.
				_listNodes.Add(l.Clone());
			}

			// defaults
			this.WallHeight = 5;
			if (Location.UpAxis == CoordinateSystemAxis.Y)
				this.Y = fHeightOffset;
			else this.Z = fHeightOffset;
			// red, 25% opaque
			var m = new OverlayMaterial(Color.Red, 0.25f);
			SetPartMaterial(0, m);

			// black wires / borders
			m = new OverlayMaterial(Color.Black);
			SetPartMaterial(1, m);

			// The wall is placed by its own matrices, which translate to each node.
			IgnoreBalancePoint = true;

			UpdateWallMatrices();
		}

		/// <summary>
		/// Populates WallMatrices list, dynamically adding the last + first point for correct behaviour.
		/// Marks the  WallOverlay's bounding box as invalid.
		/// </summary>
		/// <remarks>Updates both the point cloud and drawing style</remarks>
		private void UpdateWallMatrices()
		{
			// Guards calls made during construction before WallMatrices is assigned, and after
			// Dispose.
			if (WallMatrices == null)
			{
				return;
			}
			lock (WallMatrices)
			{
				WallMatrices.Clear();
				for (int i = 0; i < _listNodes.Count - 1; i++)
				{
					WallMatrices.Add(CalcWallMatrix(_listNodes[i].Model, _listNodes[i + 1].Model));
				}
				// last point with first
				WallMatrices.Add(
					CalcWallMatrix(_listNodes[_listNodes.Count - 1].Model, _listNodes[0].Model));
			}
			this._btBoundingBox.MarkInvalid();
		}

		/// <summary>
		/// Assumes vecTo is the closing node and supplies a transformation matrix for the 'from' node.
		/// </summary>
		/// <param name="vecFrom">Point a, yields initial transformation</param>
		/// <param name="vecTo">Point b, defines direction</param>
		private Matrix CalcWallMatrix(Vector3 vecFrom, Vector3 vecTo)
		{
			if (Location.UpAxis == CoordinateSystemAxis.Y)
			{
				return CalcWallMatrix_Y(vecFrom, vecTo);
			}
			else
			{
				return CalcWallMatrix_Z(vecFrom, vecTo);
			}
		}
		private Matrix CalcWallMatrix_Y(Vector3 vecFrom, Vector3 vecTo)
		{
			// Height is dropped so the wall length and angle are measured in the ground plane
			// only.
			vecFrom.Y = vecTo.Y = 0;
			Vector3 distance = vecTo - vecFrom;

			// default scaling depends on m_wallWidth, m_wallHeight, distance between first and second node
			// twodee version
			Matrix scale = Matrix.CreateTranslation(0, 0.5f, 0.5f) *
				Matrix.CreateScale(
					_vecScaling.X,
					WallHeight,
					distance.Length);

			// Atan2(X, Z) gives the yaw that turns the +Z length axis toward vecTo. For example,
			// distance (1,0,0) gives pi/2.
			float fRot = (float)Math.Atan2(distance.X, distance.Z);
			// (default) rotation
			Matrix rot = Matrix.CreateRotationY(fRot);

			// default translation is at the first node, yo
			Matrix trans = Matrix.CreateTranslation(SlimToXna.V(vecFrom)) *
				Matrix.CreateTranslation(0, this.Y, 0);

			return scale * rot * trans;
		}

		private Matrix CalcWallMatrix_Z(Vector3 vecFrom, Vector3 vecTo)
		{
			vecFrom.Z = vecTo.Z = 0;
			Vector3 distance = vecTo - vecFrom;

			// default scaling depends on m_wallWidth, m_wallHeight, distance between first and second node
			// twodee version
			Matrix scale = Matrix.CreateTranslation(0, 0.5f, 0.5f) *
				Matrix.CreateScale(
					_vecScaling.X,
					distance.Length,
					WallHeight);

			// With Z up, length lies along local Y. The angle is measured clockwise from +Y, so it
			// is subtracted from a full turn.
			float fRot = (float)(Math.PI * 2 - Math.Atan2(distance.X, distance.Y));
			// (default) rotation
			Matrix rot = Matrix.CreateRotationZ(fRot);

			// default translation is at the first node, yo
			Vector3 groundPos = new Vector3(vecFrom.X, vecFrom.Y, 0);
			Matrix trans = Matrix.CreateTranslation(groundPos.X, groundPos.Y, 0) *
				Matrix.CreateTranslation(0, 0, this.Z);

			return scale * rot * trans;
		}

		public override void Dispose()
		{
			if (_listNodes != null)
			{
				_listNodes.Clear();
				_listNodes = null;
			}
			if (WallMatrices != null)
			{
				WallMatrices.Clear();
				WallMatrices = null;
			}
			base.Dispose();
		}

		#region BoundingBox + Render Matrix
		/// <summary>
		/// Calculates a new bounding box covering the wall
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		protected override void OnCalculateBoundingBox(object sender, EventArgs<BoundingBox3D> eventArgs)
		{
			BoundingBox3D bb;

			var min = new Vector3(float.MaxValue);
			var max = new Vector3(float.MinValue); ;
			foreach (Location pt in _listNodes)
			{
				min = Vector3.Min(min, pt.Model);
				max = Vector3.Max(max, pt.Model);
			}

			if (Location.UpAxis == CoordinateSystemAxis.Y)
			{
				// The vertical extent comes from WallBottom and WallHeight, not from the node
				// heights, which the wall matrices ignore.
				min.Y = this.WallBottom;
				max.Y = min.Y + this.WallHeight;
			}
			else
			{
				min.Z = this.WallBottom;
				max.Z = min.Z + this.WallHeight;
			}

			bb = new BoundingBox3D(min, max);

			eventArgs.Value = bb;
		}

		/// <summary>
		/// Callback for setting a transformation matrix - used when no precalculated transformation matrix is used.
		/// As the  BasicRuntime.Overlay.Renderer instance isn't used with this kind of geometry, this is redundant as well.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		protected override void OnCalculateMatrix(object sender, EventArgs<Matrix> eventArgs)
		{
			// Rebuilds the per-wall matrices here. The overlay-level matrix stays Identity because
			// each wall matrix already holds the full placement.
			UpdateWallMatrices();
			eventArgs.Value = Matrix.Identity;
		}
		#endregion
	}
}
