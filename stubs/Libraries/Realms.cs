// Replacement for Realm (not served by any registry): the members the app calls. Objects are kept
// in memory per database file and written as JSON to the file the configuration names (under the
// Personal folder) on each committed write; a duplicate primary key without update is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Realms
{
    public class RealmObject
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IndexedAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }

    public class RealmConfigurationBase
    {
        public string DatabasePath { get; protected set; }
    }

    public class RealmConfiguration : RealmConfigurationBase
    {
        public RealmConfiguration(string optionalPath)
        {
            DatabasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), optionalPath);
        }
    }

    public class RealmException : Exception
    {
        public RealmException(string message) : base(message)
        {
        }
    }

    public class Transaction : IDisposable
    {
        readonly Realm _realm;
        bool _done;

        internal Transaction(Realm realm)
        {
            _realm = realm;
        }

        public void Commit()
        {
            _done = true;
            _realm.EndWrite(true);
        }

        public void Dispose()
        {
            if (!_done)
                _realm.EndWrite(false);
            _done = true;
        }
    }

    public class Realm : IDisposable
    {
        static readonly Dictionary<string, Dictionary<Type, List<RealmObject>>> Files = new Dictionary<string, Dictionary<Type, List<RealmObject>>>();

        Dictionary<Type, List<RealmObject>> _objects;
        Dictionary<Type, List<RealmObject>> _before;

        public RealmConfigurationBase Config { get; private set; }

        public static Realm GetInstance(RealmConfiguration config)
        {
            lock (Files)
            {
                if (!Files.TryGetValue(config.DatabasePath, out var objects))
                    Files[config.DatabasePath] = objects = Load(config.DatabasePath);
                return new Realm { Config = config, _objects = objects };
            }
        }

        static Dictionary<Type, List<RealmObject>> Load(string path)
        {
            var objects = new Dictionary<Type, List<RealmObject>>();
            if (!File.Exists(path))
                return objects;
            foreach (var table in JObject.Parse(File.ReadAllText(path)).Properties())
            {
                var type = Type.GetType(table.Name, true);
                objects[type] = table.Value.Select(o => (RealmObject)o.ToObject(type)).ToList();
            }
            return objects;
        }

        List<RealmObject> Table(Type type)
        {
            if (!_objects.TryGetValue(type, out var list))
                _objects[type] = list = new List<RealmObject>();
            return list;
        }

        void CheckInWrite()
        {
            if (_before == null)
                throw new RealmException("Cannot modify managed objects outside of a write transaction.");
        }

        public IQueryable<T> All<T>() where T : RealmObject
        {
            // This is a copy of the table at this moment, so objects added or removed later do not
            // appear in it, unlike Realm's live results.
            lock (Files)
                return Table(typeof(T)).Cast<T>().ToList().AsQueryable();
        }

        public Transaction BeginWrite()
        {
            lock (Files)
                _before = _objects.ToDictionary(t => t.Key, t => t.Value.ToList());
            return new Transaction(this);
        }

        internal void EndWrite(bool commit)
        {
            lock (Files)
            {
                if (commit)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Config.DatabasePath));
                    var file = new JObject(_objects.Select(t => new JProperty(t.Key.AssemblyQualifiedName, JArray.FromObject(t.Value))));
                    File.WriteAllText(Config.DatabasePath, file.ToString(Formatting.None));
                }
                else
                {
                    _objects.Clear();
                    foreach (var t in _before)
                        _objects[t.Key] = t.Value;
                }
                _before = null;
            }
        }

        public void Add(RealmObject obj, bool update = false)
        {
            lock (Files)
            {
                CheckInWrite();
                var table = Table(obj.GetType());
                var key = obj.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<PrimaryKeyAttribute>() != null);
                var existing = key == null ? -1 : table.FindIndex(o => Equals(key.GetValue(o), key.GetValue(obj)));
                // The object itself goes into the shared table, and its properties can still be
                // changed with no write open, which Realm refuses for an object it manages.
                if (existing < 0)
                    table.Add(obj);
                else if (update)
                    table[existing] = obj;
                else
                    throw new RealmException($"Attempting to create an object of type '{obj.GetType().Name}' with an existing primary key value '{key.GetValue(obj)}'.");
            }
        }

        public void RemoveRange<T>(IQueryable<T> range) where T : RealmObject
        {
            lock (Files)
            {
                CheckInWrite();
                var remove = new HashSet<RealmObject>(range);
                Table(typeof(T)).RemoveAll(remove.Contains);
            }
        }

        public void RemoveAll<T>() where T : RealmObject
        {
            lock (Files)
            {
                CheckInWrite();
                Table(typeof(T)).Clear();
            }
        }

        /// <summary>The file is rewritten whole on each commit, so there is nothing to compact.</summary>
        public static bool Compact(RealmConfigurationBase config)
        {
            // Unlike Realm, which rewrites the file to shrink it and can answer false, this always
            // answers true and touches nothing.
            return true;
        }

        /// <summary>
        /// Dispose does nothing in this stub and the instance stays usable, unlike Realm, where a
        /// disposed instance can no longer be used.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
