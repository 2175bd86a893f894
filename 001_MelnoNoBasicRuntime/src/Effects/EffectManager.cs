/*
 * Owns the list of available effects and keeps at most one of them loaded as the current effect.
 * Selecting another effect disposes the old one before loading the new one, so only the current
 * effect holds a shader. Device-lost and reset events go to that effect alone.
 */
using System.Collections.Generic;
using MelnoNo.BasicRuntime.Effects.Standard;
using Microsoft.Xna.Framework.Graphics;

namespace MelnoNo.BasicRuntime.Effects
{
    public class EffectManager
    {
        public IList<Effect> Effects { get; protected set; }

        private Effect _fxCurrent;
        public Effect CurrentEffect
        {
            get
            {
                return _fxCurrent;
            }
            set
            {
                // Reassigning the same effect returns before the lock, so the active shader is not
                // torn down and reloaded.
                if (_fxCurrent == value) return;
                lock (this)
                {
                    try
                    {
                        if (_fxCurrent != null)
                        {
                            _fxCurrent.Dispose();
                            _fxCurrent = null;
                        }
                    }
                    catch (System.Exception e)
                    {
                        log4net.LogManager.GetLogger(GetType()).Warn(null, e);
                    }
                    _fxCurrent = value;
                    if (_fxCurrent != null) _fxCurrent.Load();
                }
            }
        }

        /// <summary>
        /// The device must be stored before Effects[0] is selected, because that selection calls
        /// Load, which builds the shader on Effect.Device.
        /// </summary>
        protected internal EffectManager(GraphicsDevice dxDevice)
        {
            Effect.Device = dxDevice;
            FillEffects();
            if (Effects.Count == 0) throw new Exceptions.RuntimeException(Properties.Resources.strNoEffects);
            CurrentEffect = Effects[0];
        }

        protected virtual void FillEffects()
        {
            List<Effect> lFx = new List<Effect>();
            // An effect that fails to construct is left out, and if none remain the constructor
            // throws.
            try { lFx.Add(new StandardEffect()); }
            catch (System.Exception) { }
            Effects = lFx.AsReadOnly();
        }

        internal void Dispose()
        {
            lock (this)
            {
                try
                {
                    if (CurrentEffect != null)
                    {
                        CurrentEffect.Dispose();
                        // This goes through the setter, which calls Dispose on the same effect a
                        // second time. Effect.Dispose nulls its fields, so that second call finds
                        // nothing to release.
                        CurrentEffect = null;
                    }
                }
                catch (System.Exception e)
                {
                    log4net.LogManager.GetLogger(GetType()).Warn(null, e);
                }
                try
                {
                    Effects = null;
                    Effect.Device = null;
                }
                catch(System.Exception e)
                {
                    log4net.LogManager.GetLogger(GetType()).Warn(null, e);
                }
            }
        }

        internal void OnLostDevice()
        {
            if (CurrentEffect != null) CurrentEffect.OnLostDevice();
        }

        internal void OnResetDevice()
        {
            if (CurrentEffect != null) CurrentEffect.OnResetDevice();
        }
    }
}
