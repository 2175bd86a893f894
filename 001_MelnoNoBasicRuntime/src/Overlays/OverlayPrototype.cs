/*
 * Holds the geometry that every overlay built from one prototype shares, and draws, bounds and
 * ray-tests that geometry for those overlays. Parts are grouped per geometry buffer, and a flat
 * part index is mapped to a buffer key and an offset through the key's Index. Drawing has two
 * stages: Render draws opaque part/overlay pairs and returns the pairs that need blending, and the
 * caller passes that set to RenderAlphaparts for each alpha pass. Both stages go through
 * TestAndUpdateEffect, which tracks the last applied texture and material so unchanged effect
 * state is not set again. A static OverlayManager is shared by all prototypes for name uniqueness,
 * the last world matrix and disposal, and Dispose nulls the collections that IsDisposed checks.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using log4net;
using Shared.Classes;
using MelnoNo.BasicRuntime.Collision;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Exceptions;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Utils;

using Effect = MelnoNo.BasicRuntime.Effects.Effect;

#endregion

namespace MelnoNo.BasicRuntime.Overlays {
    /// <summary>
    /// Owns the per-buffer part lists, the buffers with their transformations, and the material and
    /// texture pools used when drawing any overlay of this prototype.
    /// </summary>
    public class OverlayPrototype {
        #region Public Subtypes

        /// <summary>
        /// Key for one geometry buffer. Index is the flat index of the buffer's first part, so a
        /// buffer holding flat parts 3 and 4 has Index 3.
        /// </summary>
        public class IdxBuf {
            #region Internals

            internal readonly int Index;

            #endregion

            #region Constructors

            public IdxBuf(int iIndex) {
                this.Index = iIndex;
            }

            #endregion

            #region Public methods

            /// <summary>
            /// Two keys are equal when their Index values match, so Parts and Buffers can be looked
            /// up with a newly built key and RenderAlphaparts can compare buffer ids; any other
            /// object falls back to object's default equality.
            /// </summary>
            public override bool Equals(object obj) {
                IdxBuf tIdxBuf = obj as IdxBuf;
                if (tIdxBuf != null) {
                    return Index == tIdxBuf.Index;
                }
                return base.Equals(obj);
            }

            public bool Equals(IdxBuf other) {
                return (other.Index == Index);
            }

            /// <summary>
            /// The hash is Index itself, which matches Equals, so equal keys land in the same
            /// dictionary bucket.
            /// </summary>
            public override int GetHashCode() {
                return Index;
            }

            public override string ToString() {
                return Index.ToString();
            }

            #endregion
        }

        /// <summary>
        /// Pairs a buffer key (value1) with a part's offset inside that buffer's list (value2), as
        /// produced by GetPartIndex.
        /// </summary>
        public class IdxPart : Pair<IdxBuf, int> {
            #region Constructors

            public IdxPart(IdxBuf idxBuf, int i) {
                value1 = idxBuf;
                value2 = i;
            }

            #endregion
        }

        #endregion

        #region Public Overridables

        #endregion

        #region Public Overrides

        #endregion

        #region Public Fields

        #endregion

        #region Internals

        /// <summary>
        /// Shared by every prototype: the Name setter checks it for duplicates, Render caches the
        /// last world matrix on it, and Release hands disposal to it.
        /// </summary>
        internal static OverlayManager s_OverlayManager;

        #endregion

        #region Public Events

        /// <summary>
        /// The pair carries the old name, then the new one; a handler that throws
        /// DoubleNameException makes the setter restore the old name.
        /// </summary>
        public event EventHandler<EventArgs<Pair<string>>> NameChanged;

        public event EventHandler<EventArgs<OverlayPrototype>> AllTexturesLoaded;

        #endregion

        #region Public Events

        #endregion

        #region Events

        public event EventHandler Disposed;

        #endregion

        #region Constructors

        /// <summary>
        /// A null or empty name becomes an empty string here, although the Name setter rejects such
        /// values. Prototypes start collisionable, and OnVertexCountUpdate is passed to the
        /// buffered counter as the routine that computes the vertex count.
        /// </summary>
        internal OverlayPrototype(string strName,
            Overlay.OverlayRenderType renderType) {
            _strName = string.IsNullOrEmpty(strName) ? "" : strName;
            RenderType = renderType;
            Parts = new Dictionary<IdxBuf, List<OverlayGeometryPart>>();
            Buffers = new Dictionary<IdxBuf, OverlayGeometryBuffer>();
            MaterialPool = new OverlayMaterialPool();
            TexturePool = new OverlayTexturePool(this);
            Collisionable = true;
            _btVertexCount = new BufferedType<int>(OnVertexCountUpdate);
        }

        #endregion

        #region Public Overridables

        /// <summary>
        /// Subclasses override this to report their kind; the base prototype reports Default.
        /// </summary>
        public virtual OverlayPrototypeType Type {
            get { return OverlayPrototypeType.Default; }
        }

        #endregion

        #region Public Overrides

        /// <summary>
        /// Returns Name, which is empty for a prototype created without a name.
        /// </summary>
        public override string ToString() {
            return Name;
        }

        #endregion

        #region Public Properties

        public string Name {
            get { return _strName; }
            // An empty or null value throws, and assigning the current name returns without
            // raising NameChanged. The new name is stored before the duplicate check, so handlers
            // read it through Name. If the manager already holds the name, or a handler throws
            // DoubleNameException, the old name is restored and the exception rethrown.
            set {
                if (string.IsNullOrEmpty(value)) {
                    throw new ArgumentNullException(@"Prototype.Name");
                }
                if (_strName == value) {
                    return;
                }
                string strOld = _strName;
                _strName = value;
                try {
                    if (s_OverlayManager.ContainsPrototype(value)) {
                        throw new DoubleNameException();
                    }
                    if (NameChanged != null) {
                        NameChanged(this,
                            new EventArgs<Pair<string>>(
                                new Pair<string>(strOld, value)));
                    }
                } catch (DoubleNameException) {
                    _strName = strOld;
                    throw;
                }
            }
        }

        /// <summary>
        /// Gets the number of overlay instances currently existing that are
        /// based upon this prototype.
        /// </summary>
        public int OverlayInstanceCount { get; internal set; }

        /// <summary>
        /// Gets/sets application defined, temporary runtime assigned property
        /// that is not persisted
        /// </summary>
        public object Tag { get; set; }

        internal Overlay.OverlayRenderType RenderType { get; private set; }
        /// <summary>
        /// Applied to the device by SetRenderStates before drawing.
        /// </summary>
        internal float DepthBias { get; set; }

        /// <summary>
        /// Gets texture pool of this prototype.
        /// </summary>
        public OverlayTexturePool TexturePool { get; internal set; }

        /// <summary>
        /// Gets material pool of this prototype.
        /// </summary>
        public OverlayMaterialPool MaterialPool { get; internal set; }

        /// <summary>
        /// True once the texture pool holds at least one texture.
        /// </summary>
        public bool HasTextures {
            get { return (TexturePool.TextureCount > 0); }
        }

        /// <summary>
        /// True when the pool's ready-texture count equals the size of its LoadedTextures
        /// collection.
        /// </summary>
        public bool AllTexturesAreLoaded {
            get {
                return (TexturePool.ReadyTexturesCount ==
                    TexturePool.LoadedTextures.Count);
            }
        }

        public bool HasMaterials {
            get { return (MaterialPool.MaterialCount > 0); }
        }

        /// <summary>
        /// When false, Collision returns false at once and leaves the caller's hit information
        /// untouched.
        /// </summary>
        public bool Collisionable { get; set; }

        /// <summary>
        /// Parts and Buffers use the same keys. The bounding code finds a part list's buffer
        /// through the first part's Buffer.Id, so each list needs at least one part.
        /// </summary>
        public Dictionary<IdxBuf, List<OverlayGeometryPart>> Parts { get; private set; }
        public Dictionary<IdxBuf, OverlayGeometryBuffer> Buffers { get; private set; }

        /// <summary>
        /// Gets the balance point of the Prototype.
        /// </summary>
        /// <returns>Vector3.Zero if Prototype is empty.</returns>
        public SlimMath.Vector3 BalancePoint {
            // Centre of the cached identity bounding box. An empty box, or any exception while
            // computing it, yields the zero vector.
            get {
                try {
                    var bbox = GetBoundingBoxIdentity();
                    return bbox.IsEmpty()
                        ? SlimMath.Vector3.Zero
                        : bbox.vecCenter;
                } catch (Exception) {
                    // probably we could not get bounding box, so just return
                    // zero vector
                    return SlimMath.Vector3.Zero;
                }
            }
        }
        #endregion

        #region Internals

        /// <summary>
        /// Resolves a flat part index. An index outside every buffer's range is logged as a warning
        /// and yields null, whereas GetGeometryPart lets the exception through.
        /// </summary>
        internal OverlayGeometryPart GetPart(int partIndex) {
            try {
                IdxPart idxPart = GetPartIndex(partIndex);
                return Parts[idxPart.value1][idxPart.value2];
            } catch (IndexOutOfRangeException ex) {
                LogManager.GetLogger(GetType()).Warn(
                    "OverlayGeometryPart{get} IndexOufOfRange", ex);
                return null;
            }
        }

        /// <summary>
        /// Sums the lengths of every per-buffer part list.
        /// </summary>
        internal int PartCount {
            get {
                int iRet = 0;
                foreach (var pair in Parts) {
                    iRet += pair.Value.Count;
                }
                return iRet;
            }
        }

        /// <summary>
        /// Read under the prototype's lock by Release; Dispose sets it to -1.
        /// </summary>
        internal int RefCount { get; set; }

        /// <summary>
        /// Comes from the buffered counter, whose value OnVertexCountUpdate sums over all parts.
        /// </summary>
        internal int VertexCount {
            get { return _btVertexCount.Value; }
        }

        /// <summary>
        /// Dispose nulls Parts, so a null Parts is the disposed marker checked by the bounding-box
        /// methods and OnVertexCountUpdate.
        /// </summary>
        internal bool IsDisposed {
            get { return (Parts == null); }
        }

        /// <summary>
        /// Cached result of GetBoundingBoxIdentity. Null means it must be rebuilt, and
        /// SetPartTransformation clears it after changing a buffer's transformation.
        /// </summary>
        BoundingBox3D _boxIdentity;
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the bounding box of this prototype in identity.
        /// </summary>
        internal BoundingBox3D GetBoundingBoxIdentity() {
            // Computes only while the cache is null. The empty box is cached before any work
            // starts, so a disposed prototype, or a failure part-way through, leaves the empty or
            // partial box cached until SetPartTransformation clears it.
            if (_boxIdentity == null) {
                _boxIdentity = BoundingBox3D.Empty;
                if (IsDisposed) {
                    return _boxIdentity;
                }
                try {
                    // The flag is cleared by the first part that is neither a line list nor a line
                    // strip. The first pass unions only such non-line parts, each moved by its
                    // buffer's transformation.
                    bool bOnlyTriangleParts = true;
                    foreach (var pair in Parts) {
                        Matrix matTransformation =
                            Buffers[pair.Value[0].Buffer.Id].Transformation;
                        foreach (var part in pair.Value) {
                            if (
                                part.Type != PrimitiveType.LineList
                                    && part.Type != PrimitiveType.LineStrip) {
                                bOnlyTriangleParts = false;
                                BoundingBox3D boxPart = part.BoundingBox;
                                // A part without a box is skipped; an empty box is unioned without
                                // being transformed.
                                if (boxPart != null) {
                                    if (!boxPart.IsEmpty()) {
                                        boxPart = BoundingBox3D.Transform(boxPart,
                                            matTransformation);
                                    }
                                    _boxIdentity.Union(boxPart);
                                }
                            }
                        }
                    }
                    // Only when every part is a line part, or there are no parts, does a second
                    // pass union all parts. For example, one triangle-list part plus one line-list
                    // part gives the triangle part's box alone.
                    if (bOnlyTriangleParts) {
                        foreach (var pair in Parts) {
                            Matrix matTransformation =
                                Buffers[pair.Value[0].Buffer.Id].Transformation;
                            foreach (var part in pair.Value) {
                                BoundingBox3D boxPart = part.BoundingBox;
                                if (boxPart != null) {
                                    if (!boxPart.IsEmpty()) {
                                        boxPart = BoundingBox3D.Transform(boxPart,
                                            matTransformation);
                                    }
                                    _boxIdentity.Union(boxPart);
                                }
                            }
                        }
                    }
                } catch (Exception ex) {
                    // Any failure is logged, and the box built up to that point stays cached.
                    LogManager.GetLogger(GetType()).Warn(
                        "GetBoundinxBoxIdentity failed", ex);
                }
            }
            return _boxIdentity;
        }

        /// <summary>
        /// Gets the bounding box of this prototype using a software world matrix.
        /// </summary>
        internal BoundingBox3D GetBoundingBox(Matrix world) {
            // Uses the overload below with no overlay, so no part is filtered out.
            return GetBoundingBox(null, world);
        }

        /// <summary>
        /// Follows the same two-pass rule as GetBoundingBoxIdentity, but appends world after each
        /// buffer transformation and caches nothing. When an overlay is given, the first pass
        /// counts only the parts it reports as rendered; the line-only second pass applies no
        /// overlay filter.
        /// </summary>
        internal virtual BoundingBox3D GetBoundingBox(Overlay ov, Matrix world) {
            var box = BoundingBox3D.Empty;
            if (IsDisposed) {
                return box;
            }
            try {
                bool bOnlyTriangleParts = true;
                foreach (var pair in Parts) {
                    // XNA composes row-vector matrices left to right, so the buffer's own
                    // transformation is applied first and then world.
                    var matTransformation = Buffers[pair.Value[0].Buffer.Id].Transformation
                        * world;
                    foreach (var part in pair.Value) {
                        if (ov != null && !ov.RenderThisPart(part)) {
                            continue;
                        }
                        if (
                            part.Type != PrimitiveType.LineList &&
                            part.Type != PrimitiveType.LineStrip) {
                            bOnlyTriangleParts = false;
                            BoundingBox3D boxPart = part.BoundingBox;
                            if (boxPart != null) {
                                if (!boxPart.IsEmpty()) {
                                    boxPart = BoundingBox3D.Transform(boxPart,
                                        matTransformation);
                                }
                                box.Union(boxPart);
                            }
                        }
                    }
                }
                if (bOnlyTriangleParts) {
                    foreach (var pair in Parts) {
                        var matTransformation = Buffers[pair.Value[0].Buffer.Id].Transformation
                            * world;
                        foreach (var part in pair.Value) {
                            BoundingBox3D boxPart = part.BoundingBox;
                            if (boxPart != null) {
                                if (!boxPart.IsEmpty()) {
                                    boxPart = BoundingBox3D.Transform(boxPart,
                                        matTransformation);
                                }
                                box.Union(boxPart);
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                // Failures are logged, and the partial box is returned.
                LogManager.GetLogger(GetType()).Warn(
                    "GetBoundingBox failed", ex);
            }
            return box;
        }

        /// <summary>
        /// Unlike GetPart, an out-of-range index throws IndexOutOfRangeException from GetPartIndex.
        /// </summary>
        internal OverlayGeometryPart GetGeometryPart(int index) {
            IdxPart idxPart = GetPartIndex(index);
            return Parts[idxPart.value1][idxPart.value2];
        }

        /// <summary>
        /// A transformation belongs to a whole buffer, so every part sharing that buffer reports
        /// the same matrix.
        /// </summary>
        internal Matrix GetPartTransformation(int index) {
            return Buffers[GetPartIndex(index).value1].Transformation;
        }

        /// <summary>
        /// Changing the matrix moves every part of that buffer. Clearing the cached identity box
        /// makes the next GetBoundingBoxIdentity call recompute with the new matrix.
        /// </summary>
        internal void SetPartTransformation(int index, Matrix m) {
            Buffers[GetPartIndex(index).value1].Transformation = m;
            _boxIdentity = null;
        }

        #endregion

        #region Privates and Overrides

        /// <summary>
        /// Scans for the buffer whose range from Index up to Index + Count contains i, so
        /// dictionary order does not matter. For example, key 0 with three parts and key 3 with two
        /// parts map i = 4 to key 3, offset 1, while i = 5 matches none and throws.
        /// </summary>
        private IdxPart GetPartIndex(int i) {
            foreach (var pair in Parts) {
                var iBufIndex = pair.Key.Index;
                var iCount = pair.Value.Count;
                if (iBufIndex <= i && iBufIndex + iCount > i) {
                    return new IdxPart(pair.Key, i - iBufIndex);
                }
            }
            throw new IndexOutOfRangeException(@"Occured in getPartIndex");
        }

        #endregion

        #region Internals

        /// <summary>
        /// Writes the depth bias only when it differs from the device's, which avoids a redundant
        /// state change; subclasses can set more states.
        /// </summary>
        internal virtual void SetRenderStates(GraphicsDevice dxDevice) {
            if (dxDevice.RenderState.DepthBias != DepthBias) {
                dxDevice.RenderState.DepthBias = DepthBias;
            }
        }

        /// <summary>
        /// Does nothing here; Render and RenderAlphaparts call it once after they finish drawing.
        /// </summary>
        internal virtual void ResetRenderStates(GraphicsDevice dxDevice) {
        }

        /// <summary>
        /// Draws the opaque parts of this prototype for the given overlays and
        /// returns the parts that need alpha blending.
        /// </summary>
        /// <param name="dxDevice">the graphics device</param>
        /// <param name="effect">the effect to apply</param>
        internal IDictionary<OverlayGeometryPart, IList<Overlay>>
        Render(BasicRuntime runtim, GraphicsDevice dxDevice, Effect effect,
            IList<Overlay> listOverlays,
            Matrix matWorld,
            bool bUseTextures, bool bUseMaterials, bool bInDepthPass) {
            // A disposed prototype has no buffers, so it returns an empty alpha set and the
            // caller's alpha stage draws nothing.
            if (Buffers == null) {
                return new Dictionary<OverlayGeometryPart, IList<Overlay>>();
            }
            // The caller's flags are kept because the loop overwrites bUseTextures and
            // bUseMaterials per overlay and must restore them for overlays that are neither vector
            // nor solid.
            var bKeepUseTextures = bUseTextures;
            var bKeepUseMaterials = bUseMaterials;

            IdxBuf idxBufCurrent = new IdxBuf(-1);
            // -10 stands for "nothing applied yet", which is distinct from -1 ("no texture" or "no
            // material"), so the first TestAndUpdateEffect call sees a change.
            int iCurrentMaterialIndex = -10;
            int iCurrentTextureIndex = -10;

            SetRenderStates(dxDevice);

            SlimMath.Vector3 vecCam = runtim.Camera.PositionVector;

            IDictionary<OverlayGeometryPart, IList<Overlay>> dicAlphaParts =
                new Dictionary<OverlayGeometryPart, IList<Overlay>>();

            // Each buffer is bound once to stream 0 with its index buffer and vertex declaration,
            // then all its parts are drawn for all overlays. The buffer stays locked for the whole
            // loop and is unlocked in finally even if a draw throws; a buffer without a vertex
            // declaration is skipped.
            foreach (var buf in Buffers.Values) {
                buf.Lock();
                try {
                    if (buf.VertexDeclaration == null) {
                        continue;
                    }
                    dxDevice.Vertices[0].SetSource(buf.Vertices, 0,
                        buf.VertexDeclaration.GetVertexStrideSize(0));
                    dxDevice.Indices = buf.Indices;
                    dxDevice.VertexDeclaration = buf.VertexDeclaration;
                    foreach (var part in Parts[buf.Id]) {
                        foreach (var ov in listOverlays) {
                            var baseLOD = ov.LOD;
                            // If the camera is inside the overlay's box, the distance stays 0.
                            // Otherwise it is the centre-to-camera distance minus the bounding
                            // sphere radius, for example 10 − 4 = 6. A negative result means the
                            // camera is within the sphere, and that is treated like being inside
                            // the box.
                            var bOverlayInFrontOfCamera = ov.BoundingBox.IsInBox(vecCam);
                            var fOverlayDistanceToCamera = 0f;
                            if (!bOverlayInFrontOfCamera) {
                                fOverlayDistanceToCamera =
                                    (ov.BoundingBox.vecCenter - vecCam).Length;
                                fOverlayDistanceToCamera -=
                                    ov.BoundingBox.SphereRadius;
                                if (fOverlayDistanceToCamera < 0) {
                                    bOverlayInFrontOfCamera = true;
                                }
                            }
                            // The overlay receives the part, the negated inside flag and the
                            // distance, and decides whether this part/overlay pair is drawn.
                            if (ov.RenderThisPart(part,
                                !bOverlayInFrontOfCamera,
                                fOverlayDistanceToCamera, ov)) {
                                // Vector and solid overlays always use materials and textures;
                                // other overlays get the caller's flags back.
                                if (ov.Kind == Overlay.OverlayKind.Vector
                                    || ov.Kind == Overlay.OverlayKind.Solid) {
                                    bUseMaterials = bUseTextures = true;
                                } else {
                                    bUseMaterials = bKeepUseMaterials;
                                    bUseTextures = bKeepUseTextures;
                                }
                                // The final world is the buffer transformation, then the overlay's
                                // world, then the caller's world. When it differs from the last
                                // matrix stored on the manager, the effect update is forced so the
                                // new matrix is committed even if texture and material are
                                // unchanged.
                                Matrix matOverlayWorld = ov.World * matWorld;
                                var matFinal = buf.Transformation * matOverlayWorld;
                                bool bForceUpdate = false;
                                if (matFinal != s_OverlayManager._lastWorldMatrix) {
                                    bForceUpdate = true;
                                }
                                effect.World = (s_OverlayManager._lastWorldMatrix = matFinal);
                                OverlayMaterial matCustom = null;
                                OverlayMaterial matCustomToReset = null;
                                // Drawing starts fully opaque. With materials on, the overlay's
                                // custom material for this part takes priority over the pool
                                // material, and only a custom material is passed on as
                                // matCustomToReset.
                                float? customAlpha = 1f;
                                if (bUseMaterials && ov.HasCustomMaterials) {
                                    ov.CustomMaterials.TryGetValue(part, out matCustom);
                                }
                                if (matCustom != null) {
                                    matCustomToReset = matCustom;
                                } else {
                                    if (part.MaterialIndex != -1) {
                                        matCustom = MaterialPool[part.MaterialIndex];
                                    }
                                }
                                if (matCustom != null) {
                                    customAlpha = matCustom.Alpha;
                                }
                                // Parts whose alpha is below 1, or whose texture blends rather
                                // than only alpha-tests, are queued with the overlays that show
                                // them for RenderAlphaparts and skipped here. Only alpha above 0
                                // is queued; other cases go on to the draw below.
                                if ((customAlpha < 1f)
                                    || (part.TextureHasAlpha && !part.TextureHasOnlyAlphaTest)) {
                                    if (customAlpha > 0f) {
                                        IList<Overlay> lsOverlays;
                                        dicAlphaParts.TryGetValue(part, out lsOverlays);
                                        if (lsOverlays == null) {
                                            lsOverlays = new List<Overlay>();
                                            dicAlphaParts.Add(part, lsOverlays);
                                        }
                                        lsOverlays.Add(ov);
                                        continue;
                                    }
                                }
                                // -1 switches the texture or material off in TestAndUpdateEffect,
                                // and an overlay can disable textures for itself.
                                int iUseTextureIndex = bUseTextures && !ov.CustomDisableTextures
                                    ? part.TextureIndex
                                    : -1;
                                int iUseMaterialIndex = bUseMaterials
                                    ? part.MaterialIndex
                                    : -1;

                                // Wall overlays draw the part once per wall matrix, using the
                                // buffer transformation × wall matrix × caller's world, without
                                // the overlay's own world. Each draw uses LOD 0 and a forced
                                // effect update, because the matrix changes for each wall.
                                if (ov is WallOverlay) {
                                    WallOverlay wallOv = (WallOverlay) ov;
                                    List<Matrix> currentWalls;
                                    // The matrices are copied under the list's lock, so the draw
                                    // loop works on a snapshot and does not hold the lock while
                                    // drawing.
                                    lock (wallOv.WallMatrices) {
                                        currentWalls = new List<Matrix>(wallOv.WallMatrices);
                                    }
                                    // Walls are huge, therefore BSP splitting does not work well.
                                    // Process individual wall matrices manually
                                    ov.SetRenderStates(dxDevice, true);
                                    foreach (var m in currentWalls) {
                                        effect.World = buf.Transformation * m * matWorld;
                                        TestAndUpdateEffect(runtim, dxDevice, effect,
                                            iUseMaterialIndex, iUseTextureIndex,
                                            ref iCurrentMaterialIndex,
                                            ref iCurrentTextureIndex, matCustomToReset, null,
                                            true, bInDepthPass);
                                        part.DrawPrimitives(dxDevice,
                                            (buf.Indices != null), 0);
                                    }

                                } else {
                                    // Other overlays update the effect (forced only when the world
                                    // matrix changed), apply their own states, and draw at the
                                    // overlay's level of detail.
                                    TestAndUpdateEffect(runtim, dxDevice, effect,
                                        iUseMaterialIndex, iUseTextureIndex,
                                        ref iCurrentMaterialIndex,
                                        ref iCurrentTextureIndex, matCustomToReset, null,
                                        bForceUpdate, bInDepthPass);
                                    ov.SetRenderStates(dxDevice, true);
                                    part.DrawPrimitives(dxDevice,
                                        (buf.Indices != null), baseLOD);
                                }
                                // Each overlay's states are reset after its draw so they do not
                                // carry over to the next pair.
                                ov.ResetRenderStates(dxDevice);
                            }
                        }
                    }
                } finally {
                    // Writable buffers are detached from stream 0 before the buffer is unlocked;
                    // other buffers stay bound.
                    if (buf.BufferIsWritable) {
                        dxDevice.Vertices[0].SetSource(null, 0, 0);
                    }
                    buf.Unlock();
                }
            }
            // Resets the prototype's own states, then hands the queued alpha parts back to the
            // caller.
            ResetRenderStates(dxDevice);

            return dicAlphaParts;
        }

        /// <summary>
        /// Draws the alpha set that Render returned for one alpha pass. Vector and solid overlays
        /// are skipped in pass 0 and drawn at full alpha in other passes; all other overlays are
        /// drawn in every pass with their alpha halved.
        /// </summary>
        internal void RenderAlphaparts(IDictionary<OverlayGeometryPart, IList<Overlay>> dicAlphaParts,
            BasicRuntime runtim, GraphicsDevice dxDevice, Effect effect,
            IList<Overlay> listOverlays,
            Matrix matWorld,
            bool bUseTextures, bool bUseMaterials,
            int iAlphaPass, bool bInDepthPass) {
            OverlayMaterial matCustom = null;
            var bKeepUseTextures = bUseTextures;
            var bKeepUseMaterials = bUseMaterials;
            // idxBufCurrent (-1) is the "no buffer bound" sentinel, and tIdBufCurrent tracks the
            // bound buffer so consecutive parts of one buffer are not rebound.
            IdxBuf idxBufCurrent = new IdxBuf(-1);
            IdxBuf tIdBufCurrent = idxBufCurrent;

            int iCurrentMaterialIndex = -10;
            int iCurrentTextureIndex = -10;

            matCustom = null;
            if (dicAlphaParts.Count > 0) {
                SetRenderStates(dxDevice);
                CullMode cullModeCurrent = dxDevice.RenderState.CullMode;
                matCustom = null;
                foreach (var alphaPart in dicAlphaParts) {
                    var fColorFactor = 2f;
                    // Whether the part counts as vector or solid is judged by the first overlay
                    // queued for it.
                    if (alphaPart.Value[0].Kind == Overlay.OverlayKind.Vector
                        || alphaPart.Value[0].Kind == Overlay.OverlayKind.Solid) {
                        if (iAlphaPass == 0) {
                            continue;
                        }
                        fColorFactor = 1f;
                        bUseMaterials = bUseTextures = true;
                    } else {
                        bUseMaterials = bKeepUseMaterials;
                        bUseTextures = bKeepUseTextures;
                    }
                    OverlayGeometryPart part = alphaPart.Key;
                    OverlayGeometryBuffer buf = part.Buffer;
                    buf.Lock();
                    try {
                        if (buf.VertexDeclaration == null) {
                            continue;
                        }
                        // Rebinds only when this part's buffer differs by Index from the buffer
                        // bound last.
                        if (!buf.Id.Equals(tIdBufCurrent)) {
                            dxDevice.Vertices[0].SetSource(buf.Vertices, 0,
                                buf.VertexDeclaration.GetVertexStrideSize(0));
                            dxDevice.Indices = buf.Indices;
                            dxDevice.VertexDeclaration = buf.VertexDeclaration;
                            tIdBufCurrent = buf.Id;
                        }

                        foreach (var ov in alphaPart.Value) {
                            var baseLOD = ov.LOD;
                            var matOverlayWorld = ov.World * matWorld;
                            //settings the part's world matrix
                            var matFinal = buf.Transformation * matOverlayWorld;
                            // Every alpha draw sets the world matrix and forces the effect update,
                            // so the manager's last-world cache is neither read nor updated here.
                            effect.World = matFinal;

                            OverlayMaterial matCustomToReset = null;
                            if (bUseMaterials && ov.HasCustomMaterials) {
                                ov.CustomMaterials.TryGetValue(part, out matCustom);
                            }

                            // With factor 2, a new material is built from the custom one with half
                            // its alpha, so 0.6 becomes 0.3; with factor 1, the custom material is
                            // used as it is.
                            if (matCustom != null) {
                                matCustomToReset = fColorFactor <= 1f
                                    ? matCustom
                                    : new OverlayMaterial(matCustom,
                                        matCustom.Alpha / fColorFactor);
                            }
                            float? customAlpha = null;
                            // When materials are off, a part with a pool material still gets that
                            // material's alpha divided by the factor as an override, for example
                            // 0.8 / 2 = 0.4.
                            if (!bUseMaterials && part.MaterialIndex != -1) {
                                customAlpha = MaterialPool[part.MaterialIndex].Alpha
                                    / fColorFactor;
                            }


                            int iUseTextureIndex = bUseTextures && !ov.CustomDisableTextures
                                ? part.TextureIndex
                                : -1;
                            int iUseMaterialIndex = bUseMaterials
                                ? part.MaterialIndex
                                : -1;

                            if (ov is WallOverlay) {
                                WallOverlay wallOv = (WallOverlay) ov;
                                List<Matrix> currentWalls;
                                lock (wallOv.WallMatrices) {
                                    currentWalls = new List<Matrix>(wallOv.WallMatrices);
                                }

                                // Walls are huge, therefore BSP splitting does not work well.
                                // Process individual wall matrices manually
                                ov.SetRenderStates(dxDevice, true);
                                foreach (var m in currentWalls) {
                                    effect.World = buf.Transformation * m * matWorld;
                                    TestAndUpdateEffect(runtim, dxDevice, effect,
                                        iUseMaterialIndex, iUseTextureIndex,
                                        ref iCurrentMaterialIndex,
                                        ref iCurrentTextureIndex, matCustomToReset, null, true,
                                        bInDepthPass);
                                    part.DrawPrimitives(dxDevice,
                                        (buf.Indices != null), 0);
                                }
                                // Cleared because the lookup above runs only when materials are on
                                // and the overlay has custom materials; otherwise the previous
                                // overlay's material would be reused.
                                matCustom = null;
                            } else {
                                TestAndUpdateEffect(runtim, dxDevice, effect,
                                    iUseMaterialIndex, iUseTextureIndex,
                                    ref iCurrentMaterialIndex,
                                    ref iCurrentTextureIndex, matCustomToReset,
                                    customAlpha, true,
                                    bInDepthPass);
                                // The flag tells the overlay whether this is alpha pass 1.
                                ov.SetRenderStates(dxDevice, iAlphaPass == 1);
                                alphaPart.Key.DrawPrimitives(dxDevice,
                                    (buf.Indices != null), baseLOD);
                                // Cleared for the same reason as in the wall branch.
                                matCustom = null;
                            }

                            ov.ResetRenderStates(dxDevice);
                        }
                    } finally {
                        if (buf.BufferIsWritable) {
                            dxDevice.Vertices[0].SetSource(null, 0, 0);
                            // After a writable buffer is detached, the tracker returns to the
                            // sentinel so the next part rebinds its stream.
                            tIdBufCurrent = idxBufCurrent;
                        }
                        buf.Unlock();
                    }
                }
                ResetRenderStates(dxDevice);
            }
        }

        /// <summary>
        /// Applies texture, material and alpha to the effect, and skips work when the indices match
        /// what was last applied; the caller keeps those through the ref parameters across draws. A
        /// texture takes precedence, so a material is used only when no texture index is given.
        /// </summary>
        private void TestAndUpdateEffect(BasicRuntime runtim, GraphicsDevice dxDevice,
            Effect effect,
            int iMaterialIndex, int iTextureIndex,
            ref int iCurrentMaterialIndex, ref int iCurrentTextureIndex,
            OverlayMaterial matCustom, float? customAlpha,
            bool bForceUpdate, bool bInDepthPass) {
            bool bUseTexture = iTextureIndex != -1;
            bool bUseMaterial = (iMaterialIndex != -1 || matCustom != null)
                && (iTextureIndex == -1);
            // A custom material always counts as a change, because it is not identified by an
            // index.
            bool bChanged = (iMaterialIndex != iCurrentMaterialIndex)
                || (iTextureIndex != iCurrentTextureIndex)
                || (matCustom != null);
            if (bChanged || bForceUpdate) {
                // No texture is bound in the depth pass. If the pool returns no texture, this call
                // falls back to untextured drawing and -1 is recorded as the current texture.
                if (bUseTexture
                    && ((bInDepthPass == false)
                        && (iTextureIndex != iCurrentTextureIndex))) {
                    var tex = TexturePool.GetTexture(iTextureIndex);
                    dxDevice.Textures[0] = tex;
                    if (tex == null) {
                        iTextureIndex = -1;
                        bUseTexture = false;
                    }
                }
                if (bUseMaterial) {
                    if ((iMaterialIndex != iCurrentMaterialIndex)
                        || (matCustom != null)) {
                        var mat = matCustom != null
                            ? matCustom
                            : MaterialPool[iMaterialIndex];
                        // An alpha override takes priority over the material's own alpha.
                        effect.Alpha = customAlpha != null
                            ? customAlpha.Value
                            : mat.Alpha;
                        // Lighting colours are needed only outside the depth pass, and the
                        // untextured colour is written only when it differs.
                        if (bInDepthPass == false) {
                            effect.AmbientLightColor = runtim.EnvironmentManager.CurrentEnvironment.AmbientLightColor;
                            effect.DiffuseColor = mat.DiffuseMaterial;
                            effect.EmissiveColor = mat.EmissiveMaterial;
                            effect.SpecularColor = mat.SpecularMaterial;
                            effect.SpecularPower = mat.SpecularPower;
                            if (effect.UntexturedColor != runtim.UntexturedSurfaceColor) {
                                effect.UntexturedColor = runtim.UntexturedSurfaceColor;
                            }
                        }
                        if (matCustom != null || customAlpha != null) {
                            // After a custom material or alpha override, the current material
                            // becomes the -10 sentinel, so the next draw that uses a plain pool
                            // index applies that material again.
                            iCurrentMaterialIndex = iMaterialIndex = -10;
                        }
                    }
                } else {
                    // For textured or material-less draws, alpha comes from the override, else the
                    // runtime's global alpha when blending is enabled, else the pool material's
                    // alpha, else 1. Lighting is neutral: white diffuse, no emissive or specular.
                    float fAlpha;
                    if (customAlpha != null) {
                        fAlpha = customAlpha.Value;
                        iCurrentMaterialIndex = iMaterialIndex = -10;
                    } else if (runtim.AlphaBlendingEnabled) {
                        fAlpha = runtim.Alpha;
                    } else {
                        if (iMaterialIndex != -1) {
                            fAlpha = MaterialPool[iMaterialIndex].Alpha;
                        } else {
                            fAlpha = 1.0f;
                        }
                    }
                    effect.Alpha = fAlpha;
                    if (bInDepthPass == false) {
                        effect.AmbientLightColor = runtim.EnvironmentManager.CurrentEnvironment.AmbientLightColor;
                        effect.DiffuseColor = Color.White;
                        effect.EmissiveColor = Color.Black;
                        effect.SpecularColor = Color.Black;
                        effect.SpecularPower = 16f;
                        if (effect.UntexturedColor != runtim.UntexturedSurfaceColor) {
                            effect.UntexturedColor = runtim.UntexturedSurfaceColor;
                        }
                    }
                }
            }

            // The texture/material switch is set on every call. A commit happens when the update
            // is forced, when indices or a custom material changed, or when this switch call
            // returns true.
            var bResult = effect.SetUseTextureUseMaterial(bUseTexture,
                bUseMaterial, false);
            bool bForceCommit = bForceUpdate == false
                ? (bChanged || bResult)
                : true;
            if (bForceCommit) {
                effect.CommitChanges();
            }
            // Records what was applied, including a -1 or -10 written above, for the caller's next
            // call.
            iCurrentTextureIndex = iTextureIndex;
            iCurrentMaterialIndex = iMaterialIndex;
        }

        /// <summary>
        /// Looks for the next collision
        /// </summary>
        /// <param name="ray">the ray including position and normalized direction of the ray</param>
        /// <param name="matWorld">the objects world matrix</param>
        /// <param name="info">the collision (if any)</param>
        /// <returns>true if ray hits the prototype, false else</returns>
        internal bool Collision(Overlay ov,
            SlimMath.Ray ray, Matrix matWorld, ref IntersectInformation info) {
            if (!Collisionable) {
                return false;
            }
            // fNearestDistance is the nearest hit distance measured in the ray's local space.
            // fDistanceTmp is that hit's world length and stays float.MaxValue when nothing is
            // hit.
            float fNearestDistance = float.MaxValue;
            float fDistanceTmp = float.MaxValue;
            // The buffer key is taken from each Parts entry, so the lookup does not depend on how
            // many parts were rendered.
            foreach (var pairParts in Parts) {
                var part = pairParts.Value;
                IdxBuf idxBuf = pairParts.Key;
                Matrix matTransformation = Buffers[idxBuf].Transformation
                    * matWorld;
                // The ray is moved into buffer space with the inverse of buffer transformation ×
                // world. The direction is transformed as a normal, with no translation, and
                // normalised again because scaling changes its length.
                Matrix matInverted = Matrix.Invert(
                    Buffers[idxBuf].Transformation * matWorld);
                Vector3 position = SlimToXna.V(ray.Position);
                Vector3 direction = SlimToXna.V(ray.Direction);

                SlimMath.Ray rayTransformed = new SlimMath.Ray(ray.Position, ray.Direction);
                rayTransformed.Position = SlimToXna.V(
                    Vector3.Transform(position, matInverted));
                rayTransformed.Direction = SlimToXna.V(
                    Vector3.TransformNormal(direction, matInverted));
                rayTransformed.Direction.Normalize();

                foreach (var part2 in part) {
                    // Only parts the overlay renders can be hit.
                    if (ov.RenderThisPart(part2)) {
                        IntersectInformation infoPart;
                        if (part2.Collision(rayTransformed, out infoPart)
                            && (fNearestDistance > infoPart.Distance)) {
                            fNearestDistance = infoPart.Distance;
                            // The local hit vector (direction × distance) is mapped back through
                            // the transformation to measure its world length; for example, a
                            // uniform scale of 2 turns a local distance of 3 into 6.
                            Vector3 collision = SlimToXna.V(rayTransformed.Direction
                                * infoPart.Distance);
                            collision = Vector3.TransformNormal(collision,
                                matTransformation);
                            fDistanceTmp = collision.Length();
                            infoPart.Index = part2.Index.value2;
                        }
                    }
                }
            }
            // Only a hit closer than the distance already in info updates it and returns true.
            if (fDistanceTmp < info.Distance) {
                info.Distance = fDistanceTmp;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads RefCount under the prototype's lock. When no references remain (0 or less), it
        /// asks the shared manager to dispose this prototype, and does nothing if there is no
        /// manager.
        /// </summary>
        public void Release() {
            int iRefCount;
            lock (this) { iRefCount = RefCount; }
            if (iRefCount <= 0) {
                var man = s_OverlayManager;
                if (man != null) {
                    man.DisposePrototype(this);
                }
            }
        }

        /// <summary>
        /// Rename handlers are cleared first, the teardown runs under the lock, and RefCount -1
        /// marks the prototype as released. Each buffer is disposed together with the parts listed
        /// under its key, so every buffer key needs a Parts entry. Nulling Parts makes IsDisposed
        /// true.
        /// </summary>
        internal virtual void Dispose() {
            NameChanged = null;
            lock (this) {
                RefCount = -1;
                if (Buffers != null) {
                    foreach (var pairBuf in Buffers) {
                        var idxBuf = pairBuf.Key;
                        pairBuf.Value.Dispose();
                        foreach (var part in Parts[idxBuf]) {
                            part.Dispose();
                        }
                    }
                    Buffers.Clear();
                    Buffers = null;
                }
                if (Parts != null) {
                    Parts.Clear();
                    Parts = null;
                }
                _btVertexCount.Clear();

                if (TexturePool != null) {
                    TexturePool.Dispose();
                    TexturePool = null;
                }
                if (MaterialPool != null) {
                    MaterialPool.Dispose();
                    MaterialPool = null;
                }
            }
            // Raised outside the lock and then cleared, so handlers subscribed before the call are
            // notified once.
            if (Disposed != null) {
                Disposed(this, System.EventArgs.Empty);
            }
            Disposed = null;
        }

        private string _strName;
        private readonly BufferedType<int> _btVertexCount;

        /// <summary>
        /// Sums VertexCount over all parts into the event arguments; a disposed prototype leaves
        /// the value unchanged.
        /// </summary>
        private void OnVertexCountUpdate(object sender,
            EventArgs<int> eventArgs) {
            if (IsDisposed) {
                return;
            }
            int iVertexCount = 0;
            foreach (var parts in Parts.Values) {
                foreach (var part in parts) {
                    iVertexCount += part.VertexCount;
                }
            }
            eventArgs.Value = iVertexCount;
        }

        /// <summary>
        /// Does nothing here; subclasses can override it.
        /// </summary>
        internal virtual void OnOverlayRemoved(Overlay overlay) {
        }

        #endregion

        #region Fire Events
        /// <summary>
        /// Raises AllTexturesLoaded with this prototype as the argument, and does nothing when
        /// there are no subscribers.
        /// </summary>
        internal void FireAllTexturesLoaded() {
            if (AllTexturesLoaded != null) {
                AllTexturesLoaded(this, new EventArgs<OverlayPrototype>(this));
            }
        }
        #endregion
    }
}
