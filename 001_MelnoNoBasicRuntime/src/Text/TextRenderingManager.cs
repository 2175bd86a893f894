/*
 * Draws text labels placed in the scene, either as 3D quads or as screen-aligned 2D quads, all
 * sampling one glyph atlas texture. The constructor builds that atlas: Init measures characters 0
 * to 255 in 24-point Arial, draws them outlined into a bitmap, trims each to its inked columns and
 * stores its UV rectangle in _coords. CreateText hands those UVs to a named Text3DGroup, creating
 * it on first use, and the group's Disposed event removes it again. Render sets blend and depth
 * state, re-culls glyphs only after camera movement or new text, draws visible glyphs and restores
 * the previous texture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using SlimMath;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Effect = MelnoNo.BasicRuntime.Effects.Effect;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Vector3 = SlimMath.Vector3;
using Viewport = Microsoft.Xna.Framework.Graphics.Viewport;

namespace MelnoNo.BasicRuntime.Text
{
    public class TextRenderingManager : IDisposable
    {
        #region Constructor & Destructor

        /// <summary>
        /// Source of the camera (view, projection, far plane, frustum test) and of the model vertex
        /// declaration used in Render.
        /// </summary>
        private readonly BasicRuntime _runtime;

        /// <summary>
        /// Groups keyed by group name; entries are added by CreateText and removed by
        /// OnGroup3DOnDisposed. Dispose sets it to null.
        /// </summary>
        private Dictionary<String, Text3DGroup> _dicGroups;

        /// <summary>
        /// Pixel width of the atlas; Render multiplies a glyph's Width_U by it to get the on-screen
        /// width of a 2D label.
        /// </summary>
        internal int _imageWidth;
        
        internal int _imageHeight;

        private readonly GraphicsDevice _device;

        /// <summary>
        /// Atlas texture built by Init; Render draws nothing while it is null.
        /// </summary>
        private Texture2D _target;

        /// <summary>
        /// Maps each one-character string to {u, v, u2, v2} in the atlas; String.Empty maps to the
        /// same rectangle as character 0.
        /// </summary>
        private Dictionary<string, float[]> _coords;

        /// <summary>
        /// Spacing in pixels derived from the height of a measured space; it shortens the space
        /// glyph's width in the atlas.
        /// </summary>
        private int m_dwSpacing;

        /// <summary>
        /// Identity apart from negated Y and Z rows; combined with the orthographic matrix in
        /// Render so that projected screen points, whose Y grows downward, land in the -Height..0
        /// range.
        /// </summary>
        private Matrix _matView2D;

        /// <summary>
        /// Camera position and direction at the last frustum re-cull; Render compares the current
        /// camera against them to decide whether cached visibility is still valid.
        /// </summary>
        private Vector3 m_vecLastCullPosition;

        private Vector3 m_vecLastCullDirection;

        /// <summary>
        /// Set by CreateText so the next Render re-culls even when the camera has not moved, giving
        /// new text a visibility value.
        /// </summary>
        private bool m_bForceCulling;

        public TextRenderingManager(BasicRuntime runtime, GraphicsDevice device)
        {
            _runtime = runtime;
            _device = device;
            _dicGroups = new Dictionary<String, Text3DGroup>();
            // Only the device reset event is subscribed here, and the handler does nothing.
            _device.DeviceReset += DeviceOnDeviceReset;

            // Any exception from building the atlas propagates out of the constructor.
            Init();
        }

        /// <summary>
        /// Initialisiert die Klasse. Zeichnet alle ASCII-Zeichnen in eine einzige große Textur am laufenden Band
        /// legt für jedes Zeichen die Texturkoordinaten fest (abhängig von Textgröße / Imagegröße).
        /// </summary>
        private void Init()
        {
            try
            {
                // Per-character measured widths from the first pass; the drawing pass advances by
                // the same widths so both passes lay characters out identically.
                float[] charWidths = new float[256];
                float imageWidth = 0;
                float imageHeight = 0;
                float iWidthRow = 0;

                _matView2D = new Matrix(1.0f, 0, 0, 0,
                                        0, -1.0f, 0, 0,
                                        0, 0, -1.0f, 0,
                                        0, 0, 0, 1.0f);

                int fontSize = 24;

                _coords = new Dictionary<string, float[]>();

                Size area;

                using (Font font = new Font("Arial", fontSize, FontStyle.Regular))
                {
                    using (
                        Bitmap bmpTempMeasure = new Bitmap(10, 10))
                    {
                        using (
                            Graphics graphics =
                                Graphics.FromImage(bmpTempMeasure))
                        {
                            // The measured space is kept in area and reused below for the width of
                            // the space glyph.
                            area = TextRenderer.MeasureText(graphics, " ", font);
                            this.m_dwSpacing = (int)Math.Ceiling(area.Height * 0.3f);
                            // Spacing is 12% of the space's height, rounded up; for example a
                            // height of 37 gives ceil(4.44) = 5.
                            this.m_dwSpacing = (int)Math.Ceiling(area.Height * 0.12f);
                            
                            int iRow = 0;

                            // First pass: sums widths per row to find the widest row and takes the
                            // tallest character as the row height.
                            for (int i = 0; i < 256; i++)
                            {
                                string currentCharacter = new string((Char) i, 1);

                                SizeF currentArea = TextRenderer.MeasureText(graphics, currentCharacter, font);
                                charWidths[i] = currentArea.Width;
                                iWidthRow += currentArea.Width;
                                imageWidth = Math.Max(iWidthRow, imageWidth);

                                // Character 0, newline and carriage return do not contribute to
                                // the row height.
                                if (i > 0 && currentCharacter != "\n" && currentCharacter != "\r")
                                {
                                    imageHeight = Math.Max(imageHeight, currentArea.Height);
                                }

                                // The test uses the value before incrementing, so a row resets
                                // after its 17th character; 256 characters fill 15 rows of 17 plus
                                // one character in a 16th row.
                                if (iRow++ == 16)
                                {
                                    iWidthRow = 0;
                                    iRow = 0;
                                }
                            }
                        }
                    }

                    // Sixteen rows of the tallest character height, enough for the 16 rows counted
                    // above.
                    var imageHeightNotRounded = imageHeight * 16;

                    _imageWidth = (int) Math.Ceiling(imageWidth);
                    _imageHeight = (int) Math.Ceiling(imageHeightNotRounded);

                    using (
                        System.Drawing.Bitmap targetImage = new System.Drawing.Bitmap(_imageWidth,
                                                                                       _imageHeight))
                    {
                        System.Drawing.Color backgroundColor = System.Drawing.Color.Transparent;
                        using (var g = Graphics.FromImage(targetImage))
                        {
                            // Clearing to transparent leaves every pixel outside a drawn glyph
                            // with zero alpha, which the ink scan below relies on.
                            g.Clear(backgroundColor);
                            float leftOffset = 0;
                            float topOffset = 0;
                            int iRow = 0;
                            float distU = (-m_dwSpacing) / (_imageWidth*2);

                            for (int i = 0; i < 256; i++)
                            {
                                string currentCharacter = new string((Char) i, 1);

                                DrawStringHelper.DrawStringOutline(g, currentCharacter, font, System.Drawing.Color.White, System.Drawing.Color.Black,
                                                                   leftOffset, topOffset);

                                // beginX and endX narrow the measured cell to the columns that
                                // actually contain ink, so UVs hug the visible glyph.
                                int beginX = (int) leftOffset;
                                int endX = beginX;
                                bool firstScan = true;
                                bool anyNonEmpty = false;
                                // A space has no ink to scan, so its width is the measured space
                                // width minus two spacings; for example 17 - 5 - 5 gives 7 pixels.
                                if (currentCharacter == " ")
                                {
                                    endX = (beginX + (area.Width - this.m_dwSpacing - this.m_dwSpacing));
                                }
                                else
                                {
                                    // Scans columns left to right within the measured width, and
                                    // in each column the rows from the cell top down to font.Size
                                    // pixels.
                                    for (int x = (int) leftOffset; firstScan && (x - (int) leftOffset) < charWidths[i]; x++)
                                    {
                                        bool pixelEmpty = true;
                                        for (int y = (int) topOffset; y < (int) (topOffset + font.Size); y++)
                                        {
                                            // Rows past the bitmap's bottom end the whole scan for
                                            // this character.
                                            if (y >= targetImage.Height)
                                            {
                                                firstScan = false;
                                                break;
                                            }
                                            System.Drawing.Color pixel = targetImage.GetPixel(x, y);
                                            // Color.Transparent has white RGB, so pure white fill
                                            // pixels compare equal and count as empty; the black
                                            // outline and any blended edge pixels mark the glyph's
                                            // extent.
                                            if (pixel.A != 0)
                                            {
                                                if (pixel.R != backgroundColor.R || pixel.G != backgroundColor.G ||
                                                    pixel.B != backgroundColor.B)
                                                {
                                                    pixelEmpty = false;
                                                    break;
                                                }
                                            }
                                        }

                                        // Empty columns before the first ink shift both ends
                                        // right; the first empty column after ink ends the scan,
                                        // so endX stops one past the last inked column.
                                        if (pixelEmpty)
                                        {
                                            if (!anyNonEmpty)
                                            {
                                                beginX++;
                                                endX++;
                                            }
                                            else
                                            {
                                                firstScan = false;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (!anyNonEmpty)
                                            {
                                                anyNonEmpty = true;
                                            }
                                            endX++;
                                        }
                                    }
                                }

                                // u and u2 come from the trimmed column range, v from the cell top
                                // and v2 one row height lower, all divided by the atlas size to
                                // give the 0..1 range.
                                var u = distU + (float) beginX/(float) _imageWidth;
                                var v = ((float) topOffset/(float) _imageHeight);
                                var u2 = distU + (float) endX/(float) _imageWidth;
                                var v2 = ((float) (topOffset + imageHeight)/(float) _imageHeight);

                                var uv = new float[]
                                    {
                                        u,
                                        v,
                                        u2,
                                        v2
                                    };
                                _coords[currentCharacter] = uv;
                                if (i == 0)
                                {
                                    // String.Empty reuses character 0's rectangle.
                                    _coords[String.Empty] = uv;
                                }
                                
                                // Advances by the untrimmed measured width, so cell positions
                                // match the layout the first pass used to size the bitmap.
                                leftOffset += charWidths[i];

                                // Same 17-per-row rule as the measuring pass; moving down by the
                                // row height keeps all rows inside the 16-row image.
                                if (iRow++ == 16)
                                {
                                    leftOffset = 0;
                                    topOffset += imageHeight;
                                    iRow = 0;
                                }
                            }
                        }

                        using (MemoryStream memory = new MemoryStream())
                        {
                            targetImage.Save(memory, ImageFormat.Bmp);
                            // The stream is rewound so FromFile reads the bitmap from its first
                            // byte.
                            memory.Position = 0;

                            _target = BasicRuntime.FromFile(this._device, memory);
                            // optimalize drawing using Mip Maps
                            this._target.GenerateMipMaps(TextureFilter.Linear);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Breaks into an attached debugger, then rethrows so construction fails.
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                throw;
            }
        }

        private void DeviceOnDeviceReset(object sender, EventArgs eventArgs)
        {
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Releases the atlas and forgets all groups; groups disposed afterwards are ignored
        /// because OnGroup3DOnDisposed checks for a null dictionary.
        /// </summary>
        public void Dispose()
        {
            if (_target != null)
            {
                _target.Dispose();
                _target = null;
            }
            if (this._dicGroups != null)
            {
                this._dicGroups.Clear();
                this._dicGroups = null;
            }
        }

        #endregion

        #region Device Management

        public void OnResetDevice()
        {
        }

        public void OnLostDevice()
        {
        }
        #endregion

        #region Renderer publics

        public void Render(Effect effect)
        {
            // Nothing is drawn when no group exists or the atlas is missing.
            if (this._dicGroups.Count == 0 || _target == null)
            {
                return;
            }
            // Clamp addressing keeps sampling at UVs 0 and 1 from wrapping to the atlas's opposite
            // edge.
            if (this._device.SamplerStates[0].AddressU != TextureAddressMode.Clamp)
            {
                this._device.SamplerStates[0].AddressU = TextureAddressMode.Clamp;
            }
            if (this._device.SamplerStates[0].AddressV != TextureAddressMode.Clamp)
            {
                this._device.SamplerStates[0].AddressV = TextureAddressMode.Clamp;
            }
            // Standard alpha blending with source alpha and inverse source alpha lets the
            // transparent atlas background show the scene behind each glyph.
            if (!this._device.RenderState.AlphaBlendEnable)
            {
                this._device.RenderState.AlphaBlendEnable = true;
            }
            if (_device.RenderState.AlphaTestEnable)
            {
                this._device.RenderState.AlphaTestEnable = false;
            }
            if (this._device.RenderState.SourceBlend != Blend.SourceAlpha)
            {
                this._device.RenderState.SourceBlend = Blend.SourceAlpha;
            }
            if (this._device.RenderState.DestinationBlend != Blend.InverseSourceAlpha)
                this._device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            if (this._device.RenderState.FillMode != FillMode.Solid)
                this._device.RenderState.FillMode = FillMode.Solid;
            if (this._device.RenderState.CullMode != CullMode.CullClockwiseFace)
                this._device.RenderState.CullMode = CullMode.CullClockwiseFace;
            // Depth testing and writing are switched off, so text draws over the scene and leaves
            // the depth buffer untouched.
            if (_device.RenderState.DepthBufferEnable)
            {
                this._device.RenderState.DepthBufferEnable = false;
            }
            if (_device.RenderState.DepthBufferWriteEnable)
            {
                this._device.RenderState.DepthBufferWriteEnable = false;
            }


            // Glyph vertices use the model's vertex declaration; its stride is read below and
            // passed to every glyph draw.
            _device.VertexDeclaration = _runtime.Model.VertexDeclaration;

            // The caller's texture in stage 0 is saved here and put back at the end of Render.
            var oldTexture = this._device.Textures[0];
            this._device.Textures[0] = _target;
            // These light and material values are assigned on every call, replacing whatever the
            // effect held from scene drawing.
            effect.DirectionalLightDiffuseColor = Color.Black;
            effect.HeadLightDiffuseColor = Color.Black;
            effect.AmbientLightColor = Color.White;
            effect.FogOptions = new Microsoft.Xna.Framework.Vector3(0f, _runtime.Camera.Farplane - 100f,
                                            _runtime.Camera.Farplane);
            effect.Alpha = 1.0f;
            effect.DiffuseColor = Color.White;
            effect.EmissiveColor = Color.Black;
            effect.SpecularColor = Color.Black;
            effect.SpecularPower = 16f;
            effect.SetUseTextureUseMaterial(true, false, false);
            

            int sizeVertexInBytes = _runtime.Model.VertexDeclaration.GetVertexStrideSize(0);

            bool view_changed = false;

            // The view counts as changed when the camera has moved more than 1 unit since the last
            // cull, or its direction has turned by more than 0.04 radians, about 2.3 degrees.
            Vector3 view_direction = _runtime.Camera.Direction;
            Vector3 cullVector = _runtime.Camera.Position.Model;
            Vector3 cullVectorDiff = m_vecLastCullPosition - cullVector;
            view_changed = (cullVectorDiff.Length > 1);
            if (!view_changed)
            {
                // The angle is acos of the dot product over the product of lengths; for example,
                // directions 3 degrees apart give about 0.052, which exceeds 0.04.
                view_changed = (Math.Abs((float)Math.Acos
                                                   (Vector3.Dot(view_direction, m_vecLastCullDirection) /
                                                    (m_vecLastCullDirection.Length * view_direction.Length))) >
                                0.04);
            }


            // Added text forces a re-cull even if the camera is still.
            view_changed = view_changed || m_bForceCulling;

            if (view_changed)
            {
                // The reference point moves only when a re-cull happens, so small movements add up
                // until they pass the thresholds.
                m_vecLastCullPosition = cullVector;
                m_vecLastCullDirection = view_direction;
            }
            // The force flag applies to a single call.
            m_bForceCulling = false;


            float CameraFarplane = _runtime.Camera.Farplane;
            var c_matView = _runtime.Camera.View;
            // Transpose of the view's 3x3 rotation with translation dropped, which for a rotation
            // is its inverse; it goes by reference to each 3D glyph.
            var matInvView = new Matrix
                                {
                                    M11 = c_matView.M11,
                                    M12 = c_matView.M21,
                                    M13 = c_matView.M31,

                                    M21 = c_matView.M12,
                                    M22 = c_matView.M22,
                                    M23 = c_matView.M32,

                                    M31 = c_matView.M13,
                                    M32 = c_matView.M23,
                                    M33 = c_matView.M33,

                                    M44 = 1
                                };

            // Only width and height are set; the viewport is used to project label positions into
            // screen pixels.
            Viewport viewport = new Viewport();
            viewport.Width = _runtime.Camera.ViewportWidth;
            viewport.Height = _runtime.Camera.ViewportHeight;

            Matrix matView = _runtime.Camera.View;
            Matrix matProj = _runtime.Camera.Projection;
            var matWorld = _runtime.Camera.World;
            // Orthographic projection over 0..Width and -Height..0; with _matView2D's Y flip,
            // pixel coordinates from Project map onto the screen.
            Matrix matViewProj2D = Matrix.CreateOrthographicOffCenter(0, viewport.Width, -viewport.Height, 0,
                                                                      0, 1);

            effect.World = Matrix.Identity;
            effect.ViewProjection = Matrix.Multiply(matView, matProj);

            // Tracks which ViewProjection the effect holds, so it is reassigned only when drawing
            // switches between 3D and 2D glyphs.
            bool use3DProjection = true;

            try
            {
                foreach (var group in this._dicGroups.Values)
                {
                    foreach (var glyphList in group._dicTexts.Values)
                    {
                        foreach (var glyph in glyphList)
                        {
                            if (glyph.Visible)
                            {
                                Vector3 glyphPosition = glyph.Position.Model;
                                Vector3 distFromCameraVector = glyphPosition - cullVector;
                                // Glyphs farther than the far plane are skipped before any frustum
                                // test.
                                if (distFromCameraVector.Length <= CameraFarplane)
                                {
                                    // The frustum test runs only on a view change; otherwise the
                                    // cached m_bCulledVisible from the last re-cull is reused.
                                    if (view_changed)
                                    {
                                        glyph.m_bCulledVisible = _runtime.Camera.IsPointInViewFrustum(glyphPosition);
                                    }
                                    if(glyph.m_bCulledVisible)
                                    {
                                        if (glyph.RenderIn3D)
                                        {
                                            if (!use3DProjection)
                                            {
                                                effect.ViewProjection = Matrix.Multiply(matView, matProj);
                                                use3DProjection = true;
                                            }
                                            glyph.Render3D(_device, sizeVertexInBytes, effect, ref matInvView);
                                        }
                                        else
                                        {
                                            // 2D labels are projected to screen pixels and drawn
                                            // only when the point lies within the viewport
                                            // rectangle.
                                            var pointOnScreen = viewport.Project(SlimToXna.V(glyphPosition), matProj, matView,
                                                                                 matWorld);
                                            if (pointOnScreen.X >= 0 && pointOnScreen.Y >= 0 && pointOnScreen.X <=
                                                viewport.Width && pointOnScreen.Y <= viewport.Height)
                                            {
                                                if (use3DProjection)
                                                {
                                                    effect.ViewProjection = Matrix.Multiply(_matView2D, matViewProj2D);
                                                    use3DProjection = false;
                                                }


                                                // Pixel size comes from the glyph's UV extent times
                                                // the atlas size; for example Width_U 0.02 on a
                                                // 512-pixel atlas gives 10.24 pixels.
                                                var width = glyph.Width_U*_imageWidth;
                                                var height = glyph.Height_V*_imageHeight;

                                                // The quad is centred on the projected point by
                                                // subtracting half its width and height.
                                                glyph.Render2D(_device, sizeVertexInBytes, effect, pointOnScreen.X - (width/2f),
                                                               pointOnScreen.Y - (height/2f), width, height);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception )
            {
            }
            // An exception from any glyph stops drawing the rest for this call, but the catch
            // above lets this restore of the caller's texture still run.
            _device.Textures[0] = oldTexture;
        }

        public Text3D CreateText(string group, string text, Location position, bool renderIn3D)
        {
            // Null or empty text returns null without creating a group.
            if (String.IsNullOrEmpty(text))
            {
                return null;
            }
            Text3DGroup grp;
            // The group is created on first use and subscribed to its Disposed event, which later
            // removes it from the dictionary.
            if (!this._dicGroups.TryGetValue(group, out grp))
            {
                grp = new Text3DGroup(this, group);
                grp.Disposed += OnGroup3DOnDisposed;
                _dicGroups.Add(group, grp);
            }
            // The atlas UV table is handed to the group, which builds the text from it.
            var t = grp.Create(text, _device, _coords, renderIn3D);
            t.Position = position;
            // Forces the next Render to re-cull so the new text gets a visibility value even if
            // the camera does not move.
            m_bForceCulling = true;
            return t;
        }

        /// <summary>
        /// Removes the disposed group by its GroupName and unsubscribes; after Dispose has nulled
        /// the dictionary, nothing is done.
        /// </summary>
        private void OnGroup3DOnDisposed(object sender, EventArgs eventArgs)
        {
            Text3DGroup grp = (Text3DGroup) sender;
            if (_dicGroups != null)
            {
                _dicGroups.Remove(grp.GroupName);
                grp.Disposed -= OnGroup3DOnDisposed;
            }
        }

        #endregion
    }
}
