/*
 * Builds and queries location data held in a Realm database. GetMenaCountries pairs a fixed table
 * of country codes and names with a count of the stored Location objects for each code. The Search
 * methods return matching Location lists wrapped in a Result. GetRestLocation and GetLocation
 * convert between a stored Location and the nested REST payload shape. Every query method takes
 * its Realm from the caller, so the class itself holds no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ReactiveUI;

using Realms;

using Footprints.Core.Services.ViewModel;

namespace Footprints.Core.Services
{
	public class LocationService
	{
		/// <summary>
		/// Builds a fresh list on every call, in the table's order, and fills each entry's
		/// LocationCount and IsAvailable from the given realm.
		/// </summary>
		public List<MenaCountry> GetMenaCountries(Realm realm)
		{
			// Some codes appear on more than one entry: Sao Tome and Principe share ST, Ascension
			// and St. Helena share SH, Congo, The Democratic Republic Of The and Zaire share CD,
			// and Tanzania and Zanzibar share TZ. The count below matches on code alone, so both
			// entries of such a pair get the same LocationCount.
			var countries = new List<MenaCountry>
			{
				new MenaCountry("AF", "Afghanistan"),
				new MenaCountry("DZ", "Algeria"),
				new MenaCountry("AO", "Angola"),
				new MenaCountry("SH","Ascension"),
				new MenaCountry("AZ","Azerbaijan"),
				new MenaCountry("BH","Bahrain"),
				new MenaCountry("BJ", "Benin"),
				new MenaCountry("BW","Botswana"),
				new MenaCountry("BF","Burkina Faso"),
				new MenaCountry("BI","Burundi"),
				new MenaCountry("CM","Cameroon"),
				new MenaCountry("CV","Cape Vede Islands"),
				new MenaCountry("CF","Central African Republic"),
				new MenaCountry("TD","Chad"),
				new MenaCountry("KM","Comoros"),
				new MenaCountry("CG","Congo"),
				new MenaCountry("CD","Congo, The Democratic Republic Of The"),
				new MenaCountry("CI","Côte d'Ivoire"),
				new MenaCountry("DJ","Djibouti"),
				new MenaCountry("EG","Egypt"),
				new MenaCountry("CQ","Equatorial Guinea"),
				new MenaCountry("ER","Eritrea"),
				new MenaCountry("ET","Ethiopia"),
				new MenaCountry("GA","Gabon Republic"),
				new MenaCountry("GM","Gambia"),
				new MenaCountry("GH","Ghana"),
				new MenaCountry("GN","Guinea"),
				new MenaCountry("GW","Guinea-Bissau"),
				new MenaCountry("GR","Greece"),
				new MenaCountry("IR","Iran, Islamic Republic Of"),
				new MenaCountry("IQ","Iraq"),
				new MenaCountry("IL","Israel"),
				new MenaCountry("IT","Italy"),
				new MenaCountry("JO","Jordan"),
				new MenaCountry("KE","Kenya"),
				new MenaCountry("KW","Kuwait"),
				new MenaCountry("LB","Lebanon"),
				new MenaCountry("LS","Lesotho"),
				new MenaCountry("LR","Liberia"),
				new MenaCountry("LY","Libya"),
				new MenaCountry("MG","Madagascar"),
				new MenaCountry("MW","Malawi"),
				new MenaCountry("ML","Mali"),
				new MenaCountry("MR","Mauritania"),
				new MenaCountry("MU","Mauritius"),
				new MenaCountry("YT","Mayotte Island"),
				new MenaCountry("MA","Morocco"),
				new MenaCountry("MZ","Mozambique"),
				new MenaCountry("NA","Namibia"),
				new MenaCountry("NE","Niger"),
				new MenaCountry("NG","Nigeria"),
				new MenaCountry("OM","Oman"),
				new MenaCountry("PK","Pakistan"),
				new MenaCountry("PS","Palestine, State Of"),
				new MenaCountry("ST","Principe"),
				new MenaCountry("QA","Qatar"),
				new MenaCountry("RE","Reunion Island"),
				new MenaCountry("RW","Rwanda"),
				new MenaCountry("ST","Sao Tome"),
				new MenaCountry("SA","Saudi Arabia"),
				new MenaCountry("SN","Senegal"),
				new MenaCountry("SC","Seychelles"),
				new MenaCountry("SL","Sierra Leone"),
				new MenaCountry("SO","Somalia"),
				new MenaCountry("ZA","South Africa"),
				new MenaCountry("SS","South Sudan"),
				new MenaCountry("SH","St. Helena"),
				new MenaCountry("SD","Sudan"),
				new MenaCountry("SZ","Swaziland"),
				new MenaCountry("SY","Syrian Arab Republic"),
				new MenaCountry("TZ","Tanzania"),
				new MenaCountry("TG","Togo"),
				new MenaCountry("TN","Tunisia"),
				new MenaCountry("TR","Turkey"),
				new MenaCountry("TM","Turkmenistan"),
				new MenaCountry("UG","Uganda"),
				new MenaCountry("AE","United Arab Emirates"),
				new MenaCountry("YE","Yemen"),
				new MenaCountry("CD","Zaire"),
				new MenaCountry("ZM","Zambia"),
				new MenaCountry("TZ","Zanzibar"),
				new MenaCountry("ZW","Zimbabwe"),
			};
			// If any query throws, the loop stops and the exception is discarded. Entries already
			// visited keep their counts, later ones keep whatever values MenaCountry's constructor
			// set, and the list is still returned.
			try
			{
				foreach (var country in countries)
				{
					// Runs a separate count over all stored locations for each country, matching
					// CountryCode exactly. For example, three Location rows with code KE give
					// Kenya a LocationCount of 3.
					country.LocationCount = realm.All<Location>().Count(x => x.CountryCode == country.Code);
					// A country is available only when at least one stored location carries its
					// code.
					country.IsAvailable = country.LocationCount > 0;
				}
			}
			catch (Exception ex)
			{
			}
			return countries;
		}

		/// <summary>
		/// Builds the same fixed list of codes anew on each call. CD and TZ are each added twice,
		/// so a caller that needs distinct codes has to remove the duplicates itself.
		/// </summary>
		public List<string> GetTestCodes()
		{
			var codes = new List<string>();
			codes.Add("DZ");
			codes.Add("AO");
			codes.Add("BJ");
			codes.Add("BW");
			codes.Add("BF");
			codes.Add("BI");
			codes.Add("CM");
			codes.Add("CV");
			codes.Add("CF");
			codes.Add("TD");
			codes.Add("KM");
			codes.Add("CG");
			codes.Add("CD");
			codes.Add("CI");
			codes.Add("DJ");
			codes.Add("EG");
			codes.Add("CQ");
			codes.Add("ER");
			codes.Add("ET");
			codes.Add("GA");
			codes.Add("GM");
			codes.Add("GH");
			codes.Add("GN");
			codes.Add("GW");
			codes.Add("IQ");
			codes.Add("KE");
			codes.Add("LS");
			codes.Add("LR");
			codes.Add("LY");
			codes.Add("MG");
			codes.Add("MW");
			codes.Add("ML");
			codes.Add("MR");
			codes.Add("MU");
			codes.Add("MA");
			codes.Add("MZ");
			codes.Add("NA");
			codes.Add("NE");
			codes.Add("NG");
			codes.Add("PS");
			codes.Add("RW");
			codes.Add("SN");
			codes.Add("SC");
			codes.Add("SL");
			codes.Add("SO");
			codes.Add("ZA");
			codes.Add("SS");
			codes.Add("SZ");
			codes.Add("SY");
			codes.Add("TZ");
			codes.Add("TG");
			codes.Add("TN");
			codes.Add("UG");
			codes.Add("CD");
			codes.Add("ZM");
			codes.Add("TZ");
			codes.Add("ZW");





			return codes;
		}


		/// <summary>
		/// Matches locations whose Name starts with text, ignoring case under ordinal comparison,
		/// so "cai" finds "Cairo". All matches are materialised into a list. Any exception from the
		/// query becomes a failed Result that carries the exception message.
		/// </summary>
		public Result<List<Location>> Search(Realm realm, string text, int limit = 20)
		{
			try
			{
				return Result<List<Location>>.True(realm.All<Location>()
							.Where(x => x.Name.StartsWith(text, StringComparison.OrdinalIgnoreCase))
							.ToList());
			}
			catch (Exception ex)
			{
				return Result<List<Location>>.False(ex.Message);
			}
		}

		/// <summary>
		/// Requires both an exact, case-sensitive name match and an exact country code, so the same
		/// place name in two countries is told apart.
		/// </summary>
		public Result<List<Location>> SearchExact(Realm realm, string text, string countryCode, int limit = 20)
		{
			try
			{
				return Result<List<Location>>.True(realm.All<Location>()
							.Where(x => x.Name == text && x.CountryCode == countryCode)
							.ToList());
			}
			catch (Exception ex)
			{
				return Result<List<Location>>.False(ex.Message);
			}
		}

		/// <summary>
		/// Unlike the overload that takes a country code, this one compares names ignoring case and
		/// searches every country, so it can return several locations that share a name.
		/// </summary>
		public Result<List<Location>> SearchExact(Realm realm, string text, int limit = 20)
		{
			try
			{
				return Result<List<Location>>.True(realm.All<Location>()
							.Where(x => x.Name.Equals(text, StringComparison.OrdinalIgnoreCase))
							.ToList());
			}
			catch (Exception ex)
			{
				return Result<List<Location>>.False(ex.Message);
			}
		}



        /// <summary>
        /// Copies the stored fields into a nested GeoName payload. A Coordinate object is always
        /// created, so passing the result to GetLocation restores latitude and longitude.
        /// </summary>
        public Payload.REST.Location GetRestLocation(Location location)
		{
            var r = new Payload.REST.Location()
            {
                GeoName = new Payload.REST.GeoNameLocation()
                {
                    Id = location.Id,
                    Name = location.Name,
                    IsCountry = location.IsCountry,
                    CountryCode = location.CountryCode,
                    Coordinate = new Payload.REST.Coordinate()
                    {
                        Lat = location.Latitude,
                        Lng = location.Longitude,
                    }
                }
            };
            return r;
        }

        public Location GetLocation(Payload.REST.Location restLocation)
        {
            // Reverses GetRestLocation. The GeoName must be present, and its Id is read through
            // Value.
            var g = restLocation.GeoName;
            var l = new Location()
            {
                Id = g.Id.Value,
                Name = g.Name,
                CountryCode = g.CountryCode,
                IsCountry = g.IsCountry,
            };
            // When the payload has no coordinate, Latitude and Longitude keep the values a new
            // Location starts with.
            if (g.Coordinate != null)
            {
                l.Latitude = g.Coordinate.Lat;
                l.Longitude = g.Coordinate.Lng;
            }
            return l;
        }
    }
}
