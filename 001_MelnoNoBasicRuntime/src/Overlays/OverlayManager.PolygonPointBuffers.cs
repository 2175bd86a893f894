/*
 * Turns polygon and point geometries into GPU vertex and index buffers and wraps them in feature
 * overlays. Each InitFeatureOverlay overload calls its matching BuildBuffers method to get the
 * buffers and a reference offset. It then registers a prototype, adds one geometry buffer and one
 * or more parts with a material each, and returns an overlay placed at that offset. Vertices are
 * stored relative to the offset: in world X/Y/Z order when Location.UpAxis is Y, with X negated,
 * and in source order otherwise. The shared _iStockOverlayCounter makes names unique.
 */
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Loader;
using MelnoNo.BasicRuntime.Services;
using MelnoNo.BasicRuntime.Utils;
using CityViewer.XML.Types;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using Shared.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static MelnoNo.BasicRuntime.Overlays.Overlay;

namespace MelnoNo.BasicRuntime.Overlays
{
	internal partial class OverlayManager : IOverlayManager, IMemoryUsageManager, IOverlayFactory, IOverlayGridManager, IOverlayRenderManager
	{
		/// <summary>
		/// Builds a polygon overlay whose single buffer holds, in order, fill triangles, outline
		/// lines and wall triangles, one part per style flag set in param.Style. Vertex colour is
		/// always white; the visible colours come only from the part materials.
		/// </summary>
		SimpleFeatureOverlay InitFeatureOverlay(string strPrefix, string appName, IEnumerable<IPolygon> polys, ShapeCreationParameter param, bool bSetToGround, OverlayKind kind)
		{
			Color defaultStencil = Color.White;
			Color colStencil = param.FillColor;
			VertexBuffer vb; IndexBuffer ib; int iVertices; int[] iIndices;
			Shared.Classes.Vector3double vecOffset = new Shared.Classes.Vector3double(0, 0, 0);
			// vecOffset starts at zero, so BuildBuffersFromPolys replaces it with its reference
			// point; the overlay's Position is later set to that point so the offset vertices land
			// back in place.
			BuildBuffersFromPolys(polys, defaultStencil, param, bSetToGround, out vb, out ib, out iVertices, out iIndices, ref vecOffset);

			int iPrimitiveCount = 0;
			// iIndices holds the fill, outline and wall index counts, so this is the total index
			// count, not a triangle count. A filled, stroked, extruded square gives 6 + 8 + 24 =
			// 38.
			foreach (int i in iIndices) { iPrimitiveCount += i; }

			// An empty appName takes a counter value, and the return statement advances the
			// counter again, so the overlay name always differs from the prototype name.
			string overlayName = strPrefix + (!string.IsNullOrEmpty(appName) ? appName : _iStockOverlayCounter++.ToString());
			FeatureOverlayPrototype prototype = new FeatureOverlayPrototype(OverlayPrototypeType.Polygon, overlayName, OverlayRenderType.Colored);
			// The prototype is registered before its buffers and parts are filled in, so the
			// registration sees the same object that is then populated.
			ManageOverlayPrototype(prototype);

			OverlayGeometryBuffer buffer = new OverlayGeometryBuffer(typeof(VertexPositionColor), iVertices, iPrimitiveCount);
			buffer.Id = new OverlayPrototype.IdxBuf(0);
			buffer.Vertices = vb;
			buffer.Indices = ib;
			buffer.Transformation = Matrix.Identity;
			buffer.VertexDeclaration = new VertexDeclaration(Runtime.Device, VertexPositionColor.VertexElements);
			prototype.Buffers.Add(buffer.Id, buffer);

			List<OverlayGeometryPart> parts = new List<OverlayGeometryPart>(1);
			List<OverlayMaterial> materials = new List<OverlayMaterial>(1);
			int idxPart = 0;
			int curVertexOffset = 0;
			// The three style checks run in a fixed order: fill, border, walls. idxPart therefore
			// numbers only the parts that exist; with Stroked alone, the border gets part index 0.
			if (((int)param.Style & (int)SimpleFeatureStyle.Filled) != 0)
			{
				// Fill
				OverlayGeometryPart p = new OverlayGeometryPart(buffer, PrimitiveType.TriangleList, iVertices, iIndices[0] / 3, new OverlayPrototype.IdxPart(buffer.Id, idxPart++));
				// curVertexOffset counts indices, not vertices: it is the start of the next part
				// in the index buffer. Six fill indices give 2 triangles and an offset of 6.
				curVertexOffset = curVertexOffset + (p.PrimitiveCount * 3);
				parts.Add(p);
				OverlayMaterial fillMaterial = new OverlayMaterial();
				// Alpha scales the 0–255 byte into 0–1. For example, A = 128 gives about 0.502.
				fillMaterial.Alpha = ((float)colStencil.A) / 255f;
				fillMaterial.AmbientMaterial = colStencil;
				fillMaterial.SpecularMaterial = colStencil;
				fillMaterial.DiffuseMaterial = colStencil;
				fillMaterial.EmissiveColor = System.Drawing.Color.Black;
				p.MaterialIndex = prototype.MaterialPool.AddMaterial(fillMaterial);
				materials.Add(fillMaterial);
			}
			// The border draws lines from index iIndices[1], read at curVertexOffset. iIndices[1]
			// stays 0 when no outline was built, but this block only runs when Stroked is set.
			if (((int)param.Style & (int)SimpleFeatureStyle.Stroked) != 0)
			{
				// Border
				OverlayGeometryPart p = new OverlayGeometryPart(buffer, PrimitiveType.LineList, 0, curVertexOffset, 0,
					iVertices, iIndices[1] / 2, -1, new OverlayPrototype.IdxPart(buffer.Id, idxPart++), -1, null);
				// The walls start after the fill and outline indices. With 6 fill and 8 outline
				// indices they begin at index 14.
				curVertexOffset = curVertexOffset + (p.PrimitiveCount * 2);
				parts.Add(p);
				OverlayMaterial borderMaterial = new OverlayMaterial();
				borderMaterial.Alpha = ((float)param.BorderColor.A) / 255f;
				borderMaterial.AmbientMaterial = param.BorderColor;
				borderMaterial.SpecularMaterial = param.BorderColor;
				borderMaterial.DiffuseMaterial = param.BorderColor;
				borderMaterial.EmissiveColor = System.Drawing.Color.Black;
				p.MaterialIndex = prototype.MaterialPool.AddMaterial(borderMaterial);
				materials.Add(borderMaterial);
			}
			// The walls use the fill colour (colStencil), not BorderColor.
			if (((int)param.Style & (int)SimpleFeatureStyle.Extruded) != 0)
			{
				// Walls
				OverlayGeometryPart p = new OverlayGeometryPart(buffer, PrimitiveType.TriangleList, 0, curVertexOffset, 0,
					iVertices, iIndices[2] / 3, -1, new OverlayPrototype.IdxPart(buffer.Id, idxPart++), -1, null);
				parts.Add(p);
				OverlayMaterial wallMaterial = new OverlayMaterial();
				wallMaterial.Alpha = ((float)colStencil.A) / 255f;
				wallMaterial.AmbientMaterial = colStencil;
				wallMaterial.SpecularMaterial = colStencil;
				wallMaterial.DiffuseMaterial = colStencil;
				wallMaterial.EmissiveColor = System.Drawing.Color.Black;
				p.MaterialIndex = prototype.MaterialPool.AddMaterial(wallMaterial);
				materials.Add(wallMaterial);
			}
			// All parts share one buffer id, so the list is stored under that id in the same order
			// the parts were created.
			prototype.Parts.Add(buffer.Id, parts);

			return new PolygonalFeatureOverlay(param.Style, overlayName + _iStockOverlayCounter++, this, prototype, OnOverlayDisposed, kind)
			{
				Position = new Shared.Classes.Location(new GeoVector3(vecOffset.X, vecOffset.Y, vecOffset.Z))
			};
		}

		/// <summary>
		/// Appends one wall quad for the edge v1→v2. Four vertices are added: both endpoints at min
		/// and at max height, in the up axis only. Two triangles (0,1,2) and (1,3,2) are added,
		/// with indices local to extrudeVertices. min and max go in as given and are not shifted by
		/// the reference offset. BuildBuffersFromPolys later shifts these indices past the polygon
		/// vertices.
		/// </summary>
		static void AddExtrudeIndices(List<IVector3double> extrudeVertices, List<int> extrudeIndices, IVector3double v1, IVector3double v2, float min, float max)
		{
			IVector3double vmin, vmax;
			IVector3double vmin2, vmax2;
			// The height is the Y component when Y is up and Z otherwise, matching how the ring
			// vertices are laid out.
			if (Location.UpAxis == CoordinateSystemAxis.Y)
			{
				vmin = new Vector3double(v1.X, min, v1.Z);
				vmax = new Vector3double(v1.X, max, v1.Z);
				vmin2 = new Vector3double(v2.X, min, v2.Z);
				vmax2 = new Vector3double(v2.X, max, v2.Z);
			}
			else
			{
				vmin = new Vector3double(v1.X, v1.Y, min);
				vmax = new Vector3double(v1.X, v1.Y, max);
				vmin2 = new Vector3double(v2.X, v2.Y, min);
				vmax2 = new Vector3double(v2.X, v2.Y, max);
			}
			// The base index is read before adding, so each call's indices point at its own four
			// new vertices.
			int index = extrudeVertices.Count;
			extrudeVertices.Add(vmin);
			extrudeVertices.Add(vmax);
			extrudeVertices.Add(vmin2);
			extrudeVertices.Add(vmax2);

			extrudeIndices.Add(index);
			extrudeIndices.Add(index + 1);
			extrudeIndices.Add(index + 2);

			extrudeIndices.Add(index + 1);
			extrudeIndices.Add(index + 3);
			extrudeIndices.Add(index + 2);
		}

		/// <summary>
		/// Fills the vertex buffer with every polygon's vertices, followed by all wall vertices.
		/// The index buffer gets fill indices, then outline pairs (relative to the polygon
		/// vertices), then wall indices (shifted by i1Cnt). iIndices returns the three section
		/// lengths in that order. Only the first non-empty polygon sets the reference point and
		/// height; later polygons are offset by the same point.
		/// </summary>
		void BuildBuffersFromPolys(IEnumerable<IPolygon> polys, Color color, ShapeCreationParameter param, bool bSetToGround,
			out VertexBuffer vb, out IndexBuffer ib, out int iVertices, out int[] iIndices, ref Shared.Classes.Vector3double vecOuterOffset)
		{
			// indexList is an untyped ArrayList, so every entry is unboxed to int when the index
			// buffer is filled.
			ArrayList indexList = new ArrayList();
			int i1Cnt = 0;
			List<IVector3double> vertexList = new List<IVector3double>();
			// float.MinValue marks "no height found yet", so the ground case can tell a real
			// terrain height from none.
			float maxHeight = float.MinValue;
			Shared.Classes.Vector3double vecBB;
			vecBB = new Shared.Classes.Vector3double(); // init variable
			// This loop only picks a reference. The break at its end stops it at the first
			// non-null, non-empty polygon.
			foreach (IPolygon poly in polys)
			{
				if ((poly != null) && (!poly.IsEmpty))
				{
					// Use center point of toplevel polygon as reference (could be any point, but faster to determine)
					Coordinate coordinate = poly.Centroid.Coordinate;
					// A NaN centroid falls back to the polygon's first coordinate. A NaN Z then
					// falls back to that coordinate's Z, or 0.
					if (double.IsNaN(coordinate.X) || double.IsNaN(coordinate.Y))
					{
						coordinate = poly.Coordinate;
					}
					vecBB = new Shared.Classes.Vector3double(coordinate.X, coordinate.Y, coordinate.Z);
					if (double.IsNaN(vecBB.Z))
					{
						vecBB.Z = double.IsNaN(poly.Coordinate.Z) ? 0 : poly.Coordinate.Z;
					}

					// On ground, the highest terrain height under any vertex of this polygon
					// becomes the flat height for every vertex of every polygon. Otherwise the
					// reference Z is used.
					if (bSetToGround)
					{
						foreach (var c in poly.Coordinates)
						{
							float? height = GeometryService.GetTerrainHeight(_blockManager.ModelLoader.Model,
								new Shared.Classes.Location(c.X, c.Y, c.Z));
							if (height.HasValue)
							{
								maxHeight = (float)System.Math.Max(maxHeight, height.Value);
							}
						}
					}
					else
					{
						maxHeight = (float)vecBB.Z;
					}

					break;
				}
			}
			// The ground height is raised by 0.5 and copied into the reference Z, so ground
			// vertices end up 0.5 above the highest sampled terrain point. If no terrain height
			// was found, the height falls back to 0.
			if ((bSetToGround) && (maxHeight != float.MinValue))
			{
				maxHeight += 0.5f;
				vecBB.Z = maxHeight;
			}
			else if (maxHeight == float.MinValue)
			{
				maxHeight = 0;
			}
			// A non-zero offset from the caller is kept. The callers shown always pass zero.
			if (vecOuterOffset.IsZero())
			{
				vecOuterOffset = vecBB;
			}

			bool drawStyleFilled = (((int)param.Style & (int)SimpleFeatureStyle.Filled) != 0);
			// The outline and wall lists exist only when their style flag is set; null means "skip
			// this section" throughout.
			List<int> outlineIndices = (((int)param.Style & (int)SimpleFeatureStyle.Stroked) != 0) ? new List<int>() : null;
			bool drawShape = drawStyleFilled;

			List<IVector3double> extrudeVertices = (((int)param.Style & (int)SimpleFeatureStyle.Extruded) != 0) ? new List<IVector3double>() : null;
			List<int> extrudeIndices = (extrudeVertices != null) ? new List<int>() : null;

			int i1CntOffsetVertices = 0;
			int i1VerticesOffset = 0;

			using (Triangulator triangulator = new Triangulator())
			{
				foreach (IPolygon poly in polys)
				{
					// Without a fill, no triangulator is used, and vertices are collected in verts
					// instead.
					IList<IVector3double> verts = drawShape ? null : new List<IVector3double>();
					// A closed triangle ring has four coordinates, so this is true for any
					// exterior with more than three distinct corners. It decides the fallback for
					// an empty triangulation.
					bool bHasInners = (poly.ExteriorRing.Coordinates.Length > 4);
					// i1CntOffsetVertices is the running vertex count across all rings and
					// polygons. i1VerticesOffset marks where the current ring starts, so outline
					// indices are global.
					i1VerticesOffset = i1CntOffsetVertices;

					if (drawShape)
					{
						triangulator.BeginPolygon();
					}

					// Begin outer contour
					if (drawShape)
					{
						triangulator.BeginContour();
					}

					for (int i = 0; i < poly.ExteriorRing.Coordinates.Length; i++)
					{
						Coordinate coordinate = poly.ExteriorRing.Coordinates[i];
						// A last coordinate equal to the first is dropped. It is compared in 2D
						// when its Z is NaN, and also on Z otherwise. A closed square of five
						// coordinates yields four vertices.
						if (i == (poly.ExteriorRing.Coordinates.Length - 1) && (double.IsNaN(coordinate.Z) ? coordinate.Equals2D(poly.ExteriorRing.Coordinates[0]) : (coordinate.Equals2D(poly.ExteriorRing.Coordinates[0]) && coordinate.Z.Equals(poly.ExteriorRing.Coordinates[0].Z))))
						{
							// Ignore last vertex, as it's just a repetition of the first one
							break;
						}
						double x, z, y;
						// With Y up, the source X is negated, the height goes into Y and the
						// source Y goes into Z. With any other up axis the source axes are kept
						// and the height goes into Z.
						if (Location.UpAxis == CoordinateSystemAxis.Y)
						{
							x = -(coordinate.X - vecOuterOffset.X);
							y = (bSetToGround ? maxHeight : (double.IsNaN(coordinate.Z) ? 0 : coordinate.Z)) - vecOuterOffset.Z;
							z = coordinate.Y - vecOuterOffset.Y;
						}
						else
						{
							x = coordinate.X - vecOuterOffset.X;
							y = coordinate.Y - vecOuterOffset.Y;
							z = (bSetToGround ? maxHeight : (double.IsNaN(coordinate.Z) ? 0 : coordinate.Z)) - vecOuterOffset.Z;
						}
						if (drawShape)
						{
							triangulator.AddVertex(x, y, z);
						} else {
							verts.Add(new Vector3double(x, y, z));
						}
						i1CntOffsetVertices++;
						// Each vertex after the first closes an edge to its predecessor. A square
						// gives outline pairs (0,1), (1,2), (2,3); the closing pair after the loop
						// adds (3,0).
						if (i >= 1)
						{
							// Store edges as index pairs
							if (outlineIndices != null)
							{
								outlineIndices.Add(i1VerticesOffset + i - 1);
								outlineIndices.Add(i1VerticesOffset + i - 0);
							}

							if (extrudeIndices != null)
							{
								IList<IVector3double> verticesToCheck = drawShape ? triangulator.Vertices : verts;
								var vp = new Vector3double(verticesToCheck[i - 1]);
								var vn = new Vector3double(verticesToCheck[i - 0]);
								AddExtrudeIndices(extrudeVertices, extrudeIndices, vp, vn, param.ExtrudeMin, param.ExtrudeMax);
							}
						}
					}

					// End outer contour
					if (drawShape)
					{
						triangulator.EndContour();
					}

					// This closing pair joins the ring's last vertex back to its first, so a ring
					// of n vertices gives n lines.
					if (outlineIndices != null)
					{
						outlineIndices.Add(i1CntOffsetVertices - 1);
						outlineIndices.Add(i1VerticesOffset);
					}

					if (extrudeIndices != null)
					{
						IList<IVector3double> verticesToCheck = drawShape ? triangulator.Vertices : verts;
						// The count check keeps the closing wall from reading an empty list when
						// the ring produced no vertices.
						if (verticesToCheck.Count > 0)
						{
							var vp = new Vector3double(verticesToCheck[verticesToCheck.Count - 1]);
							var vn = new Vector3double(verticesToCheck[0]);
							AddExtrudeIndices(extrudeVertices, extrudeIndices, vp, vn, param.ExtrudeMin, param.ExtrudeMax);
						}
					}

					// Any interior ring also marks the polygon as having holes, which disables the
					// single-triangle fallback.
					if ((poly.InteriorRings != null) && (poly.InteriorRings.Length > 0))
					{
						bHasInners = true;

						// Handle any inner contours
						foreach (ILineString innerPoly in poly.InteriorRings)
						{
							ILinearRing innerRing = (ILinearRing)innerPoly;
							i1VerticesOffset = i1CntOffsetVertices;

							// This counts the hole's own vertices. It is added to the running
							// count only after the ring is read, which is why the outline indices
							// use i1VerticesOffset + i.
							int i1VerticesCntOffset = 0;

							// Begin inner contour
							if (drawShape)
							{
								triangulator.BeginContour();
							}

							for (int i = 0; i < innerRing.Coordinates.Length; i++)
							{
								Coordinate coordinate = innerRing.Coordinates[i];
								if (i == (innerRing.Coordinates.Length - 1) && (double.IsNaN(coordinate.Z) ? coordinate.Equals2D(innerRing.Coordinates[0]) : (coordinate.Equals2D(innerRing.Coordinates[0]) && coordinate.Z.Equals(innerRing.Coordinates[0].Z))))
								{
									// Ignore last vertex, as it's just a repetition of the first one
									break;
								}
								double x, y, z;
								if (Location.UpAxis == CoordinateSystemAxis.Y)
								{
									x = -(coordinate.X - vecOuterOffset.X);
									y = (bSetToGround ? maxHeight : (double.IsNaN(coordinate.Z) ? 0 : coordinate.Z)) - vecOuterOffset.Z;
									z = coordinate.Y - vecOuterOffset.Y;
								}
								else
								{
									x = coordinate.X - vecOuterOffset.X;
									y = coordinate.Y - vecOuterOffset.Y;
									z = (bSetToGround ? maxHeight : (double.IsNaN(coordinate.Z) ? 0 : coordinate.Z)) - vecOuterOffset.Z;
								}
								if (drawShape)
								{
									triangulator.AddVertex(x, y, z);
								} else {
									verts.Add(new Vector3double(x, y, z));
								}
								i1VerticesCntOffset++;
								if (i >= 1)
								{
									// Store edges as index pairs
									if (outlineIndices != null)
									{
										outlineIndices.Add(i1VerticesOffset + i - 1);
										outlineIndices.Add(i1VerticesOffset + i - 0);
									}

									if (extrudeIndices != null)
									{
										IList<IVector3double> verticesToCheck = drawShape ? triangulator.Vertices : verts;
										// Inner-ring walls use the last two vertices added, not
										// indices from the ring start, because verticesToCheck
										// already holds the earlier rings.
										var vp = new Vector3double(verticesToCheck[verticesToCheck.Count - 2]);
										var vn = new Vector3double(verticesToCheck[verticesToCheck.Count - 1]);
										AddExtrudeIndices(extrudeVertices, extrudeIndices, vp, vn, param.ExtrudeMin, param.ExtrudeMax);
									}
								}
							}

							// End inner contour
							if (drawShape)
							{
								triangulator.EndContour();
							}

							// The hole's vertices are now part of the running count. The closing
							// outline pair below joins the hole's last vertex to its first.
							i1CntOffsetVertices = i1CntOffsetVertices + i1VerticesCntOffset;

							if (outlineIndices != null)
							{
								outlineIndices.Add(i1CntOffsetVertices - 1);
								outlineIndices.Add(i1VerticesOffset);
							}

							if (extrudeIndices != null)
							{
								IList<IVector3double> verticesToCheck = drawShape ? triangulator.Vertices : verts;
								// The closing wall for a hole uses running (global) indices into
								// this polygon's vertex list, and it is added only when those
								// indices fall inside that list.
								if (i1CntOffsetVertices - 1 <= verticesToCheck.Count - 1)
								{
									var vp = new Vector3double(verticesToCheck[i1CntOffsetVertices - 1]);
									var vn = new Vector3double(verticesToCheck[i1VerticesOffset]);
									AddExtrudeIndices(extrudeVertices, extrudeIndices, vp, vn, param.ExtrudeMin, param.ExtrudeMax);
								}
							}
						}
					}

					if (drawStyleFilled)
					{
						if (drawShape)
						{
							// End and tesselate
							i1CntOffsetVertices = i1CntOffsetVertices - triangulator.Vertices.Count;
							triangulator.EndPolygon(WindingRule.Odd);
							i1CntOffsetVertices = i1CntOffsetVertices + triangulator.Vertices.Count;
						}

						// When the triangulator returns no indices for a hole-free ring, the first
						// three vertices are used as one triangle.
						if ((!bHasInners) && (triangulator.Indices.Length == 0))
						{
							// Single triangle polygon
							indexList.Add(vertexList.Count);
							indexList.Add(vertexList.Count + 2);
							indexList.Add(vertexList.Count + 1);
						}
						else
						{
							// Each triangle is written as (0,2,1), reversing the triangulator's
							// winding. The indices are shifted by the vertices already gathered
							// from earlier polygons.
							for (int i = 0; i < triangulator.Indices.Length / 3; i++)
							{
								indexList.Add(triangulator.Indices[(3 * i)] + vertexList.Count);
								indexList.Add(triangulator.Indices[(3 * i) + 2] + vertexList.Count);
								indexList.Add(triangulator.Indices[(3 * i) + 1] + vertexList.Count);
							}
						}
					}

					// Finally compile all the vertices together
					if (drawShape)
					{
						// i1Cnt counts only polygon vertices, not wall vertices, so it is where
						// the wall vertices start once they are appended below.
						vertexList.AddRange(triangulator.Vertices);
						i1Cnt += triangulator.Vertices.Count;
					}
					else
					{
						vertexList.AddRange(verts);
						i1Cnt += verts.Count;
					}
				}
			}
			if (extrudeVertices != null)
			{
				vertexList.AddRange(extrudeVertices);
			}

			// An empty result, or a filled style that produced no triangles, raises
			// RuntimeException instead of creating empty buffers.
			if (vertexList.Count == 0)
			{
				throw new RuntimeException("Polygon has no vertices!");
			}
			if (drawShape && (indexList.Count == 0))
			{
				throw new RuntimeException("Polygon triangulation failed!");
			}

			// Entries for unused sections stay 0. The caller reads them only when the matching
			// style flag is set.
			iIndices = new int[3];
			// Store index fill count
			iIndices[0] = indexList.Count;

			if (outlineIndices != null)
			{
				// Store outline indices
				foreach (int iOutlineIndex in outlineIndices)
				{
					indexList.Add(iOutlineIndex);
				}

				// Store outline index count
				iIndices[1] = outlineIndices.Count;
			}

			if (extrudeIndices != null)
			{
				foreach (int iExtrudeIndex in extrudeIndices)
				{
					// Wall indices are local to extrudeVertices. Adding i1Cnt points them at the
					// wall vertices appended after all polygon vertices.
					indexList.Add(i1Cnt + iExtrudeIndex);
				}
				iIndices[2] = extrudeIndices.Count;
			}
			VertexPositionColor[] vertices = new VertexPositionColor[vertexList.Count];
			int index = 0;
			foreach (var vertex in vertexList)
			{
				Vector3 v = new Vector3((float)vertex.X, (float)vertex.Y, (float)vertex.Z);
				vertices[index++] = new VertexPositionColor(v, color);
			}

			// Determine whether we are able to use 16bit or need 32bit indices
			if (vertexList.Count < 65535)
			{
				// Under 65535 vertices every index fits in 16 bits. The checked cast would throw
				// OverflowException rather than wrap. The buffer size is in bytes: two per 16-bit
				// index, four per 32-bit index.
				ushort[] indices = new ushort[indexList.Count];
				for (int i = 0; i < indexList.Count; ++i)
				{
					indices[i] = checked((ushort)((int)indexList[i]));
				}
				ib = new IndexBuffer(Runtime.Device, indexList.Count * 2, BufferUsage.None, IndexElementSize.SixteenBits);
				ib.SetData(indices);
			} else {
				int[] indices = new int[indexList.Count];
				for (int i = 0; i < indexList.Count; ++i)
				{
					indices[i] = (int)indexList[i];
				}
				ib = new IndexBuffer(Runtime.Device, indexList.Count * 4, BufferUsage.None, IndexElementSize.ThirtyTwoBits);
				ib.SetData(indices);
			}

			iVertices = vertexList.Count;
			// The vertex positions are narrowed from double to float. They are relative to the
			// reference point, which keeps their magnitudes small.
			vb = new VertexBuffer(Runtime.Device, VertexPositionColor.SizeInBytes * vertexList.Count, BufferUsage.None);
			vb.SetData(vertices);
		}

		/// <summary>
		/// Builds a point overlay: a single PointList part with one material drawn over a
		/// vertex-only buffer. Unlike the polygon overload, the overlay reuses the prototype name
		/// without a counter suffix.
		/// </summary>
		SimpleFeatureOverlay InitFeatureOverlay(string strPrefix, string appName, IEnumerable<IPoint> strings, Color color, bool bSetToGround, OverlayKind kind)
		{
			Color defaultStencil = Color.White;
			Color colStencil = color;
			VertexBuffer vb; IndexBuffer ib; int iVertices; int iIndices;
			Shared.Classes.Vector3double vecOffset = new Shared.Classes.Vector3double(0, 0, 0);
			BuildBuffersFromPoints(strings, defaultStencil, bSetToGround, out vb, out ib, out iVertices, out iIndices, ref vecOffset);

			string overlayName = strPrefix + (!string.IsNullOrEmpty(appName) ? appName : _iStockOverlayCounter++.ToString());
			FeatureOverlayPrototype prototype = new FeatureOverlayPrototype(OverlayPrototypeType.Point, overlayName, OverlayRenderType.Colored);
			ManageOverlayPrototype(prototype);

			OverlayGeometryBuffer buffer = new OverlayGeometryBuffer(typeof(VertexPositionColor), iVertices, iIndices);
			buffer.Id = new OverlayPrototype.IdxBuf(0);
			buffer.Vertices = vb;
			buffer.Indices = ib;
			buffer.Transformation = Matrix.Identity;
			buffer.VertexDeclaration = new VertexDeclaration(Runtime.Device, VertexPositionColor.VertexElements);
			prototype.Buffers.Add(buffer.Id, buffer);

			List<OverlayGeometryPart> parts = new List<OverlayGeometryPart>(1);
			// No index buffer exists for points, so the part covers all iVertices vertices as
			// points.
			OverlayGeometryPart p = new OverlayGeometryPart(buffer, PrimitiveType.PointList, iVertices, iVertices,
				new OverlayPrototype.IdxPart(buffer.Id, 0));
			parts.Add(p);
			prototype.Parts.Add(buffer.Id, parts);

			PointFeatureOverlay poverlay = new PointFeatureOverlay(SimpleFeatureStyle.Point, overlayName, this, prototype, OnOverlayDisposed, kind);
			poverlay.Position = new Shared.Classes.Location(new GeoVector3(vecOffset.X, vecOffset.Y, vecOffset.Z));

			OverlayMaterial fillMaterial = new OverlayMaterial();
			fillMaterial.Alpha = ((float) colStencil.A) / ((float) 255);
			fillMaterial.AmbientMaterial = colStencil;
			fillMaterial.SpecularMaterial = colStencil;
			fillMaterial.DiffuseMaterial = colStencil;
			fillMaterial.EmissiveColor = System.Drawing.Color.Black;
			p.MaterialIndex = prototype.MaterialPool.AddMaterial(fillMaterial);

			return poverlay;
		}

		/// <summary>
		/// Stores each point as one white vertex relative to a reference taken from the first
		/// point. No index buffer is built: ib stays null and iIndices 0.
		/// </summary>
		void BuildBuffersFromPoints(IEnumerable<IPoint> strings, Color color, bool bSetToGround,
			out VertexBuffer vb, out IndexBuffer ib, out int iVertices, out int iIndices, ref Shared.Classes.Vector3double vecOuterOffset)
		{
			ib = null;
			iIndices = 0;
			List<VertexPositionColor> vertexList = new List<VertexPositionColor>();
			float maxHeight = float.MinValue;
			Shared.Classes.Vector3double vecBB;
			vecBB = new Shared.Classes.Vector3double(); // init variable
			// Both branches end in break, so only the first point sets the reference and height.
			foreach (IGeometry poly in strings)
			{
				// Use center point of points as reference (could be any point, but faster to determine)
				Coordinate coordinate = poly.Centroid.Coordinate;
				if (double.IsNaN(coordinate.X) || double.IsNaN(coordinate.Y))
				{
					coordinate = poly.Coordinate;
				}
				vecBB = new Shared.Classes.Vector3double(coordinate.X, coordinate.Y, coordinate.Z);
				if (double.IsNaN(vecBB.Z))
				{
					vecBB.Z = double.IsNaN(poly.Coordinate.Z) ? 0 : poly.Coordinate.Z;
				}
				if (bSetToGround)
				{
					foreach (var c in poly.Coordinates)
					{
						float? height = GeometryService.GetTerrainHeight(_blockManager.ModelLoader.Model,
							new Shared.Classes.Location(c.X, c.Y, c.Z));
						if (height.HasValue)
						{
							maxHeight = (float) System.Math.Max(maxHeight, height.Value);
						}
					}
					// In the ground case the height is the terrain height sampled under this first
					// point. It is raised by 0.5 below and applied to every point.
					break;
				}
				else
				{
					maxHeight = (float)vecBB.Z;
				}
				break;
			}
			if ((bSetToGround) && (maxHeight != float.MinValue))
			{
				maxHeight += (float) (0.5);
				vecBB.Z = maxHeight;
			}
			else if (maxHeight == float.MinValue)
			{
				maxHeight = 0;
			}
			if (vecOuterOffset.IsZero())
			{
				vecOuterOffset = vecBB;
			}

			int i1CntOffsetVertices = 0;
			// The vertices are built directly as float VertexPositionColor, with the same axis
			// mapping as the polygon vertices.
			foreach (IPoint point in strings)
			{
				float x, y, z;
				if (Location.UpAxis == CoordinateSystemAxis.Y)
				{
					x = ((float)-(point.X - vecOuterOffset.X));
					y = ((float)((bSetToGround ? maxHeight : (double.IsNaN(point.Z) ? 0 : point.Z)) - vecOuterOffset.Z));
					z = ((float)(point.Y - vecOuterOffset.Y));
				}
				else
				{
					x = ((float)(point.X - vecOuterOffset.X));
					y = ((float)(point.Y - vecOuterOffset.Y));
					z = ((float)((bSetToGround ? maxHeight : (double.IsNaN(point.Z) ? 0 : point.Z)) - vecOuterOffset.Z));
				}
				vertexList.Add(new VertexPositionColor(new Vector3(x, y, z), color));
				i1CntOffsetVertices++;
			}

			// An empty point set raises RuntimeException before any GPU buffer is created.
			if (vertexList.Count == 0)
			{
				throw new RuntimeException("MultiPoint has no vertices!");
			}

			iVertices = vertexList.Count;
			vb = new VertexBuffer(Runtime.Device, VertexPositionColor.SizeInBytes * vertexList.Count, BufferUsage.None);
			vb.SetData(vertexList.ToArray());
		}
    }
}
