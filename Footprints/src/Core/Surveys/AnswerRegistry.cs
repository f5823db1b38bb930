/*
 * Stores survey answers in a secure Akavache cache, next to a per-user registry that groups answer
 * metadata by survey id. Most reads start from the registry: they find the survey's grouping, then
 * load each answer by a key built from its answer id. Writes update the registry and store it
 * before inserting answer objects, so a failed registry write stops before any answer is written.
 * GetRegistryAsync creates and stores an empty registry when none exists, so even read methods can
 * write to the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using Footprints.Payload;
using System.Reactive.Linq;

namespace Footprints.Core.Surveys
{
	public class AnswerRegistry
	{
		ISecureBlobCache _cache;
		CacheConfig _registryConfig;
		int _userId;

		/// <summary>
		/// 100,000 days is roughly 274 years, so answers effectively never expire; the registry
		/// uses the expiration from its own config instead.
		/// </summary>
		readonly TimeSpan SurveyAnswersExpiration = new TimeSpan(100000, 0, 0, 0);

		string GetSurveyAnswersKey(Guid key)
		{
			// Answer keys hold only the answer id, while the registry key below also includes the
			// user id.
			return $"SurveyAnswers_{key}";
		}
		/// <summary>
		/// Joins the config key and the user id, e.g. config key "Answers" with user 7 gives
		/// "Answers_7", so each user gets a separate registry.
		/// </summary>
		string Key => $"{_registryConfig.Key}_{_userId}";


		public AnswerRegistry(ISecureBlobCache cache, CacheConfig registryConfig, int userId)
		{
			_cache = cache;
			_registryConfig = registryConfig;
			_userId = userId;
		}

		/// <summary>
		/// A missing registry becomes a not-found result instead of an exception; any other cache
		/// exception propagates to the caller.
		/// </summary>
		async Task<IQuerySetOne<SurveyAnswersRegistry>> GetRegistryInternalAsync()
		{
			try
			{
				var registry = await _cache.GetObject<SurveyAnswersRegistry>(Key);
				return QuerySet.One(registry);
			}
			catch (KeyNotFoundException)
			{
				return QuerySet.One<SurveyAnswersRegistry>(null);
			}
		}

		/// <summary>
		/// On first use it stores a new empty registry stamped with the current UTC time. It then
		/// reads the registry back, so the caller gets the cached copy. A failed store throws the
		/// exception from the store result.
		/// </summary>
		public async Task<SurveyAnswersRegistry> GetRegistryAsync()
		{

			var registryItem = await GetRegistryInternalAsync();

			if (!registryItem.IsFound)
			{
				var newRegistry = new SurveyAnswersRegistry { DateCreated = Stamp.Utc };

				var registerStored = await this.StoreAsync(newRegistry);
				if (!registerStored.IsTrue)
				{
					throw registerStored.ExceptionObject;
				}

				var registryItem2 = await GetRegistryInternalAsync();
				if (!registryItem2.IsFound)
				{
					throw new Exception("Cannot find newly stored SurveyAnswersRegistry");
				}
				return registryItem2.Item;
			}
			return registryItem.Item;
		}

		public async Task<IQuerySetOne<SurveyAnswersMetaGrouping>> GetGroupingAsync(Guid surveyId)
		{
			var registry = await GetRegistryAsync();
			var grouping = registry.SurveyAnswersMetas.FirstOrDefault(x => x.SurveyId == surveyId);

			return QuerySet.One(grouping);
		}

		public async Task<IQuerySetMany<SurveyAnswersMeta>> GetAllSurveyAnswersMetaAsync(Guid surveyId)
		{
			var registry = await GetRegistryAsync();
			var grouping = registry.SurveyAnswersMetas.FirstOrDefault(x => x.SurveyId == surveyId);

			// A survey with no grouping gives an empty set instead of a null list.
			return new QuerySetMany<SurveyAnswersMeta>(grouping?.AnswersMetas ?? new List<SurveyAnswersMeta>());
		}

		public async Task<IQuerySetMany<SurveyAnswers>> GetAllSurveyAnswersAsync(Guid surveyId)
		{
			var answersMeta = await GetAllSurveyAnswersMetaAsync(surveyId);
			if (!answersMeta.IsFound)
			{
				return QuerySet.Many(new List<SurveyAnswers>());
			}

			var answers = new List<SurveyAnswers>();
			// Answers load one at a time in index order, so the result can be shorter than the
			// index.
			foreach (var meta in answersMeta.Items)
			{
				// An index entry whose answer object is gone is skipped.
				try
				{
					var answer = await _cache.GetObject<SurveyAnswers>(GetSurveyAnswersKey(meta.SurveyAnswersId));
					answers.Add(answer);
				}
				catch (KeyNotFoundException)
				{
				}
			}
			return QuerySet.Many(answers);
		}

		public async Task<IQuerySetMany<SurveyAnswers>> GetAllAnswersAsync()
		{
			// Reads every SurveyAnswers object in the cache without using the registry, so the
			// result can include answers for any survey and answers no longer listed in an index.
			var items = await _cache.GetAllObjects<SurveyAnswers>();
			var set = QuerySet.Many(items);
			return set;
		}

		public async Task<IQuerySetOne<SurveyAnswers>> GetSurveyAnswerAsync(Guid surveyId, Guid surveyAnswersId)
		{
			var grouping = await GetGroupingAsync(surveyId);
			if (!grouping.IsFound)
			{
				return QuerySet.One<SurveyAnswers>(null);
			}
			// The index is checked first, so an answer that is in the cache but not listed in the
			// grouping is reported as not found.
			var meta = grouping.Item.AnswersMetas.FirstOrDefault(x => x.SurveyAnswersId == surveyAnswersId);
			if (meta == null)
			{
				return QuerySet.One<SurveyAnswers>(null);
			}

			try
			{
				var item = await this._cache.GetObject<SurveyAnswers>(GetSurveyAnswersKey(meta.SurveyAnswersId));
				return QuerySet.One(item);
			}
			catch (KeyNotFoundException)
			{
				return QuerySet.One<SurveyAnswers>(null);
			}
		}

		/// <summary>
		/// Adds or updates the answer's metadata in its survey grouping, creating the grouping when
		/// needed. It stores the registry and then inserts the answer object. Any exception,
		/// including one from GetRegistryAsync, is returned as a false result.
		/// </summary>
		public async Task<Result<SurveyAnswers>> SaveAnswersAsync(SurveyAnswers answers)
		{
			try
			{
				var registry = await GetRegistryAsync();

				var grouping = registry.SurveyAnswersMetas.FirstOrDefault(x => x.SurveyId == answers.SurveyId);
				if (grouping == null)
				{
					var newGrouping = new SurveyAnswersMetaGrouping(answers.SurveyId);
					newGrouping.AddOrUpdate(answers.Meta);
					registry.Add(newGrouping);

					// An index write failure stops the insert that follows.
					var stored = await this.StoreAsync(registry);
					if (!stored.IsTrue)
					{
						return Result<SurveyAnswers>.False(stored.ExceptionObject);
					}

					// If this insert throws after the registry was stored, the index lists an
					// answer whose object is missing; GetAllSurveyAnswersAsync skips such entries.
					await _cache.InsertObject(GetSurveyAnswersKey(answers.Id), answers, SurveyAnswersExpiration);

					return Result<SurveyAnswers>.True(answers);
				}
				else
				{
					grouping.AddOrUpdate(answers.Meta);
					var stored = await this.StoreAsync(registry);
					if (!stored.IsTrue)
					{
						return Result<SurveyAnswers>.False(stored.ExceptionObject);
					}

					await _cache.InsertObject(GetSurveyAnswersKey(answers.Id), answers, SurveyAnswersExpiration);

					return Result<SurveyAnswers>.True(answers);
				}
			}
			catch (Exception ex)
			{
				return Result<SurveyAnswers>.False(ex);
			}
		}

		public async Task<Result<None>> AddOrUpdateMultipleAnswersAsync(Guid surveyId, List<SurveyAnswers> surveyAnswers)
		{
			try
			{
				var registry = await GetRegistryAsync();
				var grouping = registry.SurveyAnswersMetas.FirstOrDefault(x => x.SurveyId == surveyId);
				if (grouping == null)
				{
					var newGrouping = new SurveyAnswersMetaGrouping(surveyId);
					foreach (var a in surveyAnswers)
					{
						newGrouping.AddOrUpdate(a.Meta);
					}
					registry.Add(newGrouping);

					var stored = await this.StoreAsync(registry);
					if (!stored.IsTrue)
					{
						return Result<None>.False(stored.ExceptionObject);
					}

					foreach (var a in surveyAnswers)
					{
						// The grouping stored above now holds every incoming meta, so this lookup
						// finds any answer already in the cache and merges into it with Update. An
						// answer not yet in the cache is stored as given.
						var incomingAnswers = await GetSurveyAnswerAsync(surveyId, a.Id);
						SurveyAnswers updatedAnswers;
						if (incomingAnswers.IsFound)
						{
							updatedAnswers = incomingAnswers.Item;
							updatedAnswers.Update(a);
						}
						else
						{
							updatedAnswers = a;
						}
						await _cache.InsertObject(GetSurveyAnswersKey(a.Id), updatedAnswers, SurveyAnswersExpiration);
					}
					return Result<None>.True(None.Instance);
				}
				else
				{
					foreach (var a in surveyAnswers)
					{
						grouping.AddOrUpdate(a.Meta);
					}
					var stored = await this.StoreAsync(registry);
					if (!stored.IsTrue)
					{
						return Result<None>.False(stored.ExceptionObject);
					}


					foreach (var a in surveyAnswers)
					{
						var incomingAnswers = await GetSurveyAnswerAsync(surveyId, a.Id);
						SurveyAnswers updatedAnswers;
						if (incomingAnswers.IsFound)
						{
							updatedAnswers = incomingAnswers.Item;
							updatedAnswers.Update(a);
						}
						else
						{
							updatedAnswers = a;
						}
						await _cache.InsertObject(GetSurveyAnswersKey(a.Id), updatedAnswers, SurveyAnswersExpiration);
					}
					return Result<None>.True(None.Instance);
				}
			}
			catch (Exception ex)
			{
				return Result<None>.False(ex);
			}
		}

		public async Task<Result<None>> DeleteSurveyAnswersAsync(Guid surveyId)
		{
			try
			{

				var registry = await GetRegistryAsync();
				var grouping = registry.SurveyAnswersMetas.FirstOrDefault(x => x.SurveyId == surveyId);
				// A survey never conducted has no answers to delete.
				if (grouping == null)
					return Result<None>.True(None.Instance);

				// Invalidates every answer object listed in the grouping, then removes the
				// grouping from the index.
				await _cache.InvalidateObjects<SurveyAnswers>(grouping.AnswersMetas.Select(c => GetSurveyAnswersKey(c.SurveyAnswersId)));

				registry.SurveyAnswersMetas.Remove(grouping);
				await this.StoreAsync(registry);

				return Result<None>.True(None.Instance);
			}
			catch (Exception ex)
			{
				return Result<None>.False(ex);
			}
		}

		/// <summary>
		/// Writes the registry under the per-user key with the configured expiration, replacing the
		/// earlier copy; any failure is returned in the result.
		/// </summary>
		async Task<Result<None>> StoreAsync(SurveyAnswersRegistry register)
		{
			try
			{
				await _cache.InsertObject(Key, register, _registryConfig.Expiration);
				return Result<None>.True(None.Instance);
			}
			catch (Exception ex)
			{
				return Result<None>.False(ex);
			}
		}
	}
}
