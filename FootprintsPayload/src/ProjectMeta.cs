/*
 * Carries just a project's Guid id and name, as built by GetProjectMeta.
 */
using System;

namespace Footprints.Payload
{
    public class ProjectMeta
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
