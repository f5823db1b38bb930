// Replacement for Akavache (not served by any registry): the members the app calls, keeping
// each object as a JSON file under <Personal folder>/<ApplicationName>/<cache name>, with its
// type name and its expiry. A missing or expired key raises KeyNotFoundException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    public interface IBlobCache
    {
        CacheResult<Unit> Insert(string key, string typeName, string json, DateTimeOffset? expiresAt);
        CacheResult<string> Get(string key, string typeName);
        CacheResult<IEnumerable<string>> GetAll(string typeName);
        CacheResult<Unit> Invalidate(string key);
    }

    public interface ISecureBlobCache : IBlobCache
    {
    }

    /// <summary>An observable that has already run; it can be awaited or subscribed to.</summary>
    public class CacheResult<T> : IObservable<T>
    {
        readonly Task<T> _task;

        public CacheResult(Func<T> work)
        {
            try
            {
                _task = Task.FromResult(work());
            }
            catch (Exception e)
            {
                _task = Task.FromException<T>(e);
            }
        }

        public TaskAwaiter<T> GetAwaiter() => _task.GetAwaiter();

        public IDisposable Subscribe(IObserver<T> observer) => _task.ToObservable().Subscribe(observer);
    }

    public static class BlobCache
    {
        static readonly Dictionary<string, FileBlobCache> Caches = new Dictionary<string, FileBlobCache>();

        public static string ApplicationName { get; set; } = "Akavache";

        public static IBlobCache LocalMachine => Open("LocalMachine");

        /// <summary>
        /// Secure is the same plain JSON file store as LocalMachine, only in another folder, unlike
        /// Akavache, whose Secure cache encrypts what it stores.
        /// </summary>
        public static ISecureBlobCache Secure => Open("Secure");

        static FileBlobCache Open(string name)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ApplicationName, name);
            lock (Caches)
            {
                if (!Caches.TryGetValue(folder, out var cache))
                    Caches[folder] = cache = new FileBlobCache(folder);
                return cache;
            }
        }
    }

    class FileBlobCache : ISecureBlobCache
    {
        class Entry
        {
            public string TypeName { get; set; }
            public DateTimeOffset? ExpiresAt { get; set; }
            public string Json { get; set; }
        }

        readonly string _folder;

        public FileBlobCache(string folder)
        {
            _folder = folder;
        }

        string PathOf(string key) => Path.Combine(_folder, Convert.ToHexString(Encoding.UTF8.GetBytes(key)) + ".json");

        Entry Read(string file)
        {
            var entry = JsonConvert.DeserializeObject<Entry>(File.ReadAllText(file));
            if (entry.ExpiresAt.HasValue && entry.ExpiresAt.Value <= DateTimeOffset.Now)
            {
                File.Delete(file);
                return null;
            }
            return entry;
        }

        public CacheResult<Unit> Insert(string key, string typeName, string json, DateTimeOffset? expiresAt) => new CacheResult<Unit>(() =>
        {
            lock (this)
            {
                Directory.CreateDirectory(_folder);
                File.WriteAllText(PathOf(key), JsonConvert.SerializeObject(new Entry { TypeName = typeName, ExpiresAt = expiresAt, Json = json }));
                return Unit.Default;
            }
        });

        public CacheResult<string> Get(string key, string typeName) => new CacheResult<string>(() =>
        {
            lock (this)
            {
                var file = PathOf(key);
                var entry = File.Exists(file) ? Read(file) : null;
                if (entry == null || (typeName != null && entry.TypeName != typeName))
                    throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
                return entry.Json;
            }
        });

        public CacheResult<IEnumerable<string>> GetAll(string typeName) => new CacheResult<IEnumerable<string>>(() =>
        {
            lock (this)
            {
                if (!Directory.Exists(_folder))
                    return new List<string>();
                return Directory.GetFiles(_folder, "*.json").Select(Read)
                    .Where(e => e != null && e.TypeName == typeName).Select(e => e.Json).ToList();
            }
        });

        public CacheResult<Unit> Invalidate(string key) => new CacheResult<Unit>(() =>
        {
            lock (this)
            {
                File.Delete(PathOf(key));
                return Unit.Default;
            }
        });
    }

    public static class JsonSerializationMixin
    {
        public static CacheResult<Unit> InsertObject<T>(this IBlobCache cache, string key, T value, TimeSpan relativeExpiration) =>
            cache.Insert(key, typeof(T).FullName, JsonConvert.SerializeObject(value), DateTimeOffset.Now + relativeExpiration);

        public static CacheResult<T> GetObject<T>(this IBlobCache cache, string key)
        {
            var json = cache.Get(key, typeof(T).FullName);
            return new CacheResult<T>(() => JsonConvert.DeserializeObject<T>(json.GetAwaiter().GetResult()));
        }

        public static CacheResult<IEnumerable<T>> GetAllObjects<T>(this IBlobCache cache)
        {
            var all = cache.GetAll(typeof(T).FullName);
            return new CacheResult<IEnumerable<T>>(() => all.GetAwaiter().GetResult().Select(JsonConvert.DeserializeObject<T>).ToList());
        }

        public static CacheResult<Unit> InvalidateObjects<T>(this IBlobCache cache, IEnumerable<string> keys) => new CacheResult<Unit>(() =>
        {
            foreach (var key in keys)
                cache.Invalidate(key).GetAwaiter().GetResult();
            return Unit.Default;
        });
    }
}
