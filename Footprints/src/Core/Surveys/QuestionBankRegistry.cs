/*
 * Keeps one question bank collection per user in an Akavache blob cache, stored under a key made
 * from the configured cache key and the user id. GetCollectionInternalAsync reads the entry and
 * turns a missing key into a result with no item. GetCollectionAsync builds on it by creating,
 * storing and rereading an empty collection on first use. Every save loads or builds the whole
 * collection, changes it in memory and writes it back with the configured expiration. Store
 * failures come back as Result values rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using Footprints.Payload;

namespace Footprints.Core.Surveys
{
    public class QuestionBankRegistry
    {
        IBlobCache _cache;
        CacheConfig _registryConfig;
        int _userId;
        string Key
        {
            get
            {
                // If the configured key is "bank" and the user id is 7, the key is "bank_7", so
                // each user has a separate entry.
                return _registryConfig.Key + "_" + _userId;
            }
        }

        public QuestionBankRegistry(IBlobCache cache, CacheConfig registryConfig, int userId)
        {
            _cache = cache;
            _registryConfig = registryConfig;

            _userId = userId;
        }

        async Task<IQuerySetOne<QuestionBankCollection>> GetCollectionInternalAsync()
        {
            try
            {
                // Awaiting the Akavache call rethrows its KeyNotFoundException when nothing is
                // stored under the key, which the catch below handles.
                var existing = await _cache.GetObject<QuestionBankCollection>(Key);
                return QuerySet.One(existing);
            }
            catch (KeyNotFoundException)
            {
                // A missing entry becomes a null item, which GetCollectionAsync detects through
                // IsFound.
                return QuerySet.One((QuestionBankCollection)null);
            }
        }

        public async Task<QuestionBankCollection> GetCollectionAsync()
        {
            var existing = await GetCollectionInternalAsync();
            if (!existing.IsFound)
            {
                //no current collection exists.. need to create new 
                var newCollection = new QuestionBankCollection()
                {
                    DateCreated = Stamp.Utc
                };

                // A failed store is rethrown as its original exception.
                var result = await StoreAsync(newCollection);
                if (!result.IsTrue)
                    throw result.ExceptionObject;

                //try again..
                var again = await GetCollectionInternalAsync();
                if (!again.IsFound)
                    throw new Exception("Cannot find newly stored QuestionBankCollection");

                return again.Item;
            }
            else
            {
                //return existing
                return existing.Item;
            }
        }

        async Task<Result<None>> StoreAsync(QuestionBankCollection collection)
        {
            try
            {
                // The expiration comes from the registry config and is applied again on every
                // write.
                await _cache.InsertObject(Key, collection, _registryConfig.Expiration);
                return Result<None>.True(None.Instance);
            }
            catch (Exception ex)
            {
                return Result<None>.False(ex);
            }
        }

        public async Task<int> CountAsync()
        {
            var collection = await GetCollectionAsync();
            // On a user's first call this creates and stores an empty collection.
            return collection.Questions.Count();
        }

        public async Task<IQuerySetOne<Question>> GetQuestionAsync(Guid questionBankId)
        {
            var collection = await GetCollectionAsync();
            // Gives a result with no item when no question has the given id.
            return QuerySet.One(collection.Questions.FirstOrDefault(x => x.Id == questionBankId));
        }

     
        public async Task<Result<Question>> SaveNewOrUpdateAsync(Question p)
        {
            try
            {
                var collection = await GetCollectionAsync();
                
                // The change exists only in memory until the whole collection is written back
                // below.
                collection.AddOrUpdate(p);

                await _cache.InsertObject(Key, collection, _registryConfig.Expiration);

                return Result<Question>.True(p);
            }
            catch (Exception ex)
            {
                return Result<Question>.False(ex);
            }
        }

        public async Task<Result<None>> SaveOrUpdateAsync(IEnumerable<Question> questions, bool overwrite = false)
        {
            try
            {
                QuestionBankCollection collection = null;
                // With overwrite set, any stored questions are discarded and only the given ones
                // are kept; otherwise they are merged into the existing collection.
                if (overwrite)
                {
                    collection = new QuestionBankCollection()
                    {
                        DateCreated = Stamp.Utc
                    };
                }
                else
                {
                    collection = await GetCollectionAsync();
                }

                foreach (var question in questions)
                    collection.AddOrUpdate(question);

                await _cache.InsertObject(Key, collection, _registryConfig.Expiration);

                return Result<None>.True(None.Instance);
            }
            catch (Exception ex)
            {
                return Result<None>.False(ex);
            }
        }

        public async Task<Result<None>> RefreshCollectionAsync(List<Question> questions)
        {
            // The given list becomes the collection's Questions directly, without passing each
            // question through AddOrUpdate.
            var newCollection = new QuestionBankCollection()
            {
                DateCreated = Stamp.Utc,
                Questions = questions
            };

            return await StoreAsync(newCollection);
        }
    }
}
