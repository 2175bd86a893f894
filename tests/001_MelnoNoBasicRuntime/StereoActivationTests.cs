using MelnoNo.BasicRuntime.Services;
using Tests.MelnoNoBasicRuntime.Semantic;
using Xunit;

namespace Tests.MelnoNoBasicRuntime
{
    /// <summary>Stereo view: activating it on the sample model (which grants it) loads its combining effect.</summary>
    public class StereoActivationTests
    {
        [Fact]
        public void StereoTurnsOnForTheSampleModel()
        {
            bool bActive = false;
            SampleModelSemantic.Run(runtime =>
            {
                StereoService stereo = runtime.Model.ServiceManager.ActivateService<StereoService>();
                stereo.Active = true;
                bActive = stereo.Active;
                return true;
            });
            Assert.True(bActive);
        }
    }
}
