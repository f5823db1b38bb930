/*
 * Read-only view of whether a user is logged in, and that user's record.
 */
using Footprints.Payload.REST;

namespace Footprints.Core
{
    public interface ICurrentUserInfo
    {
        bool IsLoggedIn { get; }
        User User { get; }
    }
}
