/*
 * Keeps one project collection per user in an Akavache blob cache and hands out, counts and
 * updates the projects in it. GetCollectionAsync is the single read path: on a cache miss it
 * stores an empty collection and reads it back, so it returns a collection or throws. Writers load
 * that collection, change it in memory and write the whole object back under the same key with the
 * configured expiration. The write methods catch every exception and return a false Result, while
 * GetCollectionAsync lets its exceptions propagate.
 */
using Akavache;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Footprints.Payload.REST;

namespace Footprints.Core.Projects {
    public class ProjectRegistry {
        IBlobCache _cache;
        CacheConfig _registryConfig;
        int _userId;

        /// <summary>
        /// Per-user cache key: a config key of "projects" and user id 7 give "projects_7", so each
        /// user's collection is stored under its own entry.
        /// </summary>
        string Key {
            get {
                return _registryConfig.Key + "_" + _userId;
            }
        }

        public ProjectRegistry(IBlobCache cache, CacheConfig registryConfig, int userId) {
            _cache = cache;
            _registryConfig = registryConfig;
            _userId = userId;
        }

        /// <summary>
        /// GetObject reports a missing key as KeyNotFoundException; it becomes a not-found query
        /// result so callers can branch on IsFound instead of catching.
        /// </summary>
        async Task<IQuerySetOne<Payload.ProjectCollection>> GetCollectionInternalAsync() {
            try {
                var item = await _cache.GetObject<Payload.ProjectCollection>(Key).FirstOrDefaultAsync();
                return QuerySet.One(item);
            } catch(KeyNotFoundException) {
				return QuerySet.One<Payload.ProjectCollection> (null);
            }
        }

        /// <summary>
        /// On a miss it stores a new collection stamped with the current UTC time, then reads it
        /// back so the caller gets the instance deserialized from the cache. A failed store
        /// rethrows its captured exception, and a failed re-read throws.
        /// </summary>
        public async Task<Payload.ProjectCollection> GetCollectionAsync() {
            var result = await GetCollectionInternalAsync();
            if(!result.IsFound) {
                var collection = new Payload.ProjectCollection { DateCreated = Stamp.Utc };
                var store = await StoreAsync(collection);
                if(!store.IsTrue){
                    throw store.ExceptionObject;
                }
                var result2 = await GetCollectionInternalAsync();
                if(!result2.IsFound)
                    throw new Exception("Cannot find newly stored ProjectCollection");
                return result2.Item;
            }
            return result.Item;
        }

        async Task<Result<None>> StoreAsync(Payload.ProjectCollection collection) {
            try {
                // PublishLast().RefCount() makes awaiting wait for the insert to complete, so
                // write errors surface here and turn into a false Result.
                await _cache.InsertObject(Key, collection, _registryConfig.Expiration).PublishLast().RefCount();
                return Result<None>.True(None.Instance);
            } catch(Exception e) {
                return Result<None>.False(e);
            }
        }

        /// <summary>
        /// On first use this also creates and stores an empty collection, so a result of 0 leaves
        /// the cache entry initialized.
        /// </summary>
        public async Task<int> CountAsync() {
            var count = (await GetCollectionAsync()).Projects.Count();
            return count;
        }

        /// <summary>
        /// When no project has the id, null is wrapped, the same shape GetCollectionInternalAsync
        /// uses for a cache miss.
        /// </summary>
        public async Task<IQuerySetOne<Payload.Project>> GetProjectAsync(Guid projectId) {
            var collection = await GetCollectionAsync();
            var result = collection.Projects.FirstOrDefault(x => x.Id == projectId);
            return QuerySet.One(result);
        }

        /// <summary>
        /// Any exception, including one thrown while loading or creating the collection, comes back
        /// as a false Result rather than being thrown.
        /// </summary>
        public async Task<Result<Payload.Project>> SaveNewOrUpdateAsync (Payload.Project p)
        {
            try
            {
                var collection = await GetCollectionAsync();
                collection.AddOrUpdate(p);
                await _cache.InsertObject(Key, collection, _registryConfig.Expiration).PublishLast().RefCount();
                return Result<Payload.Project>.True(p);
            } catch(Exception ex)
            {
                return Result<Payload.Project>.False(ex);
            }
        }

        /// <summary>
        /// All projects are merged into the collection before a single write. If any merge throws,
        /// nothing is written.
        /// </summary>
        public async Task<Result<None>> SaveOrUpdateAsync (IEnumerable<Payload.Project> projects)
        {
            try
            {
                var collection = await GetCollectionAsync ();

                foreach (var i in projects) {
                    collection.AddOrUpdate (i);
                }
                await _cache.InsertObject(Key, collection, _registryConfig.Expiration).PublishLast().RefCount();
                return Result<None>.True(None.Instance);
            } catch(Exception ex)
            {
                return Result<None>.False(ex);
            }
        }

        /// <summary>
        /// Replaces the stored collection outright instead of merging, so cached projects missing
        /// from the list are dropped.
        /// </summary>
        public async Task<Result<None>> RefreshCollectionAsync(List<Payload.Project> projects) {
            var collection = new Payload.ProjectCollection { DateCreated = Stamp.Utc,Projects = projects };
            return await StoreAsync(collection);
        }
    }
}
