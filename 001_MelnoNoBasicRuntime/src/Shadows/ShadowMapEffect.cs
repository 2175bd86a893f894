/*
 * Wraps the ShadowMap shader for two shadow stages. RenderShadowMap draws the scene's geometry
 * from the light's view-projection into a shadow map. RenderShadowOcclusion then draws a
 * full-screen quad that compares that map with the camera's depth texture, using one of four
 * filtering techniques, into an occlusion target. Load must run first, since it creates the shader
 * and the technique table. The base Render overload throws, so callers use these two methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Environments;
using MelnoNo.BasicRuntime.Loader;
using CityViewer.XML.Types;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using Effect=MelnoNo.BasicRuntime.Effects.Effect;
using Environment=MelnoNo.BasicRuntime.Environments.Environment;

namespace MelnoNo.BasicRuntime.Shadows
{
    public class ShadowMapEffect : Effect
    {
        public override bool SupportsFog { get { return false; } }

        /// <summary>
        /// World, View and Projection only write shader parameters; they have no getters.
        /// </summary>
        protected internal override Matrix World
        {
            set
            {
                _fxShader.Parameters["g_matWorld"].SetValue(value);
            }
        }

        protected internal override Matrix View
        {
            set
            {
                _fxShader.Parameters["g_matView"].SetValue(value);
            }
        }

        protected internal override Matrix Projection
        {
            set
            {
                _fxShader.Parameters["g_matProj"].SetValue(value);
            }
        }

        /// <summary>
        /// Sets the shader's far-clip distance.
        /// </summary>
        protected internal float Farplane
        {
            set
            {
                _fxShader.Parameters["g_fFarClip"].SetValue(value);
            }
        }

        /// <summary>
        /// Four techniques, from 2x2 to 7x7 filtering, indexed by the integer value of a
        /// ShadowSmoothingType.
        /// </summary>
        protected internal EffectTechnique[] OcclusionTechniques { get; private set; }

        internal ShadowMapEffect()
            : base("DepthEffect")
        {
        }


        /// <summary>
        /// Walks up from the runtime type to ShadowMapEffect so the resource is looked up in that
        /// class's assembly and namespace even when a subclass loads, using the namespace followed
        /// by ".ShadowMap.xnb".
        /// </summary>
        protected internal override void Load()
        {
            Type dt = GetType();
            while (dt != typeof(ShadowMapEffect))
            {
                dt = dt.BaseType;
            }

            const string resName = "ShadowMap.xnb";

            using (Stream resource = dt.Assembly.GetManifestResourceStream(dt.Namespace + "." + resName))
            {
                _fxShader = new Microsoft.Xna.Framework.Graphics.Effect(Device, resource, CompilerOptions.None, null);
            }

            OcclusionTechniques = new EffectTechnique[4];
            OcclusionTechniques[0] = _fxShader.Techniques["CreateShadowTerm2x2PCF"];
            OcclusionTechniques[1] = _fxShader.Techniques["CreateShadowTerm3x3PCF"];
            OcclusionTechniques[2] = _fxShader.Techniques["CreateShadowTerm5x5PCF"];
            OcclusionTechniques[3] = _fxShader.Techniques["CreateShadowTerm7x7PCF"];
        }

        protected internal override void Render(BasicRuntime.ColoredRenderDelegate delRenderPreColored,
                                                BasicRuntime.TexturedRenderDelegate delRenderTextured, System.Collections.Generic.IDictionary<IndexBuffer, Pair<System.Collections.Generic.IList<AbstractRaster>>> dicRaster,
                                                BasicRuntime.ColoredRenderDelegate delRenderColored, BasicRuntime.ColoredRenderDelegate delRenderAdditionals,
                                                BasicRuntime.ColoredRenderDelegate delRenderOnTop,
                                                Environment environment, Camera camera, RenderTarget2D targetScreenshot)
        {
            throw new NotImplementedException("Use overloaded member!");
        }

        /// <summary>
        /// Draws every scene group into the shadow map from the light's view-projection. Each pass
        /// starts with an identity world matrix committed before the delegates draw; only
        /// delRenderPreColored may be null.
        /// </summary>
        internal void RenderShadowMap(BasicRuntime.ColoredRenderDelegate delRenderPreColored,
                                      BasicRuntime.TexturedRenderDelegate delRenderTextured,
                                      System.Collections.Generic.IDictionary<IndexBuffer, Pair<System.Collections.Generic.IList<AbstractRaster>>> dicRaster,
                                      BasicRuntime.ColoredRenderDelegate delRenderColored,
                                      BasicRuntime.ColoredRenderDelegate delRenderAdditionals,
                                      BasicRuntime.ColoredRenderDelegate delRenderOnTop,
                                      Camera camera, RenderTarget2D targetShadowMap, Matrix matViewProjection)
        {
            Device.SetRenderTarget(0, targetShadowMap);

            // Colour and depth are both cleared to 1.0, so texels that no geometry covers hold the
            // largest depth.
            Device.Clear(ClearOptions.Target, new Vector4(1.0f), 1.0f, 0);
            Device.Clear(ClearOptions.DepthBuffer, new Vector4(1.0f), 1.0f, 0);

            _fxShader.CurrentTechnique = _fxShader.Techniques["GenerateShadowMap"];
            _fxShader.Parameters["g_matViewProj"].SetValue(matViewProjection);

            _fxShader.Begin();
            try
            {
                foreach (EffectPass pass in _fxShader.CurrentTechnique.Passes)
                {
                    pass.Begin();

                    try
                    {
                        Matrix matWorld = Matrix.Identity;
                        _fxShader.Parameters["g_matWorld"].SetValue(matWorld);
                        _fxShader.CommitChanges();

                        if (delRenderPreColored != null)
                        {
                            delRenderPreColored();
                        }

                        delRenderColored();

                        delRenderTextured(dicRaster);
                        delRenderOnTop();
                        delRenderAdditionals();
                    }
                    finally
                    {
                        pass.End();
                    }
                }
            }
            finally
            {
                _fxShader.End();
            }
        }

        /// <summary>
        /// Draws a full-screen quad into the occlusion target with the caller's depth-stencil
        /// buffer reinstated, binding the shadow map, the camera depth texture, both sizes, the
        /// inverse camera view, the light's view-projection and a range-based bias.
        /// </summary>
        internal void RenderShadowOcclusion(
            Camera mainCamera,
            RenderTarget2D depthTexture,
            DepthStencilBuffer dsOld,
            ShadowSmoothingType smoothingType,
            RenderTarget2D targetShadowOcclusion,
            RenderTarget2D targetShadowMap,
            float fRange,
            Vector3[] arrFrustumCornersVs,
            Matrix matViewProjection,
            FullScreenQuad quadFullscreen
            )
        {
            Device.SetRenderTarget(0, targetShadowOcclusion);
            Device.DepthStencilBuffer = dsOld;

            Matrix matView = mainCamera.View;
            matView = Matrix.Invert(matView);
            // While the quad draws, any new view matrix from CcfRenderer refreshes g_matInvView;
            // the finally clears the hook.
            CcfRenderer.OnNewMatrix = OnNewMatrix;

            // The smoothing type's integer value must be 0 to 3, because the array has four
            // entries.
            _fxShader.CurrentTechnique = OcclusionTechniques[(int)smoothingType];

            _fxShader.Parameters["g_matInvView"].SetValue(matView);

            _fxShader.Parameters["g_matLightViewProj"].SetValue(matViewProjection);
            _fxShader.Parameters["g_vFrustumCornersVS"].SetValue(arrFrustumCornersVs);

            _fxShader.Parameters["ShadowMap"].SetValue(targetShadowMap.GetTexture());
            _fxShader.Parameters["DepthTexture"].SetValue(depthTexture.GetTexture());

            _fxShader.Parameters["g_vOcclusionTextureSize"].SetValue(new Vector2(targetShadowOcclusion.Width,
                                                                                 targetShadowOcclusion.Height));
            _fxShader.Parameters["g_vShadowMapSize"].SetValue(new Vector2(targetShadowMap.Width,
                                                                          targetShadowMap.Height));

            // Bias grows linearly with range, 0.0005 at 50 and 0.0015 at 500; the default range
            // 400 gives 0.0005 + (350 / 450) * 0.001, about 0.00128. Ranges outside 50 to 500
            // extend the same line.
            float fBias = 0.0005f + ((fRange - 50.0f) / (500.0f - 50.0f)) * 0.001f;
            _fxShader.Parameters["g_fBias"].SetValue(fBias);

            // SaveStateMode.None leaves the device state set by the passes in place after End.
            _fxShader.Begin(SaveStateMode.None);
            try
            {
                // Render the screen space quad
                foreach (EffectPass pass in _fxShader.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    try
                    {
                        quadFullscreen.Draw(Device);
                    }
                    finally
                    {
                        pass.End();
                    }
                }
            }
            finally
            {
                _fxShader.End();
                CcfRenderer.OnNewMatrix = null;
            }
        }

        /// <summary>
        /// Inverts the view matrix supplied by the CCF renderer for the shader.
        /// </summary>
        private void OnNewMatrix(Matrix value)
        {
            Matrix matView = Matrix.Invert(value);
            _fxShader.Parameters["g_matInvView"].SetValue(matView);
        }
    }
}
