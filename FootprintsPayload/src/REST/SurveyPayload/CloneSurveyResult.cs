/*
 * Clone outcome: Ok is 0 and the default, Error is 1.
 */
namespace Footprints.Payload.REST.SurveyPayload
{
    public enum CloneSurveyResult
    {
        Ok,
        Error
    }
}
