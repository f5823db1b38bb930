/*
 * Carries a project's id, name, organization, active flag and description, together with survey
 * summaries, members and optional answers. Reply wraps one project and ListReply wraps a sequence,
 * each with a status and a message.
 */
namespace Footprints.Payload.REST
{
    using System;
    using System.Collections.Generic;

    public class ProjectItem
    {
        public enum UpdateProjectResult
        {
            OK,
            Error
        }
        /// <summary>
        /// Holds the same two values, in the same order, as UpdateProjectResult.
        /// </summary>
        public enum ListProjectsResult
        {
            OK,
            Error
        }
        public class ListReply : Response
        {
            public UpdateProjectResult Status { get; set; }
            public string Message { get; set; }
            public IEnumerable<ProjectItem> Projects { get; set; }
        }
        public class Reply : Response
        {
            public UpdateProjectResult Status { get; set; }
            public string Message { get; set; }
            public ProjectItem Project { get; set; }
        }
        
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Organization { get; set; }
        public bool IsActive { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Surveys are summaries, not full surveys. Members reuse MemberItem, so coordinator flags
        /// travel with the project.
        /// </summary>
        public IEnumerable<SurveySummary> Surveys { get; set; }
        public IEnumerable<MemberItem> Members { get; set; }
        [Optional]
        public IEnumerable<SurveyAnswer> Answers { get; set; }
    }
}
