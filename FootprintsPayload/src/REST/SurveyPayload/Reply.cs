/*
 * Reply, CloneReply and DraftReply each pair a result enum with an optional Message, and the first
 * two also return a Survey. SetAsDraft is the request naming its survey by SurveyId.
 */
using System;

namespace Footprints.Payload.REST.SurveyPayload
{
    public class Reply
    {
        public UpdateSurveyResult Status { get; set; }
        public string Message { get; set; }
        public Survey Survey { get; set; }
    }

    public class CloneReply
    {
        public CloneSurveyResult Status { get; set; }
        public string Message { get; set; }
        public Survey Survey { get; set; }
    }

    public class SetAsDraft : Request
    {
        public Guid SurveyId { get; set; }
    }

    public class DraftReply
    {
        public DraftSurveyResult Status { get; set; }
        public string Message { get; set; }      
    }
}
