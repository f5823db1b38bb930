/*
 * Keeps, per user, a registry of survey versions in an Akavache blob cache, with each version's
 * full object stored under its own key. The registry holds one grouping per survey, and each
 * grouping holds that survey's version metadata. Public methods load the registry through
 * GetRegistryAsync, which creates and stores an empty registry on first use. They then change
 * groupings and metadata in memory, write the affected version objects, and write the registry
 * back. Most failures come back as a false Result or an empty query set instead of an exception.
 */
using Akavache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Footprints.Payload;

namespace Footprints.Core.Surveys
{
    public class SurveyRegistry
    {
        IBlobCache _cache;
        CacheConfig _registryConfig;
        int _userId;
        /// <summary>
        /// Joins the configured key and the user id, so a config key "reg" and user 7 give "reg_7".
        /// Each user gets a separate registry entry, while version entries are keyed by version id
        /// only.
        /// </summary>
        string Key {
            get { 
                return _registryConfig.Key + "_" + _userId;
            }
        }
        /// <summary>
        /// 100000 days, about 274 years, so version entries do not expire in practice, unlike the
        /// registry, which uses the configured expiration.
        /// </summary>
        readonly System.TimeSpan SurveyVersionExpiration = new System.TimeSpan(100000, 0, 0, 0);

        public SurveyRegistry(IBlobCache cache, CacheConfig registryConfig, int userId)
        {
            _cache = cache;
            _registryConfig = registryConfig;
            _userId = userId;
        }

        /// <summary>
        /// Akavache's GetObject throws KeyNotFoundException for an absent key. That case is turned
        /// into a not-found result, and any other exception still propagates.
        /// </summary>
        async Task<IQuerySetOne<SurveyVersionKeyRegistry>> GetRegistryInternalAsync()
        {
            try
            {
                return QuerySet.One(await _cache.GetObject<SurveyVersionKeyRegistry>(Key));
            }
            catch (System.Collections.Generic.KeyNotFoundException expx)
            {
                return QuerySet.One<SurveyVersionKeyRegistry>(null);
            }
        }

        public async Task<SurveyVersionKeyRegistry> GetRegistryAsync()
        {
            var reg = await GetRegistryInternalAsync();
            if (!reg.IsFound)
            {
                var newRegistry = new SurveyVersionKeyRegistry
                {
                    DateCreated = Stamp.Utc
                };
                // A failed first store is rethrown here, so GetRegistryAsync can throw, unlike
                // most callers' Result-based paths.
                var storeResult = await StoreAsync(newRegistry);
                if (!storeResult.IsTrue) throw storeResult.ExceptionObject; //should not happen

                // Reads the registry back from the cache after storing it, so the caller gets the
                // stored copy and not the local object.
                var r = await GetRegistryInternalAsync();
                if (!r.IsFound) throw new System.Exception("Cannot find newly stored SurveyVersionKeyCollection");
                return r.Item;
            }
            else
            {
                return reg.Item;
            }
        }

        /// <summary>
        /// Unlike Key, this key has no user id, so one version id maps to one entry whichever
        /// registry refers to it.
        /// </summary>
        string GetSurveyVersionKey(Guid key)
        {
            return $"SurveyVersion_{key}";
        }

        public async Task<int> CountAsync()
        {
            return (await GetRegistryAsync()).Versions.Count;
        }

        public async Task<IQuerySetOne<SurveyVersionMetaGrouping>> GetGroupingAsync(Guid surveyId)
        {
            // Returns the first grouping with that survey id, or a not-found result when none
            // exists.
            return QuerySet.One((await GetRegistryAsync()).Versions.FirstOrDefault(x => x.SurveyId == surveyId));
        }

        public async Task<IQuerySetMany<SurveyVersionMetaGrouping>> SearchGroupingAsync(Guid[] surveyCategoryIds)
        {
            var reg = await GetRegistryAsync();
            // A null or empty filter means no filtering, so every grouping is returned.
            if (surveyCategoryIds == null || !surveyCategoryIds.Any())
            {
                return new QuerySetMany<SurveyVersionMetaGrouping>(reg.Versions);
            }
            else
            {
                // Keeps a grouping if any of its versions shares any category with the filter. For
                // filter {A}, versions tagged {B} and {A,C} make the grouping match.
                return new QuerySetMany<SurveyVersionMetaGrouping>(reg.Versions.Where(x => x.Versions.Any(y => y.SurveyCategoryIds != null && y.SurveyCategoryIds.Any(z => surveyCategoryIds.Contains(z)))));
            }
        }

        public async Task<IQuerySetMany<SurveyQuestionGrouping>> SearchQuestionsAsync(Guid[] questionCategoryIds)
        {
            try
            {
                // Reads every SurveyVersion object in the cache by type, not only the versions
                // listed in this user's registry.
                var versions = await _cache.GetAllObjects<SurveyVersion>();

                var l = new List<SurveyQuestionGrouping>();
                if (questionCategoryIds == null || !questionCategoryIds.Any())
                {
                    // With no filter, each version yields one grouping holding all of its
                    // questions.
                    l = versions.Select(c => new SurveyQuestionGrouping
                    {
                        SurveyId = c.Survey.Id,
                        VersionId = c.VersionId,
                        Questions = c.Survey.Questions
                    }).ToList();

                    return new QuerySetMany<SurveyQuestionGrouping>(l);
                }
                else
                {

                    foreach (var v in versions)
                    {
                        // Questions is a deferred Where over the survey's questions. It is
                        // evaluated by the Any check below and again by whoever enumerates the
                        // result.
                        var o = new SurveyQuestionGrouping
                        {
                            SurveyId = v.Survey.Id,
                            VersionId = v.VersionId,
                            Questions = v.Survey.Questions.Where(c => c.CategoryIds != null && c.CategoryIds.Any(x => questionCategoryIds.Contains(x)))
                        };

                        if (o.Questions.Any())
                        {
                            l.Add(o);
                        }
                    }
                    return new QuerySetMany<SurveyQuestionGrouping>(l.Where(c => c.Questions.Any()));
                }
            }
            catch (KeyNotFoundException expx)
            {
                // A missing key yields a query set built from null, not an empty list.
                return new QuerySetMany<SurveyQuestionGrouping>(null);
            }
        }

        public async Task<Result<SurveyVersion>> UpdateAsync(Guid versionId, Survey s, bool isSync = false)
        {
            try
            {
                // The flag is set on the caller's survey before any lookup, so it changes even
                // when the update then fails.
                s.IsSynchronized = isSync;

                var registry = await GetRegistryAsync();

                var g = registry.Versions.FirstOrDefault(x => x.SurveyId == s.Id);
                if (g == null)
                {
                    return Result<SurveyVersion>.False("Version grouping not found");
                }

                var m = g.Versions.FirstOrDefault(x => x.VersionId == versionId);
                if (m == null)
                {
                    return Result<SurveyVersion>.False("Version meta is not found");
                }

                // An absent key throws here and ends as a false Result in the catch below. The
                // null check only covers a stored null value.
                var o = await _cache.GetObject<SurveyVersion>(GetSurveyVersionKey(versionId));
                if (o == null)
                {
                    return Result<SurveyVersion>.False("Stored Survey Version is missing");
                }

                // The stored version is copied, given the new survey and timestamp, and its meta
                // is then copied into the registry's entry, so both records agree.
                var v = o.Copy();
                v.Survey = s;
                v.LastSubmitted = Stamp.Utc;
                m.Update(v.Meta);

                // The registry is written directly here and not through StoreAsync, so a write
                // failure reaches the catch and returns false.
                await _cache.InsertObject(Key, registry, _registryConfig.Expiration);
                await _cache.InsertObject(GetSurveyVersionKey(versionId), v, SurveyVersionExpiration);

                return Result<SurveyVersion>.True(v);

            }
            catch (Exception expx)
            {
                return Result<SurveyVersion>.False(expx);
            }
        }

        public async Task<IQuerySetOne<SurveyVersion>> GetVersionAsync(Guid versionId)
        {
            try
            {
                return QuerySet.One(await _cache.GetObject<SurveyVersion>(GetSurveyVersionKey(versionId)));
            }
            catch (KeyNotFoundException expx)
            {
                return QuerySet.One<SurveyVersion>(null);
            }
        }

        public async Task<IQuerySetMany<SurveyVersion>> GetAllVersionsAsync()
        {
            try
            {
                return QuerySet.Many(await _cache.GetAllObjects<SurveyVersion>());
            }
            catch (KeyNotFoundException expx)
            {
                return QuerySet.Many<SurveyVersion>(null);
            }
        }

        public async Task<Result<SurveyVersion>> SaveNewVersionAsync(Survey s)
        {
            try
            {
                var registry = await GetRegistryAsync();

                var g = registry.Versions.FirstOrDefault(x => x.SurveyId == s.Id);
                // Every new version starts as not synchronized, whatever the caller's survey said.
                s.IsSynchronized = false;
               
                if (g == null)
                {
                    g = new SurveyVersionMetaGrouping(s.Id);
                    // The version number comes from the grouping's counter. This is why the
                    // grouping must exist, or be created, before the version.
                    var v = new SurveyVersion(s, g.GetNewVersionCounter());
                    g.Add(v.Meta);

                    registry.Add(g);
                    // The version object is written before the registry that lists it.
                    await _cache.InsertObject(GetSurveyVersionKey(v.VersionId), v, SurveyVersionExpiration);
                    await StoreAsync(registry);

                    return Result<SurveyVersion>.True(v);
                }
                else
                {
                    var v = new SurveyVersion(s, g.GetNewVersionCounter());
                    g.Add(v.Meta);
                    await _cache.InsertObject(GetSurveyVersionKey(v.VersionId), v, SurveyVersionExpiration);
                    await StoreAsync(registry);

                    return Result<SurveyVersion>.True(v);
                }
            }
            catch (Exception expx)
            {
                return Result<SurveyVersion>.False(expx);
            }
        }

        public async Task<Result<None>> DeleteSurveyAsync(Guid surveyId)
        {
            try
            {
                var registry = await GetRegistryAsync();

                // If no grouping matches, g is null and the next line throws
                // NullReferenceException, which the catch returns as a false Result.
                var g = registry.Versions.FirstOrDefault(x => x.SurveyId == surveyId);
                var keys = g.Versions.Select(c => GetSurveyVersionKey(c.VersionId));

                // Version entries are invalidated first, and then the grouping is removed and the
                // registry stored.
                await _cache.InvalidateObjects<SurveyVersion>(keys);
                registry.Versions.Remove(g);
                await StoreAsync(registry);

                return Result<None>.True(None.Instance);
            }
            catch (Exception expx)
            {
                return Result<None>.False(expx);
            }
        }

        public async Task<Result<List<SurveyVersionMeta>>> UpdateMultipleSurveys(List<Survey> surveyList)
        {
            try
            {
                var registry = await GetRegistryAsync();

                var allMetas = new List<SurveyVersionMeta>();
                // For each survey, either the latest version is overwritten in place or a first
                // version is created.
                foreach (var survey in surveyList)
                {
                    var r = registry.Versions.FirstOrDefault(x => x.SurveyId == survey.Id);
                    if (r == null)
                    {
                        // A grouping created here only joins the registry through the registry.Add
                        // in the branch for a grouping with no versions.
                        r = new SurveyVersionMetaGrouping(survey.Id);
                    }

                    // The last meta in the list is treated as the latest version and is the only
                    // one updated.
                    var m = r.Versions.LastOrDefault();
                    if (m == null)
                    {
                        //create new version
                        var v = new SurveyVersion(survey, r.GetNewVersionCounter());
                        r.Add(v.Meta);
                        allMetas.Add(v.Meta);

                        registry.Add(r);
                        await _cache.InsertObject(GetSurveyVersionKey(v.VersionId), v, SurveyVersionExpiration);

                        continue;
                    }

                    //assume all existing surveys have been created and uploaded, so just update
                    var o = await _cache.GetObject<SurveyVersion>(GetSurveyVersionKey(m.VersionId));
                    if (o == null)
                    {
                        // Skipped surveys are left out of the returned meta list.
                        continue; //ignore versions not found
                    }

                    var v1 = o.Copy();
                    v1.Survey = survey;
                    v1.LastSubmitted = Stamp.Utc;
                    m.Update(v1.Meta);

                    // The updated existing meta is reported, not the copy's meta.
                    allMetas.Add(m);

                    // The registry is rewritten on every updated survey. The store after the loop
                    // also saves groupings that only gained a new version.
                    await _cache.InsertObject(Key, registry, _registryConfig.Expiration);
                    await _cache.InsertObject(GetSurveyVersionKey(m.VersionId), v1, SurveyVersionExpiration);
                }

                await StoreAsync(registry);

                return Result<List<SurveyVersionMeta>>.True(allMetas);

            }
            catch (Exception expx)
            {
                return Result<List<SurveyVersionMeta>>.False(expx);
            }
        }

        /// <summary>
        /// Turns any cache write exception into a false Result. Callers that ignore the result do
        /// not notice a failed registry write.
        /// </summary>
        async Task<Result<None>> StoreAsync(SurveyVersionKeyRegistry collection)
        {
            try
            {
                await _cache.InsertObject(Key, collection, _registryConfig.Expiration);
                return Result<None>.True(None.Instance);
            }
            catch(Exception expx)
            {
                return Result<None>.False(expx);
            }
        }
    }
}
