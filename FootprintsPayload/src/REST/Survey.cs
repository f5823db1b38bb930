/*
 * Declares the REST data shapes: a full Survey with its sections, locales and metadata, plus
 * lighter types such as SurveySummary, User, Organization and ProjectSummary. Request and reply
 * types nest their own Reply classes and status enums. This keeps SurveyAnswerLocations.Reply,
 * TaskItem.Reply, UpdateSurveyAnswerId.Reply and UpdateUserCommunityFlag.Reply distinct even
 * though they share a name. The classes hold data only; the sole behaviour is the
 * SurveyAnswerLocations reply factories and the UserCollection constructor.
 */
using System;
using System.Collections.Generic;

namespace Footprints.Payload.REST
{
    public class Survey
    {
        /// <summary>
        /// Id is nullable here while SurveySummary.Id is not, so a Survey payload may arrive with
        /// no Id at all.
        /// </summary>
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public string Objective { get; set; }
        public string ConsentForm { get; set; }
        [Optional]
        public Guid? ProjectId { get; set; }
        [Optional]
        public Boolean IsLocked { get; set; }
        [Optional]
        public Boolean IsClosed { get; set; }
        public string LocaleCode { get; set; }
        [Optional]
        public SurveyLocale Locale { get; set; }
        /// <summary>
        /// Holds a whole Survey, so one payload can carry the source survey, with its own Sections,
        /// nested inside the localized one.
        /// </summary>
        [Optional]
        public Survey LocalizedFrom { get; set; }
        [Optional]
        public Location[] Locations { get; set; }
        [Optional]
        public Guid[] Categories { get; set; }
        [Optional]
        public string[] TargetGroups { get; set; }
        [Optional]
        public DateTime? TimePeriodStart { get; set; }
        [Optional]
        public DateTime? TimePeriodEnd { get; set; }
        [Optional]
        public int? TargetedNoOfInterviews { get; set; }
        [Optional]
        public Boolean IsAvailableToCommunity { get; set; }
        [Optional]
        public Boolean IsFinalized { get; set; }
        public bool IsRequireConsent { get; set; }
        [Optional]
        public List<Section> Sections { get; set; }
        [Optional]
        public string SubmitedByUserId { get; set; }
        [Optional]
        public string SubmitedByUserName { get; set; }
        /// <summary>
        /// DateCreated and LastModified are not nullable, so when they are absent they hold
        /// DateTime.MinValue rather than null.
        /// </summary>
        [Optional]
        public DateTime DateCreated { get; set; }
        [Optional]
        public string CreatedBy { get; set; }
        [Optional]
        public DateTime LastModified { get; set; }
        [Optional]
        public string LocalizedLastModified { get; set; }
        [Optional]
        public string LastModifiedBy { get; set; }
    }

    public class SurveyAnswerLocations : Request
    {
        public Guid SurveyAnswerId { get; set; }
        public SegmentLocation[] SegmentLocations { get; set; }

        public class Reply
        {
            /// <summary>
            /// Status defaults to OK, the enum's zero member, so a Reply built without the
            /// factories reports success.
            /// </summary>
            public LocationsStatus Status { get; set; }
            public string Message { get; set; }

            /// <summary>
            /// Each factory sets Status. OK leaves Message null, and the other factories store the
            /// caller's message unchanged.
            /// </summary>
            public static Reply OK()
            {
                return new Reply() {Status = LocationsStatus.OK};
            }

            public static Reply SurveyAnswerNotFound(string message)
            {
                return new Reply() { Status = LocationsStatus.SurveyAnswerNotFound, Message = message };
            }

            public static Reply QuestionsNotFound(string message)
            {
                return new Reply() { Status = LocationsStatus.QuestionNotFound, Message = message };
            }

            public static Reply Error(string message)
            {
                return new Reply() { Status = LocationsStatus.Error, Message = message };
            }            
        }

        public enum LocationsStatus
        {
            OK,
            SurveyAnswerNotFound,
            QuestionNotFound,
            Error
        }
    }

    /// <summary>
    /// Ties a start place and an end place, each a location string with a country code, to the
    /// answer identified by QuestionAnswerId.
    /// </summary>
    public class SegmentLocation
    {
        public Guid QuestionAnswerId { get; set; }

        public string StartLocation { get; set; }
        public string StartCountryCode { get; set; }

        public string EndLocation { get; set; }
        public string EndCountryCode { get; set; }
    }

    public class SurveyLocale
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public Country Country { get; set; }
        public Language Language { get; set; }
    }
    
    public class SurveySummary
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public DateTime LastUpdated { get; set; }
    }

    /// <summary>
    /// TaskItem also groups the task replies: Reply returns one task, ListReply returns many with a
    /// ListTaskResult, and DeleteReply returns only a status and message.
    /// </summary>
    public class TaskItem
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }

        public TaskStatus Status { get; set; }
        public DateTime IssuedDate { get; set; }
        public ProjectItem Project { get; set; }
        public MemberItem DelegatedTo { get; set; }

        public DateTime? DueDate { get; set; }
        public string Tag { get; set; }

        public IEnumerable<Media> Images { get; set; }
        public IEnumerable<Media> Videos { get; set; }
        
        /// <summary>
        /// Each result enum in this file has OK as member 0, so an unset Status reads as OK.
        /// </summary>
        public enum UpdateTaskResult
        {
            OK,
            TaskNotFound,
            ProjectNotFound,
            Error
        }

        public class Reply
        {
            public UpdateTaskResult Status { get; set; }
            public string Message { get; set; }
            public TaskItem Task { get; set; }
        }

        public enum ListTaskResult
        {
            OK,
            ProjectNotFound,
            Error
        }

        public class ListReply : Response
        {
            public ListTaskResult Status { get; set; }
            public string Message { get; set; }

            public IEnumerable<TaskItem> Tasks { get; set; }
        }

        public enum DeleteTaskResult
        {
            OK,
            TaskNotFound,
            Error
        }

        public class DeleteReply
        {
            public DeleteTaskResult Status { get; set; }
            public string Message { get; set; }
        }
       
    }

    public class UpdateSurveyAnswerId
    {
        public Guid Id { get; set; }
        public Guid SurveyId { get; set; }
        public int ConductedById { get; set; }

        public string CountryCode { get; set; }
        public enum UpdateInterviewIdResult
        {
            OK,
            SurveyNotFound,
            Error
        }

        /// <summary>
        /// Unlike the other nested Reply types apart from TaskItem.ListReply, this one derives from
        /// Response, and it returns UniqueNumber as a string.
        /// </summary>
        public class Reply : Response
        {
            public UpdateInterviewIdResult Status { get; set; }
            public string Message { get; set; }
            public string UniqueNumber { get; set; }
        }
    }

    public class UpdateUserCommunityFlag
    {
        public int Id { get; set; }
        public bool BePartOfCommuity { get; set; }

        public class Reply
        {
            public bool IsSuccess { get; set; }
            public string Message { get; set; }
        }
    }

    public class User
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string SessionId { get; set; }
        public Organization Organization { get; set; }
        public List<ProjectSummary> Projects { get; set; }
        public Nationality CurrentCountry { get; set; }
    }

    public class Organization
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class ProjectSummary
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class UserCollection
    {
        public List<User> Users { get; set; }
        /// <summary>
        /// Users starts as an empty list, so callers can add to it straight after construction.
        /// DateCreated stays DateTime.MinValue until it is set.
        /// </summary>
        public UserCollection()
        {
            Users = new List<User>();
        }

        public DateTime DateCreated { get; set; }
    }
}
