using Akavache;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Footprints.Core
{
	/// <summary>
	/// The PIN that signs the user in on this device, kept in the cache under the configured key
	/// and expiry.
	/// </summary>
	public class LocalPassword
	{
		IBlobCache _cache;
		CacheConfig _config;

		public LocalPassword(IBlobCache cache, CacheConfig config)
		{
			_cache = cache;
			_config = config;
		}

		public async Task<bool> ExistsAsync()
		{
			return await ReadAsync() != null;
		}

		public async Task StoreAsync(string pin)
		{
			await _cache.InsertObject(_config.Key, pin, _config.Expiration);
		}

		public async Task<bool> IsMatchAsync(string pin)
		{
			var stored = await ReadAsync();
			return stored != null && stored == pin;
		}

		public async Task EraseAsync()
		{
			await _cache.Invalidate(_config.Key);
		}

		async Task<string> ReadAsync()
		{
			try
			{
				return await _cache.GetObject<string>(_config.Key);
			}
			catch (KeyNotFoundException)
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Whether the user accepted the application consent, kept in the cache.
	/// </summary>
	public class ConditionHasSignedConsent : IConditionWithSetter<bool>
	{
		IBlobCache _cache;
		CacheConfig _config;

		public ConditionHasSignedConsent(IBlobCache cache, CacheConfig config)
		{
			_cache = cache;
			_config = config;
		}

		public async Task<bool> Determine()
		{
			try
			{
				return await _cache.GetObject<bool>(_config.Key);
			}
			catch (KeyNotFoundException)
			{
				return false;
			}
		}

		public async Task Set(bool value)
		{
			await _cache.InsertObject(_config.Key, value, _config.Expiration);
		}
	}

	/// <summary>
	/// The user can go on to sign in when the server is reachable, or offline with a stored PIN.
	/// </summary>
	public class ConditionCanProceedToLogin : ICondition
	{
		ConnectivitySensorData _connectivity;
		bool _hasLocalPassword;

		public ConditionCanProceedToLogin(ConnectivitySensorData connectivity, bool hasLocalPassword)
		{
			_connectivity = connectivity;
			_hasLocalPassword = hasLocalPassword;
		}

		public Task<bool> Determine()
		{
			return Task.FromResult(_connectivity.IsOK || _hasLocalPassword);
		}
	}
}
