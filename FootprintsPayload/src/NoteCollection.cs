/*
 * Keeps notes in a list keyed by Guid id, merging a repeated id into the stored note through
 * Note.Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
 

namespace Footprints.Payload
{
    public class NoteCollection
    {
        public List<Note> Notes { get; set; }

        public NoteCollection()
        {
            Notes = new List<Note>();
        }

        /// <summary>
        /// The stored note keeps its id and creation time; the passed object is added only when its
        /// id is new.
        /// </summary>
        public void AddOrUpdate(Note note)
        {
            var n = Notes.FirstOrDefault(x => x.Id == note.Id);
            if(n != null)
            {
                n.Update(note);
            }else
            {
                Notes.Add(note);
            }
        }

        /// <summary>
        /// Returns the removed note, or null when no id matches.
        /// </summary>
        public Note Delete(Guid noteId)
        {
            var n = Notes.FirstOrDefault(x => x.Id == noteId);
            if (n != null)
                Notes.Remove(n);
            return n;
        }

        public DateTime DateCreated { get; set; }

    }
}
