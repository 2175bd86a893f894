/*
 * Holds the overlays of one grid cell, identified by Idx, and answers collision and render
 * requests for them. Explicit overlays sit in a textured and a colored list. Non-bulk adds and
 * removes replace these lists copy-on-write, so readers still enumerating an old list are not
 * disturbed, and GeometryCollision also retries when enumeration fails. Each add widens the cell's
 * geometry box, and TestEnlargeGridBox links this cell with every other cell that box now spans.
 * Implicit overlays are grouped per prototype, baked into one shared vertex and index buffer by
 * LoadImplicitOverlays, and drawn until DisposeImplicitOverlays releases them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using MelnoNo.BasicRuntime.Geometry;
using Shared.Classes;
using MelnoNo.BasicRuntime.Loader;
using SlimMath;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.Effects;
using Microsoft.Xna.Framework;
using Shared.CCF3;
using System.Collections.ObjectModel;
using MelnoNo.BasicRuntime.Collision;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Services;
using Ray = SlimMath.Ray;
using Vector2 = SlimMath.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Effect = MelnoNo.BasicRuntime.Effects.Effect;

namespace MelnoNo.BasicRuntime.Overlays
{
	public class OverlayGrid : IDisposable
	{
		/// <summary>
		/// Lazy entries keyed by their object; AddLazy and AddLazys put them here, and LoadLazy
		/// moves each one to _LazysLoaded after running its loader.
		/// </summary>
		internal Dictionary<object, LazyParam> _LazysUnloaded;
		internal Dictionary<object, LazyParam> _LazysLoaded;
		
		private OverlayManager _manager;
		/// <summary>
		/// Stays null until the first overlay is added, which is what IsEmpty tests.
		/// </summary>
		private BoundingBox3D _bbGeometry;
		/// <summary>
		/// Both overlay lists may be swapped for new instances by non-bulk add and remove, so code
		/// that must see one consistent state should read the field once.
		/// </summary>
		private IList<Overlay> _listTexturedOverlays;
		private IList<Overlay> _listColoredOverlays;

		/// <summary>
		/// Implicit overlay instances grouped by prototype, so LoadImplicitOverlays can copy each
		/// prototype's geometry once and repeat it per instance.
		/// </summary>
		private IDictionary<OverlayPrototype, IList<ImplicitOverlayParameters>> _dicImplicitOverlaysByPrototype;
		private VertexBuffer _vbImplicit;
		private IndexBuffer _ibImplicit;
		private uint _nNumImplicitVertices;
		private uint _nNumImplicitPrimitives;
		private VertexDeclaration _declVertices;

		public readonly GlobalGridIdx Idx;
		/// <summary>
		/// Grids whose geometry box reaches into this cell; TestEnlargeGridBox of the other grid
		/// adds entries here.
		/// </summary>
		internal List<OverlayGrid> OverlappingGrids { get; set; }
		/// <summary>
		/// Cells this grid's geometry box reaches into; kept as the mirror of the other cells'
		/// OverlappingGrids.
		/// </summary>
		internal List<OverlayGrid> OverlappedGrids { get; set; }
		internal BoundingBox3D GeometryBox { get { return _bbGeometry; } }
		internal bool Visible { get; set; }
		/// <summary>
		/// True only before the first add; RecalulateGridbox always assigns a non-null box, so this
		/// stays false afterwards even when no overlays remain.
		/// </summary>
		internal bool IsEmpty { get { return _bbGeometry == null; } }
		internal float CameraDistance { get; set; }
		public int VertexCount { get; private set; }
		public ReadOnlyCollection<Overlay> TexturedOverlays
		{
			// Wraps the list current at call time; a later non-bulk add swaps in a new list, so
			// the returned wrapper keeps showing the old contents, while bulk adds change it in
			// place.
			get { return new ReadOnlyCollection<Overlay>(_listTexturedOverlays); }
		}
		public ReadOnlyCollection<Overlay> ColoredOverlays
		{
			get { return new ReadOnlyCollection<Overlay>(_listColoredOverlays); }
		}
		public int OverlayCount { get { return _listTexturedOverlays.Count + _listColoredOverlays.Count; } }
		public int LazyCount { get; private set; }
		#region Konstruktor

		internal OverlayGrid(GlobalGridIdx idx, OverlayManager manager)
		{
			this.Idx = idx;
			this._manager = manager;
			this._listTexturedOverlays = new List<Overlay>();
			this._listColoredOverlays = new List<Overlay>();
			this.OverlappingGrids = new List<OverlayGrid>();
			this.OverlappedGrids = new List<OverlayGrid>();
			this._dicImplicitOverlaysByPrototype = new Dictionary<OverlayPrototype, IList<ImplicitOverlayParameters>>();
			this._nNumImplicitPrimitives = 0;
			this._nNumImplicitVertices = 0;
			this._ibImplicit = null;
			this._vbImplicit = null;
			this.HasAlphaParts = (this.HasNormalParts = false);
		}

		#endregion

		#region Equals GetHashCode ToString

		/// <summary>
		/// Grids are equal when their Idx values are equal; any other object type falls back to
		/// reference equality. List.Contains in TestEnlargeGridBox relies on this.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is OverlayGrid)
			{
				return this.Equals((OverlayGrid)obj);
			}

			return base.Equals(obj);
		}

		public bool Equals(OverlayGrid obj)
		{
			return this.Idx.Equals(obj.Idx);
		}

		public override int GetHashCode()
		{
			// Hashes by Idx to stay consistent with Equals.
			return this.Idx.GetHashCode();
		}

		public override string ToString()
		{
			// Produces the index followed by the textured and colored counts, for example "idx
			// Overlays: 2+1", then " ->[a],[b]" when the grid overlaps other cells.
			String s = this.Idx.ToString() + " Overlays: " + this._listTexturedOverlays.Count.ToString() + "+" +
				this._listColoredOverlays.Count.ToString();
			if (this.OverlappedGrids.Count > 0)
			{
				StringBuilder builder = new StringBuilder();
				builder.Append(s).Append(" ->");
				int i = 0;
				foreach (OverlayGrid grid in this.OverlappedGrids)
				{
					if (i++ > 0)
					{
						builder.Append(',');
					}
					builder.Append('[').Append(grid.Idx).Append(']');
				}

				s = builder.ToString();
			}

			return s;
		}

		#endregion

		#region Lazys

		/// <summary>
		/// Returns only one manager: the first in enumeration order of the loaded entries,
		/// otherwise of the unloaded ones, and null when both are empty or null.
		/// </summary>
		public ILazyManager GetLazyManagers()
		{
			if (this._LazysLoaded != null && this._LazysLoaded.Count > 0)
			{
				foreach (var kvp in this._LazysLoaded)
				{
					return kvp.Value._Manager;
				}
			}

			if (this._LazysUnloaded != null && this._LazysUnloaded.Count > 0)
			{
				foreach (var kvp in this._LazysUnloaded)
				{
					return kvp.Value._Manager;
				}
			}

			return null;
		}

		public bool HasLazy()
		{
			// The field is read once into a local because LoadLazy sets it to null under a lock
			// that this method does not take.
			Dictionary<object, LazyParam> lazy = this._LazysUnloaded;
			return lazy != null && lazy.Count > 0;
		}

		/// <summary>
		/// Locks the manager before the grid; other code that takes both locks should use the same
		/// order.
		/// </summary>
		public void LoadLazy()
		{
			lock (this._manager)
			{
				lock (this)
				{
					if (this._LazysUnloaded != null)
					{
						if (this._LazysLoaded == null)
						{
							this._LazysLoaded = new Dictionary<object, LazyParam>(this._LazysUnloaded.Count);
						}
						// Iterates over a copy because each entry is removed from _LazysUnloaded
						// inside the loop.
						foreach (KeyValuePair<object, LazyParam> kvp in new List<KeyValuePair<object, LazyParam>>(this._LazysUnloaded))
						{
							try
							{
								kvp.Value.value1.Invoke(kvp.Key);
							}
							catch (System.Threading.ThreadAbortException)
							{
								throw;
							}
							catch (Exception e)
							{
								// A failing loader is only logged, and its entry still counts as
								// loaded.
								log4net.LogManager.GetLogger(this.GetType()).Warn(null, e);
							}
							finally
							{
								this._LazysUnloaded.Remove(kvp.Key);
								this._LazysLoaded[kvp.Key] = kvp.Value;
							}
						}

						this._LazysUnloaded = null;
						this.LazyCount = 0;
					}
				}
			}
		}

		public void UnloadLazy()
		{
		}

		/// <summary>
		/// Searches the loaded entries first, then the unloaded ones; LazyCount is not changed
		/// here.
		/// </summary>
		public bool RemoveLazy(object o)
		{
			lock (this)
			{
				if (this._LazysLoaded != null && this._LazysLoaded.Remove(o))
				{
					return true;
				}

				if (this._LazysUnloaded != null)
				{
					return this._LazysUnloaded.Remove(o);
				}

				return false;
			}
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException on a key that is already waiting; entries added
		/// before that key stay in the dictionary.
		/// </summary>
		public void AddLazys(IEnumerable<Triple<object, LoadLazy, UnloadLazy>> enumerable, ILazyManager manager)
		{
			lock (this)
			{
				if (this._LazysUnloaded == null)
				{
					this._LazysUnloaded = new Dictionary<object, LazyParam>();
				}

				foreach (Triple<object, LoadLazy, UnloadLazy> triple in enumerable)
				{
					LazyParam param = new LazyParam(manager, triple.value2, triple.value3);
					this._LazysUnloaded.Add(triple.value1, param);
				}

				this.LazyCount = this._LazysUnloaded.Count;
			}
		}

		public void AddLazy(ILazyManager manager, object o, LoadLazy delLoad, UnloadLazy delUnload)
		{
			lock (this)
			{
				if (this._LazysUnloaded == null)
				{
					this._LazysUnloaded = new Dictionary<object, LazyParam>();
				}

				LazyParam param = new LazyParam(manager, delLoad, delUnload);
				this._LazysUnloaded.Add(o, param);
				this.LazyCount = this._LazysUnloaded.Count;
			}
		}

		#endregion

		#region Geometrie

		internal bool HasNormalParts { get; private set; }

		internal bool HasAlphaParts { get; private set; }

		/// <summary>
		/// The old box is passed to TestEnlargeGridBox before the field is replaced, so the grid
		/// links are computed from the widened box. A render type other than Colored or Textured
		/// still grows the box and VertexCount but is stored in neither list.
		/// </summary>
		internal void AddOverlay(Overlay overlay, BlockManager blockManager, bool bBulkInsert)
		{
			BoundingBox3D newBox;
			if (this._bbGeometry == null)
			{
				newBox = new BoundingBox3D(overlay.BoundingBox);
			}
			else if (this._bbGeometry.IsEmpty())
			{
				newBox = new BoundingBox3D(overlay.BoundingBox);
			}
			else
			{
				newBox = new BoundingBox3D(this._bbGeometry);
				newBox.Union(overlay.BoundingBox);
			}

			this.TestEnlargeGridBox(this._bbGeometry, newBox, blockManager);
			this._bbGeometry = newBox;
			this.VertexCount += overlay.VertexCount;
			switch (overlay.RenderType)
			{
				case Overlay.OverlayRenderType.Colored:
					// Outside bulk mode a new list is built and swapped in, so a concurrent
					// foreach over the old list does not fail.
					if (!bBulkInsert)
					{
						List<Overlay> tmpList = new List<Overlay>(this._listColoredOverlays.Count + 1);
						tmpList.AddRange(this._listColoredOverlays);
						tmpList.Add(overlay);
						this._listColoredOverlays = tmpList;
					}
					else
					{
						this._listColoredOverlays.Add(overlay);
					}

					break;

				case Overlay.OverlayRenderType.Textured:
					if (!bBulkInsert)
					{
						List<Overlay> tmpList = new List<Overlay>(this._listTexturedOverlays.Count + 1);
						tmpList.AddRange(this._listTexturedOverlays);
						tmpList.Add(overlay);
						this._listTexturedOverlays = tmpList;
					}
					else
					{
						this._listTexturedOverlays.Add(overlay);
					}

					break;
			}
		}

		/// <summary>
		/// Each param.Overlay must be a key in dicPrototypeBoxes, otherwise the lookup throws
		/// KeyNotFoundException. Each instance box is the prototype's identity box transformed by
		/// the instance matrix.
		/// </summary>
		internal void AddImplicitOverlays(IList<ImplicitOverlayParameters> listOverlayParams,
			IDictionary<String, OverlayPrototype> dicPrototypeBoxes, BlockManager blockManager)
		{
			BoundingBox3D newBox = null;
			foreach (ImplicitOverlayParameters param in listOverlayParams)
			{
				OverlayPrototype proto = dicPrototypeBoxes[param.Overlay];
				BoundingBox3D box = new BoundingBox3D(proto.GetBoundingBoxIdentity());
				box.Transform(param.Transformation);
				if (newBox == null || newBox.IsEmpty())
				{
					newBox = box;
				}
				else
				{
					newBox.Union(box);
				}

				IList<ImplicitOverlayParameters> subList;
				if (!this._dicImplicitOverlaysByPrototype.TryGetValue(proto, out subList))
				{
					subList = new List<ImplicitOverlayParameters>();
					this._dicImplicitOverlaysByPrototype[proto] = subList;
				}

				subList.Add(param);
			}

			BoundingBox3D tempBox;
			if (this._bbGeometry == null)
			{
				tempBox = (BoundingBox3D)newBox.Clone();
			}
			else if (this._bbGeometry.IsEmpty())
			{
				tempBox = (BoundingBox3D)newBox.Clone();
			}
			else
			{
				tempBox = new BoundingBox3D(this._bbGeometry);
				tempBox.Union(newBox);
			}

			// Grid links are updated once for the union of all new instances, not once per
			// instance.
			this.TestEnlargeGridBox(this._bbGeometry, tempBox, blockManager);
			this._bbGeometry = tempBox;
		}

		/// <summary>
		/// Returns true only when the overlay was found. Bulk mode edits the list in place and
		/// leaves the box unchanged until RecalulateGridbox runs; non-bulk mode swaps in a copy and
		/// recomputes the box at once.
		/// </summary>
		internal bool RemoveOverlay(Overlay overlay, BlockManager blockManager, bool bBulkUpdate)
		{
			bool done = false;
			switch (overlay.RenderType)
			{
				case Overlay.OverlayRenderType.Colored:
					if (!bBulkUpdate)
					{
						IList<Overlay> tmpList = new List<Overlay>(this._listColoredOverlays);
						done = tmpList.Remove(overlay);
						if (done)
						{
							this._listColoredOverlays = tmpList;
						}
					}
					else
					{
						done = this._listColoredOverlays.Remove(overlay);
					}

					break;

				case Overlay.OverlayRenderType.Textured:
					if (!bBulkUpdate)
					{
						IList<Overlay> tmpList = new List<Overlay>(this._listTexturedOverlays);
						done = tmpList.Remove(overlay);
						if (done)
						{
							this._listTexturedOverlays = tmpList;
						}
					}
					else
					{
						done = this._listTexturedOverlays.Remove(overlay);
					}

					break;
			}

			if (done)
			{
				if (!bBulkUpdate)
				{
					this.RecalulateGridbox();
				}

				this.VertexCount -= overlay.VertexCount;
			}

			return done;
		}

		/// <summary>
		/// Rebuilds the box from the explicit overlays only; the extent added through
		/// AddImplicitOverlays is not included. Overlays without a bounding box are ignored.
		/// </summary>
		internal void RecalulateGridbox()
		{
			BoundingBox3D newBox = BoundingBox3D.Empty;
			foreach (ICollisionObject co in this._listTexturedOverlays)
			{
				if (co.BoundingBox != null)
				{
					newBox.Union(co.BoundingBox);
				}
			}

			foreach (ICollisionObject co in this._listColoredOverlays)
			{
				if (co.BoundingBox != null)
				{
					newBox.Union(co.BoundingBox);
				}
			}

			this._bbGeometry = newBox;
		}

		#endregion

		#region Grid Overlappings

		private void TestEnlargeGridBox(BoundingBox3D oldBox, BoundingBox3D newBox, BlockManager blockManager)
		{
			GridRegion region = new GridRegion();
			CoordinateSystemPlane plane;
			// Grid cells lie in the ground plane, which is XZ when Y is up and XY otherwise.
			if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.Y)
			{
				plane = CoordinateSystemPlane.XZ;
			}
			else
			{
				plane = CoordinateSystemPlane.XY;
			}

			if (oldBox != null && !oldBox.IsEmpty())
			{
				BoundingBox2D box1 = oldBox.GetRectangle(plane);
				region.TransformToSegmentRectangle(box1, blockManager, this.Idx.Variant);
			}

			BoundingBox2D box = newBox.GetRectangle(plane);
			GridRegion newregion = new GridRegion();
			newregion.TransformToSegmentRectangle(box, blockManager, this.Idx.Variant);
			// An empty box leaves the region's corners null and makes it invalid; a box inside a
			// single cell needs no links.
			if (!newregion.IsValid)
			{
				return;
			}

			if (!newregion.IsMultiField)
			{
				return;
			}

			lock (this)
			{
				// For example, a region from (1,1) to (2,2) visits four cells and links all of
				// them except this grid's own Idx. Cells with X or Y equal to zero are skipped.
				for (int x = newregion.Min.X; x <= newregion.Max.X; x++)
				{
					if (x == 0)
					{
						continue;
					}

					for (int y = newregion.Min.Y; y <= newregion.Max.Y; y++)
					{
						if (y == 0)
						{
							continue;
						}

						GlobalGridIdx idx = new GlobalGridIdx(x, y, this.Idx.Variant);
						if (idx == this.Idx)
						{
							continue;
						}

						OverlayGrid grid = this._manager.GetGrid(idx);
						// The other grid's list is locked because that grid may be updating its
						// own links at the same time.
						lock (grid.OverlappingGrids)
						{
							if (!grid.OverlappingGrids.Contains(this))
							{
								grid.OverlappingGrids.Add(this);
							}
						}

						if (!this.OverlappedGrids.Contains(grid))
						{
							this.OverlappedGrids.Add(grid);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true when any overlay whose kind passes the filter is hit, with its id and
		/// intersection data. An InvalidOperationException is retried, for example one raised when
		/// a list changes during enumeration; the third failure is rethrown.
		/// </summary>
		internal bool GeometryCollision(Ray ray, CollisionParam param, out IntersectInformation info,
			out IObjectId result)
		{
			int count = 3;
			while (true)
			{
				try
				{
					result = null;
					info = default(IntersectInformation);
					info.Distance = float.MaxValue;
					if (this._listTexturedOverlays.Count == 0 && this._listColoredOverlays.Count == 0)
					{
						return false;
					}

					IntersectInformation tmpinfo;
					List<TaggedObject<float, Pair<IObjectId, IntersectInformation>>> listResults =
						new List<TaggedObject<float, Pair<IObjectId, IntersectInformation>>>(2);
					foreach (Overlay overlay in this._listTexturedOverlays)
					{
						if (!param.ColideWithOverlayKind(overlay.Kind))
						{
							continue;
						}

						tmpinfo = default(IntersectInformation);
						// Textured overlays start from the runtime's overlay-specific distance
						// limit when that option is on.
						if (this._manager.Runtime.UseMaxCollisionDistanceForOverlays)
						{
							tmpinfo.Distance = this._manager.Runtime.MaxCollisionDistance;
						}
						else
						{
							tmpinfo.Distance = float.MaxValue;
						}

						IObjectId objectId = overlay.Collision(ray, ref tmpinfo);
						if (objectId != null)
						{
							listResults.Add(new TaggedObject<float, Pair<IObjectId, IntersectInformation>>(
								tmpinfo.Distance, new Pair<IObjectId, IntersectInformation>(objectId, tmpinfo)));
						}
					}

					foreach (Overlay overlay in this._listColoredOverlays)
					{
						if (!param.ColideWithOverlayKind(overlay.Kind))
						{
							continue;
						}

						tmpinfo = default(IntersectInformation);
						// Colored overlays use the general limit flag and otherwise start from
						// float.MaxValue, like textured overlays.
						if (this._manager.Runtime.UseMaxCollisionDistance)
						{
							tmpinfo.Distance = this._manager.Runtime.MaxCollisionDistance;
						}
						else
						{
							tmpinfo.Distance = float.MaxValue;
						}

						IObjectId objectId = overlay.Collision(ray, ref tmpinfo);
						if (objectId != null)
						{
							listResults.Add(new TaggedObject<float, Pair<IObjectId, IntersectInformation>>(
								tmpinfo.Distance, new Pair<IObjectId, IntersectInformation>(objectId, tmpinfo)));
						}
					}

					if (listResults.Count > 0)
					{
						// The first entry serves as the comparer for Sort; the entry that ends up
						// first supplies the result. Each entry's float tag is the hit distance.
						listResults.Sort(listResults[0]);
						result = listResults[0].Tag.value1;
						info = listResults[0].Tag.value2;
						return true;
					}

					return false;
				}
				catch (InvalidOperationException)
				{
					if (--count == 0)
					{
						throw;
					}
				}
			}
		}

		#endregion

		#region implizite Overlays laden & rendern

		/// <summary>
		/// Runs at most once until DisposeImplicitOverlays clears the vertex buffer. Any failure is
		/// logged and not rethrown, which leaves the grid without implicit geometry.
		/// </summary>
		internal void LoadImplicitOverlays(GraphicsDevice dxDevice)
		{
			try
			{
				lock (this)
				{
					if (this._dicImplicitOverlaysByPrototype == null || this._dicImplicitOverlaysByPrototype.Count == 0 ||
						this._vbImplicit != null)
					{
						return;
					}

					IList<Triple<IList<ImplicitOverlayParameters>, VertexPositionNormalTexture[], short[]>> listBuffer =
						new List<Triple<IList<ImplicitOverlayParameters>, VertexPositionNormalTexture[], short[]>>();
					uint vertexPos = 0;
					uint indexPos = 0;
					uint totalVerticesCount = 0;
					uint totalIndicesCount = 0;
					foreach (KeyValuePair<OverlayPrototype, IList<ImplicitOverlayParameters>> kvp in this
						._dicImplicitOverlaysByPrototype)
					{
						OverlayPrototype proto = kvp.Key;
						bool notok = false;
						uint singleindicesCount = 0;
						uint singleverticesCount = 0;
						foreach (OverlayGeometryBuffer buffer in proto.Buffers.Values)
						{
							VertexElement[] elements = buffer.VertexDeclaration.GetVertexElements();
							// Every prototype buffer must have exactly the Position, Normal,
							// TextureCoordinate layout. One buffer that fails makes the whole load
							// return before any device buffer is created.
							if (elements.Length != 3 || elements[0].VertexElementUsage != VertexElementUsage.Position ||
								elements[1].VertexElementUsage != VertexElementUsage.Normal ||
								elements[2].VertexElementUsage != VertexElementUsage.TextureCoordinate)
							{
								notok = true;
								break;
							}

							singleindicesCount += Convert.ToUInt32(buffer.IndexCount);
							singleverticesCount += Convert.ToUInt32(buffer.VertexCount);
							// Each buffer is copied into plain arrays while locked; every copy
							// carries the prototype's full instance list.
							buffer.Lock();
							VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[buffer.VertexCount];
							buffer.Vertices.GetData(vertices);
							short[] indices = new short[buffer.IndexCount];
							buffer.Indices.GetData(indices);
							listBuffer.Add(
								new Triple<IList<ImplicitOverlayParameters>, VertexPositionNormalTexture[], short[]>(
									kvp.Value, vertices, indices));
							buffer.Unlock();
						}

						if (notok)
						{
							return;
						}

						// Totals are per-instance sizes times instance count, for example 4
						// vertices and 6 indices placed 3 times give 12 vertices and 18 indices.
						totalIndicesCount += singleindicesCount * Convert.ToUInt32(kvp.Value.Count);
						totalVerticesCount += singleverticesCount * Convert.ToUInt32(kvp.Value.Count);
					}

					VertexPositionNormalTexture[] vertexdata = new VertexPositionNormalTexture[totalVerticesCount];
					int[] indexintdata = null;
					short[] indexdata = null;
					// Sixteen-bit indices are used only while the vertex count fits a signed
					// short; 40000 vertices switch to 32-bit indices.
					if (totalVerticesCount > 32767)
					{
						indexintdata = new int[totalIndicesCount];
					}
					else
					{
						indexdata = new short[totalIndicesCount];
					}

					// Daten den Buffern hinzufügen:
					foreach (
						Triple<IList<ImplicitOverlayParameters>, VertexPositionNormalTexture[], short[]> triple in
						listBuffer)
					{
						foreach (ImplicitOverlayParameters param in triple.value1)
						{
							// An instance the point-of-interest step rejects gets no vertices or
							// indices.
							if (!this.InformPoiService(param))
							{
								continue;
							}
							uint pos = vertexPos;
							VertexPositionNormalTexture[] vertices = triple.value2;
							for (int i = 0; i < vertices.Length; i++)
							{
								vertexdata[vertexPos] = vertices[i];
								// Vertices are pre-transformed into world space so that all
								// instances can be drawn with one call.
								vertexdata[vertexPos].Position =
									Vector3.Transform(vertexdata[vertexPos].Position, param.Transformation);
								vertexPos++;
							}

							short[] indices = triple.value3;
							for (int i = 0; i < indices.Length; i++)
							{
								if (indexdata != null)
								{
									// Indices are shifted by the instance's first vertex, for
									// example index 2 of an instance starting at vertex 4 becomes
									// 6.
									indexdata[i + indexPos] = (short)(indices[i] + Convert.ToInt16(pos));
								}
								else
								{
									indexintdata[i + indexPos] = indices[i] + Convert.ToInt32(pos);
								}
							}

							indexPos += Convert.ToUInt32(indices.Length);
						}
					}

					// Device resources are created under the runtime's reset lock so they are not
					// built while the device is being reset.
					lock (BasicRuntime.ResetDeviceLock)
					{
						this._vbImplicit = new VertexBuffer(dxDevice,
							Convert.ToInt32(totalVerticesCount) * VertexPositionNormalTexture.SizeInBytes, BufferUsage.WriteOnly);
						this._vbImplicit.SetData(vertexdata);
						if (indexdata != null)
						{
							this._ibImplicit = new IndexBuffer(dxDevice, Convert.ToInt32(totalIndicesCount) * 4,
								BufferUsage.WriteOnly, IndexElementSize.SixteenBits);
							this._ibImplicit.SetData(indexdata);
						}
						else
						{
							this._ibImplicit = new IndexBuffer(dxDevice, Convert.ToInt32(totalIndicesCount) * 4,
								BufferUsage.WriteOnly, IndexElementSize.ThirtyTwoBits);
							this._ibImplicit.SetData(indexintdata);
						}

						this._nNumImplicitVertices = totalVerticesCount;
						// Each triangle in the list uses three indices, so 18 indices give 6
						// primitives.
						this._nNumImplicitPrimitives = totalIndicesCount / 3; // TriangleList !!
						this._declVertices = new VertexDeclaration(dxDevice,
							VertexPositionNormalTexture.VertexElements);
					}

					vertexdata = null;
					indexintdata = null;
					listBuffer.Clear();
					listBuffer = null;
					this.HasNormalParts = true;
				}
			}
			catch (Exception ex)
			{
				log4net.LogManager.GetLogger(this.GetType()).Error("LoadImplicitOverlays failed", ex);
			}
		}

		/// <summary>
		/// Instances of prototypes tagged for the point-of-interest service are registered with the
		/// manager's service under their id, with the tag passed when it is a string and null
		/// otherwise. They are rejected when no service exists; all other instances pass.
		/// </summary>
		private bool InformPoiService(ImplicitOverlayParameters param)
		{
			if (param.Prototype.Tag is OverlayPrototypePoiServiceTag)
			{
				if(this._manager._poiService!=null) {
					this._manager._poiService.AddPoiOverlay(param.Id, param.Tag as String);
					return true;
				}

				return false;
			}
			return true;
		}

		/// <summary>
		/// Frees only the device buffers and keeps the grouped instances, so LoadImplicitOverlays
		/// can rebuild them later.
		/// </summary>
		internal void DisposeImplicitOverlays()
		{
			lock (this)
			{
				if (this._declVertices != null)
				{
					this._declVertices.Dispose();
					this._declVertices = null;
				}

				if (this._vbImplicit != null)
				{
					this._vbImplicit.Dispose();
					this._vbImplicit = null;
				}

				if (this._ibImplicit != null)
				{
					this._ibImplicit.Dispose();
					this._ibImplicit = null;
				}

				this._nNumImplicitPrimitives = this._nNumImplicitVertices = 0;
				this.HasNormalParts = this.HasAlphaParts = false;
			}
		}

		internal void RenderNormalImplicitOverlays(GraphicsDevice dxDevice, Effect effect)
		{
			if (this._declVertices == null)
			{
				return;
			}

			// TryEnter makes rendering skip this grid for the frame instead of blocking while a
			// load or dispose holds the lock.
			if (Monitor.TryEnter(this))
			{
				try
				{
					if (this._nNumImplicitPrimitives > 0 && this._nNumImplicitVertices > 0 &&
						this._ibImplicit != null && this._vbImplicit != null)
					{
						dxDevice.Indices = this._ibImplicit;
						dxDevice.Vertices[0].SetSource(this._vbImplicit, 0,
							this._declVertices.GetVertexStrideSize(0));
						dxDevice.VertexDeclaration = this._declVertices;

						dxDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
							Convert.ToInt32(this._nNumImplicitVertices), 0,
							Convert.ToInt32(this._nNumImplicitPrimitives));
					}
				}
				catch (Exception e)
				{
					log4net.LogManager.GetLogger(this.GetType()).Warn("RenderNormalImplicitOverlays failed", e);
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
		}

		internal void RenderAlphaImplicitOverlays(GraphicsDevice dxDevice, Effect effect)
		{
			if (Monitor.TryEnter(this))
			{
				try
				{
				}
				finally
				{
					Monitor.Exit(this);
				}
			}
		}

		#endregion

		#region Disposable

		/// <summary>
		/// Afterwards the lists and the manager are null, so members such as OverlayCount or
		/// AddOverlay throw NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			this.DisposeImplicitOverlays();
			if (this._listTexturedOverlays != null)
			{
				foreach (Overlay tmp in this._listTexturedOverlays)
				{
					tmp.Dispose();
				}

				this._listTexturedOverlays.Clear();
				this._listTexturedOverlays = null;
			}

			if (this._listColoredOverlays != null)
			{
				foreach (Overlay tmp in this._listColoredOverlays)
				{
					tmp.Dispose();
				}

				this._listColoredOverlays.Clear();
				this._listColoredOverlays = null;
			}

			if (this._dicImplicitOverlaysByPrototype != null)
			{
				foreach (KeyValuePair<OverlayPrototype, IList<ImplicitOverlayParameters>> kvp in this
					._dicImplicitOverlaysByPrototype)
				{
					kvp.Value.Clear();
				}

				this._dicImplicitOverlaysByPrototype.Clear();
				this._dicImplicitOverlaysByPrototype = null;
			}

			this._manager = null;
		}

		/// <summary>
		/// Pair of grid indices holding the lower and upper corner cells of a rectangle.
		/// </summary>
		private class GridRegion : Pair<GlobalGridIdx>
		{
			public GlobalGridIdx Min
			{
				get { return this.value1; }
			}

			public GlobalGridIdx Max
			{
				get { return this.value2; }
			}

			public bool IsValid
			{
				get { return this.Min != null && this.Max != null; }
			}

			public bool IsMultiField
			{
				// A region is multi-field when its corners differ, so it spans more than one cell.
				get { return this.Min != this.Max; }
			}

			public bool Contains(GlobalGridIdx idx)
			{
				if (idx.X < this.Min.X || idx.X > this.Max.X)
				{
					return false;
				}

				if (idx.Y < this.Min.Y || idx.Y > this.Max.Y)
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// Maps the box's lower corner (left and smaller of top/bottom) and upper corner (right
			/// and larger) to cells of the given variant. An empty box leaves both corners unset.
			/// </summary>
			internal void TransformToSegmentRectangle(BoundingBox2D box, BlockManager bm, int iVariant)
			{
				if (box.isEmtpy())
				{
					return;
				}

				if (bm == null)
				{
					throw new Exception("Blockmanager disposed!");
				}

				this.value1 = bm.GetGridIdx(new Vector2(box.left, Math.Min(box.top, box.bottom)), iVariant);
				GlobalGridIdx idx2 =
					bm.GetGridIdx(new Vector2(box.right, Math.Max(box.top, box.bottom)), iVariant);
				this.value2 = idx2;
			}
		}

		#endregion
	}
}
