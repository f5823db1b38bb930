/*
 * Carries the email whose password is to be reset, and a Reply built through factories for the OK,
 * error and account-not-found outcomes.
 */
namespace Footprints.Payload.REST
{
    public class ResetPassword
    {
        public string Email { get; set; }

        public class Reply
        {
            public PasswordResetResult Status { get; set; }
            public string Message { get; set; }

            /// <summary>
            /// Ok leaves Message null. The other two factories set it from their argument.
            /// </summary>
            public static Reply Ok()
            {
                return new Reply {Status = PasswordResetResult.OK};
            }

            public static Reply Error(string msg)
            {
                return new Reply { Status = PasswordResetResult.Error, Message = msg};
            }

            public static Reply AccountNotFound(string msg)
            {
                return new Reply {Status = PasswordResetResult.AccountNotFound, Message = msg};
            }
        }
    }
}
