using System;
using System.Net.Http;
using System.Threading.Tasks;
using Footprints.Payload.REST;

namespace Footprints.Core.API
{
	public class LookupAPI
	{
		/// <summary>
		/// Gets the lookup async.
		/// </summary>
		/// <returns>The lookup async.</returns>
		public async Task<Lookup> GetLookupAsync()
		{

			using( var client = HttpClientExtensions.Instance() )
			{
				// The trailing slash is part of the requested path.
				return await client.GetJsonAsync<Lookup>("v2/lookup/").ConfigureAwait(false);
			}
		}
	}
}
