/*
 * Survey update outcome carried by Reply.Status: Ok = 0, Error = 1.
 */
namespace Footprints.Payload.REST.SurveyPayload
{
    public enum UpdateSurveyResult
    {
        Ok,
        Error
    }
}
