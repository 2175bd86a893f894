/*
 * Renders scene geometry into a caller-supplied render target as linear depth, using a shader
 * loaded from an embedded resource. Load must run before Render, because both the World setter and
 * Render write parameters of the shader that Load creates. Render binds the target and sets view,
 * projection, far range and an identity world. It then runs each pass of the LinearDepth technique
 * over the supplied draw delegates. During that time a hook on CcfRenderer sends each newly
 * announced matrix into the view parameter, and the hook is removed when rendering ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MelnoNo.BasicRuntime.CCF;
using MelnoNo.BasicRuntime.Effects;
using MelnoNo.BasicRuntime.Loader;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Shared.Classes;
using static MelnoNo.BasicRuntime.BasicRuntime;
using Effect = MelnoNo.BasicRuntime.Effects.Effect;

namespace MelnoNo.BasicRuntime.Shadows
{
  /// <summary>
  /// Renders linear depth
  /// </summary>
  public class DepthEffect : Effect
  {
    #region Properties

    public override bool SupportsFog
    {
      get { return false; }
    }

    #endregion Properties

    protected internal override Matrix World
    {
      set { _fxShader.Parameters["g_matWorld"].SetValue(value); }
    }


    internal DepthEffect() : base("DepthEffect") { }

    #region Load & Unload

    protected internal override void Load()
    {
      // Walks up from the runtime type to DepthEffect, so a subclass still loads Depth.xnb from
      // DepthEffect's own assembly and namespace.
      Type module = GetType();
      while (module != typeof(DepthEffect))
      {
        module = module.BaseType;
      }

      using (Stream stream = module.Assembly.GetManifestResourceStream(module.Namespace + ".Depth.xnb"))
      {
        _fxShader = new Microsoft.Xna.Framework.Graphics.Effect(Device, stream, CompilerOptions.None, null);
      }
    }

    #endregion Load & Unload

    #region Rendering

    /// <summary>
    /// The base signature has no depth target, range or projection, so this override only throws;
    /// callers must use the internal overload below.
    /// </summary>
    protected internal override void Render(ColoredRenderDelegate delRenderPreColored, TexturedRenderDelegate delRenderTextured, IDictionary<IndexBuffer, Pair<IList<AbstractRaster>>> dicRaster, ColoredRenderDelegate delRenderColored, ColoredRenderDelegate delRenderAdditionals, ColoredRenderDelegate delRenderOnTop, Environments.Environment environment, Camera camera, RenderTarget2D targetScreenshot)
    {
      throw new NotImplementedException("Call overloaded method instead!");
    }

    internal void Render(ColoredRenderDelegate delRenderPreColored, TexturedRenderDelegate delRenderTextured, IDictionary<IndexBuffer, Pair<IList<AbstractRaster>>> dicRaster, ColoredRenderDelegate delRenderColored, ColoredRenderDelegate delRenderAdditionals, ColoredRenderDelegate delRenderOnTop, Camera camera, RenderTarget2D targetDepth, float fRange, Matrix matProjection)
    {
      Device.SetRenderTarget(0, targetDepth);
      // Clears colour to white, every channel 1, and then the depth buffer to 1, so pixels that no
      // geometry covers keep the maximum value.
      Device.Clear(ClearOptions.Target, Color.White.ToVector4(), 1, 0);
      Device.Clear(ClearOptions.DepthBuffer, Color.White.ToVector4(), 1, 0);

      // While this is set, each matrix that CcfRenderer announces replaces g_matView. The finally
      // block clears it so later renders do not write into this shader.
      CcfRenderer.OnNewMatrix = OnNewMatrix;

      _fxShader.CurrentTechnique = _fxShader.Techniques["LinearDepth"];
      _fxShader.Parameters["g_matView"].SetValue(camera.View);
      _fxShader.Parameters["g_matProj"].SetValue(matProjection);
      _fxShader.Parameters["g_fFarClip"].SetValue(fRange);
      var mat = Matrix.Identity;
      // World starts as identity for each render; geometry that needs another transform sets it
      // through the World property.
      _fxShader.Parameters["g_matWorld"].SetValue(mat);
      _fxShader.Begin();
      try
      {
        foreach (EffectPass pass in _fxShader.CurrentTechnique.Passes)
        {
          pass.Begin();
          try
          {
            // Only the pre-coloured delegate is optional; the textured and coloured delegates are
            // called without a null check.
            if (delRenderPreColored != null)
            {
              delRenderPreColored();
            }
            delRenderTextured(dicRaster);
            delRenderColored();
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

      // Restores the default target so the draws that follow go to the back buffer again.
      Device.SetRenderTarget(0, null);
    }

    void OnNewMatrix(Matrix value)
    {
      _fxShader.Parameters["g_matView"].SetValue(value);
    }

    #endregion Rendering
  }
}
