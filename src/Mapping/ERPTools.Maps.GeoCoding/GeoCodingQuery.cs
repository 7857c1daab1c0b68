/*
 * Holds the structured address parts that the example and tests pass to GeoCoder.GeoCode.
 */
namespace valmetra.Maps.GeoCoding
{
    public class GeoCodingQuery
    {
        public string Street { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
    }
}
