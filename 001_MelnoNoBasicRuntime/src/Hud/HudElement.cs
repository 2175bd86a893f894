/*
 * Draws one textured rectangle over the scene as a screen overlay, loading its texture once from a
 * stream or file and keeping four screen-space vertices that Render draws as two triangles.
 * Corner-anchored elements compute their rectangle from the back-buffer size and texture size in
 * OnResetDevice. Elements built from explicit bounds are tagged bgENTIRE_SCREEN and take their
 * rectangle from the constructor and later SetPosition calls. Locking on the instance keeps vertex
 * rewrites and drawing from overlapping, and Dispose notifies the owning HudManager and releases
 * the texture.
 */
using CityViewer.XML.Types;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared;
using Shared.Classes;
using System;
using System.IO;


namespace MelnoNo.BasicRuntime.Hud
{
    public class HudElement : IDisposable
    {
        /// <summary>
        /// Builds a corner-anchored element; bgENTIRE_SCREEN and rNONE are rejected because
        /// anchored placement needs a corner, and the zero bounds passed on are replaced by
        /// OnResetDevice.
        /// </summary>
        public HudElement(HudManager parent, GraphicsDevice dxDevice, ElementPosition position, Stream streamTexture)
        {
            if (position == ElementPosition.bgENTIRE_SCREEN || position == ElementPosition.rNONE)
            {
                throw new Exception("Invalid HUD element position");
            }
            this.Initialize(parent, dxDevice, position, 0, 0, 0, 0, streamTexture);
        }

        public HudElement(HudManager parent, GraphicsDevice dxDevice, ElementPosition position, string strTexture)
        {
            if (position == ElementPosition.bgENTIRE_SCREEN || position == ElementPosition.rNONE)
            {
                throw new Exception("Invalid HUD element position");
            }
            // The file is opened read-only and closed as soon as Initialize returns, so the
            // texture has to be loaded within that call.
            using (FileStream streamTexture = File.Open(strTexture, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                this.Initialize(parent, dxDevice, position, 0, 0, 0, 0, streamTexture);
            }
        }

        /// <summary>
        /// Builds a freely positioned element; unlike SetPosition, the bounds are not reordered
        /// here, so a top below the bottom stays inverted until SetPosition is called.
        /// </summary>
        public HudElement(HudManager parent, GraphicsDevice dxDevice, int iTop, int iLeft, int iBottom, int iRight, Stream streamTexture)
        {
            this.Initialize(parent, dxDevice, ElementPosition.bgENTIRE_SCREEN, iTop, iLeft, iBottom, iRight, streamTexture);
        }

        public HudElement(HudManager parent, GraphicsDevice dxDevice, int iTop, int iLeft, int iBottom, int iRight, string strTexture)
        {
            using (FileStream streamTexture = File.Open(strTexture, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                this.Initialize(parent, dxDevice, ElementPosition.bgENTIRE_SCREEN, iTop, iLeft, iBottom, iRight, streamTexture);
            }
        }

        /// <summary>
        /// Reorders swapped edges first (top 50, bottom 10 becomes top 10, bottom 50) and rebuilds
        /// the vertices only when a bound changed. ReInitialize throws for anchored elements before
        /// any field is updated.
        /// </summary>
        public void SetPosition(int iTop, int iLeft, int iBottom, int iRight)
        {
            if (iBottom < iTop)
            {
                int num = iTop;
                iTop = iBottom;
                iBottom = num;
            }
            if (iRight < iLeft)
            {
                int num = iLeft;
                iLeft = iRight;
                iRight = num;
            }
            // Unchanged bounds return without calling ReInitialize, so an anchored element given
            // its current bounds does not throw.
            if (iTop != this._iTop || iLeft != this._iLeft || iBottom != this._iBottom || iRight != this._iRight)
            {
                this.ReInitialize(iTop, iLeft, iBottom, iRight);
                this._iTop = iTop;
                this._iLeft = iLeft;
                this._iBottom = iBottom;
                this._iRight = iRight;
            }
        }

        private void Initialize(HudManager parent, GraphicsDevice dxDevice, ElementPosition position, int iTop, int iLeft, int iBottom, int iRight, Stream streamTexture)
        {
            this._parent = parent;
            this._texElement = BasicRuntime.FromFile(dxDevice, streamTexture);
            this._arrVertices = new VertexTextureNormalPosition[4];
            this._dxDevice = dxDevice;
            this.Position = position;
            // Relies on the numeric order of ElementPosition: any value from bgTOP_LEFT to
            // rBOTTOM_RIGHT is treated as anchored and placed by OnResetDevice.
            if (position >= ElementPosition.bgTOP_LEFT && position <= ElementPosition.rBOTTOM_RIGHT)
            {
                this.OnResetDevice();
            }
            else
            {
                if (position != ElementPosition.bgENTIRE_SCREEN)
                {
                    throw new Exception("Invalid HUD element position");
                }
                // Vertex 3 is top-left, 2 top-right, 1 bottom-right and 0 bottom-left, with
                // matching texture coordinates and depth 0.5. For left 10, top 20, right 110,
                // bottom 70, vertex 3 lies at (10, 20) and vertex 1 at (110, 70).
                this._arrVertices[3] = new VertexTextureNormalPosition(new Vector2(0f, 0f), new Vector3(0f, 0f, 1f), new Vector3((float)iLeft, (float)iTop, 0.5f));
                this._arrVertices[2] = new VertexTextureNormalPosition(new Vector2(1f, 0f), new Vector3(0f, 0f, 1f), new Vector3((float)iRight, (float)iTop, 0.5f));
                this._arrVertices[1] = new VertexTextureNormalPosition(new Vector2(1f, 1f), new Vector3(0f, 0f, 1f), new Vector3((float)iRight, (float)iBottom, 0.5f));
                this._arrVertices[0] = new VertexTextureNormalPosition(new Vector2(0f, 1f), new Vector3(0f, 0f, 1f), new Vector3((float)iLeft, (float)iBottom, 0.5f));
                this._iLeft = iLeft;
                this._iRight = iRight;
                this._iTop = iTop;
                this._iBottom = iBottom;
            }
            // Every element starts visible, whichever constructor built it.
            this.Visible = true;
        }

        /// <summary>
        /// Rewrites the four vertices for a freely positioned element under the same lock Render
        /// holds, so a frame never draws a half-updated quad. The caller stores the new bounds
        /// afterwards.
        /// </summary>
        private void ReInitialize(int iTop, int iLeft, int iBottom, int iRight)
        {
            if (this.Position != ElementPosition.bgENTIRE_SCREEN)
            {
                throw new Exception("Invalid HUD element position");
            }
            lock (this)
            {
                this._arrVertices[3] = new VertexTextureNormalPosition(new Vector2(0f, 0f), new Vector3(0f, 0f, 1f), new Vector3((float)iLeft, (float)iTop, 0.5f));
                this._arrVertices[2] = new VertexTextureNormalPosition(new Vector2(1f, 0f), new Vector3(0f, 0f, 1f), new Vector3((float)iRight, (float)iTop, 0.5f));
                this._arrVertices[1] = new VertexTextureNormalPosition(new Vector2(1f, 1f), new Vector3(0f, 0f, 1f), new Vector3((float)iRight, (float)iBottom, 0.5f));
                this._arrVertices[0] = new VertexTextureNormalPosition(new Vector2(0f, 1f), new Vector3(0f, 0f, 1f), new Vector3((float)iLeft, (float)iBottom, 0.5f));
            }
        }

        /// <summary>
        /// Does nothing while hidden or after the texture is released. Otherwise it binds the
        /// texture to sampler 0 and draws the 4 vertices as 2 triangles through Indices.
        /// </summary>
        internal void Render(TextureFilter defaultMagFilter, TextureFilter defaultMinFilter)
        {
            if (this.Visible)
            {
                lock (this)
                {
                    if (this._texElement != null)
                    {
                        this._dxDevice.Textures[0] = this._texElement;
                        this._dxDevice.DrawUserIndexedPrimitives<VertexTextureNormalPosition>(PrimitiveType.TriangleList, this._arrVertices, 0, 4, Indices, 0, 2);
                    }
                }
            }
        }

        internal void OnLostDevice()
        {
        }

        /// <summary>
        /// Re-places an anchored element from the current back-buffer size so it keeps to its
        /// corner after a resize. With a 1280x720 back buffer and a 200x50 texture, rBOTTOM_RIGHT
        /// gives left 1080, top 670, right 1280, bottom 720. Freely positioned elements are left
        /// untouched.
        /// </summary>
        internal void OnResetDevice()
        {
            if (this.Position != ElementPosition.bgENTIRE_SCREEN)
            {
                lock (this)
                {
                    // Starts from the top-left corner, so any anchored value the switch does not
                    // list is drawn at the origin.
                    this._iTop = (this._iLeft = 0);
                    switch (this.Position)
                    {
                        case ElementPosition.bgTOP_LEFT:
                            this._iTop = (this._iLeft = 0);
                            break;
                        case ElementPosition.rTOP_RIGHT:
                            this._iTop = 0;
                            this._iLeft = this._dxDevice.PresentationParameters.BackBufferWidth - this._texElement.Width;
                            break;
                        case ElementPosition.bgBOTTOM_LEFT:
                            this._iLeft = 0;
                            this._iTop = this._dxDevice.PresentationParameters.BackBufferHeight - this._texElement.Height;
                            break;
                        case ElementPosition.rBOTTOM_RIGHT:
                            this._iLeft = this._dxDevice.PresentationParameters.BackBufferWidth - this._texElement.Width;
                            this._iTop = this._dxDevice.PresentationParameters.BackBufferHeight - this._texElement.Height;
                            break;
                    }
                    // Top and Left read the fields set just above, so the right and bottom edges
                    // follow from the texture size.
                    this._iBottom = this.Top + this._texElement.Height;
                    this._iRight = this.Left + this._texElement.Width;
                    this._arrVertices[3] = new VertexTextureNormalPosition(new Vector2(0f, 0f), new Vector3(0f, 0f, 1f), new Vector3((float)this.Left, (float)this.Top, 0.5f));
                    this._arrVertices[2] = new VertexTextureNormalPosition(new Vector2(1f, 0f), new Vector3(0f, 0f, 1f), new Vector3((float)this.Right, (float)this.Top, 0.5f));
                    this._arrVertices[1] = new VertexTextureNormalPosition(new Vector2(1f, 1f), new Vector3(0f, 0f, 1f), new Vector3((float)this.Right, (float)this.Bottom, 0.5f));
                    this._arrVertices[0] = new VertexTextureNormalPosition(new Vector2(0f, 1f), new Vector3(0f, 0f, 1f), new Vector3((float)this.Left, (float)this.Bottom, 0.5f));
                }
            }
        }

        /// <summary>
        /// Visible is cleared first so Render skips the element while it is being torn down.
        /// Exceptions from the parent and from the texture are swallowed separately so the texture
        /// is still released if notification fails. The null checks make a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            this.Visible = false;
            try
            {
                if (this._parent != null)
                {
                    this._parent.OnHudElementDisposed(this);
                    this._parent = null;
                }
            }
            catch (Exception)
            {
                // Empty;
            }
            try
            {
                if (this._texElement != null)
                {
                    this._texElement.Dispose();
                    this._texElement = null;
                }
            }
            catch (Exception)
            {
                // Empty;
            }
            this._arrVertices = null;
            this._dxDevice = null;
        }

        internal ElementPosition Position { get; private set; }

        public bool Visible { get; set; }

        /// <summary>
        /// Reports 0 once Dispose has released the texture.
        /// </summary>
        internal int Width
        {
            get
            {
                if (this._texElement == null)
                {
                    return 0;
                }
                return this._texElement.Width;
            }
        }

        internal int Height
        {
            get
            {
                if (this._texElement == null)
                {
                    return 0;
                }
                return this._texElement.Height;
            }
        }

        /// <summary>
        /// Each edge setter passes the other three current bounds to SetPosition. It therefore
        /// throws for anchored elements when the value changes, and moving Top below Bottom swaps
        /// the two edges.
        /// </summary>
        internal int Top
        {
            get
            {
                return this._iTop;
            }
            set
            {
                this.SetPosition(value, this.Left, this.Bottom, this.Right);
            }
        }

        internal int Left
        {
            get
            {
                return this._iLeft;
            }
            set
            {
                this.SetPosition(this.Top, value, this.Bottom, this.Right);
            }
        }

        internal int Bottom
        {
            get
            {
                return this._iBottom;
            }
            set
            {
                this.SetPosition(this.Top, this.Left, value, this.Right);
            }
        }

        internal int Right
        {
            get
            {
                return this._iRight;
            }
            set
            {
                this.SetPosition(this.Top, this.Left, this.Bottom, value);
            }
        }

        private int _iTop;

        private int _iBottom;

        private int _iRight;

        private int _iLeft;

        private HudManager _parent;

        private Texture2D _texElement;

        private VertexTextureNormalPosition[] _arrVertices;

        private GraphicsDevice _dxDevice;

        /// <summary>
        /// Two triangles, 0-1-2 and 0-2-3, share the bottom-left to top-right diagonal and together
        /// cover the quad built from vertices 0 to 3.
        /// </summary>
        private static readonly short[] Indices = new short[]
        {
            0,
            1,
            2,
            0,
            2,
            3
        };
    }
}
