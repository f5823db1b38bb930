/*
 * Shared fields of every note attachment: a Guid id, title, path and an IsLocal flag.
 */
using System;

namespace Footprints.Payload
{
    public class NoteAttachment
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Path { get; set; }
        public bool IsLocal { get; set; }
    }
}
