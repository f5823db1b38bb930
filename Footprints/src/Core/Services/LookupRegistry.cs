using Akavache;

using System;
using System.Threading.Tasks;
using Footprints.Payload.REST;


namespace Footprints.Core.Services
{
	/// <summary>
	/// Keeps a single Lookup object in the blob cache under the configured key and expiry.
	/// </summary>
	public class LookupRegistry
	{
		IBlobCache _cache;
		CacheConfig _registryConfig;
		public LookupRegistry(IBlobCache cache, CacheConfig registryConfig)
		{
			_cache = cache;
			_registryConfig = registryConfig;
		}

		/// <summary>
		/// Returns the registry.
		/// </summary>
		/// <returns>The registry.</returns>
		public async Task<IQuerySetOne<Lookup>> GetRegistryAsync()
		{
			try
			{
				// A missing key surfaces as KeyNotFoundException, which is caught below; any other
				// error propagates to the caller.
				var registry = await _cache.GetObject<Lookup>(_registryConfig.Key);

				return QuerySet.One(registry);                            
			}
			catch (System.Collections.Generic.KeyNotFoundException ex)
			{
				// Means that no registry is present. Not an exception
				return QuerySet.One<Lookup>(null);
			}
		}

		/// <summary>
		/// Stores the registry.
		/// </summary>
		/// <returns>The result of the store operation.</returns>
		/// <param name="lookup">Lookup.</param>
		public async Task<Result<None>> StoreAsync(Lookup lookup)
		{
			try
			{
				// Overwrites any earlier entry under the same key and resets its expiry.
				await _cache.InsertObject<Lookup>(_registryConfig.Key, lookup, _registryConfig.Expiration);

				return Result<None>.True(None.Instance);
			}
			catch (Exception ex)
			{
				// Errors are returned inside the Result rather than thrown.
				return Result<None>.False(ex);
			}
		}

	}
}
