/*
 * Carries the fields a new account submits (names, email, password, phone, organization id,
 * intended use, role, research purpose and country code) and a nested Reply with a result, a
 * message and the user.
 */
namespace Footprints.Payload.REST
{
    public class Registration
    {
        /// <summary>
        /// EmailUsedBefore sits between OK and Error, so the three default numeric values are 0, 1
        /// and 2, and an unset status reads as OK.
        /// </summary>
        public enum RegistrationResult
        {
            OK,
            EmailUsedBefore,
            Error
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string PhoneNumber { get; set; }
        public int OrganizationId { get; set; }
        public string IntendedUse { get; set; }
        public string Role { get; set; }
        public string ResearchPurpose { get; set; }
        public string CountryCode { get; set; }

        public class Reply
        {
            public RegistrationResult Status { get; set; }
            public string Message { get; set; }
            public User User { get; set; }
        }
    }
}
