/*
 * Describes a media item by id, type, name, description and tag. Its content can be given as a
 * path, as text, or as inline bytes with a file name. Three subclasses tie a media item to a task,
 * to a project (with a submitted flag), or to one question answer within a survey answer.
 */
namespace Footprints.Payload.REST
{
    using System;

    public class Media
    {
        public Guid Id { get; set; }
        [Optional]
        public MediaType Type { get; set; }
        public int TypeId { get; set; }
        [Optional]
        public string Path { get; set; }
        [Optional]
        public string Name { get; set; }
        [Optional]
        public string Description { get; set; }
        public string TextContent { get; set; }
        [Optional]
        public string Tag { get; set; }
        [Optional]
        public byte[] Content { get; set; }
        [Optional]
        public string FileName { get; set; }
    }

    public class TaskMedia : Media
    {
        public Guid TaskId { get; set; }
    }

    public class ProjectMedia : Media
    {
        public Guid ProjectId { get; set; }
        public bool IsSubmitted { get; set; }
    }

    public class QuestionAnswerMedia : Media
    {
        public Guid SurveyId { get; set; }
        public Guid SurveyAnswerId { get; set; }
        public Guid QuestionAnswerId { get; set; }
    }
}
