/*
 * Realm-persisted place records: a plain latitude/longitude pair, and a named geographic location
 * that can embed a coordinate and carry a shape type and serialized shape data.
 */
namespace Footprints.Core.Services.ViewModel
{
	public class Coordinate : Realms.RealmObject
	{
		public float Lat { get; set; }
		public float Lng { get; set; }
	}

	public class GeoNameLocation : Realms.RealmObject
	{
		public int? Id { get; set; }

		public string Description { get; set; }
		public string FeatureClass { get; set; }
		public string FeatureCode { get; set; }
		public string CountryCode { get; set; }
		public bool IsCountry { get; set; }
		public bool IsGeoShape { get; set; }
		public string Name { get; set; }
		public Coordinate Coordinate { get; set; }
		public string ShapeType { get; set; }
		public string ShapeData { get; set; }
	}

}
