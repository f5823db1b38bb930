/*
 * Keeps one user's tasks as a single TaskInfoCollection in an Akavache blob cache and answers
 * lookups and edits against it. Every read goes through GetCollectionAsync, which creates and
 * stores an empty collection on first use, so callers get a collection even before anything has
 * been saved. Each write loads the whole collection, changes it in memory and writes it back under
 * the same key with the configured expiration. The save and delete methods return write failures
 * as a false Result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Footprints.Payload;
using ReactiveUI;

namespace Footprints.Core.Projects
{
    public class TaskRegistry
    {
        Akavache.IBlobCache _cache;
        CacheConfig _registryConfig;
        int _userId;
        /// <summary>
        /// The key is per user: a config key of "tasks" and user 42 give "tasks_42", so users who
        /// share one cache keep separate collections.
        /// </summary>
        string Key => $"{_registryConfig.Key}_{_userId}";

        public TaskRegistry(IBlobCache cache,
                              CacheConfig registryConfig,
                              int userId)
        {
            _cache = cache;
            _registryConfig = registryConfig;
            _userId = userId;
        }

        async Task<IQuerySetOne<TaskInfoCollection>> GetCollectionInternalAsync()
        {
            try
            {
                var collection = await _cache.GetObject<TaskInfoCollection>(Key);
                return QuerySet.One(collection);
            }
            catch (KeyNotFoundException)
            {
                // Akavache reports an absent key by throwing KeyNotFoundException, which is turned
                // into an empty query result so GetCollectionAsync can test IsFound; other errors
                // still propagate.
                return QuerySet.One<TaskInfoCollection>(null);
            }
        }

        async Task<Result<None>> StoreAsync(TaskInfoCollection collection)
        {
            try
            {
                await _cache.InsertObject(Key, collection, _registryConfig.Expiration);
                return Result<None>.True(None.Instance);
            }
            catch (Exception e)
            {
                return Result<None>.False(e);
            }
        }


        public async Task<TaskInfoCollection> GetCollectionAsync()
        {
            var collection = await GetCollectionInternalAsync();
            if (!collection.IsFound)
            {
                var newTaskcollection = new TaskInfoCollection
                {
                    DateCreated = Stamp.Utc
                };
                var result = await StoreAsync(newTaskcollection);
                if (!result.IsTrue)
                {
                    throw result.ExceptionObject;
                }

                // The collection is read back after storing to confirm the write landed; a failed
                // store or a failed re-read throws to the caller.
                collection = await GetCollectionInternalAsync();
                if (!collection.IsFound)
                {
                    throw new Exception("Cannot find newly stored TaskCollection");
                }
            }

            return collection.Item;
        }

        public async Task<IQuerySetOne<TaskInfo>> GetTaskAsync(Guid taskId)
        {
            // Unlike the save methods, the lookups don't catch, so a failure to create or read the
            // collection surfaces here as an exception.
            var dependents = await GetCollectionAsync();
            // A missing id yields QuerySet.One(null), the same shape used above for a missing
            // cache key.
            return QuerySet.One(dependents.Tasks.FirstOrDefault(x => x.Id == taskId));
        }

        public async Task<IQuerySetMany<TaskInfo>> GetTasksByProjectIdAsync(Guid projectId)
        {
            var dependents = await GetCollectionAsync();
            // Tasks with no Project never match, because the null-conditional compares null
            // against the project id.
            return QuerySet.Many(dependents.Tasks.Where(x => x.Project?.Id == projectId));
        }

        public async Task<Result<TaskInfo>> SaveNewOrUpdateAsync(TaskInfo p)
        {
            try
            {
                var collection = await GetCollectionAsync();
                collection.AddOrUpdate(p);
                await _cache.InsertObject(Key, collection, _registryConfig.Expiration);
                return Result<TaskInfo>.True(p);
            }
            catch (Exception e)
            {
                return Result<TaskInfo>.False(e);
            }
        }

        public async Task<Result<None>> SaveNewOrUpdateAsync(List<TaskInfo> tasks)
        {
            try
            {
                var collection = await GetCollectionAsync();
                // A null list throws here and comes back as a false Result; all tasks are applied
                // in memory first and the collection is written once afterwards.
                foreach (var t in tasks)
                    collection.AddOrUpdate(t);
                await _cache.InsertObject(Key, collection, _registryConfig.Expiration);
                return Result<None>.True(None.Instance);
            }
            catch (Exception e)
            {
                return Result<None>.False(e);
            }
        }

        public async Task<Result<TaskInfo>> DeleteAsync(Guid taskId)
        {
            try
            {
                var collection = await GetCollectionAsync();
                // Delete's return value is passed back as the Result value, and the collection is
                // rewritten either way.
                var previous = collection.Delete(taskId);
                await _cache.InsertObject(Key, collection, _registryConfig.Expiration);
                return Result<TaskInfo>.True(previous);
            }
            catch (Exception e)
            {
                return Result<TaskInfo>.False(e);
            }
        }
    }
}
