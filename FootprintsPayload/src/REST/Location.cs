/*
 * Defines the location shapes sent over REST. Coordinate is a lat/lng pair. The abstract base
 * holds a name, a coordinate and shape fields, and two location kinds build on it: one carries
 * feature class, feature code and country flags, the other is typed by LocationType and may link
 * by GeoNameId. Location wraps an optional GeoName entry. LocationSummary and GeoCountry are flat
 * forms with separate latitude and longitude floats.
 */
namespace Footprints.Payload.REST
{
    using System;

    public class Coordinate
    {
        public float Lat { get; set; }
        public float Lng { get; set; }
    }

    public abstract class AbstractLocation
    {
        public string Name { get; set; }
        public Coordinate Coordinate { get; set; }
        public string ShapeType { get; set; }
        public string ShapeData { get; set; }
    }

    public class GeoNameLocation : AbstractLocation
    {
        /// <summary>
        /// Nullable, unlike AlternateLocation.Id, so this id may be absent.
        /// </summary>
        public int? Id { get; set; }
        [Optional]
        public string Description { get; set; }
        public string FeatureClass { get; set; }
        public string FeatureCode { get; set; }
        public string CountryCode { get; set; }
        public bool IsCountry { get; set; }
        public bool IsGeoShape { get; set; }
    }

    public class AlternateLocation : AbstractLocation
    {
        public int Id { get; set; }
        public LocationType Type { get; set; }
        [Optional]
        public int? GeoNameId { get; set; }
        public string CountryCode { get; set; }
    }

    /// <summary>
    /// Only holds an optional GeoNameLocation. LocationAnswer and SegmentAnswer carry their
    /// location values through this wrapper.
    /// </summary>
    public class Location
    {
        [Optional]
        public GeoNameLocation GeoName { get; set; }
    }

    public class LocationSummary
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public float Latitude { get; set; }
        public float Longitude { get; set; }
        public string CountryCode { get; set; }
        public bool IsCountry { get; set; }
    }

    public class GeoCountry
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public float Latitude { get; set; }
        public float Longitude { get; set; }
    }    
}
