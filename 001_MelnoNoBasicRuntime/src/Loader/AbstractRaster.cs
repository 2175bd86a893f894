using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Collision;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Geometry;
using Microsoft.Xna.Framework.Graphics;
using Shared.CCF3;
using Shared.Classes;
using SlimMath;

namespace MelnoNo.BasicRuntime.Loader
{
    /// <summary>
    /// Base class to manage, store and control geometry and decal data. 
    /// It's the base class for general blocks and block that are split into 16 subblocks.
    /// </summary>
    public abstract class AbstractRaster
    {
        #region Common properties

        /// <summary>
        /// The list of all geometry parts of this buffer, that haven't got yet any texture associated.
        /// </summary>
        internal List<GeometryPart> _listUnloadedParts;

        /// <summary>
        /// A referece to the block geometry this LoaderBase belongs to.
        /// </summary>
        internal readonly BlockGeometry Parent;

        /// <summary>
        /// The Url of this LuaderBase-variant.
        /// </summary>
        public readonly ModelUrl Url;

        /// <summary>
        /// Lock-object for texture loading/unloading.
        /// </summary>
        private readonly object LockTexture;

        /// <summary>
        /// The Url of the texture of this variant.
        /// </summary>
        private ModelUrl TextureUrl;

        /// <summary>
        /// The number of the variant of this LoaderBase instance.
        /// </summary>
        public readonly int Variant;

        /// <summary>
        /// Returns the block-index of the block this LoaderBase belongs to.
        /// </summary>
        public BlockIdx BlockIdx
        {
            get
            {
                return Parent.BlockIdx;
            }
        }

        internal CollisionObject CollisionObject { get; set; }

        #endregion // Common properties

        #region Texture properties

        /// <summary>
        /// Returns the URL of the texture of this min-max buffer, if no texture exists, null is returned.
        /// </summary>
        public string TextureFilename { get; protected set; }

        /// <summary>
        /// The variant of this texture.
        /// </summary>
        public int TextureVariant { get; protected set; }

        /// <summary>
        /// Returns the ID of the buffer (VertexBuffer, IndexBuffer,...) belonging to the Loader.
        /// </summary>
        public int BufferId
        {
            get
            {
                try
                {
                    // A variant slot cleared during disposing gives -1 instead of throwing.
                    return Parent._Variant[Variant]._iBufferId;
                }
                catch(NullReferenceException)
                {
                    return (-1);
                }
            }
        }

        /// <summary>
        /// Returns the textured parts whose texture isn't loaded yet, or null if there are none.
        /// </summary>
        internal List<GeometryPart> UnloadedParts
        {
            // Reuses one list and clears it each call, so a list returned earlier changes on the
            // next call; callers must not keep it.
            get
            {
                if(_listUnloadedParts == null)
                    _listUnloadedParts = new List<GeometryPart>();
                else
                    _listUnloadedParts.Clear();

                // Null either when geometry is not set up yet or when every textured part already
                // has its texture.
                if(GeometryPartsMain == null)
                    return null;

                foreach(GeometryPart gp in GeometryPartsMain)
                {
                    if(gp.TextureLoaded == false && gp.Textured == true)
                        _listUnloadedParts.Add(gp);
                }

                if(_listUnloadedParts.Count > 0)
                    return _listUnloadedParts;
                else
                    return null;
            }
        }

        #endregion // Texture properties

        #region Visibility variables of this LoaderBase

        public VertexBuffer Vertices { get; private set; }

        public IndexBuffer Indices { get; private set; }

        internal bool IsEmpty
        {
            get { return this.VertexCount == 0; }
        }

        internal bool Textured
        {
            get
            {
                return !string.IsNullOrEmpty(TextureFilename);
            }
        }

        /// <summary>
        /// Gets the distance from the camera.
        /// </summary>
        /// <value>
        /// The distance to camera.
        /// </value>
        internal float CameraDistance { get; set; }

        /// <summary>
        /// Returns true, if this LoaderBase is currently visible.
        /// </summary>
        internal bool Visible { get; set; }

        #endregion // Visibility variables of this LoaderBase

        #region Geometry informations

        /// <summary>
        /// List for all GeometryParts(indices) of this min-max-buffer that are sorted by material
        /// </summary>
        internal List<GeometryPart> GeometryPartsMain { get; set; }

        internal List<GeometryPart> GeometryPartsFiltered { get; set; }

        internal IEnumerable<GeometryPart> GeometryPartsOnlyMaterials { get; set; }

        /// <summary>
        /// Gets the number of indexed triangles for this specific buffer.
        /// </summary>
        /// <value>
        /// The number of triangles.
        /// </value>
        public int FaceCount { get; protected set; }

        /// <summary>
        /// Gets the count of vertices of this buffer.
        /// </summary>
        public int VertexCount { get; protected set; }

        /// <summary>
        /// Gets the bounding box of this Raster geometry.
        /// </summary>
        public abstract BoundingBox3D GeometryBox { get; }

        #endregion // Geometry informations

        #region Constructor

        internal int MaxTextureDimension = int.MaxValue;

        internal AbstractRaster(ModelUrl url, int iVariant, BlockGeometry parent)
        {
            Parent = parent;
            LockTexture = new object();
            Variant = iVariant;
            TextureVariant = Int32.MinValue;
            Url = url;
        }

        #endregion // Constructor

        #region Load/Unload/Status functions

        /// <summary>
        /// Returns true, when Loader is fully disposed.
        /// </summary>
        public bool Disposed
        {
            // LockTexture is readonly and set in the constructor, so this stays false for a
            // constructed instance.
            get { return LockTexture == null; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is in disposing process.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is disposing; otherwise, <c>false</c>.
        /// </value>
        public bool Disposing
        {
            // The parent clears its variant slot when disposing starts, before this instance is
            // disposed.
            get { return Parent._Variant[Variant] == null; }
        }

        /// <summary>
        /// Starts a lock for the process of loading or unloading textures. 
        /// This is used to block TryToLoadTexture() while unloading.
        /// </summary>
        public bool GetTextureLock()
        {
            Monitor.Enter(LockTexture);
            return true;
        }

        /// <summary>
        /// Starts a lock for the process of loading or unloading textures. 
        /// This is used to block TryToLoadTexture() while unloading. If LockTexture is not present,
        /// false is returend and the lock isn't acquired.
        /// </summary>
        public bool TryGetTextureLock()
        {
            if(LockTexture == null)
                return false;
            return Monitor.TryEnter(LockTexture);
        }

        /// <summary>
        /// Releases the lock, see GetTextureLock()
        /// </summary>
        public bool ReleaseTextureLock()
        {
            // Throws if the calling thread does not hold the lock; the return value is always
            // false.
            Monitor.Exit(LockTexture);
            return false;
        }

        /// <summary>
        /// Disposes this instance. All buffers and textures are removed asynchronous.
        /// </summary>
        internal virtual void Dispose(ITextureCache textureCache)
        {
            // The outer lock on the instance serialises concurrent Dispose calls; the texture lock
            // then keeps loading out while buffers and textures are removed.
            lock(this)
            {
                // LockTexture may be disposed while we are waiting ... so we have to check it after holding lock
                //
                if(LockTexture != null)
                {
                    lock(LockTexture)
                    {
                        VertexCount = 0;
                        Vertices = null;
                        Indices = null;
                        DisposeCollision();
                        DisposeTextures(textureCache);
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the instance of the <see cref="CollisionObject" />.
        /// </summary>
        internal void DisposeCollision()
        {
            if(CollisionObject != null)
            {
                CollisionObject.Dispose();
                CollisionObject = null;
            }
        }

        /// <summary>
        /// Disposes the textures of this buffer instance.
        /// </summary>
        internal void DisposeTextures(ITextureCache textureCache)
        {
            DisposeTextures(textureCache, true, false);
        }

        /// <summary>
        /// The short overload keeps zero-referenced textures alive in the cache and keeps the
        /// texture hash.
        /// </summary>
        internal void DisposeTextures(ITextureCache textureCache, bool bKeepZeroReferencedTexturesAlive, bool bClearTextureHash)
        {
            // Untextured buffers have nothing to dispose, so the lock is not taken for them.
            if(Textured && GeometryPartsMain != null)
            {
                lock(LockTexture)
                {
                    foreach(GeometryPart gp in GeometryPartsMain)
                    {
                        // Main parts may contain null entries; filtered parts are not checked for
                        // null.
                        if(gp == null)
                            continue;
                        gp.DisposeTexture(textureCache, bKeepZeroReferencedTexturesAlive, bClearTextureHash);
                    }
                    if(GeometryPartsFiltered != null)
                    {
                        foreach(GeometryPart gp in GeometryPartsFiltered)
                            gp.DisposeTexture(textureCache, bKeepZeroReferencedTexturesAlive, bClearTextureHash);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the texture of this buffer.
        /// </summary>
        /// <param name="textureUrl">URL of the texture, this is used as local variable indentifier.</param>
        /// <param name="strPathTexture">The path to the texture mostly an absolute path to a file.</param>
        /// <param name="textureCache">If a <see cref="ITextureCache"/> is attached, the texture is saved for later usage.</param>
        /// <param name="bIsCCF3">True, when we are in CCF3.0 context.</param>
        internal virtual bool SetTextureData(ModelUrl textureUrl, string strPathTexture, ITextureCache textureCache, bool bIsCCF3)
        {
            string strPath = strPathTexture;
            // A missing file is retried as a shell link named path plus ".lnk"; if that does not
            // resolve, the original path is used and the open below may throw
            // FileNotFoundException.
            if(!string.IsNullOrEmpty(strPath) && File.Exists(strPath) == false)
            {
                strPath = ShellLink.ResolveLink(strPath + ".lnk");
                if(strPath == null)
                    strPath = strPathTexture; // Try original path
            }

            int iVariant;

            // With a cache the cache's selected texture variant wins over this raster's own
            // variant.
            if(textureCache != null)
                iVariant = textureCache.SelectedTexture;
            else
                iVariant = Variant;

            // In CCF3 context the texture positions must be re-read when the file changed for a
            // different URL or the selected variant differs; TextureVariant starts at
            // Int32.MinValue, so the first call with a path always re-reads.
            bool bTexUrlChanged = bIsCCF3 && ((TextureFilename != strPathTexture && TextureUrl != Url) || TextureVariant != iVariant);

            // Keeps an existing texture of this raster's own URL from being replaced by one from
            // another URL, unless the CCF3 check above demands a reload.
            if(TextureUrl == Url && textureUrl != Url && Textured && !bTexUrlChanged)
                return false;

            if(bTexUrlChanged && strPathTexture != null)
            {
                // Variant -1 means the variant is shown without texture; the container is not
                // opened.
                bool bNoTexture = (iVariant == -1);
                if(!bNoTexture)
                {
                    try
                    {
                        using(Container containerTex = new Container(strPath))
                        {
                            Stream streamVariant = containerTex.GetVariantStream(iVariant);
                            // An empty variant stream counts as no texture for this variant.
                            if(streamVariant.Length > 0)
                            {
                                long iAbsoluteVariantStreamOffset = containerTex.GetAbsolutVariantStreamOffset(iVariant);
                                CCT cctTex = new CCT(streamVariant, iAbsoluteVariantStreamOffset);
                                if(GeometryPartsMain != null)
                                foreach(GeometryPart gp in GeometryPartsMain)
                                {
                                    if(gp.TextureIndex != GeometryPart.NoTextureIndex)
                                    {
                                        long iIndex, iFilesize;
                                        cctTex.GetAbsolutTexturePosition(gp.TextureIndex, out iIndex, out iFilesize);
                                        // File position and size are narrowed to int, so textures
                                        // beyond 2 GB in the container would be cut off.
                                        gp.SetTexturePositionInFile((int)iIndex, (int)iFilesize, textureCache);
                                    }
                                }
                                if(GeometryPartsFiltered != null)
                                {
                                    foreach(GeometryPart gp in GeometryPartsFiltered)
                                    {
                                        if(gp.TextureIndex != GeometryPart.NoTextureIndex)
                                        {
                                            long iIndex, iFilesize;
                                            cctTex.GetAbsolutTexturePosition(gp.TextureIndex, out iIndex, out iFilesize);
                                            gp.SetTexturePositionInFile((int)iIndex, (int)iFilesize, textureCache);
                                        }
                                    }
                                }
                            }
                            else
                                bNoTexture = true;
                        }
                    }
                    catch(FileNotFoundException)
                    {
                        bNoTexture = true;
                    }
                }
                
                // Zero position and size mark every part as having no texture data before cached
                // textures are dropped.
                if(bNoTexture == true)
                {
                    // Without vertices GeometryPartsMain may not be filled, so it is only walked
                    // when vertices exist.
                    if(this.VertexCount > 0)
                    {
                        foreach(GeometryPart gp in GeometryPartsMain)
                            gp.SetTexturePositionInFile(0, 0, textureCache);
                    } 
                    if(GeometryPartsFiltered != null)
                    {
                        foreach(var gp in GeometryPartsFiltered)
                            gp.SetTexturePositionInFile(0, 0, textureCache);
                    }
                    
                    if(textureCache != null)
                        DisposeTextures(textureCache, true, true);
                }
                else if(TextureVariant != iVariant)
                    DisposeTextures(textureCache, true, true);
            }

            // Stored even when nothing was reloaded, so the next call compares against this path,
            // URL and variant.
            TextureFilename = strPathTexture;
            TextureUrl = textureUrl;
            TextureVariant = iVariant;
            return true;
        }

        /// <summary>
        /// iBufferId is not stored here; BufferId reads the id from the parent's variant entry.
        /// </summary>
        internal void SetBuffers(VertexBuffer bufVertices, IndexBuffer bufIndices, int iBufferId)
        {
            Vertices = bufVertices;
            Indices = bufIndices;
        }

        #endregion

        #region Raster data and properties

        /// <summary>
        /// Gets the raster information instance.
        /// </summary>
        /// <param name="iIndex">The index of the triangle.</param>
        /// <param name="pos1">The first editor position.</param>
        /// <param name="pos2">The second editor position.</param>
        /// <param name="pos3">The third editor position.</param>
        /// <returns>An instance of the current Raster information.</returns>
        internal abstract IObjectId GetIObjectIdInstance(int iIndex, Location pos1, Location pos2, Location pos3);

        internal abstract IEnumerable<GeometryPart> GetPartsByMaterial();

        #endregion //Raster data and properties

        #region Collision detection

        /// <summary>
        /// Initializes the collision data for the collision detection.
        /// </summary>
        internal void InitCollision(int iVertexSize, int iIndexSize, byte[] arrVb, int arrVbLength, byte[] arrIb, int arrIbLength)
        {
            // If collision object ins't already created, we do it now
            if(this.CollisionObject == null)
            {
                CollisionObject = new CollisionObject(this);
                // Without parts the collision object stays created but uninitialised, and it is
                // not built again.
                if(GeometryPartsMain != null)
                {
                    // An empty but non-null part list throws here.
                    GeometryPart gp = GeometryPartsMain[0];
                    int iVbOffset = gp.MinIndex * iVertexSize;
                    int iStartOffset = gp.StartIndex * iIndexSize;

                    CollisionObject.Init(arrVb, arrVbLength, arrIb, arrIbLength, iVbOffset, VertexCount, iVertexSize, iStartOffset, FaceCount, iIndexSize, gp.MinIndex);
                }
            }
        }

        internal bool GeometryCollision(Ray ray, out IntersectInformation info, out IObjectId c)
        {
            c = null;
            info = default(IntersectInformation);
            // Distance starts at float.MaxValue so any hit found by the collision object is
            // nearer.
            info.Distance = float.MaxValue;
            if(this.CollisionObject == null)
                return false;
            bool bRet = false;
            IObjectId ci = this.CollisionObject.Collision(ray, ref info);
            if(ci != null)
            {
                bRet = true;
                c = ci;
            }
           
            return bRet;
        }

        /// <summary>
        /// Unlike the other collision helpers, this throws when no collision object exists.
        /// </summary>
        internal bool IsGeometryInSphere(Vector3 vecCenter, float radius, out float dist, out Vector3? minHitDir)
        {
            return this.CollisionObject.IsGeometryInSphere(vecCenter, radius, out dist, out minHitDir);
        }

        /// <summary>
        /// Hides the appropriate parts of this (Collision-)building.
        /// </summary>
        /// <param name="parts">The parts.</param>
        internal void HideBuilding(List<Pair<int>> parts)
        {
            if(this.CollisionObject != null)
                this.CollisionObject.HideBuilding(parts);
        }

        /// <summary>
        /// Gets the bounding box of this Collision object.
        /// </summary>
        /// <param name="parts">The parts to consider.</param>
        /// <param name="box">The box.</param>
        internal void GetBoundingBox(List<Pair<int>> parts, out BoundingBox3D box)
        {
            if(this.CollisionObject != null)
                this.CollisionObject.GetBoundingBox(parts, out box);
            else
                box = null;
        }

        /// <summary>
        /// Gets the index and vertex buffer informations of this <see cref="CollisionObject"/>.
        /// </summary>
        /// <param name="parts">The parts.</param>
        /// <param name="maxTriangles">The maximum number of triangles.</param>
        /// <param name="arrIB16">The IB16.</param>
        /// <param name="arrIB32">The IB32.</param>
        /// <param name="arrVB">The VB.</param>
        internal void GetBuildingBuffer(List<Pair<int>> parts, int maxTriangles, out ushort[] arrIB16, out int[] arrIB32,
            out Microsoft.Xna.Framework.Vector3[] arrVB)
        {
            if(this.CollisionObject != null)
                this.CollisionObject.GetBuildingBuffer(parts, maxTriangles, out arrIB16, out arrIB32, out arrVB);
            else
            {
                // All buffers are null when no collision data exists; callers must check each one.
                arrIB16 = null;
                arrIB32 = null;
                arrVB = null;
            }
        }

        /// <summary>
        /// Hides the triangle with the specified index.
        /// </summary>
        /// <param name="iIndex">The index.</param>
        internal void HideTriangle(int iIndex)
        {
            if(this.CollisionObject != null)
                this.CollisionObject.HideTriangle(iIndex);
        }

        /// <summary>
        /// Gets the triangle from a specified index.
        /// </summary>
        /// <param name="iIndex">The index.</param>
        /// <param name="v0">Position of first vertex.</param>
        /// <param name="v1">Position of second vertex.</param>
        /// <param name="v2">Position of third vertex.</param>
        internal bool GetTriangle(int iIndex, out Vector3 v0, out Vector3 v1, out Vector3 v2)
        {
            // Returns false and zero vectors when no collision data exists, so callers can tell a
            // missing triangle from one at the origin.
            if(this.CollisionObject != null)
            {
                this.CollisionObject.GetTriangle(iIndex, out v0, out v1, out v2);
                return true;
            }
            else
            {
                v0 = v1 = v2 = Vector3.Zero;
                return false;
            }
        }

        /// <summary>
        /// Restores the triangle specified by index.
        /// </summary>
        /// <param name="iIndex">The index.</param>
        /// <param name="arrSaveIB">The array with the indices.</param>
        /// <param name="iOffset">The offset in this array.</param>
        internal void RestoreObject(int iIndex, int[] arrSaveIb, int iOffset)
        {
            if(this.CollisionObject != null)
                this.CollisionObject.RestoreTriangle(iIndex, arrSaveIb, iOffset);
        }

        /// <summary>
        /// Restores the triangles from a list of 16bit indices.
        /// </summary>
        /// <param name="parts">The parts.</param>
        /// <param name="iOffset">The offset.</param>
        internal void RestoreBuilding(List<Pair<int, int[]>> parts, int iOffset)
        {
            if(this.CollisionObject != null)
                this.CollisionObject.RestoreBuilding(parts, iOffset);
        }

        #endregion //Collision detection
    }

    /// <summary>
    /// Abstract class to manage, store and control geometry and decal data. Template argument is used to
    /// differentiate between types of subdivision.
    /// </summary>
    /// <typeparam name="LocalIDX"></typeparam>
    /// <typeparam name="GlobalIDX"></typeparam>
    internal abstract class AbstractRaster<LocalIDX, GlobalIDX> : AbstractRaster
        where LocalIDX : LocalIdxBase<LocalIDX>
        where GlobalIDX : GlobalIdxBase<GlobalIDX>
    {
        #region Data-Indices

        public LocalIDX IdxLocal { get; protected set; }

        public GlobalIDX IdxGlobal { get; protected set; }

        #endregion

        #region Constructor

        protected AbstractRaster(ModelUrl url, int iVariant, LocalIDX localIdx, GlobalIDX globalIdx, BlockGeometry parent)
            : base(url, iVariant, parent)
        {
            this.IdxLocal = localIdx;
            this.IdxGlobal = globalIdx;
        }

        #endregion

        #region Debug-Only

        public override string ToString()
        {
            return GetType().Name + " " + this.Textured.ToString() + " " + this.IdxGlobal + " /V: " + this.VertexCount;
        }

        #endregion
    }
}
