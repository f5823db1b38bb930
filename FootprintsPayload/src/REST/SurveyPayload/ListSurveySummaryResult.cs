/*
 * Outcome for survey summary lists, set by the SurveySummaryReply factories.
 */
namespace Footprints.Payload.REST.SurveyPayload
{
    public enum ListSurveySummaryResult
    {
        Ok,
        Error
    }
}
