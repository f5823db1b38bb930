/*
 * Keeps projects in a list keyed by Guid id.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Footprints.Payload
{
    public class ProjectCollection
    {
        public List<Project> Projects { get; set; }

        public ProjectCollection()
        {
            Projects = new List<Project>();
        }


        /// <summary>
        /// A known id is merged through Project.Update, so the stored project keeps its id,
        /// creation time and, when the incoming media list is empty, its media.
        /// </summary>
        public void AddOrUpdate(Project p)
        {
            var c = Projects.FirstOrDefault(x => x.Id == p.Id);

            if (c != null)
            {
                c.Update(p);
            }
            else
            {
                Projects.Add(p);
            }
        }

        public DateTime DateCreated { get; set; }
    }
}
