/*
 * Holds a named section; Update always overwrites Name but replaces the generated Id only when the
 * REST id has a value.
 */
using System;

namespace Footprints.Payload
{
    public class Section
    {
        public Section(string name)
        {
            Id = Guid.NewGuid();
            Name = name;
        }

        public Guid Id { get; set; }
        public string Name { get; set; }

        public void Update(REST.Section other)
        {
            if (other.Id.HasValue)
                Id = other.Id.Value;

            Name = other.Name;
        }
    }
}
