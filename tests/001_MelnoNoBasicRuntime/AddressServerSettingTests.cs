/*
 * Writes a two-row address CSV into a fresh folder, starts the replacement address server on it
 * and points the shared default viewer settings' AddressSearchUrl at that server's port. A search
 * for "Schulweg 3" must then yield exactly one formatted result. A reverse lookup at the first
 * row's coordinates must report road "Lindenstraße" and city "Modellstadt". The finally block
 * clears the setting and stops the server whether or not an assert failed.
 */
using System.Linq;
using System.Threading;
using CityViewer.XML.Settings;
using MelnoNo.BasicRuntime.Services;
using Shared.Classes;
using Stubs.Servers;
using Xunit;

namespace Tests.MelnoNoBasicRuntime
{
    /// <summary>
    /// The address search and the address info ask the geocoder that the viewer settings'
    /// AddressSearchUrl names: here the replacement address server with its own address file.
    /// </summary>
    public class AddressServerSettingTests
    {
        [Fact]
        public void SearchAndAddressInfoAskTheAddressSearchUrlOfTheSettings()
        {
            string file = System.IO.Path.Combine(Tests.Ui.NewFolder(), "addresses.csv");
            System.IO.File.WriteAllLines(file, new[]
            {
                "road;house_number;postcode;city;country;lat;lon",
                "Lindenstraße;1;12345;Modellstadt;Deutschland;50.53272;6.88483",
                "Schulweg;3;12345;Modellstadt;Deutschland;50.53228;6.88555"
            }, System.Text.Encoding.UTF8);
            // Port 0 is passed; the port that is actually used is read back from server.Port to
            // build the URL.
            var server = new AddressServer(0, file);
            server.Start();
            ViewerSettings.GetDefaultInstance().AddressSearchUrl = "http://127.0.0.1:" + server.Port;
            try
            {
                var service = new WebAddressSearchService(null);
                var done = new ManualResetEvent(false);
                WebAddressSearchService.SearchResultArgs result = null;
                // The event may arrive on another thread, so the handler stores the result and
                // signals; WaitOne returning false after 10 s fails the test instead of hanging
                // it.
                service.AddressResultReady += (s, e) => { result = e; done.Set(); };
                service.StartSearch("Schulweg 3", new WebAddressSearchService.AddressSearchOsm());
                Assert.True(done.WaitOne(10000));
                Assert.Null(result.Exception);
                Assert.Equal("Schulweg 3, 12345 Modellstadt, Deutschland", Assert.Single(result.Results).ToString());

                // the street under the camera at the sample model's centre (UTM 32N 350100 5600000)
                var info = new OsmAddressInfoService.AddressSearchOsm(6.88483, 50.53272);
                OsmAddressInfoService.AddressInfoArgs args = null;
                var ready = new ManualResetEvent(false);
                // Longitude comes first here (6.88483, 50.53272), the reverse of the CSV's lat;lon
                // order; these are the Lindenstraße row's values.
                info.GetAddressInfo(6.88483, 50.53272, (s, e) => { args = e; ready.Set(); }, true);
                Assert.True(ready.WaitOne(10000));
                Assert.Null(args.Exception);
                Assert.Equal("Lindenstraße", args.Info.Single(p => p.value1 == "road").value2);
                Assert.Equal("Modellstadt", info.City);
            }
            finally
            {
                ViewerSettings.GetDefaultInstance().AddressSearchUrl = null;
                server.Stop();
            }
        }
    }
}
