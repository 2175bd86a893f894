using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Utils;
using SlimXnaColor = Microsoft.Xna.Framework.Graphics.Color;
using SlimXnaVector3 = Microsoft.Xna.Framework.Vector3;
using SlimXnaMatrix = Microsoft.Xna.Framework.Matrix;
using SlimXnaPrimitiveType = Microsoft.Xna.Framework.Graphics.PrimitiveType;
using SlimMath;
using System;

namespace MelnoNo.BasicRuntime.Lines
{
    /// <summary>
    /// Helper für das effiziente Rendern von vielen einfarbigen Linien.
    /// </summary>
    public class Line : IDisposable
    {
        /// <summary>
        /// interne Referenz zum Grafikgerät für das effiziente Erstellen und Freigeben von Buffern
        /// </summary>
        protected GraphicsDevice _dxDevice;

        /// <summary>
        /// intern zum Rendern verwendete Vertex-Buffer
        /// </summary>
        protected VertexPositionColor[] _arrVertices;

        /// <summary>
        /// intern zum Rendern verwendete Index-Buffer
        /// </summary>
        protected short[] _arrIndices;

        /// <summary>
        /// Polyline points. At least two are needed to produce any geometry.
        /// </summary>
        protected IList<Vector3> _points;

        protected float _fWidth;

        protected SlimXnaColor _colLine;


        /// <summary>
        /// Länge der Linie
        /// </summary>
        protected internal float Length
        {
            get; set;
        }
        /// <summary>
        /// Punkte der Linie (mindestens 2)
        /// </summary>
        protected internal IList<Vector3> Points
        {
            get
            {
                return _points;
            }
            set
            {
                // Assigned under the lock, so a rebuild running on another thread keeps its points.
                lock (this)
                {
                    _points = value;
                    BuildLine();
                }
            }
        }
        /// <summary>
        /// gibt die Breite der Linie an
        /// </summary>
        protected internal float Width
        {
            get
            {
                return _fWidth;
            }
            set
            {
                _fWidth = value;
                lock (this)
                {
                    BuildLine();
                }
            }
        }
        /// <summary>
        /// gibt die Farbe der Linie an
        /// </summary>
        protected internal SlimXnaColor Color
        {
            get
            {
                return _colLine;
            }
            set
            {
                _colLine = value;
                lock (this)
                {
                    BuildLine();
                }
            }
        }
        /// <summary>
        /// bestimmt, ob die Linie auch vor der Geometrie gezeichnet wird (z.B. für Mauszeiger).
        /// </summary>
        protected internal bool AlwaysOnTop
        {
            get;
            set;
        }
        /// <summary>
        /// gibt an, ob die Linie gezeichnet wird
        /// </summary>
        protected internal bool Visible
        {
            get;
            set;
        }

        /// <summary>
        /// Event feuert im Dispose
        /// </summary>
        protected event EventHandler _evDisposed;

        internal Line(IList<Vector3> listPoints, SlimXnaColor color, float fWidth, GraphicsDevice dxDevice, EventHandler evDisposed)
        {
            // Goes through the setter, so a build runs here with width 0 and the default colour.
            // The last line of the constructor rebuilds with the real values.
            Points = listPoints;
            _colLine = color;
            _dxDevice = dxDevice;
            _fWidth = fWidth;
            _evDisposed = evDisposed;
            Visible = true;
            BuildLine();
        }

        /// <summary>
        /// konstruiert aus den Punkten Points einen Linien-Zug und speichert diesen in den Vertex- und Index-Buffern
        /// </summary>
        protected void BuildLine()
        {
            // Length is the sum of segment lengths. For example, (0,0,0) then (3,4,0) gives 5.
            Vector3[] arrVectors = new Vector3[Points.Count];
            int iIndex = 0;
            this.Length = 0.0f;
            foreach (Vector3 vector in Points)
            {
                if (Points.Count > iIndex + 1)
                {
                    this.Length = this.Length + (-Points[iIndex] + Points[iIndex + 1]).Length;
                }
                arrVectors[iIndex++] = vector;
            }
 
            UpdateBuffers(arrVectors, this.Width, this.Color);
        }

        /// <summary>
        /// rendert dieses Liniensegment
        /// </summary>
        internal void Render()
        {
            if(!Visible)
                return;

            if (_arrIndices.Length == 0 || _arrVertices.Length == 0)
                return;
            
            // If a rebuild holds the lock, this frame skips the line instead of waiting.
            if (!System.Threading.Monitor.TryEnter(this))
                return;    

            try
            {
                bool bDepthBufferEnable = _dxDevice.RenderState.DepthBufferEnable;
                bool bDepthBufferWriteEnable = _dxDevice.RenderState.DepthBufferWriteEnable;

                bool bBlendEnableBefore = _dxDevice.RenderState.AlphaBlendEnable;
                bool bAlphaTestEnableBefore = _dxDevice.RenderState.AlphaTestEnable;

                // Blending is switched on only for this draw and then restored. LineManager.Render
                // turns it off before calling each line.
                if (!bBlendEnableBefore)
                    _dxDevice.RenderState.AlphaBlendEnable = true;

                if (bAlphaTestEnableBefore)
                    _dxDevice.RenderState.AlphaTestEnable = false;

                // Always-on-top lines ignore the depth buffer and do not write to it. Other lines
                // force both on.
                if (AlwaysOnTop)
                {
                    if (bDepthBufferEnable)
                        _dxDevice.RenderState.DepthBufferEnable = false;
                    if (bDepthBufferWriteEnable)
                        _dxDevice.RenderState.DepthBufferWriteEnable = false;
                }
                else
                {
                    if (!bDepthBufferEnable)
                        _dxDevice.RenderState.DepthBufferEnable = true;
                    if (!bDepthBufferWriteEnable)
                        _dxDevice.RenderState.DepthBufferWriteEnable = true;
                }

                // Each quad has 6 indices, so dividing by 3 gives 2 triangles per quad.
                _dxDevice.DrawUserIndexedPrimitives(SlimXnaPrimitiveType.TriangleList, _arrVertices, 0, _arrVertices.Length, _arrIndices, 0, _arrIndices.Length / 3);

                if (!bBlendEnableBefore)
                    _dxDevice.RenderState.AlphaBlendEnable = false;

                if (bAlphaTestEnableBefore)
                    _dxDevice.RenderState.AlphaTestEnable = true;

                /* In case, s.o. forgot to pop a depth- or blendstate */
                if (_dxDevice.RenderState.DepthBufferEnable != bDepthBufferEnable)
                    _dxDevice.RenderState.DepthBufferEnable = bDepthBufferEnable;
                if (_dxDevice.RenderState.DepthBufferWriteEnable != bDepthBufferWriteEnable)
                    _dxDevice.RenderState.DepthBufferWriteEnable = bDepthBufferWriteEnable;
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// konstruiert aus den übergebenen Positionen eine Reihe von Dreiecken, die fortlaufend als eine Linie wirken und schreibt die Referenzen in die Pointer
        /// </summary>
        /// <param name="arrPoints">Liste von Positionen, für die die Linie gezeichnet werden muss (ABCD erzeugt Linie von A nach B nach C nach D)</param>
        /// <param name="fThickness">Dicke der Linie in Grundeinheiten der 3D-Welt</param>
        protected void UpdateBuffers(Vector3[] arrPoints, float fThickness, SlimXnaColor color)
        {
            // Each segment becomes two crossed quads, so the line shows from any view angle. n
            // points give (n-1)*8 vertices and (n-1)*12 indices.
            Vector3 posFirst = Vector3.Zero;

            List<VertexPositionColor> listVertices = new List<VertexPositionColor>();
            List<short> listIndices = new List<short>();
            for (int i = 0; i < arrPoints.Length; i++)
            {
                if (i == 0)
                    posFirst = arrPoints[i];
                else
                {
                    Vector3 dirLine = posFirst - arrPoints[i];
                    dirLine.Normalize();
                    Vector3 perp1 = Vector3.Cross(dirLine, Vector3.UnitZ);

                    // A segment parallel to Z gives a zero cross product with UnitZ, so UnitX is
                    // used instead.
                    if (perp1 == Vector3.Zero)
                        perp1 = Vector3.Cross(dirLine, Vector3.UnitX);

                    // Indices are 16-bit. Convert.ToInt16 throws OverflowException once the vertex
                    // count exceeds 32767, which is about 4096 segments.
                    short sVerticesStart = System.Convert.ToInt16(listVertices.Count); // letzten Vertexindex holen
                    Vector3 perp2 = Vector3.Cross(dirLine, perp1);
                    perp1.Normalize();
                    perp2.Normalize();

                    #region perp1
                    // Offset on both sides by fThickness, so the drawn width is twice fThickness.
                    Vector3 P0 = posFirst - perp1 * fThickness;
                    Vector3 P1 = arrPoints[i] - perp1 * fThickness;
                    Vector3 P2 = arrPoints[i] + perp1 * fThickness;
                    Vector3 P3 = posFirst + perp1 * fThickness;



                    listVertices.Add(new VertexPositionColor(P0.V(),color));
                    listVertices.Add(new VertexPositionColor(P1.V(), color));
                    listVertices.Add(new VertexPositionColor(P2.V(), color));
                    listVertices.Add(new VertexPositionColor(P3.V(), color));

                    listIndices.Add(System.Convert.ToInt16(sVerticesStart + 0));
                    listIndices.Add(System.Convert.ToInt16(sVerticesStart + 1));
                    listIndices.Add(System.Convert.ToInt16(sVerticesStart + 2));
                    listIndices.Add(System.Convert.ToInt16(sVerticesStart + 2));
                    listIndices.Add(System.Convert.ToInt16(sVerticesStart + 3));
                    listIndices.Add(System.Convert.ToInt16(sVerticesStart + 0));
                    #endregion
                    #region perp2
                    Vector3 P4 = posFirst - perp2 * fThickness;
                    Vector3 P5 = arrPoints[i] - perp2 * fThickness;
                    Vector3 P6 = arrPoints[i] + perp2 * fThickness;
                    Vector3 P7 = posFirst + perp2 * fThickness;

                    listVertices.Add(new VertexPositionColor(P4.V(), color));
                    listVertices.Add(new VertexPositionColor(P5.V(), color));
                    listVertices.Add(new VertexPositionColor(P6.V(), color));
                    listVertices.Add(new VertexPositionColor(P7.V(), color));

                    listIndices.Add(System.Convert.ToInt16(sVerticesStart + 4));
                    listIndices.Add(System.Convert.ToInt16(sVerticesStart + 5));
                    listIndices.Add(System.Convert.ToInt16(sVerticesStart + 6));
                    listIndices.Add(System.Convert.ToInt16(sVerticesStart + 6));
                    listIndices.Add(System.Convert.ToInt16(sVerticesStart + 7));
                    listIndices.Add(System.Convert.ToInt16(sVerticesStart + 4));
                    #endregion
                    posFirst = arrPoints[i];
                }
            }

            _arrVertices = listVertices.ToArray();
            _arrIndices = listIndices.ToArray();
        }

        /// <summary>
        /// Gibt alle von dieser Klasse gehaltenen Ressourcen frei
        /// </summary>
        public void Dispose()
        {
            // The event fires at most once, because it is cleared after the call. Exceptions from
            // the handler are logged and not thrown.
            lock (this)
            {
                try
                {
                    if (_evDisposed != null)
                    {
                        _evDisposed(this, null);
                        _evDisposed = null;
                    }

                }
                catch (System.Exception ex)
                {
                    log4net.LogManager.GetLogger(GetType()).Warn(null, ex);
                }
            }
        }

    }
}
