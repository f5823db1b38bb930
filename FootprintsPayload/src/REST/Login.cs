/*
 * Carries login credentials in, and a Reply out holding a session id, an AuthenticationResult
 * status and the user record.
 */
namespace Footprints.Payload.REST
{
    public class Login
    {
        public string Email { get; set; }
        public string UnencryptedPassword { get; set; }

        public class Reply
        {
            public string UserSessionId { get; set; }
            public AuthenticationResult Status { get; set; }
            public User User { get; set; }
        }
    }
}
