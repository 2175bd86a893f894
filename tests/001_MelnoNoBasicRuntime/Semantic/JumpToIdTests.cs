using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.BasicRuntime.Services;
using Xunit;

namespace Tests.MelnoNoBasicRuntime.Semantic
{
    /// <summary>
    /// jumptoID= on the command line: SearchAndHighlightID reads the building's box from the sample
    /// model's basic database and puts the camera in front of it, so that the middle of the view
    /// shows that building.
    /// </summary>
    public class JumpToIdTests
    {
        [Fact]
        public void CameraLooksAtTheBuildingOfTheId()
        {
            SearchAndHighlightID search = null;
            string strPicked = null;
            int iTicks = 0;
            SampleModelSemantic.Run(runtime =>
            {
                if (search == null)
                {
                    search = new SearchAndHighlightID(runtime, runtime.Model);
                    search.SearchAndHighlight("tower-4", "tower-4", false);
                    return false;
                }
                if (iTicks++ < 20)
                    return false;
                var svc = runtime.Model.ServiceManager.ActivateService<ObjectPropertyService>();
                var viewport = runtime.Device.Viewport;
                float fDistance;
                var oId = runtime.Model.TestCollision(viewport.Width / 2, viewport.Height / 2, new MelnoNo.BasicRuntime.Domain.CollisionParam(true, false, false), out fDistance);
                strPicked = oId == null ? null : svc.GetObjectIdString(oId);
                return true;
            });
            Assert.Equal("tower-4", strPicked);
        }
    }
}
