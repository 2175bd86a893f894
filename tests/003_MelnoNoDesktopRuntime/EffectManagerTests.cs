/*
 * Creates a small hardware graphics device on no window and checks that the desktop effect manager
 * offers eleven effects with distinct, non-empty names, each of which can be made current.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using DesktopEffectManager = MelnoNo.DesktopRuntime.Effects.EffectManager;

namespace Tests.DesktopRuntime
{
    public class EffectManagerTests
    {
        [Fact]
        public void EveryDesktopEffectLoadsWhenChosen()
        {
            var device = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, DeviceType.Hardware, IntPtr.Zero,
                new PresentationParameters { BackBufferWidth = 64, BackBufferHeight = 48 });
            var manager = new DesktopEffectManager(device);

            // the basic standard effect and the ten effects of the desktop runtime
            Assert.Equal(11, manager.Effects.Count);
            // Names come from ToString, so equal counts mean no two effects share a name and none
            // is empty.
            Assert.Equal(manager.Effects.Count, manager.Effects.Select(fx => fx.ToString()).Where(n => !string.IsNullOrEmpty(n)).Distinct().Count());
            foreach (var effect in manager.Effects)
            {
                manager.CurrentEffect = effect;
                Assert.Same(effect, manager.CurrentEffect);
            }
        }
    }
}
