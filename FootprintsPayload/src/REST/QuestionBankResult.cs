/*
 * Two outcomes, Ok = 0 and Error = 1, for question bank calls.
 */
namespace Footprints.Payload.REST
{
    public enum QuestionBankResult
    {
        Ok,
        Error
    }
}
