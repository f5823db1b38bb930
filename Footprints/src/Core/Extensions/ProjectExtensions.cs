/*
 * Converts between the internal Project model and its REST form, ProjectItem, in both directions.
 * ToREST copies the scalar fields and maps members and surveys into lazily evaluated sequences.
 * ToInternal writes into a given Project, or a new one when none is passed, and copies no surveys
 * back.
 */
using Footprints.Payload;
using Footprints.Payload.REST;
using System.Collections.Generic;
using System.Linq;

namespace Footprints.Core.Extensions
{
    public static class ProjectExtensions 
    {
        public static ProjectItem ToREST (this Project self) 
        {
            var output = new ProjectItem() {
                Id = self.Id,
                Name = self.Name,
                Description = self.Description,
                Surveys = new List<SurveySummary> ()
            };
            // Select is deferred, so each enumeration of Members runs ToREST again on the source
            // members.
            output.Members = self.Members.Select (x => x.ToREST ());
            // This replaces the empty list set in the initializer with a projection carrying only
            // survey id and name.
            output.Surveys = self.Surveys.Select (x => new SurveySummary () 
            { 
                Id = x.SurveyId,
                Name = x.SurveyName
            });
            return output;
        }

        public static Project ToInternal (this ProjectItem self, Project project) 
        {
            if (project == null) project = new Project ();
            project.Id = self.Id;
            project.Name = self.Name;
            project.Description = self.Description;
            // Passing null makes each member's ToInternal build a fresh object instead of updating
            // an existing one.
            project.Members = self.Members.Select (x => x.ToInternal (null));
            project.MediaList = null;
            return project;
        }
    }
}
