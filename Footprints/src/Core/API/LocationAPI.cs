/*
 * Fetches location summaries for one country code through a GET on v2/location, using a client
 * disposed after the request.
 */
using System;
using System.Net.Http;
using Footprints.Payload.REST;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Footprints.Core.API
{
	public class LocationAPI
	{
		public async Task<List<LocationSummary>> GetCountryLocationsProxyAsync(string countryCode)
		{
			using (var client = HttpClientExtensions.Instance()) {
				var results = await client.GetJsonAsync<List<LocationSummary>>( "v2/location?CountryCodes="+countryCode);
				return results;
			}
		}
	}
}
