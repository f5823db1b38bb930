/*
 * Authentication outcomes numbered 0 to 3, with OK as the default.
 */
namespace Footprints.Payload.REST
{
    public enum AuthenticationResult
    {
        OK,
        AccountNotFound,
        AccountDisabled,
        TooManyFailedLogin
    }
}
