using Akavache;
using System;
using System.Collections.Generic;
using Footprints.Payload.REST;
using System.Threading.Tasks;

namespace Footprints.Core.Services
{
	/// <summary>
	/// Keeps the current user as a single object in the blob cache under the configured key and
	/// expiry.
	/// </summary>
	public class UserRegistry
	{
		IBlobCache _cache;
		CacheConfig _registryConfig;
		public UserRegistry(IBlobCache cache, CacheConfig registryConfig)
		{
			_cache = cache;
			_registryConfig = registryConfig;
		}

		/// <summary>
		/// Returns the current user
		/// </summary>
		/// <returns>The current user.</returns>
		public async Task<IQuerySetOne<User>> GetCurrentUserAsync()
		{
			try
			{
				// A missing key surfaces as KeyNotFoundException and yields an empty query set;
				// other errors propagate.
				var user = await _cache.GetObject<User>(_registryConfig.Key);

				return QuerySet.One(user);                            
			}
			catch (KeyNotFoundException ex)
			{
				// Means that no registry is present. Not an exception
				return QuerySet.One<User>(null);
			}
		}

		/// <summary>
		/// stores the current user
		/// </summary>
		/// <returns>The result of the store operation.</returns>
		/// <param name="user">User.</param>
		public async Task<Result<None>> StoreCurrentUserAsync(User user)
		{
			try
			{
				// Replaces any stored user and resets the expiry; failures come back inside the
				// Result.
				await _cache.InsertObject<User>(_registryConfig.Key, user, _registryConfig.Expiration);

				return Result<None>.True(None.Instance);
			}
			catch (Exception ex)
			{
				return Result<None>.False(ex);
			}
		}

	}
}
