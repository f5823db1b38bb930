/*
 * Names a location type and pairs it with a feature class and feature code, the same pair
 * GeoNameLocation carries.
 */
namespace Footprints.Payload.REST
{
    public class LocationType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string GeoNameFeatureClass { get; set; }
        public string GeoNameFeatureCode { get; set; }
    }
}
