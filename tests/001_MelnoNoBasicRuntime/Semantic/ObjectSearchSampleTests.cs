using System.Collections.Generic;
using System.Linq;
using MelnoNo.BasicRuntime.Semantic;
using MelnoNo.BasicRuntime.Semantic.Databases;
using MelnoNo.BasicRuntime.Services;
using Xunit;

namespace Tests.MelnoNoBasicRuntime.Semantic
{
    /// <summary>
    /// The object search finds a building of the sample model by an attribute (its name) and gives
    /// it the box of the basic database, which the search window zooms to.
    /// </summary>
    public class ObjectSearchSampleTests
    {
        [Fact]
        public void SearchByNameFindsTheLibraryWithItsBox()
        {
            IList<QueryResult> results = null;
            ObjectSearchService svc = null;
            int iFetched = 0;
            SampleModelSemantic.Run(runtime =>
            {
                if (svc == null)
                {
                    svc = runtime.Model.ServiceManager.ActivateService<ObjectSearchService>();
                    svc.DataFetched += (s, e) => iFetched++;
                    svc.FetchData(SampleModelSemantic.Url);
                    return false;
                }
                if (iFetched == 0)
                    return false;
                SemanticMetadata name = svc.Metadata(SampleModelSemantic.Url).Single(m => m.ColumnName == "Name");
                results = svc.Search("$0 like \"Lib*\"", SampleModelSemantic.Url, new List<SemanticMetadata> { name });
                return true;
            });
            Assert.NotNull(results);
            QueryResult library = Assert.Single(results);
            Assert.Equal("house-2", library.Id);
            Assert.NotNull(library.BoundingBox);
            Assert.InRange(library.BoundingBox.Height, 20f, 20.1f);
        }
    }
}
