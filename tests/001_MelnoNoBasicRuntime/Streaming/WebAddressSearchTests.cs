using System.IO;
using System.Text;
using System.Threading;
using MelnoNo.BasicRuntime.Services;
using Stubs.Servers;
using Xunit;

namespace Tests.MelnoNoBasicRuntime.Streaming
{
    // The web address search as the address search tool starts it: the request goes out on its own
    // thread, the answer is read into results, and the results are handed to AddressResultReady.
    public class WebAddressSearchTests
    {
        /// <summary>
        /// The service's own provider, asking the replacement server: the provider's address is a
        /// constant (https://nominatim.openstreetmap.org) that no setting names, so only it is swapped.
        /// </summary>
        private class LocalOsm : WebAddressSearchService.AddressSearchOsm
        {
            private readonly int _iPort;

            public LocalOsm(int iPort)
            {
                _iPort = iPort;
            }

            protected override string GenerateRequestUrl(string strAddress)
            {
                return base.GenerateRequestUrl(strAddress).Replace(BaseURL, "http://127.0.0.1:" + _iPort);
            }
        }

        [Fact]
        public void SearchFindsTheAddressesThatMatchTheQuery()
        {
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[]
            {
                "road;house_number;postcode;city;lat;lon",
                "Hauptstraße;5;34117;Kassel;51.3161;9.4983",
                "Hauptstraße;5;37073;Göttingen;51.533;9.935",
                "Bahnhofstraße;2;34117;Kassel;51.3185;9.4893"
            }, Encoding.UTF8);
            var server = new AddressServer(0, file);
            server.Start();
            try
            {
                var service = new WebAddressSearchService(null);
                var done = new ManualResetEvent(false);
                WebAddressSearchService.SearchResultArgs result = null;
                service.AddressResultReady += (s, e) => { result = e; done.Set(); };

                service.StartSearch("Hauptstraße 5, Kassel", new LocalOsm(server.Port));

                Assert.True(done.WaitOne(10000));
                Assert.Null(result.Exception);
                WebAddressSearchService.SearchResult found = Assert.Single(result.Results);
                Assert.Equal("Hauptstraße 5, 34117 Kassel", found.ToString());
                Assert.Equal(51.3161, found.value1, 6);
                Assert.Equal(9.4983, found.value2, 6);
            }
            finally
            {
                server.Stop();
                File.Delete(file);
            }
        }
    }
}
