/*
 * Returns surveys under a ListSurveyResult status, with Message and whatever Response supplies.
 */
using System.Collections.Generic;

namespace Footprints.Payload.REST.SurveyPayload
{
    public class ListReply : Response
    {
        public ListSurveyResult Status { get; set; }
        public string Message { get; set; }
        public List<Survey> Surveys { get; set; }
    }
}
