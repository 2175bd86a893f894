using System.Collections.Generic;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Utils;
using SlimXnaColor = Microsoft.Xna.Framework.Graphics.Color;
using SlimXnaFillMode = Microsoft.Xna.Framework.Graphics.FillMode;
using SlimXnaCullMode = Microsoft.Xna.Framework.Graphics.CullMode;
using SlimXnaMatrix = Microsoft.Xna.Framework.Matrix;
using SlimXnaVector3 = Microsoft.Xna.Framework.Vector3;
using SlimXnaVertexDeclaration = Microsoft.Xna.Framework.Graphics.VertexDeclaration;
using SlimXnaVertexElement = Microsoft.Xna.Framework.Graphics.VertexElement;
using SlimXnaVertexPositionColor = Microsoft.Xna.Framework.Graphics.VertexPositionColor;
using SlimMath;
using Microsoft.Xna.Framework.Graphics;

namespace MelnoNo.BasicRuntime.Lines
{
    /// <summary>
    /// Owns all lines for one device and draws them with shared render state. Access to the list is
    /// locked on this instance.
    /// </summary>
    public class LineManager
    {
        private IList<Line> _listLines;

        private GraphicsDevice _dxDevice;

        private VertexDeclaration _declVertices;

        private bool _bDisposing;

        /// <summary>
        /// Anzahl der im Moment angezeigten Linien
        /// </summary>
        public int Count
        {
            get
            {
                return _listLines.Count;
            }
        }
        /// <summary>
        /// Hilfsklasse zum effizienten Zeichnen von Linienzügen.
        /// </summary>
        internal LineManager(GraphicsDevice dxDevice)
        {
            _listLines = new List<Line>();
            _dxDevice = dxDevice;
            // Position-and-colour layout shared by every line this manager draws.
            _declVertices = new VertexDeclaration(dxDevice, SlimXnaVertexPositionColor.VertexElements);
        }
        /// <summary>
        /// erzeugt eine einfache Linie und fügt diese dem Szenegraphen hinzu
        /// </summary>
        /// <param name="vecStart">Anfangspunkt der Linie</param>
        /// <param name="vecEnd">Endpunkt der Linie</param>
        /// <param name="fThickness">Dicke der Linie</param>
        /// <returns>Interface, damit der Reihe nach Eigenschaften verändert werden können</returns>
        public SingleLine CreateSingleLine(Vector3 vecStart, Vector3 vecEnd, SlimXnaColor color, float fThickness)
        {
            // Lines report their own disposal through OnLineDisposed, which removes them from the
            // list.
            SingleLine objNewT = new SingleLine(vecStart, vecEnd, color, fThickness, _dxDevice, OnLineDisposed);
            lock (this)
            {
                _listLines.Add(objNewT);
            }
            return objNewT;
        }
        /// <summary>
        /// erzeugt eine einfache Linie und fügt diese dem Szenegraphen hinzu
        /// </summary>
        /// <param name="listPoints">Punkte der Linie</param>
        /// <param name="fThickness">Dicke der Linie</param>
        /// <returns>Interface, damit der Reihe nach Eigenschaften verändert werden können</returns>
        public Line CreateLine(IList<Vector3> listPoints, SlimXnaColor color, float fThickness)
        {
            Line objNewT = new Line(listPoints, color, fThickness, _dxDevice, OnLineDisposed);
            lock (this)
            {
                _listLines.Add(objNewT);
            }
            return objNewT;
        }

        /// <summary>
        /// wird von einer Line aufgerufen, wenn diese in ihrem Dispose ausgeführt wird
        /// </summary>
        /// <param name="sender">feuerndes Objekt</param>
        /// <param name="e">Event-Argumente</param>
        private void OnLineDisposed(object sender, System.EventArgs e)
        {
            // While the manager is disposing it is looping over the list. Removing a line here
            // would break that loop, so removal is skipped.
            lock (this)
            {
                if (_bDisposing)
                    return;
                _listLines.Remove((Line)sender);
            }
        }

        /// <summary>
        /// versteckt und löscht die übergebene Linie
        /// </summary>
        /// <param name="line">die zu löschende Linie</param>
        internal void RemoveLine(Line line)
        {
            lock (this)
            {
                _listLines.Remove(line);
            }
            // Disposed outside the lock. Its callback then tries to remove the line again, which
            // does nothing.
            line.Dispose();
        }

        /// <summary>
        /// rendert alle Linien dieses Managers, falls mindestens eine Linie vorhanden ist.
        /// </summary>
        internal void Render(MelnoNo.BasicRuntime.Effects.Effect effect, Camera cam)
        {
            if (_listLines.Count == 0)
                return; // ohne Daten keine Darstellung

            if (_declVertices == null)
                return; // keine Vertex-Deklaration vorhanden

            // The layout must be set before any line draws with DrawUserIndexedPrimitives.
            _dxDevice.VertexDeclaration = _declVertices; // setze VertexBufferTyp

            // ALTE ZUSTAEMDE SICHERN
            bool bDepthBufferEnable = _dxDevice.RenderState.DepthBufferEnable;
            bool bDepthBufferWriteEnable = _dxDevice.RenderState.DepthBufferWriteEnable;
            SlimXnaCullMode curCullMode = _dxDevice.RenderState.CullMode;
            SlimXnaFillMode curFillMode = _dxDevice.RenderState.FillMode;

            // ZUSTAEMDE KORREKTEN ZUSTAND

            if (_dxDevice.RenderState.AlphaBlendEnable)
                _dxDevice.RenderState.AlphaBlendEnable = false;

            if (!_dxDevice.RenderState.AlphaTestEnable)
                _dxDevice.RenderState.AlphaTestEnable = true;

            if (_dxDevice.RenderState.FillMode != SlimXnaFillMode.Solid)
                _dxDevice.RenderState.FillMode = SlimXnaFillMode.Solid;

            // Culling is off because quad winding depends on segment direction, so both faces must
            // draw.
            if (_dxDevice.RenderState.CullMode != SlimXnaCullMode.None)
                _dxDevice.RenderState.CullMode = SlimXnaCullMode.None;


            effect.World = SlimXnaMatrix.Identity;

            effect.ViewProjection = SlimXnaMatrix.Multiply(cam.View, cam.Projection);

            effect.AmbientLightColor = SlimXnaColor.White;
            effect.DiffuseColor = SlimXnaColor.White;

            effect.Alpha = 1.0f;
            effect.SpecularPower = 16.0f;
            effect.SpecularColor = SlimXnaColor.Black;
            // Vertex colours are used directly, without texture or material lighting.
            effect.SetUseTextureUseMaterial(false, true, false);

            effect.CommitChanges();

            // Lines cannot be added or removed while the list is being iterated.
            lock (this)
            {
                foreach (Line line in _listLines)
                {
                    line.Render();
                }
            }


            // Restores the state saved above. Blend and alpha test are not saved and stay as set
            // here.
            if (_dxDevice.RenderState.FillMode != curFillMode)
                _dxDevice.RenderState.FillMode = curFillMode;
            if (_dxDevice.RenderState.DepthBufferEnable != bDepthBufferEnable)
                _dxDevice.RenderState.DepthBufferEnable = bDepthBufferEnable;
            if (_dxDevice.RenderState.DepthBufferWriteEnable != bDepthBufferWriteEnable)
                _dxDevice.RenderState.DepthBufferWriteEnable = bDepthBufferWriteEnable;

            if (_dxDevice.RenderState.CullMode != curCullMode)
                _dxDevice.RenderState.CullMode = curCullMode;
        }

        /// <summary>
        /// gibt alle von dieser Klasse gehaltenen Ressourcen frei, sowie alle erstellten Einzellinien (d.h. diese Instanz der Klasse sollte nicht mehr benutzt werden)
        /// </summary>
        internal void Dispose()
        {
            lock (this)
            {

                // Set first so that the callbacks from line.Dispose below leave the list alone.
                _bDisposing = true;

                if (_listLines != null)
                {
                    //alle Linien freigeben
                    foreach (Line line in _listLines)
                    {
                        line.Dispose();
                    }
                    _listLines.Clear();
                    _listLines = null;
                }

                //Vertex-Layout löschen
                if (_declVertices != null)
                {
                    _declVertices.Dispose();
                    _declVertices = null;
                }

                _dxDevice = null;
            }
        }
    }
}
