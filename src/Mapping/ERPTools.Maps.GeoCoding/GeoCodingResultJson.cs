/*
 * Mirrors one JSON search result with coordinates as strings; boundingbox starts empty, so an
 * entry without one converts with no bounds.
 */
using System.Collections.Generic;

namespace valmetra.Maps.GeoCoding
{
    public class GeoCodingResultJson
    {
        public string display_name { get; set; }
        public string lat { get; set; }
        public string lon { get; set; }
        public List<string> boundingbox { get; set; } = new List<string>();
    }
}
