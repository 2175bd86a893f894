/*
 * Builds the desktop effect list by taking the base list of effects and appending ten desktop
 * effects in a fixed order. Each effect is constructed inside its own try block, so a constructor
 * that throws only leaves that effect out and the rest are still added. The combined list is then
 * stored back into Effects as a read-only wrapper.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using MelnoNo.BasicRuntime.Effects;
using Effect = MelnoNo.BasicRuntime.Effects.Effect;
using System.Windows.Forms;
using MelnoNo.DesktopRuntime.Effects.Pencil;
using MelnoNo.DesktopRuntime.Effects.Hatching;
using MelnoNo.DesktopRuntime.Effects.Cartoon;
using MelnoNo.DesktopRuntime.Effects.BlackWhite;
using MelnoNo.DesktopRuntime.Effects.Emboss;
using MelnoNo.DesktopRuntime.Effects.Grayscale;
using MelnoNo.DesktopRuntime.Effects.Inverted;
using MelnoNo.DesktopRuntime.Effects.Whirling;
using MelnoNo.DesktopRuntime.Effects.Scanlines;
using MelnoNo.DesktopRuntime.Effects.OldFilm;

namespace MelnoNo.DesktopRuntime.Effects
{
    public class EffectManager : BasicRuntime.Effects.EffectManager
    {
        /// <summary>
        /// Protected constructor
        /// </summary>
        /// <param name="dxDevice">The <see cref="GraphicsDevice"/></param>
        protected internal EffectManager(GraphicsDevice dxDevice)
            : base(dxDevice)
        { }

        /// <summary>
        /// Runs base.FillEffects first so the base effects come before the desktop ones. It then
        /// publishes one combined read-only list.
        /// </summary>
        protected override void FillEffects()
        {
            base.FillEffects();
            // The working copy lets effects be appended without changing the collection Effects
            // holds at this point.
            List<Effect> lstEffects = new List<Effect>(this.Effects);
            // Every effect below follows the same pattern. An exception from its constructor is
            // swallowed and that effect is simply missing, while list order follows the order of
            // these blocks.
            try
            {
                lstEffects.Add(new PencilEffect());
            }catch (Exception ) {}
            try
            {
                lstEffects.Add(new HatchingEffect());
            }
            catch (Exception ) { }
            try
            {
                lstEffects.Add(new CartoonEffect());
            }
            catch (Exception ) { }
            try
            {
                lstEffects.Add(new BlackWhiteEffect());
            }
            catch (Exception ) { }
            try
            {
                lstEffects.Add(new EmbossEffect());
            }
            catch (Exception ) { }
            try
            {
                lstEffects.Add(new GrayscaleEffect());
            }
            catch (Exception ) { }
            try
            {
                lstEffects.Add(new InvertedEffect());
            }
            catch (Exception ) { }
            try
            {
                lstEffects.Add(new WhirlingEffect());
            }
            catch (Exception ) { }
            try
            {
                lstEffects.Add(new ScanlineEffect()); 
            }
            catch (Exception ) { }

            try
            {
                lstEffects.Add(new OldFilmEffect());
            }
            catch (Exception ) { }

            // AsReadOnly wraps the working list, so callers of Effects cannot add or remove
            // entries through the wrapper.
            this.Effects = lstEffects.AsReadOnly();
        }
    }
}
