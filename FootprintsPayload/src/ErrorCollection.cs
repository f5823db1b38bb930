/*
 * Keeps errors in a list, merging any error whose Guid id is already present instead of adding it
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Footprints.Payload
{
    public class ErrorCollection
    {
        public List<Error> Errors { get; set; }

        public ErrorCollection()
        {
            Errors = new List<Error>();
        }

        public void AddOrUpdate(Error error)
        {
            // On a match only message and stack trace are copied; the passed object itself is not
            // stored.
            var e = Errors.FirstOrDefault(x => x.Id == error.Id);
            if (e != null)
            {
                e.Update(error);
            }
            else
            {
                Errors.Add(error);
            }
        }

        /// <summary>
        /// Returns the removed error, or null when nothing matched.
        /// </summary>
        public Error Delete(Guid noteId)
        {
            var e = Errors.FirstOrDefault(x => x.Id == noteId);
            if (e != null)
                Errors.Remove(e);
            return e;
        }

        public DateTime DateCreated { get; set; }

    }
}
