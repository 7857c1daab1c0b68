/*
 * Tests GeoCodingResult.Convert on hand-built JSON objects and GeoCoder.GeoCode against the stub
 * search service. The static constructor runs before the first test, starting the stub on port
 * 8531 and making it the default web proxy.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using valmetra.Maps.GeoCoding;
using Xunit;

namespace valmetra.Maps.GeoCoding.Tests
{
    public class GeoCodingTests
    {
        static GeoCodingTests()
        {
            Nominatim.Start(8531);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:8531");
        }

        [Fact]
        public void ConvertKeepsOrderAndFields()
        {
            var results = GeoCodingResult.Convert(new List<GeoCodingResultJson>
            {
                new GeoCodingResultJson { display_name = "A", lat = "1", lon = "2", boundingbox = new List<string> { "0", "1", "2", "3" } },
                new GeoCodingResultJson { display_name = "B", lat = "3", lon = "4" }
            });
            // Output order follows input order, and the entry without a bounding box contributes
            // no bounds.
            Assert.Equal(new[] { "A 1 2 0 1 2 3", "B 3 4" }, results.ConvertAll(r => string.Join(" ", new[] { r.DisplayName, r.Lat, r.Lon }.Concat(r.Boundries))));
        }

        [Fact]
        public void FreeTextFindsFirstMatch()
        {
            var berlin = GeoCoder.GeoCode("berlin");
            Assert.Equal(("Berlin, Deutschland", "52.5173885", "13.3951309"), (berlin.DisplayName, berlin.Lat, berlin.Lon));
            Assert.Equal(new[] { "52.3382448", "52.6755087", "13.0883450", "13.7611609" }, berlin.Boundries);
            // The stub splits on spaces and commas, so both Wien and Österreich must appear in the
            // row.
            Assert.Equal("Wien, Österreich", GeoCoder.GeoCode("Wien, Österreich").DisplayName);
            Assert.Equal("", GeoCoder.GeoCode("Atlantis").DisplayName);
        }

        [Fact]
        public void QueryFindsAddress()
        {
            // The empty Country must not narrow the search, since the expected hit still names
            // Deutschland.
            var result = GeoCoder.GeoCode(new GeoCodingQuery { Street = "Marienplatz 8", City = "München", Country = "" });
            Assert.Equal(("Marienplatz 8, 80331, München, Deutschland", "48.1373968", "11.5754660"), (result.DisplayName, result.Lat, result.Lon));
            var blank = GeoCoder.GeoCode(new GeoCodingQuery { Street = " " });
            Assert.Equal(("-1", "-1"), (blank.Lat, blank.Lon));
        }

        [Fact]
        public void ServerErrorIsRethrown()
        {
            // Empty text reaches the stub with no words or parameters and gets 400, and GeoCode
            // lets the WebException through.
            Assert.Throws<WebException>(() => GeoCoder.GeoCode(""));
        }

        [Fact]
        public void QueriesWaitForEachOther()
        {
            GeoCoder.GeoCode("Wien");
            var watch = Stopwatch.StartNew();
            // Calls are spaced at least a second apart, so this second call must wait.
            GeoCoder.GeoCode("Wien");
            Assert.True(watch.ElapsedMilliseconds >= 1000, watch.ElapsedMilliseconds + " ms");
        }
    }
}
