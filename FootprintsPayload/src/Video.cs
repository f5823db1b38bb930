/*
 * Holds a video's identity and descriptive metadata. Update copies the descriptive fields from
 * another instance onto this one.
 */
namespace Footprints.Payload
{
    using System;
    
    public class Video
    {
        public Guid Id { get; set; }
        public string Path { get; set; }
        public bool IsLocal { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Tag { get; set; }

        /// <summary>
        /// Copies every field except Id, so the target keeps its identity. A null other throws
        /// NullReferenceException on the first read.
        /// </summary>
        public void Update(Video other)
        {
            this.Path = other.Path;
            this.IsLocal = other.IsLocal;
            this.Name = other.Name;
            this.Description = other.Description;
            this.Tag = other.Tag;
        }
    }
}
