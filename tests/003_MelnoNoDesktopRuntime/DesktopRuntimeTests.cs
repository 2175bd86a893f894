using System;
using System.Windows.Forms;
using Xunit;
using Runtime = MelnoNo.DesktopRuntime.DesktopRuntime;

namespace Tests.DesktopRuntime
{
    public class DesktopRuntimeTests
    {
        [Fact]
        public void DesktopRuntimeHandsItsOwnManagersToTheBasicRuntime()
        {
            using (var form = new Form { Width = 320, Height = 240 })
            {
                form.Show();
                // the runtime is a singleton: one that an earlier test left open would be returned
                MelnoNo.BasicRuntime.BasicRuntime.Instance?.Dispose();
                MelnoNo.BasicRuntime.BasicRuntime.Instance = null;
                Runtime runtime = Runtime.GetInstance("p003-test", form.Handle, 0);
                try
                {
                    Assert.IsType<MelnoNo.DesktopRuntime.Effects.EffectManager>(runtime.EffectManager);
                    Assert.IsType<MelnoNo.DesktopRuntime.Hud.HudManager>(runtime.Hud);
                    Assert.IsType<MelnoNo.DesktopRuntime.Services.ServiceManager>(runtime.ServiceManager);
                    // the runtime is created once; later calls return it
                    Assert.Same(runtime, Runtime.GetInstance("other", IntPtr.Zero, 0));
                }
                finally
                {
                    runtime.Dispose();
                }
            }
        }
    }
}
