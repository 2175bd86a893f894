/*
 * Keeps one texture and the set of positions where it is drawn as quads. It rebuilds a flat vertex
 * array each time an instance is added or removed, so rendering only has to submit the prepared
 * array. Instances live in one dictionary keyed either by the model-space vector of their location
 * or by a caller-supplied id, and duplicate keys are ignored. The public methods, Dispose and
 * Render all lock on the billboard object, so the dictionary and the vertex array change together.
 * Dispose releases the texture and the instances and then invokes the callback handed in by the
 * creator.
 */
namespace MelnoNo.BasicRuntime.Billboards
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;

    using _GLB = Microsoft.Xna.Framework.Graphics;
    using _XNA = Microsoft.Xna.Framework;

    using log4net;

    using Shared.Classes;

    using SlimMath;

    using Utils;

    public class Billboard
    {
        /// <summary>
        /// Fixed record of one placement: the model-space center captured at creation plus an
        /// optional caller tag.
        /// </summary>
        public class BillboardInstance
        {
            private readonly Vector3 _vecCenter;

            public Location Position
            {
                // Builds a new Location from the stored model vector on every read rather than
                // keeping the Location passed in.
                get { return new Location(_vecCenter); }
            }

            public object Tag { get; private set; }

            internal Vector3 Center
            {
                get { return _vecCenter; }
            }

            internal BillboardInstance(Location locPosition, object objTag)
            {
                _vecCenter = locPosition.Model;
                Tag = objTag;
            }

            /// <summary>
            /// Formats the geographic coordinates as three invariant-culture numbers separated by
            /// spaces, e.g. X 8.5, Y 49.2, Z 120 gives "8.5 49.2 120".
            /// </summary>
            public override string ToString()
            {
                return
                    ""
                        + Position.Geo.X.ToString(CultureInfo.InvariantCulture)
                        + " "
                        + Position.Geo.Y.ToString(CultureInfo.InvariantCulture)
                        + " "
                        + Position.Geo.Z.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Callback supplied by the creator, invoked once from Dispose and then dropped.
        /// </summary>
        private EventHandler _evDisposed;

        /// <summary>
        /// Keys are either Location.Model vectors or caller ids, depending on which AddInstance
        /// overload was used; both kinds share this one dictionary.
        /// </summary>
        private Dictionary<object, BillboardInstance> _dicInstances;

        public Vector2 Scaling
        {
            get;
            set;
        }

        public bool Visible
        {
            get;
            set;
        }

        internal bool HasInstances
        {
            get { return _dicInstances.Count > 0; }
        }

        internal string Name
        {
            get;
            private set;
        }

        private _GLB.Texture2D Texture
        {
            get;
            set;
        }

        private _GLB.VertexPositionTexture[] Vertices
        {
            get;
            set;
        }

        #region ------------------------------ PUBLIC INTERFACE ---------------------------------

        /// <summary>
        /// Returns a snapshot copy, so later adds or removes do not change a collection already
        /// handed out.
        /// </summary>
        public ReadOnlyCollection<BillboardInstance> Instances
        {
            get { return new ReadOnlyCollection<BillboardInstance>(new List<BillboardInstance>(_dicInstances.Values)); }
        }

        /// <summary>
        /// Name is the texture path and is also the key the manager stores this billboard under;
        /// when a stream is given, the texture is read from the stream and the path is not opened.
        /// </summary>
        internal Billboard(_GLB.GraphicsDevice dxDevice, string strTexture, Stream streamTexture, EventHandler evDisposed)
        {
            _dicInstances = new Dictionary<object, BillboardInstance>();
            Name = strTexture;
            _evDisposed = evDisposed;
            Scaling = Vector2.One;
            Texture =
                streamTexture != null
                    ? _GLB.Texture2D.FromFile(dxDevice, streamTexture, _GLB.TextureCreationParameters.Default)
                    : _GLB.Texture2D.FromFile(dxDevice, strTexture, _GLB.TextureCreationParameters.Default);

            Visible = true;
        }

        /// <summary>
        /// Each release step has its own try/catch that logs a warning, so a failure freeing the
        /// texture does not stop the instances being cleared or the callback firing.
        /// </summary>
        internal void Dispose()
        {
            lock (this)
            {
                Vertices = null;
                try
                {
                    if (Texture != null)
                    {
                        Texture.Dispose();
                        Texture = null;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn(null, ex);
                }
                try
                {
                    if (_dicInstances != null)
                    {
                        _dicInstances.Clear();
                        _dicInstances = null;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn(null, ex);
                }
                try
                {
                    if (_evDisposed != null)
                    {
                        _evDisposed(this, EventArgs.Empty);
                        _evDisposed = null;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetLogger(GetType()).Warn(null, ex);
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole array from scratch with six vertices (two triangles) per instance, so
        /// three instances give 18 vertices; Vertices stays null when there are no instances.
        /// </summary>
        private void UpdateVertices()
        {
            Vertices = null;
            if (_dicInstances.Count <= 0)
            {
                return;
            }
            Vertices = new _GLB.VertexPositionTexture[_dicInstances.Count * 6];
            var i = 0;
            foreach (var inst in _dicInstances.Values)
            {
                // Every corner carries the same center position and differs only in texture
                // coordinate; triangles (1,1),(1,0),(0,0) and (0,1),(1,1),(0,0) cover the unit
                // square, so the quad's extent has to come from the effect working on these
                // coordinates.
                var vecCenter = SlimToXna.V(inst.Center);
                Vertices[i++] = new _GLB.VertexPositionTexture(vecCenter, new _XNA.Vector2(1, 1));
                Vertices[i++] = new _GLB.VertexPositionTexture(vecCenter, new _XNA.Vector2(1, 0));
                Vertices[i++] = new _GLB.VertexPositionTexture(vecCenter, new _XNA.Vector2(0, 0));
                Vertices[i++] = new _GLB.VertexPositionTexture(vecCenter, new _XNA.Vector2(0, 1));
                Vertices[i++] = new _GLB.VertexPositionTexture(vecCenter, new _XNA.Vector2(1, 1));
                Vertices[i++] = new _GLB.VertexPositionTexture(vecCenter, new _XNA.Vector2(0, 0));
            }
        }

        public void AddInstance(Location locPosition, object objTag = null)
        {
            lock (this)
            {
                // The key is the model vector, so a second instance at exactly the same position
                // is ignored and the first tag is kept.
                if (!_dicInstances.ContainsKey(locPosition.Model))
                {
                    _dicInstances.Add(locPosition.Model, new BillboardInstance(locPosition, objTag));
                    UpdateVertices();
                }
            }
        }

        public void RemoveInstance(Location locPosition)
        {
            lock (this)
            {
                // Vertices are rebuilt only when an entry was actually removed.
                if (_dicInstances.Remove(locPosition.Model))
                {
                    UpdateVertices();
                }
            }
        }

        /// <summary>
        /// Id-keyed variant; an existing id is left unchanged even if the new location or tag
        /// differs.
        /// </summary>
        public void AddInstance(object objId, Location locPosition, object objTag = null)
        {
            lock (this)
            {
                if (!_dicInstances.ContainsKey(objId))
                {
                    _dicInstances.Add(objId, new BillboardInstance(locPosition, objTag));
                    UpdateVertices();
                }
            }
        }

        public void RemoveInstance(object objId)
        {
            lock (this)
            {
                if (_dicInstances.Remove(objId))
                {
                    UpdateVertices();
                }
            }
        }

        /// <summary>
        /// Empties the instances without calling UpdateVertices, since an empty set needs no vertex
        /// array; it is the only instance method that checks for the null dictionary Dispose leaves
        /// behind.
        /// </summary>
        public void ClearInstances()
        {
            lock (this)
            {
                Vertices = null;
                if (_dicInstances != null)
                {
                    _dicInstances.Clear();
                }
            }
        }

        #endregion ---------------------------- PUBLIC INTERFACE -------------------------------

        #region ------------------------------ PRIVATE INTERFACE --------------------------------

        /// <summary>
        /// Draws nothing when the billboard is empty or hidden. Otherwise it pushes this
        /// billboard's scaling and texture into the shared effect and commits them inside the pass
        /// the manager has begun. It then draws Count * 2 triangles, matching the six vertices per
        /// instance built by UpdateVertices.
        /// </summary>
        internal void Render(_GLB.GraphicsDevice dxDevice, _GLB.Effect fxBillboard)
        {
            lock (this)
            {
                if (_dicInstances.Count > 0 && Visible)
                {
                    fxBillboard.Parameters["xScaling"].SetValue(SlimToXna.V(Scaling));
                    fxBillboard.Parameters["xBillboardTexture"].SetValue(Texture);
                    fxBillboard.CommitChanges();
                    dxDevice.DrawUserPrimitives(_GLB.PrimitiveType.TriangleList, Vertices, 0, _dicInstances.Count * 2);
                }
            }
        }

        #endregion ---------------------------- PRIVATE INTERFACE -----------------------------
    }
}
