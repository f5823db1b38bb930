/*
 * Supplies lookup data, reading the cached copy through LookupRegistry first. It fetches from the
 * remote API only when nothing is cached or a refresh is forced, then caches what it fetched.
 */
using ReactiveUI;
using Footprints.Core.API;
using Footprints.Payload.REST;
using System.Threading.Tasks;
using System;

namespace Footprints.Core.Services
{
	public class LookupService
	{
		LookupRegistry _registry;
		Footprints.Core.API.LookupAPI _lookupAPI;
		Sensors _sensors;

		public LookupService(LookupRegistry registry, Sensors sensors)
		{
			_registry = registry;
			_lookupAPI = new Footprints.Core.API.LookupAPI();
			_sensors = sensors;
		}



		/// <summary>
		/// Returns the cached lookups, or retrieves them from the server
		/// </summary>
		/// <returns>The lookups.</returns>
		public async Task<Lookup> GetLookupsAsync(bool forceRemoteRefresh = false)
		{
			// This read sits outside the try below, so only connectivity, fetch and store errors
			// fall back to an empty Lookup.
			var result = await _registry.GetRegistryAsync();
			if(result.IsFound && !forceRemoteRefresh) 
			{
				return result.Item;
			}

			try
			{
				var hasConnection = await _sensors.GetConnectivityAsync();
				if(!hasConnection.Value.IsOK) 
				{
					return new Lookup();
				}
				var lookupData = await _lookupAPI.GetLookupAsync();
				if(lookupData == null) 
				{
					return new Lookup();
				}
				// The store result is not checked, so the fetched data is returned even when
				// caching it fails.
				await _registry.StoreAsync(lookupData);
				return lookupData;
			}
			catch(Exception)
			{
				return new Lookup();
			}
		}
	}
}
