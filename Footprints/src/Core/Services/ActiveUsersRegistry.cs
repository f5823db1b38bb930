/*
 * Reads and writes one UserCollection in the blob cache under the key and expiration from the
 * given CacheConfig. A read maps a missing entry to a query set holding null. A write turns any
 * failure into a false Result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Footprints.Payload.REST;

namespace Footprints.Core.Services
{
    public class ActiveUsersRegistry
    {
        private IBlobCache _cache;
        private CacheConfig _registryConfig;

        private string Key {
            get {
                return _registryConfig.Key;
            }
        }

        public ActiveUsersRegistry (IBlobCache cache, CacheConfig registryConfig)
        {
            _cache = cache;
            _registryConfig = registryConfig;
        }

        /// <summary>
        /// Gets the active users registry
        /// </summary>
        public async Task<IQuerySetOne<UserCollection>> GetCollectionAsync ()
        {
            try {
                // Akavache throws KeyNotFoundException when the key is absent or expired. Other
                // exceptions are not caught and reach the caller.
                var collection = await _cache.GetObject<UserCollection> (Key);
                return QuerySet.One<UserCollection> (collection);
            } catch (KeyNotFoundException) {
                return QuerySet.One<UserCollection> (null);
            }
        }

        public async Task<Result<None>> StoreAsync (UserCollection users)
        {
            try {
                await _cache.InsertObject (Key, users, _registryConfig.Expiration);
                
                return Result<None>.True (None.Instance);
            } catch (Exception ex) {
                return Result<None>.False (ex);
            }
        }
    }
}
