/*
 * Draft outcome values: Ok = 0, SurveyNotFound = 1, Error = 2.
 */
namespace Footprints.Payload.REST.SurveyPayload
{
    public enum DraftSurveyResult
    {
        Ok,
        SurveyNotFound,
        Error
    }
}
