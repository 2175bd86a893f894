/*
 * Four importers that turn files into overlay import results by overriding AbstractReader's Read,
 * each declaring the file extensions it accepts. The WKT and shape readers build feature overlays
 * through _overlayFactory and place the overlays and their prototypes on the OverlayImportInfo.
 * The DXF reader turns 3D faces into NetTopologySuite polygons gathered in a geometry collection
 * stored in info.Tag. The texture reader builds one textured quad from the image size and its
 * world file, registers the texture and starts loading it. The WKT, shape and texture readers log
 * a failure and store it in info.Exception instead of throwing.
 */
using System;
using System.Collections.Generic;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Overlays;
using MelnoNo.BasicRuntime.Overlays.Import;
using MelnoNo.BasicRuntime.Utils;
using System.Collections.ObjectModel;
using MelnoNo.BasicRuntime;
using MelnoNo.DesktopRuntime.Properties;
using log4net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using Shared.Classes;
using Shared.Interfaces;
using Location = Shared.Classes.Location;

namespace MelnoNo.DesktopRuntime.Overlays.Import
{
	internal class WktReader : AbstractReader
	{
		public WktReader(CityModel model, BasicRuntime.BasicRuntime runtime)
			: base(model, runtime)
		{
		}

		/// <summary>
		/// A new collection is built on every access of this property.
		/// </summary>
		protected override ReadOnlyCollection<String> SupportedExtensions => new ReadOnlyCollection<string>(new List<String>
		{
			".txt", ".wkt"
		});


		/// <summary>
		/// Each non-empty line of the file holds one geometry as WKT, which becomes one feature
		/// overlay. A line that does not parse fails the whole import through info.Exception.
		/// </summary>
		protected override void Read(Microsoft.Xna.Framework.Graphics.GraphicsDevice dxDevice, string strFilename, OverlayImportInfo info)
		{
			try
			{
				var overlays = new List<Overlay>();
				foreach (string line in System.IO.File.ReadAllLines(strFilename))
				{
					// Whitespace-only lines are skipped, and the trimmed text is what gets parsed.
					if (line.Trim().Length > 0)
						overlays.Add(_overlayFactory.CreateFeatureFromWkt(line.Trim(), Color.Orange, Overlay.OverlayKind.Dynamic));
				}
				// When no line yields an overlay, such as for an empty file, info.Overlays and
				// info.Prototypes are left as they were and no exception is recorded.
				if (overlays.Count > 0)
				{
					info.Overlays = overlays;
					info.Prototypes = overlays.ConvertAll(o => o.Prototype);
				}
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(GetType()).Error("Overlay import failed", ex);
				info.Exception = ex;
			}
		}

		/// <summary>
		/// The reader holds no resources, so there is nothing to release.
		/// </summary>
		public override void Dispose()
		{}
	}

	internal class DxfReader : AbstractReader
	{
		internal DxfReader(CityModel model, BasicRuntime.BasicRuntime runtime)
			: base(model, runtime)
		{
		}
        /// <summary>
        /// A 2D vertex yields a plain coordinate, while the Vector3 overload keeps Z by building a
        /// CoordinateZ.
        /// </summary>
        static Coordinate GetCoord(netDxf.Vector2 v)
        {
            return new Coordinate(v.X, v.Y);

        }
        static Coordinate GetCoord(netDxf.Vector3 v)
        {
            return new CoordinateZ(v.X, v.Y, v.Z);

        }



		protected override ReadOnlyCollection<String> SupportedExtensions => new ReadOnlyCollection<string>(new List<String>
		{
			".dxf"
		});


		protected override void Read(Microsoft.Xna.Framework.Graphics.GraphicsDevice dxDevice, string strFilename, OverlayImportInfo info)
		{


			// Loading is outside any try block, so a file that fails to load throws to the caller
			// instead of setting info.Exception.
			var doc = netDxf.DxfDocument.Load(strFilename);
	
			double dMinX, dMinY, dMaxX, dMaxY;
			// The out arguments come in the order minX, maxX, minY, maxY, matching the parameter
			// list of GetMinMax.
			GetMinMax(doc, out dMinX, out dMaxX, out dMinY, out dMaxY);

			var theFeatures = ConvertToFeatures(doc, dMinX, dMaxX, dMinY, dMaxY);
				
			info.Tag = theFeatures;
		}

		public override void Dispose() { }

        private List<IGeometryCollection> ConvertToFeatures(netDxf.DxfDocument doc, double dMinX, double dMaxX, double dMinY, double dMaxY)
        {
            var dMatchingResX = Math.Abs(dMaxX - dMinX) < 0.5D;
            var dMatchingResY = Math.Abs(dMaxY - dMinY) < 0.5D;

            var lstResult = new List<IGeometryCollection>();

            // One slot per face in the document, invisible faces included, since the loop below
            // converts every face.
            var features = new IGeometry[doc.Faces3d.Count];
            int i = 0;

            foreach (var f in doc.Faces3d)
            {
                if (f.Layer != null )
                {
                    var lName = (f.Layer as netDxf.Tables.Layer).Name;
                }


                // Only the first three vertices are used, and the first is repeated to close the
                // ring, so each face becomes a triangle polygon.
                Coordinate[] coords = new Coordinate[] { 
                    GetCoord(f.FirstVertex),
                    GetCoord(f.SecondVertex),
                    GetCoord(f.ThirdVertex),
                    GetCoord(f.FirstVertex)
                };
                LinearRing lr = new LinearRing(coords);
                var polygon = new Polygon(lr);

                // A ByLayer colour, or a missing colour, is replaced by the face's layer colour
                // when a layer is set; the result is stored as an RGB System.Drawing.Color.
                var cl = f.Color;
                if (cl != null) {
                    if (cl.IsByLayer && f.Layer != null) { cl = f.Layer.Color; }
                    else if (cl.IsByBlock && System.Diagnostics.Debugger.IsAttached) { System.Diagnostics.Debugger.Break(); }
                } 
                if (cl == null && (f.Layer != null)){ cl = f.Layer.Color; }

                if (cl != null) { polygon.UserData = System.Drawing.Color.FromArgb(cl.R, cl.G, cl.B); }

                features[i++] = polygon;

                // When the face has a colour, this replaces the UserData set above: DXF colour
                // index 256 means ByLayer, so the layer colour is taken if a layer exists.
                if (f.Color != null) { polygon.UserData = (f.Color.Index == 256 && f.Layer != null ? f.Layer.Color.ToColor() : f.Color.ToColor()); }
            }
            // The result is either empty or holds a single collection with all the faces.
            var feat = new NetTopologySuite.Geometries.GeometryCollection(features);
            if (features.Length != 0) lstResult.Add(feat);



            return lstResult;
        }

        /// <summary>
        /// Bounds start at the Single extremes so the first vertex replaces them; with no visible
        /// face and no closed polyline, min stays above max.
        /// </summary>
        private void GetMinMax(netDxf.DxfDocument doc, out double dMinX, out double dMaxX, out double dMinY, out double dMaxY)
        {
            dMinX = Single.MaxValue;
            dMaxX = Single.MinValue;
            dMinY = Single.MaxValue;
            dMaxY = Single.MinValue;

            foreach (netDxf.Entities.Face3d f in doc.Faces3d)
            {
                // Invisible faces are left out of the bounds here, unlike in ConvertToFeatures.
                if (!f.IsVisible) continue;

                // All four face vertices count toward the bounds, including the fourth, which the
                // conversion ignores.
                dMinX = Math.Min(dMinX, Convert.ToDouble(f.FirstVertex.X));
                dMinX = Math.Min(dMinX, Convert.ToDouble(f.SecondVertex.X));
                dMinX = Math.Min(dMinX, Convert.ToDouble(f.ThirdVertex.X));
                dMinX = Math.Min(dMinX, Convert.ToDouble(f.FourthVertex.X));

                dMinY = Math.Min(dMinY, Convert.ToDouble(f.FirstVertex.Y));
                dMinY = Math.Min(dMinY, Convert.ToDouble(f.SecondVertex.Y));
                dMinY = Math.Min(dMinY, Convert.ToDouble(f.ThirdVertex.Y));
                dMinY = Math.Min(dMinY, Convert.ToDouble(f.FourthVertex.Y));

                dMaxX = Math.Max(dMaxX, Convert.ToDouble(f.FirstVertex.X));
                dMaxX = Math.Max(dMaxX, Convert.ToDouble(f.SecondVertex.X));
                dMaxX = Math.Max(dMaxX, Convert.ToDouble(f.ThirdVertex.X));
                dMaxX = Math.Max(dMaxX, Convert.ToDouble(f.FourthVertex.X));

                dMaxY = Math.Max(dMaxY, Convert.ToDouble(f.FirstVertex.Y));
                dMaxY = Math.Max(dMaxY, Convert.ToDouble(f.SecondVertex.Y));
                dMaxY = Math.Max(dMaxY, Convert.ToDouble(f.ThirdVertex.Y));
                dMaxY = Math.Max(dMaxY, Convert.ToDouble(f.FourthVertex.Y));
            }

            foreach (netDxf.Entities.Polyline l in doc.Polylines)
            {
                // Only closed polylines with at least three vertices widen the bounds.
                if (l.Vertexes.Count > 2 && l.IsClosed)
                {
                    foreach (netDxf.Entities.PolylineVertex lv in l.Vertexes)
                    {
                        dMinX = Math.Min(dMinX, Convert.ToDouble(lv.Location.X));
                        dMaxX = Math.Max(dMaxX, Convert.ToDouble(lv.Location.X));

                        dMinY = Math.Min(dMinY, Convert.ToDouble(lv.Location.Y));
                        dMaxY = Math.Max(dMaxY, Convert.ToDouble(lv.Location.Y));
                    }
                }
            }
        }
	}

	internal class GeoreferencedTextureReader : AbstractReader
	{
		internal GeoreferencedTextureReader(CityModel model, BasicRuntime.BasicRuntime runtime)
			: base(model, runtime)
		{}


		protected override ReadOnlyCollection<String> SupportedExtensions => new ReadOnlyCollection<string>(new List<String>
		{
			".jpg", ".jpeg", ".bmp", ".png", ".tif", ".tiff"
		});


		/// <summary>
		/// Set at the start of Read so that OnTextureError can report to the import in progress.
		/// </summary>
		private OverlayImportInfo _info;


		protected override void Read(Microsoft.Xna.Framework.Graphics.GraphicsDevice dxDevice, string strFilename, OverlayImportInfo info)
		{
			try
			{
				_info = info;

				int nHeight, nWidth;

				// The bitmap is opened only to read its pixel size and is disposed straight away.
				using (var bmp = new System.Drawing.Bitmap(strFilename))
				{
					nHeight = bmp.Height;
					nWidth = bmp.Width;
				}

				var wf = WorldFile.GetWorldFile(strFilename);

				// A missing world file raises an exception that the catch below turns into
				// info.Exception.
				if (wf == null)
					throw new Exception(String.Format("Could not find worldfile for {0}", strFilename));

				IVertex vMinGeo, vMaxGeo;
				wf.GetBoundingBox(nWidth, nHeight, out vMinGeo, out vMaxGeo);

				Location vMin = new Location(vMinGeo);
				Location vMax = new Location(vMaxGeo);

				// Example: vMin (100, 200) and vMax (150, 260) give width 50, height 60, v01 (150,
				// 200), v10 (100, 260) and centre (125, 230, 0); the corners keep vMin's Z while
				// the centre uses 0.
				var width = vMax.Geo.X - vMin.Geo.X;
				var height = vMax.Geo.Y - vMin.Geo.Y;

				var v01 = new Location(vMin.Geo.X + width, vMin.Geo.Y, vMin.Geo.Z);
				var v10 = new Location(vMin.Geo.X, vMin.Geo.Y + height, vMin.Geo.Z);
				var vCenter = new Location(new GeoVector3(vMin.Geo.X + width / 2, vMin.Geo.Y + height / 2, 0));

				info.Tag = vCenter;

				var idxbuf = new OverlayPrototype.IdxBuf(0);
				// Sized for one quad: 4 vertices and 6 indices forming two triangles.
				var geom = new OverlayGeometryBuffer(idxbuf, typeof(VertexPositionNormalTexture), 4, 6);
				geom.VertexDeclaration = new VertexDeclaration(dxDevice, VertexPositionNormalTexture.VertexElements);
				geom.Vertices = new VertexBuffer(dxDevice, typeof(VertexPositionNormalTexture), 4, BufferUsage.None);
				geom.Indices = new IndexBuffer(dxDevice, typeof(ushort), 6, BufferUsage.None);


				var prototype = CreatePrototype(null, Overlay.OverlayRenderType.OrthoImage, geom);


				Vector3 vUp;
				if (Location.UpAxis == CoordinateSystemAxis.Z)
				{
					vUp = new Vector3(0, 1, 0);
				}
				else
				{
					vUp = new Vector3(0, 0, 1);
				}

				// Vertices are stored relative to the centre, so the quad sits around the origin.
				// v10, the corner with the larger geo Y, gets texture coordinate (0,0), which puts
				// the image's top row at the maximum Y.
				var center = SlimToXna.V(vCenter.Model);
				var verts = new[] 
				{
					new VertexPositionNormalTexture(SlimToXna.V(v10.Model) - center, vUp, new Vector2(0,0)),
					new VertexPositionNormalTexture(SlimToXna.V(vMin.Model) - center, vUp, new Vector2(0,1)),
					new VertexPositionNormalTexture(SlimToXna.V(v01.Model)  - center, vUp, new Vector2(1,1)),
					new VertexPositionNormalTexture(SlimToXna.V(vMax.Model) - center, vUp, new Vector2(1,0)),
				};

				geom.Vertices.SetData(verts);



				// Two triangles sharing the diagonal from v10 to v01 cover the rectangle.
				var idx = new ushort[] {
					0,1,2,
					2,3,0,
				};

				geom.Indices.SetData(0, idx, 0, 6);


				// The pool index returned here ties the geometry part below to this image.
				var nTextureIndex = prototype.TexturePool.GetNewTextureIndex(strFilename, nWidth, nHeight, false, false);

				info.AddTexture(strFilename);

				// The part spans the 4 vertices and draws 2 triangle primitives from the index
				// buffer.
				var part = new OverlayGeometryPart(geom, PrimitiveType.TriangleList, 0, 0, 0, 4, 2, nTextureIndex, new OverlayPrototype.IdxPart(idxbuf, 0), -1, prototype.TexturePool);


				prototype.Parts.Add(idxbuf, new List<OverlayGeometryPart> { part });

				// These counts match the buffer sizes allocated above.
				info.VertexCount = 4;
				info.IndexCount = 6;
				info.FaceCount = 2;

				info.Prototypes = new[] { prototype };

				// Texture failures go through OnTextureError and are added as errors on the
				// import, not as an exception.
				LoadTextures(prototype, false, OnTextureError);
			}
			catch (Exception e)
			{
				LogManager.GetLogger(GetType()).Error("Overlay import failed", e);
				info.Exception = e;
			}
		}

		private void OnTextureError(object o)
		{
			// A null argument leaves the message ending in the colon and space.
			_info.AddError(Resources.strTextureImportFailed + ": " + (o != null ? o.ToString() : null));
		}

		public override void Dispose()
		{}
	}

	internal class ShapeReader : AbstractReader
	{
		internal ShapeReader(CityModel model, BasicRuntime.BasicRuntime runtime)
			: base(model, runtime)
		{
		}

		protected override ReadOnlyCollection<String> SupportedExtensions => new ReadOnlyCollection<string>(new List<String>
		{
			".shp",
		});


		/// <summary>
		/// Each record of the shape file becomes one feature overlay, named after the file.
		/// </summary>
		protected override void Read(Microsoft.Xna.Framework.Graphics.GraphicsDevice dxDevice, string strFilename, OverlayImportInfo info)
		{
			try
			{
				// The overlays are named after the file without its extension; for "roads.shp" the
				// name is "roads".
				var overlays = new List<Overlay>(_overlayFactory.CreateFeaturesFromShapefile(strFilename, System.IO.Path.GetFileNameWithoutExtension(strFilename), Color.Orange, Overlay.OverlayKind.Dynamic));
				// An empty result leaves info.Overlays and info.Prototypes unchanged and records
				// no exception.
				if (overlays.Count > 0)
				{
					info.Overlays = overlays;
					info.Prototypes = overlays.ConvertAll(o => o.Prototype);
				}
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(GetType()).Error("Overlay import failed", ex);
				info.Exception = ex;
			}
		}

		public override void Dispose()
		{}
	}
}
