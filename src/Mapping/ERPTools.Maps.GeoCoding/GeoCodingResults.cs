/*
 * Holds one geocoding hit, with coordinates kept as the strings received, and maps the JSON data
 * object onto it field by field. The list overload applies the single-item Convert to each element
 * in order.
 */
using System.Collections.Generic;

namespace valmetra.Maps.GeoCoding
{
    public class GeoCodingResult
    {
        public string DisplayName { get; set; } = string.Empty;
        public string Lat { get; set; } = string.Empty;
        public string Lon { get; set; } = string.Empty;
        /// <summary>
        /// Convert assigns the JSON bounding-box list itself, not a copy.
        /// </summary>
        public List<string> Boundries = new List<string>();

        public static GeoCodingResult Convert(GeoCodingResultJson json)
        {
            return new GeoCodingResult
            {
                DisplayName = json.display_name,
                Lat = json.lat,
                Lon = json.lon,
                Boundries = json.boundingbox
            };
        }

        public static List<GeoCodingResult> Convert(List<GeoCodingResultJson> json)
        {
            var result = new List<GeoCodingResult>();
            json.ForEach(x => result.Add(Convert(x)));
            return result;
        }
    }
}
