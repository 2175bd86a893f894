/*
 * Checks a right-click pick on the sample model. On the first tick the property service is
 * activated, its data fetch is started and the camera is aimed at house-1's box. Later ticks wait
 * until the data is available, project the box centre to a screen pixel and ask for the properties
 * there. The values are then checked by column name.
 */
using System.Collections.Generic;
using System.Linq;
using MelnoNo.BasicRuntime.Domain;
using MelnoNo.BasicRuntime.Geometry;
using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.BasicRuntime.Services;
using Shared.Classes;
using SlimMath;
using Xunit;

namespace Tests.MelnoNoBasicRuntime.Semantic
{
    /// <summary>
    /// A click on a building of the sample model (the pixel where house-1 lies) gives its properties
    /// from the semantic database through ObjectPropertyService, as the right-click menu asks them.
    /// </summary>
    public class ObjectPropertiesOfPickedBuildingTests
    {
        [Fact]
        public void PickedBuildingHasItsNameAndAddress()
        {
            IList<Pair<SemanticMetadata, object>> properties = null;
            IObjectId oId = null;
            ObjectPropertyService svc = null;
            int iTicks = 0;
            SampleModelSemantic.Run(runtime =>
            {
                if (svc == null)
                {
                    svc = runtime.Model.ServiceManager.ActivateService<ObjectPropertyService>();
                    svc.FetchData(SampleModelSemantic.Url);
                    Location loc;
                    Vector3 dir;
                    runtime.Camera.GetFocusBoxValues(SampleModelSemantic.House1, out loc, out dir);
                    runtime.Camera.Position = loc;
                    runtime.Camera.Direction = dir;
                    return false;
                }
                // The count only advances once the data is available, so the first two such ticks
                // (iTicks 0 and 1) still return false and the third one picks.
                if (!svc.IsDataAvailable(SampleModelSemantic.Url) || iTicks++ < 2)
                    return false;
                int iX, iY;
                runtime.Model.GetScreenCoordinates(SampleModelSemantic.House1.Center, out iX, out iY);
                BoundingBox3D bb;
                properties = svc.GetObjectProperties(iX, iY, out bb, out oId);
                return true;
            });
            Assert.NotNull(properties);
            // ToDictionary throws if two properties share a column name.
            var values = properties.ToDictionary(p => p.value1.ColumnName, p => p.value2);
            Assert.Equal("Town hall", values["Name"]);
            Assert.Equal("Lindenstrasse", values["Street"]);
            Assert.Equal("house-1", values["pkId"]);
            Assert.Equal(ObjectIdType.Building, oId.Type);
        }
    }
}
