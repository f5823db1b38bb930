/*
 * Keeps one country collection under a single key in an Akavache blob cache, creating an empty one
 * on first use and writing the whole collection back after each change. Every public method loads
 * it through GetCollectionAsync, so the first call of any of them stores a fresh collection if the
 * key is missing. The save and delete methods catch exceptions and return them in a Result instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using Footprints.Core.Services.ViewModel;
using Footprints.Payload;
using Formatting = Newtonsoft.Json.Formatting;

namespace Footprints.Core.Surveys
{
	// Should contain all the supported countries
	public class CountryRegistry
	{
		private IBlobCache _cache;
		private CacheConfig _registryConfig;

		/// <summary>
		/// Key for storing the country collection
		/// </summary>
		string Key { get { return _registryConfig.Key; } }

		public CountryRegistry (IBlobCache cache, CacheConfig registryConfig)
		{
			_cache = cache;
			_registryConfig = registryConfig;
		}

		/// <summary>
		/// A missing key becomes an empty query set, so callers test IsFound instead of catching;
		/// other cache errors still propagate.
		/// </summary>
		private async Task<IQuerySetOne<CountryCollection>> GetCollectionInternalAsync ()
		{
			try
			{
				var collection = await _cache.GetObject<CountryCollection> (Key);
				return QuerySet.One (collection);
			}
			catch (KeyNotFoundException)
			{
				return QuerySet.One<CountryCollection> (null);
			}
		}
			
		/// <summary>
		/// After a new collection is stored, it is read back so the caller gets what the cache
		/// returns rather than the local instance.
		/// </summary>
		public async Task<CountryCollection> GetCollectionAsync ()
		{
			var collectionSet = await GetCollectionInternalAsync ();
			if (!collectionSet.IsFound)
			{
				var collection = new CountryCollection{DateCreated = Stamp.Utc};
				// Store it
				var r = await StoreAsync (collection);
				if (!r.IsTrue)
					throw r.ExceptionObject;
				// Refetch from registry
				var c1 = await GetCollectionInternalAsync ();
				if (!c1.IsFound)
					throw new Exception ("Cannot find newly stored CountryCollection");
				return c1.Item;
			}
			return collectionSet.Item;
		}

		private async Task<Result<None>> StoreAsync (CountryCollection collection)
		{
			try
			{
				await _cache.InsertObject (Key, collection, _registryConfig.Expiration);
				return Result<None>.True (None.Instance);
			}
			catch (Exception ex)
			{
				return Result<None>.False (ex);
			}
		}

		public async Task<IQuerySetOne<MenaCountry>> GetCountryAsync (string countryCode)
		{
			var collection = await GetCollectionAsync ();
			// Gives a not-found set when no country's code matches exactly; string equality here
			// is ordinal and case-sensitive.
			return QuerySet.One (collection.Countries.FirstOrDefault (x => x.Code == countryCode));
		}

		public async Task<Result<MenaCountry>> SaveNewOrUpdateAsync (MenaCountry p)
		{
			try
			{
				var c1 = await GetCollectionAsync ();
				c1.AddOrUpdate (p);
				await _cache.InsertObject (Key, c1, _registryConfig.Expiration);
				return Result<MenaCountry>.True (p);
			}
			catch (Exception ex)
			{
				return Result<MenaCountry>.False (ex);
			}
		}

		public async Task<Result<None>> SaveNewOrUpdateAsync (List<MenaCountry> countries)
		{
			try
			{
				var c1 = await GetCollectionAsync ();
				foreach (var c in countries)
				{
					c1.AddOrUpdate (c);
				}
				// Writes once after all entries are applied; an exception from any entry skips the
				// write.
				await _cache.InsertObject (Key, c1, _registryConfig.Expiration);
				return Result<None>.True (None.Instance);
			}
			catch (Exception ex)
			{
				return Result<None>.False (ex);
			}
		}
			
		public async Task<Result<MenaCountry>> DeleteAsync (string countryCode)
		{
			try
			{
				var c1 = await GetCollectionAsync ();
				// Whatever Delete returns is passed back, and the collection is written back
				// either way.
				var c = c1.Delete (countryCode);
				await _cache.InsertObject (Key, c1, _registryConfig.Expiration);
				return Result<MenaCountry>.True (c);
			}
			catch (Exception ex)
			{
				return Result<MenaCountry>.False (ex);
			}
		}
	}
}
