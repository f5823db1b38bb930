/*
 * Survey list outcome. Ok = 0 also serves as the unset default.
 */
namespace Footprints.Payload.REST.SurveyPayload
{
    public enum ListSurveyResult
    {
        Ok,
        Error
    }
}
