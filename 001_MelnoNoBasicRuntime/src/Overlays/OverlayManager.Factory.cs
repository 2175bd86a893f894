/*
 * Builds the shared geometry prototypes that overlays render, and creates overlays on top of them.
 * Procedural builders fill XNA vertex and index buffers for a unit cylinder, a four-level sphere
 * and a unit axis line, then wrap them in a prototype with one geometry buffer and a list of
 * parts. The stock factories look a prototype up in _dicGeometryPool by a fixed name, and build
 * and register it through ManageOverlayPrototype only when it is missing. They then create an
 * Overlay, scale the unit geometry to the requested size, set part materials and Add it. The pool
 * is keyed by prototype name and kept in step with renames by the NameChanged handler, which also
 * rewrites the dynamic overlay table, while file imports go through _importer and turn returned
 * prototypes into registered, added dynamic overlays.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Overlays.Import;
using MelnoNo.BasicRuntime.Properties;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.BasicRuntime.Utils.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared;
using Shared.CCF3;
using Shared.Classes;
using Color = Microsoft.Xna.Framework.Graphics.Color;

namespace MelnoNo.BasicRuntime.Overlays
{
	internal partial class OverlayManager : IOverlayManager, IMemoryUsageManager, IOverlayFactory, IOverlayGridManager, IOverlayRenderManager
	{
		#region Construction

		/// <summary>
		/// Helper function to make a cylinder
		/// </summary>
		private OverlayPrototype BuildCylinderGeometry(GraphicsDevice dxDevice, string strName, int segments, Overlay.OverlayRenderType type)
		{
			// set the cylinder count 
			//segments = Sphere\Cylinder Count (i.e. the number of vertices in the perimeter...); 
			//			if there are to be n rectangles that together approximate 
			//			the geometry, n+1 vertices are required in each perimeter.
			int cylinderCount = segments;

			// turn the segment count into the slice count (usually identical)
			int sliceCount = cylinderCount;

			// create a Caps bool, false means no caps, so the top and bottom are open
			bool capped = false;

			// The number of cylinder sides
			// if capped its sliceCount - 1, in this way its like
			// the top and bottom point are counted as vertices
			int sides = (sliceCount - (capped ? 1 : 0)) * (capped ? 2 : 1);

			// build arrays to store the trianglelist indices
			int numIndices = 2 * sides;
			// With capped fixed to false, sides equals segments, so the buffer holds two rings of
			// segments vertices each and 2*segments ring indices; for example, segments = 8 gives
			// 16 vertices.
			int numVertVertices = 2 * cylinderCount;

			//Adds the Inside of the Cylinder and outside of the Cylinder so its (N + N) * 3 vertices.
			numIndices += 2 * segments * 3;

			// The array holds 8*segments entries: segments for the lower ring, segments for the
			// upper ring and 6 per segment for the wall triangles; segments = 8 gives 64.
			int[] indices = new int[numIndices];

			VertexPositionColor[] vertices1 = null;
			VertexPositionNormalTexture[] vertices2 = null;
			// Exactly one of the two arrays is allocated, and later code tests vertices1 for null
			// to pick the vertex format, so Colored yields position-colour vertices and every
			// other render type yields position-normal-texture vertices.
			if (type == Overlay.OverlayRenderType.Colored)
			{
				vertices1 = new VertexPositionColor[numVertVertices];
			}
			else
			{
				vertices2 = new VertexPositionNormalTexture[numVertVertices];
			}

			// create the points around the Cylinder. These points are created in the same order as
			// the points of a package ring, because we use the same technique to generate the cylinder.
			var sliceCounter = 0;
			// Angle between neighbouring perimeter vertices; segments = 8 gives pi/4. The ring
			// stops at index cylinderCount - 1 without repeating the start vertex, and the wall
			// indices wrap back to vertex 0 instead.
			float angleSteps = (float)Math.PI * 2.0f / cylinderCount;

			float topRadius = 1;
			float bottomRadius = 1;

			float height = 1;
			// The float loop runs exactly twice, y = 0 and y = 1, producing the lower ring at
			// height 0 first and then the upper ring at height 1, so vertex k of the upper ring
			// sits at index k + segments.
			for (float y = 0; y <= 1; y++)
			{
				for (int i = 0; i < cylinderCount; i++)
				{
					//where y = 0 only the lower vertices are build, else the upper once
					float upperRadius = topRadius * y;
					// Blending the two radii by y picks bottomRadius at y = 0 and topRadius at y =
					// 1; with both set to 1, every vertex lies on the unit circle, giving a
					// cylinder of radius 1 and height 1 for overlays to scale.
					float lowerRadius = bottomRadius * (1 - y);

					float lowerX = (upperRadius + lowerRadius) * (float)Math.Sin(i * angleSteps) - 0f;
					float lowerZ = (upperRadius + lowerRadius) * (float)Math.Cos(i * angleSteps) - 0f;


					// create a vertex for each side, the lower side is identical with the upper one except for the y position (y)
					Vector3 position = new Vector3(lowerX * 1f, y * height, lowerZ * 1f);

					if (vertices1 != null)
					{
						vertices1[sliceCounter].Position = position;
						vertices1[sliceCounter].Color = Color.White;
					}
					else
					{
						vertices2[sliceCounter].Position = position;
						// normal
						position.Y = 0f;
						// Zeroing Y before normalising makes the normal point straight out from
						// the axis, so vertex (0.707, 1, 0.707) gets normal (0.707, 0, 0.707);
						// texture coordinates are left at their default.
						position.Normalize();
						vertices2[sliceCounter].Normal = position;
					}

					sliceCounter++;
				}
			}

			// j ends the first loop at segments and is then counted back down to 0 by the reversal
			// loop further below.
			int offs = 0, j = 0;

			for (; offs < cylinderCount; offs++) //lower loop
			{
				// Writes 0..segments-1 in forward order first, because the upper-loop copy below
				// derives the upper ring from these entries.
				indices[offs] = j++;
			}

			// capped is false here, so this branch is skipped and offs stays at segments.
			if (capped)
			{
				j--;
				for (; offs < sides; offs++) // fill the cylinder mantel
				{
					indices[offs] = j -= 1;
				}
			}

			// Fills indices[segments..2*segments-1] with the lower-ring entries shifted by half
			// the vertex count, which gives the matching upper-ring vertices
			// segments..2*segments-1.
			for (int i = sides; i < 2 * sides; ++i) //upper loop
			{
				indices[i] = indices[i - sides] + ((vertices1 != null ? vertices1.Length : vertices2.Length) / 2);
			}

			// offs goes back to 0 and the lower-ring entries are overwritten in reverse,
			// segments-1 down to 0, so the lower fan winds opposite to the upper fan. This must
			// run after the upper loop, which copied the forward order.
			offs -= segments;
			for (; offs < sides; offs++)
			{
				indices[offs] = j -= 1;
			}

			// Wall triangles start right after the two ring sections, at index 2*sides.
			offs = 2 * sides;

			// Each segment adds two triangles covering the quad between lower vertices i, iNext
			// and upper vertices i2, iNext2, with both triangles sharing i2.
			for (var i = 0; i < segments; i++)
			{
				// The wrap closes the wall: for segments = 8 and i = 7, iNext = 0, i2 = 15 and
				// iNext2 = 8.
				var iNext = i + 1 == segments ? 0 : i + 1;
				var i2 = i + segments;
				var iNext2 = i2 + 1 == 2 * segments ? segments : i2 + 1;

				//Untere Dreiecke der Set
				indices[offs++] = i;
				indices[offs++] = iNext;
				indices[offs++] = i2;

				//Obere Dreiecke der Set
				indices[offs++] = iNext;
				indices[offs++] = iNext2;
				indices[offs++] = i2;
			}

			VertexBuffer coneVertices;

			// create an IndexBuffer
			IndexBuffer indexBuffer;

			VertexDeclaration vertexDeclaration;


			// The buffer type, element count and vertex declaration must match the array that was
			// filled; the index buffer holds 32-bit ints.
			if (vertices1 != null)
			{
				//Create the VertexBuffer
				coneVertices = new VertexBuffer(dxDevice, typeof(VertexPositionColor), numVertVertices, BufferUsage.None);
				coneVertices.SetData(vertices1, 0, vertices1.Length);

				// fill the IndexBuffer with this indices
				indexBuffer = new IndexBuffer(dxDevice, typeof(int), numIndices, BufferUsage.None);
				indexBuffer.SetData(indices, 0, indices.Length);

				vertexDeclaration = new VertexDeclaration(dxDevice, VertexPositionColor.VertexElements);

			}
			else if (vertices2 != null)
			{
				//Create the VertexBuffer
				coneVertices = new VertexBuffer(dxDevice, typeof(VertexPositionNormalTexture), numVertVertices, BufferUsage.None);
				coneVertices.SetData(vertices2, 0, vertices2.Length);

				// fill the IndexBuffer with this indices
				indexBuffer = new IndexBuffer(dxDevice, typeof(int), numIndices, BufferUsage.None);
				indexBuffer.SetData(indices, 0, indices.Length);

				vertexDeclaration = new VertexDeclaration(dxDevice, VertexPositionNormalTexture.VertexElements);
			}
			else
			{
				throw new NotImplementedException(type.ToString());
			}

			CylinderOverlayPrototype prototype = new CylinderOverlayPrototype(strName, type);

			// The prototype holds a single geometry buffer with id 0, and every part below
			// addresses ranges of that buffer's index data.
			var buffer = new OverlayGeometryBuffer(vertices1 != null ? typeof(VertexPositionColor) : typeof(VertexPositionNormalTexture), numVertVertices, numIndices);
			buffer.Id = new OverlayPrototype.IdxBuf(0);
			buffer.Vertices = coneVertices;
			buffer.Indices = indexBuffer;
			buffer.Transformation = Matrix.Identity;
			buffer.VertexDeclaration = vertexDeclaration;
			prototype.Buffers.Add(buffer.Id, buffer);

			// generate the list of model parts
			var parts = new List<OverlayGeometryPart>(1);
			// Three parts share the buffer: two triangle fans of segments - 2 triangles each,
			// matching the two ring sections of the index array, and a triangle list of 2*segments
			// wall triangles that begins at index 2*sides.
			var part1 = new OverlayGeometryPart(buffer, PrimitiveType.TriangleFan, cylinderCount,
				(cylinderCount - 2) * (capped ? 2 : 1), new OverlayPrototype.IdxPart(buffer.Id, 0));
			parts.Add(part1);
			var part2 = new OverlayGeometryPart(buffer, PrimitiveType.TriangleFan, 0,
				sides, 0, numVertVertices, (cylinderCount - 2) * (capped ? 2 : 1), -1,
				new OverlayPrototype.IdxPart(buffer.Id, 1), -1, null);
			parts.Add(part2);
			var part3 = new OverlayGeometryPart(buffer, PrimitiveType.TriangleList, 0,
				2 * sides, 0, numVertVertices, 2 * segments, -1,
				new OverlayPrototype.IdxPart(buffer.Id, 2), -1, null);
			parts.Add(part3);
			prototype.Parts.Add(buffer.Id, parts);

			return prototype;
		}


		#region Sphere Construction

		/// <summary>
		/// Packs several sphere levels of detail into one vertex array and one index array. The
		/// first loop sizes each level at (stacks+1)*(slices+1) vertices and 6*stacks*(slices+1)
		/// indices and records where it starts; for example, 12 by 12 gives 169 vertices and 936
		/// indices. The second loop fills the levels in the same order, so the recorded offsets
		/// line up with the data.
		/// </summary>
		static void BuildSphereGeometry_Helper(int[] arriStacks, int[] arriSlices, out int[] arriStartIndex, out int[] arriMinVertexIndex, out int[] arriNumVertices, out int[] arriNumIndices, out VertexPositionColor[] arrVertices, out int[] arrIndices)
		{
			arriStartIndex = new int[arriStacks.Length];
			arriMinVertexIndex = new int[arriStacks.Length];
			arriNumVertices = new int[arriStacks.Length];
			arriNumIndices = new int[arriStacks.Length];
			int iNumTotalVertices = 0;
			int iNumTotalIndices = 0;
			int iStartNewIndex = 0;

			for (int i = 0; i < arriStacks.Length; ++i)
			{
				int iNumberOfStacks = arriStacks[i];
				int iNumberOfSlices = arriSlices[i];
				// Each row holds slices + 1 vertices because the seam column at angle 2*pi repeats
				// the first one.
				int iNumVertices = (iNumberOfStacks + 1) * (iNumberOfSlices + 1);
				int iNumIndices = (3 * iNumberOfStacks) * (iNumberOfSlices + 1) * 2;

				// Index starts and vertex bases are running sums; for levels 12, 10, 8 and 6 the
				// starts are 0, 936, 1596 and 2028, and the vertex bases are 0, 169, 290 and 371,
				// for 420 vertices and 2280 indices in total.
				arriStartIndex[i] = iStartNewIndex;
				iStartNewIndex += iNumIndices;
				arriMinVertexIndex[i] = iNumTotalVertices;
				arriNumVertices[i] = iNumVertices;
				arriNumIndices[i] = iNumIndices;
				iNumTotalVertices += iNumVertices;
				iNumTotalIndices += iNumIndices;
			}

			arrVertices = new VertexPositionColor[iNumTotalVertices];
			arrIndices = new int[iNumTotalIndices];

			// create an index-counter for each vertex
			int currentPoint = 0;
			int offsIndices = 0;
			try
			{
				// offset is never reset between levels, so every index written is absolute into
				// the combined vertex array rather than relative to its level.
				int offset = 0;
				for (int j = 0; j < arriStacks.Length; ++j)
				{
					int iNumberOfStacks = arriStacks[j];
					int iNumberOfSlices = arriSlices[j];

					float anglePerStack = (float)Math.PI / iNumberOfStacks;
					float anglePerSlice = MathHelper.TwoPi / iNumberOfSlices;
					// This reduces to pi/slices, half a slice step, so each row is turned half a
					// step further than the row above it; slices = 12 gives 15 degrees.
					float angleOffsetPerStack = (iNumberOfSlices / 2.0f) * anglePerSlice / iNumberOfSlices;

					// create a vertex along a slice
					for (int stack = 0; stack < iNumberOfStacks + 1; ++stack)
					{
						// Stack 0 sits at the top pole (height cos 0 = 1, ring radius sin 0 = 0)
						// and the last stack at the bottom pole, so all vertices lie on the unit
						// sphere.
						float coordYTemp = (float)Math.Sin(stack * anglePerStack);
						float coordHeightTemp = (float)Math.Cos(stack * anglePerStack);

						// rotate the slice around the cylinder and create a vertex
						// at each position
						for (int slice = 0; slice < iNumberOfSlices + 1; ++slice)
						{
							float x = coordYTemp * (float)Math.Sin(slice * anglePerSlice + stack * angleOffsetPerStack);
							float z = coordYTemp * (float)Math.Cos(slice * anglePerSlice + stack * angleOffsetPerStack);

							arrVertices[currentPoint].Position = new Vector3((x) * 1f, (coordHeightTemp) * 1f, (z) * 1f);
							arrVertices[currentPoint].Color = Color.White;
							currentPoint++;

							// The triangle indices
							if (stack != iNumberOfStacks) // wenn überhaupt noch was da ist
							{
								// The last row emits no triangles. Every other vertex, seam column
								// included, emits two: offset + slices + 1 is the same column in
								// the next row and offset + slices is the one before it, which is
								// why each level has 6*stacks*(slices+1) indices.
								arrIndices[offsIndices++] = (offset + iNumberOfSlices + 1);
								arrIndices[offsIndices++] = offset + 1;
								arrIndices[offsIndices++] = offset;

								arrIndices[offsIndices++] = offset + iNumberOfSlices;
								arrIndices[offsIndices++] = (offset + iNumberOfSlices + 1);
								arrIndices[offsIndices++] = offset;
							}

							// increment the current sliceOffset
							offset++;
						}
					}
				}
			}
			catch (Exception)
			{
				// On any exception the debugger is signalled and the method returns normally, with
				// the arrays filled only up to the failing point, because all out parameters were
				// already assigned.
				System.Diagnostics.Debugger.Break();
			}
		}


		/// <summary>
		/// Builds a unit sphere prototype with four levels of detail in one buffer; the finest
		/// level is the part's main range and the three coarser ones are attached as LODs.
		/// </summary>
		private SphereOverlayPrototype BuildSphereGeometry(GraphicsDevice dxDevice, string strName)
		{
			// Both arrays must have the same length, because the helper reads them with the same
			// index.
			int[] stacks = new int[] { 12, 10, 8, 6 };
			int[] slices = new int[] { 12, 10, 8, 6 };

			// Create the VertexBuffer.
			int[] arriStartIndex;
			int[] arriMinVertexIndex;
			int[] arriNumVertices;
			int[] arriNumIndices;
			VertexPositionColor[] arrVertices;
			int[] arrIndices;
			BuildSphereGeometry_Helper(stacks, slices, out arriStartIndex, out arriMinVertexIndex, out arriNumVertices, out arriNumIndices, out arrVertices, out arrIndices);

			VertexBuffer vertexBuffer = new VertexBuffer(dxDevice, typeof(VertexPositionNormalTexture), arrVertices.Length, BufferUsage.None);
			vertexBuffer.SetData(arrVertices, 0, arrVertices.Length);

			// Create the indexBuffer.
			IndexBuffer indexBuffer = new IndexBuffer(dxDevice, typeof(int), arrIndices.Length, BufferUsage.None);

			indexBuffer.SetData(arrIndices);

			VertexDeclaration vertexDeclaration = new VertexDeclaration(dxDevice, VertexPositionColor.VertexElements);

			SphereOverlayPrototype prototype = new SphereOverlayPrototype(_runtime.Camera, strName, Overlay.OverlayRenderType.Colored);

			var buffer = new OverlayGeometryBuffer(typeof(VertexPositionColor), arrVertices.Length, arrIndices.Length);
			buffer.Id = new OverlayPrototype.IdxBuf(0);
			buffer.Vertices = vertexBuffer;
			buffer.Indices = indexBuffer;
			buffer.Transformation = Matrix.Identity;
			buffer.VertexDeclaration = vertexDeclaration;
			prototype.Buffers.Add(buffer.Id, buffer);

			var parts = new List<OverlayGeometryPart>(1);
			// The main range is level 0: start index 0, 169 vertices and 936 / 3 = 312 triangles.
			var part = new OverlayGeometryPart(buffer, PrimitiveType.TriangleList, 0,
				arriStartIndex[0],
				arriNumVertices[0],
				arriNumIndices[0] / 3, new OverlayPrototype.IdxPart(buffer.Id, 0));
			// Each coarser level passes the vertex base, vertex count, index start and triangle
			// count computed by the helper; level 1, for example, passes 169, 121, 936 and 220.
			for (int i = 1; i < stacks.Length; ++i)
			{
				part.AddLod(
					0,
					arriMinVertexIndex[i],
					arriNumVertices[i],
					arriStartIndex[i],
					arriNumIndices[i] / 3);
			}
			parts.Add(part);
			prototype.Parts.Add(buffer.Id, parts);
			return prototype;
		}
		#endregion

		#region CoordinateSystemAxis Construction

		/// <summary>
		/// Builds a two-point line of length 1 centred on the model origin along the requested
		/// axis, and any axis other than X or Y gives Z. Scaling that axis by size therefore yields
		/// a line of length size.
		/// </summary>
		private static OverlayPrototype BuildCoordinateAxes(GraphicsDevice dxDevice, string strName, CoordinateSystemAxis axis)
		{
			VertexPositionColor[] pointList = new VertexPositionColor[2];

			if (axis == CoordinateSystemAxis.X)
			{
				//X-axis
				pointList[0] = new VertexPositionColor(new Vector3(-0.5f, 0f, 0f), Color.White);
				pointList[1] = new VertexPositionColor(new Vector3(0.5f, 0f, 0f), Color.White);
			}
			else if (axis == CoordinateSystemAxis.Y)
			{
				// Y-axis
				pointList[0] = new VertexPositionColor(new Vector3(0f, -0.5f, 0f), Color.White);
				pointList[1] = new VertexPositionColor(new Vector3(0f, 0.5f, 0f), Color.White);
			}
			else
			{
				// Z-axis
				pointList[0] = new VertexPositionColor(new Vector3(0f, 0f, -0.5f), Color.White);
				pointList[1] = new VertexPositionColor(new Vector3(0f, 0f, 0.5f), Color.White);
			}

			VertexBuffer vertexBuffer = new VertexBuffer(dxDevice, pointList.Length * VertexPositionColor.SizeInBytes, BufferUsage.None);
			vertexBuffer.SetData(pointList);

			// The indices are 16-bit shorts, matching IndexElementSize.SixteenBits.
			short[] lineListIndices = { 0, 1 };
			IndexBuffer indexBuffer = new IndexBuffer(dxDevice, lineListIndices.Length * sizeof(short), BufferUsage.Points, IndexElementSize.SixteenBits);
			indexBuffer.SetData(lineListIndices);

			VertexDeclaration vertexDeclaration = new VertexDeclaration(dxDevice, VertexPositionColor.VertexElements);

			OverlayPrototype prototype = new OverlayPrototype(strName, Overlay.OverlayRenderType.Colored);

			var buffer = new OverlayGeometryBuffer(typeof(VertexPositionColor), pointList.Length, lineListIndices.Length);
			buffer.Id = new OverlayPrototype.IdxBuf(0);
			buffer.Vertices = vertexBuffer;
			buffer.Indices = indexBuffer;
			buffer.Transformation = Matrix.Identity;
			buffer.VertexDeclaration = vertexDeclaration;
			prototype.Buffers.Add(buffer.Id, buffer);

			var parts = new List<OverlayGeometryPart>(3);
			// A single LineList part draws one primitive over the two vertices.
			var part = new OverlayGeometryPart(buffer, PrimitiveType.LineList, 0, 0, 0, 2, 1, -1, new OverlayPrototype.IdxPart(buffer.Id, 0), -1, null);
			parts.Add(part);

			prototype.Parts.Add(buffer.Id, parts);

			return prototype;
		}

		#endregion

        #endregion

        #region Overlay Geometry Management

		/// <summary>
		/// Registers a prototype in the pool under its current name. Registering the same instance
		/// again returns early, so the NameChanged handler is attached only once; a different
		/// instance with a name already in use raises ArgumentException.
		/// </summary>
		public void ManageOverlayPrototype(OverlayPrototype prototype)
		{
			OverlayPrototype otherProto;
			if (_dicGeometryPool.TryGetValue(prototype.Name, out otherProto))
			{
				if (!ReferenceEquals(otherProto, prototype))
					throw new ArgumentException("Ein Prototyp mit dem Bezeichner \"" + prototype.Name + "\" wurde bereits hinzugefügt.");
				return;
			}

			_dicGeometryPool.Add(prototype.Name, prototype);
			prototype.NameChanged += PrototypeOnNameChanged;
		}

		/// <summary>
		/// Keeps both name-keyed tables in step when a registered prototype is renamed. The pool
		/// entry moves from the old name to the new one; if the new name is already present, Add
		/// throws after the old entry was removed.
		/// </summary>
		private void PrototypeOnNameChanged(object sender, EventArgs<Pair<string>> eventArgs)
		{
			var prototype = (OverlayPrototype)sender;
			var oldName = eventArgs.Value.value1;
			var newName = eventArgs.Value.value2;
			_dicGeometryPool.Remove(oldName);
			_dicGeometryPool.Add(newName, prototype);

			// The dynamic overlay table is keyed by a pair whose first value is a prototype name.
			// The first pass only checks whether any key uses the old name, so nothing is
			// allocated when none does; the second pass copies every entry, renaming matching
			// keys, and the table is replaced by reference while the lock is held.
			lock (this)
			{
				Dictionary<Pair<string>, Overlay> dicDynamicOverlaysNewNames = null;
				foreach (var kvp in _dicDynamicOverlaysByName)
				{
					if (kvp.Key.value1 == oldName)
					{
						dicDynamicOverlaysNewNames = new Dictionary<Pair<string>, Overlay>(_dicDynamicOverlaysByName.Count);
						break;
					}
				}

				if (dicDynamicOverlaysNewNames != null)
				{
					foreach (var kvp in _dicDynamicOverlaysByName)
					{
						if (kvp.Key.value1 == oldName)
						{
							// Only the first key value changes; renaming Tree to House turns key
							// (Tree, a) into (House, a).
							dicDynamicOverlaysNewNames.Add(new Pair<string>(newName, kvp.Key.value2), kvp.Value);
						}
						else
						{
							dicDynamicOverlaysNewNames.Add(kvp.Key, kvp.Value);
						}
					}

					_dicDynamicOverlaysByName = dicDynamicOverlaysNewNames;
				}
			}
		}

		public bool ContainsPrototype(string name) => _dicGeometryPool.ContainsKey(name);
		#endregion

        #region IOverlayFactory Members

		public void AddImporter(AbstractReader reader)
		{
			_importer.AddImporter(reader);
		}

		/// <summary>
		/// Rejects a name already in the pool before reading the file, then lets the registered
		/// importers load it onto the runtime device. For DXF files, detected case-insensitively by
		/// extension, geometry collections go to InitFeatureOverlay. For other files, prototypes
		/// returned without overlays are named, registered and wrapped in dynamic overlays here,
		/// unless the importer reported an error in retval.Exception.
		/// </summary>
		public OverlayImportInfo ImportOverlay(string strFilename, string strName, Color color, bool bSetToGround, float fResolution, bool bIsGeoreferenced, bool bExplodeGroups)
		{
			if (_dicGeometryPool.ContainsKey(strName))
			{
				throw new DoubleOverlayPrototypeException(Resources.strPrototypeAlreadyExists);
			}

			OverlayImportInfo retval = _importer.Import(Runtime.Device, strFilename, fResolution, bIsGeoreferenced, bExplodeGroups);

			if (Path.GetExtension(strFilename).ToLower() == ".dxf")
			{
				//DXFReader fuer Punkte und Linien zustaendig
				if (retval.Tag is IList<IGeometryCollection>)
				{
					InitFeatureOverlay((IList<IGeometryCollection>)retval.Tag, strName, color, CityViewer.XML.Types.SimpleFeatureStyle.Polyon, bSetToGround, retval, DefaultLineWidth);
				}
			}
            else if (retval.Overlays == null && retval.Prototypes != null && retval.Prototypes.Count > 0 && retval.Exception == null)
			{
				// Prototypes are named strName, strName_1, strName_2 and so on; registration can
				// still throw if one of these suffixed names is already taken.
				int iCounter = 0;
				retval.Overlays = new List<Overlay>();
				foreach (var prototype in retval.Prototypes)
				{
					prototype.Name = strName + (iCounter > 0 ? "_" + iCounter.ToString() : "");
					iCounter++;
					ManageOverlayPrototype(prototype);
					// The overlay name is built from strName, not the prototype name, and gets a
					// suffix only when the prototype already has instances; two existing instances
					// give strName_3.
					var dynamicCounter = prototype.OverlayInstanceCount == 0 ? "" : "_" + (prototype.OverlayInstanceCount + 1);
					var importedOverlay = new Overlay(strName + dynamicCounter, this, prototype, OnOverlayDisposed, Overlay.OverlayKind.Dynamic);
					importedOverlay.IgnoreBalancePoint = true;
					// A Location left in Tag by the importer places every imported overlay at that
					// position.
					if (retval.Tag != null && retval.Tag is Location)
					{
						importedOverlay.Position = (Location)retval.Tag;
					}
					Add(importedOverlay);
					retval.Overlays.Add(importedOverlay);
				}
			}

			// Tag is cleared before returning, so callers never see whatever the importer put
			// there.
			retval.Tag = null;
			return retval;
		}

		/// <summary>
		/// The prototype is registered at once, so its name must be free or ArgumentException
		/// follows.
		/// </summary>
		public OverlayPrototype CreateOverlayPrototype(string name, Overlay.OverlayRenderType renderType)
		{
			var retobj = new OverlayPrototype(name, renderType);
			ManageOverlayPrototype(retobj);
			return retobj;
		}

		/// <summary>
		/// These factories only construct the overlay with OnOverlayDisposed as its callback;
		/// unlike the stock builders below, they do not call Add.
		/// </summary>
		public Overlay CreateOverlay(string name, OverlayPrototype geom, Overlay.OverlayKind kind)
		{
			return new Overlay(name, this, geom, OnOverlayDisposed, kind);
		}

		public Overlay CreateOverlay(string name, OverlayPrototype geom, Overlay.OverlayKind kind, Location position, SlimMath.Vector3 orientation, SlimMath.Vector3 scaling, bool ignoreBalancePoint, Matrix world)
		{
			return new Overlay(name, this, geom, OnOverlayDisposed, kind, GlobalGridIdx.NoVariant, position, orientation, scaling, ignoreBalancePoint, world);
		}

		/// <summary>
		/// Same as the full CreateOverlay but fixed to the Static kind, with a caller-given variant
		/// instead of NoVariant.
		/// </summary>
		public Overlay CreateStaticOverlay(string name, OverlayPrototype geom, int iVariant, Location position, SlimMath.Vector3 orientation, SlimMath.Vector3 scaling, bool ignoreBalancePoint, Matrix world)
		{
			return new Overlay(name, this, geom, OnOverlayDisposed, Overlay.OverlayKind.Static, iVariant, position, orientation, scaling, ignoreBalancePoint, world);
		}

		/// <summary>
		/// The copy is made by the source overlay's CreateNewInstance with the same prototype, then
		/// CloneValuesFromOtherOverlay copies the source's values onto it; it is not added.
		/// </summary>
		public Overlay CreateOverlayCopy(string name, Overlay ov, Overlay.OverlayKind kind)
		{
			var retval = ov.CreateNewInstance(name, this, ov.Prototype, OnOverlayDisposed, kind);
				retval.CloneValuesFromOtherOverlay(ov);
			return retval;
		}

		/// <summary>
		/// Returns a stock line overlay along one axis; each axis prototype is built and pooled on
		/// first use and reused afterwards.
		/// </summary>
		public Overlay CreateCoordinateAxisLine(Location originPosition, CoordinateSystemAxis axis, float size,
			Color color)
		{
			OverlayPrototype prototype;
			string protoName;

			if (axis == CoordinateSystemAxis.X)
			{
				protoName = CoordinateAxisXLineName;
			}
			else if (axis == CoordinateSystemAxis.Y)
			{
				protoName = CoordinateAxisYLineName;
			}
			else
			{
				protoName = CoordinateAxisZLineName;
			}

			_dicGeometryPool.TryGetValue(protoName, out prototype);
			if (prototype == null)
			{
				prototype = BuildCoordinateAxes(Runtime.Device, protoName, axis);
				ManageOverlayPrototype(prototype);
			}

			// _iStockOverlayCounter is shared by all stock builders and grows with each overlay
			// they create, so the numeric suffix differs between stock overlays of this manager.
			Overlay retval = new Overlay("CoordinateSystemAxis_" + _iStockOverlayCounter++, this, prototype, OnOverlayDisposed, Overlay.OverlayKind.Stock);

			// Only the axis component is scaled, stretching the unit line to length size; size 10
			// on X gives a line from -5 to 5 in model space.
			if (axis == CoordinateSystemAxis.X)
			{
				retval.Scaling = new SlimMath.Vector3(size, 1, 1);
			}
			else if (axis == CoordinateSystemAxis.Y)
			{
				retval.Scaling = new SlimMath.Vector3(1, size, 1);
			}
			else
			{
				retval.Scaling = new SlimMath.Vector3(1, 1, size);
			}
			retval.IgnoreBalancePoint = false;

			retval.Position = originPosition;
			// Ambient, specular and diffuse all take the caller's colour at full opacity on part
			// 0, the prototype's only part.
			var mat = new OverlayMaterial();
			mat.Alpha = 1f;
			mat.AmbientColor = color.XnaColorToDrawingColor();
			mat.SpecularColor = color.XnaColorToDrawingColor();
			mat.DiffuseColor = color.XnaColorToDrawingColor();
			retval.SetPartMaterial(0, mat);

			Add(retval);
			return retval;
		}

        #region Box Creation

		/// <summary>
		/// Each anchor type shares one pooled prototype, except NewBox, which builds and registers
		/// a new prototype from the box on every call.
		/// </summary>
		public Overlay CreateBorderedBox(BoundingBox3D box, Color color, BoxGeometryCenterPosition type, Overlay.OverlayKind kind)
		{
			OverlayPrototype prototype = null;
			switch (type)
			{
				case BoxGeometryCenterPosition.Center:
					_dicGeometryPool.TryGetValue(BorderedBoxCenterName, out prototype);
					if (prototype == null)
					{
						prototype = BuildBorderedBoxCenterGeometry(Runtime.Device, BorderedBoxCenterName);
						ManageOverlayPrototype(prototype);
					}
					break;

				case BoxGeometryCenterPosition.LowerFrontLeft:
					_dicGeometryPool.TryGetValue(BorderedBoxLowerFrontLeftName, out prototype);
					if (prototype == null)
					{
						prototype = BuildBorderedBoxLowerFrontLeftGeometry(Runtime.Device, BorderedBoxLowerFrontLeftName);
						ManageOverlayPrototype(prototype);
					}
					break;

				case BoxGeometryCenterPosition.LowerCenter:
					_dicGeometryPool.TryGetValue(BorderedBoxLowerCenterName, out prototype);
					if (prototype == null)
					{
						prototype = BuildBorderedBoxLowerCenterGeometry(Runtime.Device, BorderedBoxLowerCenterName);
						ManageOverlayPrototype(prototype);
					}
					break;

				case BoxGeometryCenterPosition.NewBox:
					// The counter is read here but incremented only when the overlay is named
					// below, so prototype and overlay carry the same number; with counter 5,
					// boxName ends in 5 and the overlay is BorderedBox_5.
					var boxName = BoxRealName + _iStockOverlayCounter.ToString();
					prototype = BuildBorderedBoxRealGeometry(Runtime.Device, box, boxName);
					ManageOverlayPrototype(prototype);
					break;
			}
			Overlay retval = new Overlay("BorderedBox_" + _iStockOverlayCounter++, this, prototype, OnOverlayDisposed, kind);
			// Box extents map to scale axes by the up axis: with Y up, height goes on the Y scale;
			// otherwise height and depth are swapped, so height lands on the Z scale.
			if (Location.UpAxis == CoordinateSystemAxis.Y)
			{
				retval.Scaling = new SlimMath.Vector3((float)box.Width, (float)box.Height, (float)box.Depth);
			}
			else
			{
				retval.Scaling = new SlimMath.Vector3((float)box.Width, (float)box.Depth, (float)box.Height);
			}
			retval.IgnoreBalancePoint = false;
			retval.Position = box.Center;
			// Part 0 gets the caller's colour at alpha 0.25 and part 1 gets opaque black.
			var mat = new OverlayMaterial();
			mat.Alpha = 0.25f;
			mat.AmbientColor = color.XnaColorToDrawingColor();
			mat.SpecularColor = color.XnaColorToDrawingColor();
			mat.DiffuseColor = color.XnaColorToDrawingColor();
			retval.SetPartMaterial(0, mat);
			mat = new OverlayMaterial();
			mat.Alpha = 1f;
			mat.AmbientColor = System.Drawing.Color.Black;
			mat.SpecularColor = System.Drawing.Color.Black;
			mat.DiffuseColor = System.Drawing.Color.Black;
			retval.SetPartMaterial(1, mat);

			Add(retval);
			return retval;
		}


		/// <summary>
		/// Looks the prototype up by name; only the first call with a given name builds geometry
		/// from indexbuffer and vertexbuffer, and later calls reuse it and ignore the passed
		/// buffers.
		/// </summary>
		public Overlay CreateComplex(string name, Pair<ushort[], int[]> indexbuffer, Vector3[] vertexbuffer,
			Color color, float fAlpha)
		{
			OverlayPrototype prototype;
			_dicGeometryPool.TryGetValue(name, out prototype);
			Location pos = null;
			if (prototype == null)
			{
				prototype = BuildComplexGeometry(Runtime.Device, name, indexbuffer, vertexbuffer, out pos);
				// The position computed by the builder is kept in the prototype's Tag, so overlays
				// created by later calls with the same name get the same position.
				prototype.Tag = pos;
				ManageOverlayPrototype(prototype);
			}
			else
			{
				pos = prototype.Tag as Location;
			}

			Overlay retval = new Overlay(name + "_" + _iStockOverlayCounter++, this, prototype, OnOverlayDisposed, Overlay.OverlayKind.Stock);

			// Without a position, the overlay keeps its default position and balance-point
			// setting.
			if (pos != null)
			{
				retval.IgnoreBalancePoint = true;
				retval.Position = pos;
			}

			var mat = new OverlayMaterial();
			mat.Alpha = fAlpha;
			mat.AmbientColor = color.XnaColorToDrawingColor();
			mat.SpecularColor = color.XnaColorToDrawingColor();
			mat.DiffuseColor = color.XnaColorToDrawingColor();
			retval.SetPartMaterial(0, mat);

			Add(retval);
			return retval;
		}


		/// <summary>
		/// Works like CreateBorderedBox but sets only the translucent material on part 0, and
		/// NewBox throws NotImplementedException.
		/// </summary>
		public Overlay CreateBox(BoundingBox3D box, Color color, BoxGeometryCenterPosition type, Overlay.OverlayKind kind)
		{
			OverlayPrototype prototype = null;
			switch (type)
			{
				case BoxGeometryCenterPosition.Center:
					_dicGeometryPool.TryGetValue(BoxCenterName, out prototype);
					if (prototype == null)
					{
						prototype = BuildBoxCenterGeometry(Runtime.Device, BoxCenterName);
						ManageOverlayPrototype(prototype);
					}
					break;

				case BoxGeometryCenterPosition.LowerFrontLeft:
					_dicGeometryPool.TryGetValue(BoxLowerFrontLeftName, out prototype);
					if (prototype == null)
					{
						prototype = BuildBoxLowerFrontLeftGeometry(Runtime.Device, BoxLowerFrontLeftName);
						ManageOverlayPrototype(prototype);
					}
					break;

				case BoxGeometryCenterPosition.LowerCenter:
					_dicGeometryPool.TryGetValue(BoxLowerCenterName, out prototype);
					if (prototype == null)
					{
						prototype = BuildBoxLowerCenterGeometry(Runtime.Device, BoxLowerCenterName);
						ManageOverlayPrototype(prototype);
					}
					break;

				case BoxGeometryCenterPosition.NewBox:
					throw new NotImplementedException("BoxGeometryCenterPosition.newBox");
			}
			Overlay retval = new Overlay("Box_" + _iStockOverlayCounter++, this, prototype, OnOverlayDisposed, kind);
			if (Location.UpAxis == CoordinateSystemAxis.Y)
			{
				retval.Scaling = new SlimMath.Vector3((float)box.Width, (float)box.Height, (float)box.Depth);
			}
			else
			{
				retval.Scaling = new SlimMath.Vector3((float)box.Width, (float)box.Depth, (float)box.Height);
			}
			retval.IgnoreBalancePoint = false;
			// The overlay gets a new Location built from the box centre's Geo value rather than
			// box.Center itself.
			retval.Position = new Location(box.Center.Geo);
			var mat = new OverlayMaterial();
			mat.Alpha = 0.25f;
			mat.AmbientColor = color.XnaColorToDrawingColor();
			mat.SpecularColor = color.XnaColorToDrawingColor();
			mat.DiffuseColor = color.XnaColorToDrawingColor();
			retval.SetPartMaterial(0, mat);

			Add(retval);
			return retval;
		}

		#endregion

        #endregion
    }
}
