/*
 * Manages one square tile of a point cloud: its bounds, a GPU vertex buffer loaded from the tile's
 * file, and an optional point octree for spatial queries. LoadGeometry reads a leading octree
 * description and then raw vertex bytes, recolors vertices by height when the parent asks for it,
 * and uploads them. Render draws the buffer as a point list, thinning it by a detail factor.
 * PrepareOctree loads geometry if needed, reads the vertices back and either builds an octree or
 * loads one from the stored description. Vertices, PointCount and the octree state are guarded by
 * locking on the instance, and UnloadGeometry returns the tile to its unloaded state.
 */
using MelnoNo.BasicRuntime.Collision;
using MelnoNo.BasicRuntime.Collision.Octree;
using MelnoNo.BasicRuntime.Pointcloud;
using MelnoNo.BasicRuntime.Utils.Xna;
using Microsoft.Xna.Framework.Graphics;
using Shared.CCF3;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;

namespace MelnoNo.BasicRuntime.PointCloud
{
    internal class PointCloudSquare : IDisposable
    {
        bool _bVisible;

        public int PointCount { get; private set; }
        #region ressources
        protected VertexBuffer Vertices;
        #endregion
        /// <summary>
        /// Shared by all squares; it must be set to the vertex size in bytes before any load, since
        /// PointCount and the render stride are derived from it.
        /// </summary>
        internal static int VertexStrideSize;
        private PointCloudManager _Parent;
        private readonly string _strCpcFile;
        public readonly MelnoNo.BasicRuntime.Pointcloud.Square _square;
        /// <summary>
        /// World offset added to the square's own offsets when the octree origin is computed in
        /// PrepareOctree.
        /// </summary>
        private readonly SlimMath.Vector3 _vecWorldTranslation;

        public GlobalSquareIdx Index { get; private set; }
        public Shared.Classes.Location Position { get; private set; }
        public SlimMath.Vector3 ModelBoxCenter { get; private set; }
        public SlimMath.Vector3 ModelBoxMin { get; private set; }
        public SlimMath.Vector3 ModelBoxMax { get; private set; }
        internal float CameraDistance2D { get; set; }
        internal bool Visible
        {
            get => _bVisible;
            set
            {
                _bVisible = value;
            }
        }
        internal bool Loaded { get; private set; } = false;

        public PointOctree _Octree;
        private OctreeInfo _OctreeInfo;

        public PointCloudSquare(PointCloudManager parent, GlobalSquareIdx idx, Square square, Shared.Classes.Location pos, SlimMath.Vector3 min, SlimMath.Vector3 max, string strCpcFile, SlimMath.Vector3 worldTranslation)
        {
            this._Parent = parent;

            this._square = square;

            this.Index = idx;
            this._OctreeInfo = null;
            this.Position = pos;
            if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.Z)
            {
                this.ModelBoxMin = min;
                this.ModelBoxMax = max;
            }
            else
            {
                this.ModelBoxMin = min;
                this.ModelBoxMax = max;
            }
            // Midpoint of the box, e.g. min (0,0,0) and max (10,4,2) give a center of (5,2,1).
            this.ModelBoxCenter = min + ((max - min) * 0.5f);

            this._strCpcFile = strCpcFile;
            _vecWorldTranslation = worldTranslation;
        }
        #region IDisposable Members

        /// <summary>
        /// Fields are nulled after disposal, so calling Dispose again skips what is already
        /// released.
        /// </summary>
        public void Dispose()
        {
            if (disposables != null)
            {
                foreach (var disposable in disposables)
                {
                    disposable.Dispose();
                }
                disposables = null;
            }

            if (this._Octree != null)
            {
                this._Octree.Dispose();
                this._Octree = null;
            }

            if (Vertices != null)
            {
                Vertices.Dispose();
            }
            Vertices = null;
        }
        #endregion
        public override string ToString()
        {
            return Index?.ToString() + (Loaded ? " Loaded " : " ") + Visible + " " + CameraDistance2D;
        }

        /// <summary>
        /// Loads the tile file into a fresh vertex buffer and returns false only when the file is
        /// missing; the lock keeps Render and other loads from touching Vertices while it is
        /// replaced.
        /// </summary>
        public unsafe bool LoadGeometry(GraphicsDevice dxDevice)
        {
            lock (this)
            {
                if (Vertices != null)
                {
                    Vertices.Dispose();
                }

                try
                {
                    using (Stream stream = Shared.MemoryMapping.FileStreamFactory.GetNewFileStream(_strCpcFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {

                        var reader = new BinaryReader(stream);
                        _OctreeInfo = new OctreeInfo();
                        _OctreeInfo.Load(reader);

                        // Everything after the octree description is raw vertex data, so the
                        // buffer size is the remaining stream length.
                        int VBsize = (int)(stream.Length - stream.Position);
                        Vertices = new VertexBuffer(dxDevice, VBsize, BufferUsage.None);
                        var data = new byte[VBsize];
                        stream.Read(data, 0, data.Length);

                        // For example, 1,600 bytes with a 16-byte stride give 100 points.
                        PointCount = data.Length / VertexStrideSize;

                        // In height mode every vertex color is replaced in place before upload:
                        // hue comes from the height, lightness from the original color.
                        if (this._Parent.PointcloudRenderMode == PointcloudRenderMode.Height)
                        {
                            float repetition = this._Parent.ColorRepetition;
                            double minBrightness = this._Parent._Metadata.ColorMode == ColorMode.Flat ? 0.4 : 0.2;
                            fixed (byte* pData = data)
                            {
                                int iColorIndex = this._Parent.RGBVertexByteIndex;
                                for (int i = 0; i < PointCount; i++)
                                {
                                    byte* pVertex = pData + (i * VertexStrideSize);
                                    float* pPositionComponents = (float*)pVertex;
                                    // Reads the second float of the vertex position, which is used
                                    // as the height.
                                    float y = pPositionComponents[1];

                                    // Height wraps every repetition units into a hue from 0 to 1,
                                    // e.g. y = -37.5 with repetition 10 gives 7.5 and then a hue
                                    // of 0.75.
                                    double hue = Math.Abs(y) % repetition;
                                    hue /= repetition;

                                    byte* pColorComponents = pVertex + iColorIndex;
                                    // Color bytes sit in blue, green, red order at
                                    // RGBVertexByteIndex, and they are written back in the same
                                    // order below.
                                    byte b = *pColorComponents;
                                    byte g = pColorComponents[1];

                                    double factor = Shared.Classes.Tools.RGB2_L(pColorComponents[2] / 255d, g / 255d, b / 255d);

                                    // For example, in flat color mode with a factor of 0.5 this is
                                    // 0.4 + 0.2 = 0.6; other modes start from 0.2 instead.
                                    double savat = minBrightness + (0.4 * factor);
                                    System.Drawing.Color result = Shared.Classes.Tools.HSL2RGB(hue, 1, savat, 255);

                                    Microsoft.Xna.Framework.Graphics.Color bla = result.DrawingColorToXnaColor();
                                    *pColorComponents = bla.B;
                                    pColorComponents[1] = bla.G;
                                    pColorComponents[2] = bla.R;
                                }
                            }
                        }
                        Vertices.SetData(data);

                    }
                }
                catch (FileNotFoundException)
                {
                    // A missing file leaves Loaded unchanged and tells the caller that no geometry
                    // is available.
                    return false;
                }

            }
            Loaded = true;
            return true;
        }

        /// <summary>
        /// Releases the vertex buffer and octree and clears the loaded and visible flags, so a
        /// later LoadGeometry or PrepareOctree rebuilds everything.
        /// </summary>
        public void UnloadGeometry()
        {
            if (disposables != null)
            {
                foreach (var disposable in disposables)
                {
                    disposable.Dispose();
                }
                disposables = null;
            }
            lock (this)
            {
                if (Vertices != null)
                {
                    this.Vertices.Dispose();
                }
                Vertices = null;
            }
            if (this._Octree != null)
            {
                this._Octree.Dispose();
                this._Octree = null;
            }
            this._OctreeInfo = null;
            Loaded = false;
            Visible = false;
        }

        /// <summary>
        /// Draws every iDetailLevelFactor-th vertex by widening the stride and shrinking the count
        /// over the same buffer.
        /// </summary>
        public void Render(GraphicsDevice dxDevice, int iDetailLevelFactor)
        {
            lock (this)
            {
                if (Vertices != null)
                {
                    int vssz = VertexStrideSize;
                    int vertexCount = PointCount;
                    // For example, 1,000 points with factor 4 draw 250 vertices at four times the
                    // stride.
                    vssz *= iDetailLevelFactor;
                    vertexCount /= iDetailLevelFactor;
                    // A tile with fewer points than the factor would draw nothing, so it returns
                    // before touching the device.
                    if (vertexCount == 0)
                    {
                        return;
                    }
                    dxDevice.Vertices[0].SetSource(Vertices, 0, vssz);
                    dxDevice.DrawPrimitives(PrimitiveType.PointList, 0, vertexCount);
                }
            }
        }

        private List<IDisposable> disposables;

        /// <summary>
        /// Creates the octree only once per load; it loads geometry on demand and returns without
        /// an octree when the tile file is missing.
        /// </summary>
        public void PrepareOctree(GraphicsDevice dxDevice)
        {
            if (this._Octree == null)
            {
                lock (this)
                {
                    if (!this.Loaded && !this.LoadGeometry(dxDevice))
                    {
                        return;
                    }

                    // Reads the uploaded vertices back, so in height mode the octree sees the
                    // recolored bytes; the positions are unchanged.
                    var data = new byte[PointCount * VertexStrideSize];
                    Vertices.GetData(data);

                    SlimMath.Vector3 min;
                    // Octree origin: with Z as the up axis the square's second offset moves along
                    // Z, otherwise along Y.
                    if (Shared.Classes.Location.UpAxis == Shared.Classes.CoordinateSystemAxis.Z)
                    {
                        min = new SlimMath.Vector3(_vecWorldTranslation.X + _square.OffsetX, _vecWorldTranslation.Y, _vecWorldTranslation.Z + _square.OffsetY);
                    }
                    else
                    {
                        min = new SlimMath.Vector3(_vecWorldTranslation.X + _square.OffsetX, _vecWorldTranslation.Y + _square.OffsetY, _vecWorldTranslation.Z);
                    }
                    // Without a stored description the octree is built from the extracted
                    // positions; otherwise its stored layout is loaded directly from the vertex
                    // bytes.
                    if(_OctreeInfo ==null)
                    {
                        Shared.Interfaces.IVector3[] points = new Shared.Interfaces.IVector3[PointCount];
                        CollisionObject.CopyBufferFrom_FVF_VertexPositionColor(data, 0, points, PointCount, VertexStrideSize);
                        this._Octree = new PointOctree(Index, min, 1000, int.MaxValue, 0.2f);
                        this._Octree.Build(points);
                    }
                    else
                    {
                        this._Octree = new PointOctree(Index, min);
                        PointOctree.ReadTag readTag = null;
                        // An index of -1 means the vertices carry no timestamp, so no tag reader
                        // is passed.
                        if (this._Parent.TimestampVertexByteIndex != -1)
                        {
                            readTag = ReadTimestamp;
                        }
                        this._Octree.Load(data, this._OctreeInfo, readTag);
                    }
                }
            }
        }

        /// <summary>
        /// Skips from byte 12 of the vertex, after three position floats, to the timestamp and
        /// reads it as a float. It returns the bytes it moved past: with index 20 it skips 8, reads
        /// 4 and returns 12.
        /// </summary>
        private int ReadTimestamp(BinaryReader binaryReader, out object tag)
        {
            binaryReader.BaseStream.Position += this._Parent.TimestampVertexByteIndex - 12;
            float flValue = binaryReader.ReadSingle();
            tag = flValue;
            return (this._Parent.TimestampVertexByteIndex - 12) + 4;
        }
    }
}
