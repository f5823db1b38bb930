/*
 * A Response carrying survey summaries, with factories that set Status and stamp ResponseMade with
 * the current UTC time.
 */
using System;
using System.Collections.Generic;

namespace Footprints.Payload.REST.SurveyPayload
{
    public class SurveySummaryReply:Response
    {
        public ListSurveySummaryResult Status { get; set; }
        public string Message { get; set; }      
        public List<SurveySummary> Surveys { get; set; }

        /// <summary>
        /// OK leaves Message null and Error leaves Surveys null. Each reads DateTime.UtcNow when it
        /// is called.
        /// </summary>
        public static SurveySummaryReply OK(List<SurveySummary> list)
        {
            return new SurveySummaryReply() { Status = ListSurveySummaryResult.Ok, Surveys = list, ResponseMade = DateTime.UtcNow };
        }

        public static SurveySummaryReply Error(string message)
        {
            return new SurveySummaryReply() { Status = ListSurveySummaryResult.Error,Message=message, ResponseMade = DateTime.UtcNow };
        }
    }
}
