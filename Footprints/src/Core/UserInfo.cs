using Footprints.Payload.REST;

namespace Footprints.Core
{
    /// <summary>
    /// User Info
    /// Contains additional information about a user
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// User information
        /// </summary>
        public User User { get; set; }

        /// <summary>
        /// Parameterless constructor kept alongside the one below; User stays null until set.
        /// </summary>
        public UserInfo ()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Footprints.Core.UserInfo"/> class.
        /// </summary>
        public UserInfo (User user)
        {
            // Stores the given reference as it is; a null user is accepted.
            User = user;
        }
    }
}
