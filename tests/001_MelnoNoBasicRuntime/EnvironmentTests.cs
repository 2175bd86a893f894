using System;
using System.Linq;
using MelnoNo.BasicRuntime.Environments;
using Tests.MelnoNoBasicRuntime.Model;
using Xunit;
using Runtime = MelnoNo.BasicRuntime.BasicRuntime;

namespace Tests.MelnoNoBasicRuntime
{
    // The display settings offer the runtime's backgrounds; choosing one closes the current one
    // and loads the chosen one (its effect, texture and sky dome).
    public class EnvironmentTests : ModelFolderTest
    {
        [Fact]
        public void EachBackgroundLoadsWhenChosen()
        {
            Exception failure;
            Runtime runtime = OpenedModel.Open(SmallModelWriter.Write(_dir), r => true, out failure);
            try
            {
                Assert.Null(failure);
                EnvironmentManager manager = runtime.EnvironmentManager;
                Assert.Equal(new[] { "Atmosphere", "Clouds" }, manager.Environments.Select(e => e.GetType().Name));
                foreach (var environment in manager.Environments.Reverse())
                {
                    manager.CurrentEnvironment = environment;
                    Assert.Same(environment, manager.CurrentEnvironment);
                }
            }
            finally
            {
                if (runtime != null)
                    runtime.Dispose();
            }
        }
    }
}
