/*
 * Holds a terrain-style grid overlay. It keeps a managed array of position-and-color vertices in
 * east-major order (index = east * UnitsNorth + north) next to a GPU geometry prototype built
 * through OverlayManager. One constructor loads the grid from raw vertex and index bytes in the
 * same shape GetRawBuffer returns; the other generates the vertices and two triangles per cell.
 * The height and color accessors edit only the managed array, and SyncChanges must then copy it
 * into the vertex buffer before the change is visible. Vertices are offset so the grid is centred
 * on Position, with the up axis taken from Location.UpAxis.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using SlimMath;
using log4net;
using MelnoNo.BasicRuntime.Utils;
using MelnoNo.BasicRuntime.Utils.Xna;
using Color = System.Drawing.Color;

namespace MelnoNo.BasicRuntime.Overlays
{
  public class RasterOverlay : Overlay
  {
    public Color Color
    {
      get
      {
        // Reads part 0's ambient color only; the other material colors are not consulted.
        return GetPartMaterial(0).AmbientColor;
      }
      set
      {
        // The setter writes one color into ambient, specular and diffuse and always resets alpha
        // to 0.25, replacing the alpha given to the constructor.
        var om = GetPartMaterial(0);
        om.Alpha = 0.25f;
        om.AmbientColor = value;
        om.SpecularColor = value;
        om.DiffuseColor = value;
        SetPartMaterial(0, om);
      }
    }

    public Int32 UnitsNorth { get; private set; }
    public Int32 UnitsEast { get; private set; }
    public Location LowerLeft { get; private set; }
    public Location UpperRight { get; private set; }

    /// <summary>
    /// The working copy of every vertex. GetHeight, SetHeight, GetColor, SetColor and GetLocation
    /// all index it, and the GPU buffer only sees its changes through SyncChanges.
    /// </summary>
    private readonly VertexPositionColor[] _VertexBufferManaged;
    private readonly OverlayGeometryBuffer _buffer;

    //Nachladen
    internal RasterOverlay
        (
        Location lowerLeft,
        Location upperRight,
        int unitsNorth,
        int unitsEast,
        string strName,
        Color color,
        float alpha,
        Byte[] bytesVertexBuffer,
        Byte[] bytesIndexbuffer,
        int iIndexSizeInBytes,
        OverlayManager overlayManager,
        EventHandler evDisposed
        )
      : base(strName, overlayManager, null, evDisposed, Overlay.OverlayKind.Dynamic)
    {
      // At least two vertices per axis are required, because the generating constructor divides
      // the extent by unitsEast - 1 and unitsNorth - 1.
      if (unitsNorth < 2 || unitsEast < 2)
      {
        throw new Exception("unitsNorth < 2 || unitsEast < 2");
      }

      try
      {
        LowerLeft = lowerLeft;
        UpperRight = upperRight;
        UnitsNorth = unitsNorth;
        UnitsEast = unitsEast;
        // The extent comes from the Geo X and Y differences of the two corners; Z does not enter
        // it.
        var intWidth = (float)(upperRight.Geo.X - lowerLeft.Geo.X);
        var intHeight = (float)(upperRight.Geo.Y - lowerLeft.Geo.Y);

        var i = 1;
        var strName2 = strName;
        // Makes the prototype name unique by appending a counter: if "grid" and "grid_1" exist,
        // "grid_2" is used.
        while (overlayManager.ContainsPrototype(strName2))
        {
          strName2 = strName + "_" + i++;
        }

        // An index size of 2 selects 16-bit indices, and any other value selects 32-bit ones.
        Prototype = OverlayManager.BuildComplexGeometry(
                                                        overlayManager.Runtime.Device,
                                                        strName2,
                                                        bytesIndexbuffer,
                                                        iIndexSizeInBytes == 2
                                                        ? IndexElementSize.SixteenBits
                                                        : IndexElementSize.ThirtyTwoBits,
                                                        bytesVertexBuffer,
                                                        BufferUsage.None
                                                        );

        // The reference count is raised under a lock on the prototype itself, so concurrent
        // increments on the same prototype are serialised.
        lock (Prototype)
        {
          Prototype.RefCount = Prototype.RefCount + 1;
        }

        _buffer = Prototype.Buffers[new OverlayPrototype.IdxBuf(0)];
        _buffer.BufferIsWritable = true;

        // Reads the loaded vertices back from the GPU buffer. Its length is the buffer's vertex
        // count, and the accessors assume it equals unitsNorth * unitsEast.
        _VertexBufferManaged = new VertexPositionColor[_buffer.VertexCount];
        _buffer.Vertices.GetData(_VertexBufferManaged);

        var om2 = new OverlayMaterial();
        om2.Alpha = alpha;
        om2.AmbientColor = color;
        om2.SpecularColor = color;
        om2.DiffuseColor = color;
        SetPartMaterial(0, om2);

        IgnoreBalancePoint = false;

        Vector3 v;
        // This is the half-extent offset in model space. With Y up, north runs along Z, so the
        // height component sits in the middle slot.
        if (Location.UpAxis == CoordinateSystemAxis.Y)
        {
          v = new Vector3(intWidth / 2, 0.0f, intHeight / 2);
        }
        else
        {
          v = new Vector3(intWidth / 2, intHeight / 2, 0.0f);
        }

        // Position is derived from the lower-left point at height 0 plus half the extent, which is
        // the grid centre; the vertices carry the heights.
        Position = new Location(new Location(new GeoVector3(lowerLeft.Geo.X, lowerLeft.Geo.Y, 0)).Model + v);
      }
      catch (Exception)
      {
        // Rethrows unchanged; unlike the generating constructor, nothing is logged here.
        throw;
      }
    }

    //Neuanlage
    internal RasterOverlay
        (
        Location lowerLeft,
        Location upperRight,
        int unitsNorth,
        int unitsEast,
        string strName,
        Color color,
        float alpha,
        OverlayManager overlayManager,
        EventHandler evDisposed
        )
      : base(strName, overlayManager, null, evDisposed, Overlay.OverlayKind.Dynamic)
    {
      if (unitsNorth < 2 || unitsEast < 2)
      {
        throw new Exception("unitsNorth < 2 || unitsEast < 2");
      }

      try
      {
        LowerLeft = lowerLeft;
        UpperRight = upperRight;
        UnitsNorth = unitsNorth;
        UnitsEast = unitsEast;

        var intWidth = (float)(upperRight.Geo.X - lowerLeft.Geo.X);
        var intHeight = (float)(upperRight.Geo.Y - lowerLeft.Geo.Y);
        // A 3-north by 4-east grid gives 12 vertices.
        var iVertexCount = unitsNorth * unitsEast;

        _VertexBufferManaged = new VertexPositionColor[iVertexCount];

        // This is the spacing between neighbouring vertices. With a width of 100 and unitsEast 5
        // it is 25, so idxEast 0..4 spans 0..100.
        var flWidthDelta = (float)(intWidth / (unitsEast - 1));
        var flHeightDelta = (float)(intHeight / (unitsNorth - 1));

        Vector3 shiftCenter;
        if (Location.UpAxis == CoordinateSystemAxis.Y)
        {
          shiftCenter = new Vector3(intWidth / 2, 0.0f, intHeight / 2);
        }
        else
        {
          shiftCenter = new Vector3(intWidth / 2, intHeight / 2, 0.0f);
        }

        // The requested color goes into every vertex, while the material set further down uses
        // white.
        var xnaColor = color.DrawingColorToXnaColor();

        var defaultColor = Color.White;
        // Every vertex starts flat at the mean of the two corner Z values.
        float height = (float)((lowerLeft.Geo.Z + upperRight.Geo.Z) / 2);
        var iIdx = 0;

        // East is the outer loop and north the inner one, which produces the east-major order the
        // accessors rely on.
        for (var idxEast = 0; idxEast < UnitsEast; idxEast++)
        {
          for (var idxNorth = 0; idxNorth < UnitsNorth; idxNorth++)
          {
            var flHeight = height;

            Vector3 v;
            if (Location.UpAxis == CoordinateSystemAxis.Y)
            {
              // After the shift, idxEast 0 lands at +width/2 and the last column at -width/2.
              var flEast = intWidth - idxEast * flWidthDelta; // negated, because negative z means: east
              var flNorth = idxNorth * flHeightDelta;
              v = new Vector3(flEast, flHeight, flNorth) - shiftCenter;
            }
            else
            {
              var flEast = idxEast * flWidthDelta;
              var flNorth = idxNorth * flHeightDelta;
              v = new Vector3(flEast, flNorth, flHeight) - shiftCenter;
            }

            var vertex = new VertexPositionColor(v.V(), xnaColor);
            _VertexBufferManaged[iIdx++] = vertex;
          }
        }

        ushort[] arrIdxUShort = null;
        int[] arrIdxInt = null;
        // This is the number of grid cells, (UnitsEast - 1) * (UnitsNorth - 1).
        int iIdxSize = (UnitsEast - 1) * (UnitsNorth - 1);
        // Sixteen-bit indices are chosen when the highest vertex index, iVertexCount - 1, fits in a ushort.
        // For a 100 x 100 grid that is 9999, and its 99 * 99 = 9801 cells give 58806 ushort indices.
        if (iVertexCount - 1 <= ushort.MaxValue)
        {
          // Each cell takes two triangles of three indices.
          arrIdxUShort = new ushort[2 * iIdxSize * 3];
        }
        else
        {
          arrIdxInt = new int[2 * iIdxSize * 3];
        }

        var iIdx3 = 0;
        for (var idxEast = 0; idxEast < UnitsEast - 1; idxEast++)
        {
          for (var idxNorth = 0; idxNorth < UnitsNorth - 1; idxNorth++)
          {
            // With UnitsNorth 3 and the first cell, left is 0, left_bottom 3, right_bottom 4 and
            // right_top 1. That gives triangles (0,3,4) and (0,4,1), where "bottom" means the next
            // east column.
            var left = idxNorth + idxEast * UnitsNorth;

            var left_top = left;
            var left_bottom = left + UnitsNorth;
            var right_bottom = left + UnitsNorth + 1;
            var left2 = left;
            var right_bottom2 = left + UnitsNorth + 1;
            var right_top = left + 1;

            if (arrIdxUShort != null)
            {
              arrIdxUShort[iIdx3++] = (ushort)left_top;
              arrIdxUShort[iIdx3++] = (ushort)left_bottom;
              arrIdxUShort[iIdx3++] = (ushort)right_bottom;

              arrIdxUShort[iIdx3++] = (ushort)left2;
              arrIdxUShort[iIdx3++] = (ushort)right_bottom2;
              arrIdxUShort[iIdx3++] = (ushort)right_top;
            }
            else
            {
              arrIdxInt[iIdx3++] = left_top;
              arrIdxInt[iIdx3++] = left_bottom;
              arrIdxInt[iIdx3++] = right_bottom;

              arrIdxInt[iIdx3++] = left2;
              arrIdxInt[iIdx3++] = right_bottom2;
              arrIdxInt[iIdx3++] = right_top;
            }
          }
        }

        // Only one array of the pair is non-null, and that array tells BuildComplexGeometry which
        // index size to use.
        var edges = new Pair<ushort[], int[]>(arrIdxUShort, arrIdxInt);

        var j = 1;
        var strName2 = strName;
        while (overlayManager.ContainsPrototype(strName2))
        {
          strName2 = strName + "_" + j++;
        }

        Prototype = OverlayManager.BuildComplexGeometry(
                                                        overlayManager.Runtime.Device,
                                                        strName2,
                                                        edges,
                                                        _VertexBufferManaged,
                                                        BufferUsage.None
                                                        );

        lock (Prototype)
        {
          Prototype.RefCount = Prototype.RefCount + 1;
        }

        _buffer = Prototype.Buffers[new OverlayPrototype.IdxBuf(0)];
        _buffer.BufferIsWritable = true;

        // The alpha argument applies here, while the colors stay white.
        var om2 = new OverlayMaterial();
        om2.Alpha = alpha;
        om2.AmbientColor = defaultColor;
        om2.SpecularColor = defaultColor;
        om2.DiffuseColor = defaultColor;
        SetPartMaterial(0, om2);

        IgnoreBalancePoint = false;
        // The centre is set from Geo coordinates at height 0, whereas the loading constructor adds
        // its offset in model space.
        Position = new Location(
                                new GeoVector3(
                                               lowerLeft.Geo.X + (decimal)intWidth / 2,
                                               lowerLeft.Geo.Y + (decimal)intHeight / 2,
                                               0
                                               )
                                );
      }
      catch (Exception e)
      {
        LogManager.GetLogger(GetType()).Warn("(rethrow) RasterOverlay failed", e);
        throw;
      }
    }

    /// <summary>
    /// The first index is east and the second is north, matching GetHeight and SetHeight.
    /// </summary>
    public float this[int i, int j]
    {
      get { return GetHeight(i, j); }
      set { SetHeight(i, j, value); }
    }

    /// <summary>
    /// Both indices are range-checked. The result is the vertex's up-axis coordinate in model
    /// space, relative to Position.
    /// </summary>
    public float GetHeight(int iEast, int jNorth)
    {
      if (iEast < 0 || iEast >= UnitsEast)
      {
        throw new IndexOutOfRangeException();
      }

      if (jNorth < 0 || jNorth >= UnitsNorth)
      {
        throw new IndexOutOfRangeException();
      }

      var iIdx = iEast * UnitsNorth + jNorth;
      if (Location.UpAxis == CoordinateSystemAxis.Y)
      {
        return _VertexBufferManaged[iIdx].Position.Y;
      }

      return _VertexBufferManaged[iIdx].Position.Z;
    }

    /// <summary>
    /// Changes only the managed copy; call SyncChanges for the change to reach the GPU buffer.
    /// </summary>
    public void SetHeight(int iEast, int jNorth, float height)
    {
      if (iEast < 0 || iEast >= UnitsEast)
      {
        throw new IndexOutOfRangeException();
      }

      if (jNorth < 0 || jNorth >= UnitsNorth)
      {
        throw new IndexOutOfRangeException();
      }

      var iIdx = iEast * UnitsNorth + jNorth;
      if (Location.UpAxis == CoordinateSystemAxis.Y)
      {
        _VertexBufferManaged[iIdx].Position.Y = height;
      }
      else
      {
        _VertexBufferManaged[iIdx].Position.Z = height;
      }
    }

    /// <summary>
    /// Only the array bounds are enforced, so the caller must keep iEast and jNorth inside the
    /// grid.
    /// </summary>
    public Color GetColor(int iEast, int jNorth)
    {
      var iIdx = iEast * UnitsNorth + jNorth;
      return _VertexBufferManaged[iIdx].Color.XnaColorToDrawingColor();
    }

    public void SetColor(int iEast, int jNorth, Color color)
    {
      var iIdx = iEast * UnitsNorth + jNorth;
      _VertexBufferManaged[iIdx].Color = color.DrawingColorToXnaColor();
    }

    /// <summary>
    /// Adds the vertex's model-space offset to the overlay's model position to give a world
    /// location.
    /// </summary>
    public Location GetLocation(int iEast, int jNorth)
    {
      var iIdx = iEast * UnitsNorth + jNorth;
      return new Location(_VertexBufferManaged[iIdx].Position.V() + Position.Model);
    }

    /// <summary>
    /// Uploads the whole managed array while the buffer is locked. The finally block releases the
    /// lock even if SetData throws.
    /// </summary>
    public void SyncChanges()
    {
      _buffer.Lock();
      try
      {
        _buffer.Vertices.SetData(_VertexBufferManaged);
      }
      finally
      {
        _buffer.Unlock();
      }
    }

    /// <summary>
    /// The byte arrays are sized from the GPU buffers, so they also capture any vertex data loaded
    /// or synced.
    /// </summary>
    public void GetRawBuffer(out Byte[] bytesVertexBuffer, out Byte[] bytesIndexbuffer, out int iIndexSizeInBytes)
    {
      bytesVertexBuffer = new Byte[_buffer.Vertices.SizeInBytes];
      bytesIndexbuffer = new Byte[_buffer.Indices.SizeInBytes];

      _buffer.Lock();
      try
      {
        _buffer.Vertices.GetData(bytesVertexBuffer);
        _buffer.Indices.GetData(bytesIndexbuffer);
      }
      finally
      {
        _buffer.Unlock();
      }

      // Reports 2 or 4, the same values the loading constructor accepts.
      iIndexSizeInBytes = _buffer.Indices.IndexElementSize == IndexElementSize.SixteenBits ? 2 : 4;
    }

  }
}
