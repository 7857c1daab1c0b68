/*
 * Geocodes addresses through Nominatim. It accepts either a free-text string or structured address
 * fields, builds a search URL from them, downloads the JSON reply and returns the first match as a
 * GeoCodingResult. Both public entry points go through QueryOsm. QueryOsm calls Wait before each
 * download, and Wait uses a static timestamp shared by all callers to keep consecutive requests at
 * least 1100 ms apart. A structured query with no filled fields returns "-1" coordinates without
 * any request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

namespace valmetra.Maps.GeoCoding
{
    public class GeoCoder
    {
        /// <summary>
        /// Minimum gap between two requests; Wait sleeps for whatever part of it has not yet
        /// passed.
        /// </summary>
        private const int MIN_WAIT_MILLISECONDS = 1100;

        /// <summary>
        /// MinValue makes the first difference huge, so the first call never waits.
        /// </summary>
        private static DateTime _lastQueryTime = DateTime.MinValue;

        /// <summary>
        ///     Nimmt einen Suchstring und fragt OpenStreetMap nach Koordinaten ab
        ///     Wartet automatisch, um den BAN zu umgehen
        /// </summary>
        public static GeoCodingResult GeoCode(string query)
        {
            query = HttpUtility.UrlEncode(query);
            // Here the encoded text goes into the URL path instead of a query parameter.
            return QueryOsm("http://nominatim.openstreetmap.org/search/" + query + "?format=json");
        }

        /// <summary>
        ///     Nimmt GeoCodingQuery-Objekt mit Adressdaten und übergibt diese Adresse an OpenStreetMap
        ///     Wartet automatisch, um den BAN zu umgehen
        /// </summary>
        public static GeoCodingResult GeoCode(GeoCodingQuery query)
        {
            // Returned unchanged only when every field is blank, so "-1" means no request was
            // sent.
            var result = new GeoCodingResult
            {
                Lat = "-1",
                Lon = "-1"
            };

            // Each non-blank field adds "name=value&". For example, City "Bern" and Country "CH"
            // give "city=Bern&country=CH&" before the trailing "&" is trimmed.
            var apiCall = "";
            if (!string.IsNullOrWhiteSpace(query.City))
                apiCall += "city=" + HttpUtility.UrlEncode(query.City) + "&";
            if (!string.IsNullOrWhiteSpace(query.Street))
                apiCall += "street=" + HttpUtility.UrlEncode(query.Street) + "&";
            if (!string.IsNullOrWhiteSpace(query.PostalCode))
                apiCall += "postalcode=" + HttpUtility.UrlEncode(query.PostalCode) + "&";
            if (!string.IsNullOrWhiteSpace(query.Country))
                apiCall += "country=" + HttpUtility.UrlEncode(query.Country) + "&";

            apiCall = apiCall.TrimEnd('&');

            if (!string.IsNullOrWhiteSpace(apiCall))
                return QueryOsm("http://nominatim.openstreetmap.org/search?format=json&" + apiCall);

            return result;
        }

        private static GeoCodingResult QueryOsm(string query)
        {
            // An empty JSON array leaves this default with empty strings, which sets "no match"
            // apart from the "-1" of an empty query.
            var result = new GeoCodingResult();
            var client = new WebClient();
            client.Headers.Add("User-Agent", "valmetra-Client");

            // Auf verfügbaren Timeslot warten
            Wait();
            try
            {
                var response = JsonConvert.DeserializeObject<List<GeoCodingResultJson>>(
                    client.DownloadString(query));
                // Only the first hit is kept and any further matches are dropped.
                if (response.Any())
                    result = GeoCodingResult.Convert(response.First());
            }
            catch (Exception ex)
            {
                // The error body is read and discarded, and the bare throw rethrows the original
                // exception with its stack trace.
                if (ex is WebException webException && webException.Response != null)
                {
                    using (var reader = new StreamReader(webException.Response.GetResponseStream()))
                    {
                        reader.ReadToEnd();
                    }
                }

                throw;
            }
            finally
            {
                // Set even after a failure, so the next call still keeps the gap.
                _lastQueryTime = DateTime.Now;
            }

            return result;
        }

        private static void Wait()
        {
            var diff = DateTime.Now - _lastQueryTime;
            var milliseconds = Convert.ToInt64(Math.Round(diff.TotalMilliseconds, 0));
            // A negative difference, such as after a clock change, skips the sleep. Example: 300
            // ms since the last request gives a sleep of 800 ms.
            if (milliseconds >= 0 && milliseconds < MIN_WAIT_MILLISECONDS)
                Thread.Sleep(MIN_WAIT_MILLISECONDS - Convert.ToInt32(milliseconds));
        }
    }
}
