using System.Collections.Generic;
using System.Linq;
using MelnoNo.BasicRuntime.Services;
using Xunit;

namespace Tests.MelnoNoBasicRuntime.Semantic
{
    /// <summary>
    /// The address search of the sample model (a Y-up model, whose model X runs against the geo X)
    /// lists the three houses of "Lin..." with the boxes of the basic database, each the right way
    /// round, as the address search window shows and jumps to them.
    /// </summary>
    public class AddressSearchBoxTests
    {
        [Fact]
        public void StreetSearchGivesBoxesTheRightWayRound()
        {
            IList<AddressSearchService.AddressSearchResult> results = null, numbered = null, quoted = null;
            AddressSearchService svc = null;
            bool bFetched = false;
            SampleModelSemantic.Run(runtime =>
            {
                if (svc == null)
                {
                    svc = runtime.Model.ServiceManager.ActivateService<AddressSearchService>();
                    svc.DataFetched += (s, e) => bFetched = true;
                    svc.FetchData(SampleModelSemantic.Url);
                    return false;
                }
                if (!bFetched)
                    return false;
                results = svc.SearchStreet(SampleModelSemantic.Url, "Lin*", null, null);
                numbered = svc.SearchStreetAndNumber(SampleModelSemantic.Url, "Lin*", "3", null, null);
                // A double quote in the search text is a character like any other, and no street has one.
                quoted = svc.SearchStreetAndNumber(SampleModelSemantic.Url, "Lin\"*", "1", null, null);
                return true;
            });
            Assert.NotNull(results);
            Assert.Equal(new[] { "1", "3", "5" }, results.Select(r => r.HouseNumber).OrderBy(n => n));
            var townHall = results.Single(r => r.HouseNumber == "1");
            Assert.Equal("Lindenstrasse", townHall.Street);
            Assert.Equal("house-1", townHall.Id);
            Assert.InRange(townHall.BoundingBox.Width, 15f, 15.1f);
            Assert.Equal(350062.5m, decimal.Round(townHall.BoundingBox.Center.Geo.X, 1));
            Assert.Equal("3", Assert.Single(numbered).HouseNumber);
            Assert.Empty(quoted);
        }
    }
}
