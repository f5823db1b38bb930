/*
 * Keeps a single ErrorCollection in an Akavache blob cache under one configured key and
 * expiration. Errors are read, added, updated or deleted by loading that whole collection,
 * changing it in memory and writing all of it back. GetCollectionAsync is the shared entry point
 * for this. When the key is missing, it stores a new collection stamped with the UTC creation time
 * and then reads it back, so every caller works on a collection that is already stored.
 */
namespace Footprints.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Akavache;
    using Footprints.Payload;

    public class ErrorRegistry
    {
        IBlobCache _cache;
        CacheConfig _registryConfig;

        string Key
        {
            get { return _registryConfig.Key; }
        }

        public ErrorRegistry(IBlobCache cache, CacheConfig registryConfig)
        {
            _cache = cache;
            _registryConfig = registryConfig;
        }

        /// <summary>
        /// A missing key comes out of GetObject as KeyNotFoundException and is turned into a
        /// not-found query set, while any other exception still propagates.
        /// </summary>
        async Task<IQuerySetOne<ErrorCollection>> GetCollectionInternalAsync()
        {
            try
            {
                var collection = await _cache.GetObject<ErrorCollection>(Key);
                return QuerySet.One(collection);
            }
            catch (KeyNotFoundException)
            {
                return QuerySet.One<ErrorCollection>(null);
            }
        }

        /// <summary>
        /// On the creation path, a failed store is rethrown, and the collection is then reread so
        /// the caller gets the instance deserialized from the cache rather than the local object.
        /// </summary>
        public async Task<ErrorCollection> GetCollectionAsync()
        {
            var res = await GetCollectionInternalAsync();
            if (!res.IsFound)
            {
                var c = new ErrorCollection()
                {
                    DateCreated = Stamp.Utc,
                };
                var result = await StoreAsync(c);
                if (!result.IsTrue)
                    throw result.ExceptionObject;

                var createdRes = await GetCollectionInternalAsync();
                if (!createdRes.IsFound)
                    throw new Exception("Cannot find newly stored ErrorCollection");

                return createdRes.Item;
            }
            else
            {
                return res.Item;
            }
        }

        /// <summary>
        /// Exceptions from the insert are captured into a false Result instead of being thrown, and
        /// GetCollectionAsync turns that back into a throw.
        /// </summary>
        async Task<Result<None>> StoreAsync(ErrorCollection collection)
        {
            try
            {
                await _cache.InsertObject(Key, collection, _registryConfig.Expiration);
                return Result<None>.True(None.Instance);
            }
            catch (Exception ex)
            {
                return Result<None>.False(ex);
            }
        }

        public async Task<IQuerySetOne<Error>> GetNoteAsync(Guid errorId)
        {
            var data = await this.GetCollectionAsync();
            return QuerySet.One(data.Errors.FirstOrDefault(x => x.Id == errorId));
        }

        /// <summary>
        /// Any failure, including one thrown while the collection is being created, becomes a false
        /// Result. Each save rewrites the whole collection with the configured expiration.
        /// </summary>
        public async Task<Result<Error>> SaveNewOrUpdateAsync(Error p)
        {
            try
            {
                var registry = await this.GetCollectionAsync();

                registry.AddOrUpdate(p);

                await _cache.InsertObject(Key, registry, _registryConfig.Expiration);

                return Result<Error>.True(p);
            }
            catch (Exception ex)
            {
                return Result<Error>.False(ex);
            }
        }

        public async Task<Result<Error>> DeleteAsync(Guid errorId)
        {
            try
            {
                var registry = await this.GetCollectionAsync();

                var deleted = registry.Delete(errorId);

                await _cache.InsertObject(Key, registry, _registryConfig.Expiration);

                return Result<Error>.True(deleted);
            }
            catch (Exception ex)
            {
                return Result<Error>.False(ex);
            }
        }

    }
}
