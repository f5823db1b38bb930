/*
 * Keeps each user's notes as one NoteCollection object in an Akavache cache, under a key built
 * from the config key and the user id. Every read and write loads the whole collection first;
 * GetCollectionAsync creates and stores an empty one when none exists, so reads can also write.
 * Writes replace the entire collection with the config's expiration. Public write methods wrap
 * failures in a Result, while GetCollectionAsync throws.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using Footprints.Payload;

namespace Footprints.Core.Notes
{
    public class NoteRegistry
    {
        IBlobCache _cache;
        CacheConfig _registryConfig;
        int _userId;

        /// <summary>
        /// For example, config key "notes" and user id 7 give the key "notes_7", so users never
        /// share a collection.
        /// </summary>
        string Key => _registryConfig.Key + "_" + _userId;

        public NoteRegistry (IBlobCache cache, CacheConfig registryConfig, int userId)
        {
            _cache = cache;
            _registryConfig = registryConfig;
            _userId = userId;
        }

        private async Task<IQuerySetOne<NoteCollection>> GetCollectionInternalAsync ()
        {
            try
            {
                // Akavache's GetObject raises KeyNotFoundException for an absent key; it is turned
                // into a not-found result here.
                var model = await _cache.GetObject<NoteCollection>(Key);
                return QuerySet.One(model);
            }
            catch (KeyNotFoundException)
            {
                return QuerySet.One<NoteCollection>(null);
            }
        }

        /// <summary>
        /// Returns the stored collection or, on first use, stores a new empty one and reads it
        /// back, so callers always get a cached instance.
        /// </summary>
        public async Task<NoteCollection> GetCollectionAsync ()
        {
            var existing = await GetCollectionInternalAsync ();
            if (!existing.IsFound)
            {
                var collection = new NoteCollection () { DateCreated = Stamp.Utc };
                var res = await this.StoreAsync (collection);
                // Store failures are rethrown here; callers such as SaveNewOrUpdateAsync catch
                // them and return a failed Result.
                if (!res.IsTrue) throw res.ExceptionObject;
                // The collection is read back from the cache rather than returning the local
                // instance.
                var created = await this.GetCollectionInternalAsync ();
                if (!created.IsFound) throw new System.Exception ("Cannot find newly stored NoteCollection");
                return created.Item;
            }
            return existing.Item;
        }

        private async Task<Result<None>> StoreAsync (NoteCollection collection)
        {
            try
            {
                await _cache.InsertObject (Key, collection, _registryConfig.Expiration);
                return Result<None>.True (None.Instance);
            }
            catch (System.Exception e)
            {
                return Result<None>.False (e);
            }
        }

        public async Task<IQuerySetOne<Note>> GetNoteAsync (System.Guid taskId)
        {
            var collection = await GetCollectionAsync ();
            // Guid equality lookup; an unknown id gives a null item for QuerySet.One.
            var item = collection.Notes.FirstOrDefault (x => x.Id == taskId);
            return QuerySet.One (item);
        }

        public async Task<IQuerySetMany<Note>> GetNotesByTypeAsync (NoteType type)
        {
            var collection = await this.GetCollectionAsync ();
            IEnumerable<Note> items;
            // Filters are not exclusive: a note with a body and images is returned for both Text
            // and Image.
            switch (type)
            {
                case NoteType.Text:
                    items = collection.Notes.Where (c => !string.IsNullOrWhiteSpace (c.Body)).ToList ();
                    break;
                case NoteType.Image:
                    items = collection.Notes.Where (c => c.Images.Any ()).ToList ();
                    break;
                case NoteType.Audio:
                    items = collection.Notes.Where (c => c.Audios.Any ()).ToList ();
                    break;
                case NoteType.Video:
                    items = collection.Notes.Where (c => c.Videos.Any ()).ToList ();
                    break;
                default:
                    // Any other type returns every note, unfiltered.
                    items = collection.Notes;
                    break;
            }
            return QuerySet.Many (items);
        }

        public async Task<Result<Note>> SaveNewOrUpdateAsync (Note p)
        {
            try
            {
                var collection = await this.GetCollectionAsync ();
                // The whole collection is rewritten after the change, so the cache always holds
                // the full list.
                collection.AddOrUpdate (p);
                await _cache.InsertObject (Key, collection, _registryConfig.Expiration);
                return Result<Note>.True (p);
            }
            catch (System.Exception e)
            {
                return Result<Note>.False (e);
            }
        }

        public async Task<Result<Note>> DeleteAsync (System.Guid noteId)
        {
            try
            {
                var entries = await this.GetCollectionAsync ();
                // Whatever Delete returns is handed back, and the collection is written back
                // either way.
                var item = entries.Delete (noteId);
                await _cache.InsertObject (Key, entries, _registryConfig.Expiration);
                return Result<Note>.True (item);
            }
            catch (System.Exception e)
            {
                return Result<Note>.False (e);
            }
        }
    }
}
