/*
 * Renders stereo by giving each eye its own viewport-sized render target and then merging the two
 * with an embedded Combine shader. Setting Active to true allocates the two targets, a sprite
 * batch and the shader, and setting it to false or calling Dispose frees them. On device loss,
 * OnLostDevice frees the resources but keeps the active flag, and OnResetDevice rebuilds them from
 * that flag. CombinePasses draws the merged image and, like Initialize and Dispose, locks on the
 * instance so the resources are not freed during a draw.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MelnoNo.BasicRuntime.Stereo
{
  /// <summary>
  /// Implements StereoRenderer
  /// </summary>
  internal class StereoRenderer
  {
    #region Private Fields

    private readonly GraphicsDevice _dxDevice;
    private SpriteBatch _spriteBatch;
    private Effect _fxCombine;
    private bool _bActive;

    #endregion Private Fields

    #region Internal Properties

    internal bool Active
    {
      get { return _bActive; }

      set
      {
        if (value)
        {
          Initialize();
        }
        else
        {
          Dispose();
        }
        // The flag is written only after Initialize returns, so an Initialize that throws leaves
        // it unchanged.
        _bActive = value;
      }
    }

    internal Vector4[] ColorMask { get; set; }

    internal float EyeDistance { get; set; }

    internal float FocalDistance { get; set; }

    internal RenderTarget2D[] Target {get; set;}

    #endregion Internal Properties

    #region Internal Constructors

    internal StereoRenderer(GraphicsDevice dxDevice)
    {
      _dxDevice = dxDevice;
      EyeDistance = 6;
      FocalDistance = 300;
      // Default masks: the first keeps only red, and the second keeps green and blue.
      ColorMask = new[]
                  {
                    new Vector4(1, 0, 0, 1), // red
                    new Vector4(0, 1, 1, 1) 
                  };
    }

    #endregion Internal Constructors

    #region Private Methods

    private void Initialize()
    {
      lock (this)
      {
        // Requires pixel shader 2.0 or later; otherwise NotSupportedException is thrown before
        // anything is allocated.
        if (_dxDevice.GraphicsDeviceCapabilities.MaxPixelShaderProfile < ShaderProfile.PS_2_0)
        {
          throw new NotSupportedException(Properties.Resources.strShaderNotSupported);
        }

        
        PresentationParameters pp = _dxDevice.PresentationParameters;
        EyeDistance = EyeDistance;

        // Both targets copy the current viewport size and the back buffer's format and
        // multisampling, so they have to be rebuilt after a device reset.
        Target = new[]
                  {
                    new RenderTarget2D(_dxDevice, _dxDevice.Viewport.Width, _dxDevice.Viewport.Height, 0,
                                       pp.BackBufferFormat, pp.MultiSampleType, pp.MultiSampleQuality),
                    new RenderTarget2D(_dxDevice, _dxDevice.Viewport.Width, _dxDevice.Viewport.Height, 0,
                                       pp.BackBufferFormat, pp.MultiSampleType, pp.MultiSampleQuality),
                  };

        _spriteBatch = new SpriteBatch(_dxDevice);

        // Walks up to StereoRenderer so Combine.xnb is found in its own assembly and namespace,
        // even for a subclass.
        Type type = GetType();
        while (type != typeof(StereoRenderer))
        {
          type = type.BaseType;
        }

        using (Stream stream = type.Assembly.GetManifestResourceStream(type.Namespace + ".Combine.xnb"))
        {
          _fxCombine = new Effect(_dxDevice, stream, CompilerOptions.None, null);
        }
      }
    }

    #endregion Private Methods

    #region Internal Methods

    internal void Dispose()
    {
      lock (this)
      {
        _bActive = false;
        // Each resource is freed in its own try block, so a failure on one is logged as a warning
        // and the others are still released.
        try
        {
          if (Target != null)
          {
            foreach (RenderTarget2D renderTarget in Target)
            {
              renderTarget.Dispose();
            }
            Target = null;
          }
        }
        catch (Exception exc)
        {
          log4net.LogManager.GetLogger(GetType()).Warn(null, exc);
        }

        try
        {
          if (_spriteBatch != null)
          {
            _spriteBatch.Dispose();
            _spriteBatch = null;
          }
        }
        catch (Exception exc)
        {
          log4net.LogManager.GetLogger(GetType()).Warn(null, exc);
        }
        
        try
        {
          if (_fxCombine != null)
          {
            _fxCombine.Dispose();
            _fxCombine = null;
          }
        }
        catch (Exception exc)
        {
          log4net.LogManager.GetLogger(GetType()).Warn(null, exc);
        }

      }
    }

    internal void OnLostDevice()
    {
      // Dispose clears _bActive, so the flag is saved and restored here to tell OnResetDevice to
      // rebuild.
      bool bActive = _bActive;
      Dispose();
      _bActive = bActive;
    }

    internal void OnResetDevice()
    {
      if (Active)
      {
        try
        {
          Initialize();
        }
        catch (Exception exc)
        {
          // If rebuilding fails, the renderer falls back to inactive and logs a warning instead of
          // throwing from the reset handler.
          _bActive = false;
          log4net.LogManager.GetLogger(GetType()).Warn("Initialize failed", exc);
        }
      }
    }

    internal void CombinePasses(RenderTarget2D targetScreenshot)
    {
      lock (this)
      {
        if (Active)
        {
          _dxDevice.SetRenderTarget(0, targetScreenshot);
          // Target[0] is bound to sampler 1 and Target[1] is drawn through the sprite batch, so
          // the Combine shader reads both eyes in one draw.
          _dxDevice.Textures[1] = Target[0].GetTexture();
          DrawQuad(Target[1].GetTexture());
        }
      }
    }

    private void DrawQuad(Texture2D texture)
    {
      _fxCombine.Begin();
      try
      {
        // Immediate mode submits the sprite when Draw is called, so the effect pass that is open
        // at that moment applies to it; SaveState restores the device state afterwards.
        _spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.SaveState);
        try
        {
          foreach (EffectPass pass in _fxCombine.CurrentTechnique.Passes)
          {
            pass.Begin();
            _spriteBatch.Draw(texture, Vector2.Zero, Color.White);
            pass.End();
          }
        }
        finally
        {
          _spriteBatch.End();
        }
      }
      finally
      {
        _fxCombine.End();
      }
    }

    #endregion Internal Methods
  }
}
