/*
 * Password reset outcomes. OK is 0, so an unset value reads as OK.
 */
namespace Footprints.Payload.REST
{
    public enum PasswordResetResult
    {
        OK,
        AccountNotFound,
        Error
    }
}
