/*
 * Serves user data by combining local registries with the identity API. The current user comes
 * only from the local registry. The community and active-member lists are read from their cached
 * collections and fetched remotely when the cache is missing, empty or bypassed. A remote result
 * is sorted by first name, stamped with the UTC time and stored back into the matching registry
 * before it is returned. The session id given at construction is used for every remote request.
 */
using Footprints.Payload.REST;
using Footprints.Core.API;
using System.Collections.Generic;
using System.Linq;

namespace Footprints.Core.Services
{
    public class UserService
    {
        UserRegistry _userRegistry;
        CommunityRegistry _communityRegistry;
        ActiveUsersRegistry _activeUsersRegistry;
        IdentityAPI _identity;
        string _sessionId;
        

        public UserService(UserRegistry registry, CommunityRegistry comRegistry, ActiveUsersRegistry membersRegistry, string sessionId)
        {
            _userRegistry = registry;
            _communityRegistry = comRegistry;
            _activeUsersRegistry = membersRegistry;
            _identity = new IdentityAPI();
            _sessionId = sessionId;
        }

        public async System.Threading.Tasks.Task<User> GetCurrentUserAsync()
        {
            // Stays null when the registry reports no stored user, so callers must handle a null
            // result.
            User currentUser = null;

            var q = await _userRegistry.GetCurrentUserAsync();
            if (q.IsFound)
                currentUser = q.Item;

            return currentUser;
        }

        public async System.Threading.Tasks.Task<Result<None>> SetCurrentUser(User user)
        {
            return await _userRegistry.StoreCurrentUserAsync(user);
        }

        public async System.Threading.Tasks.Task<List<User>> GetCommunityUsersAsync(bool forceRemoteFetch = false)
        {
            var q = await _communityRegistry.GetCollectionAsync();
            // An empty cached list counts as a miss, so a community with no users is fetched again
            // on every call.
            if (q.IsFound && q.Item.Users.Any() && !forceRemoteFetch)
                return q.Item.Users; // Return users from cache if available

            // Otherwise get users from remote
            try
            {
                var users = await _identity.GetCommunityUsersAsync(_sessionId);

                var coll = new UserCollection();
                coll.Users = users.OrderBy(x => x.FirstName).ToList();
                coll.DateCreated = System.DateTime.UtcNow;
                await _communityRegistry.StoreAsync(coll);
                return coll.Users;
            }
            catch (System.Exception)
            {
                return new List<User>();
            }
        }

        public async System.Threading.Tasks.Task<List<User>> GetActiveMembersAsync(bool forceRemoteFetch = false)
        {
            var q = await _activeUsersRegistry.GetCollectionAsync();
            // Uses the same cache rule as the community list: a missing or empty collection, or
            // forceRemoteFetch, triggers a remote fetch.
            if (q.IsFound && q.Item.Users.Any() && !forceRemoteFetch)
                return q.Item.Users; // Return users from cache if available

            // Otherwise get users from remote
            try
            {
                var users = await _identity.GetActiveUsersAsync(_sessionId);

                var coll = new UserCollection();
                coll.Users = users.OrderBy(x => x.FirstName).ToList();
                coll.DateCreated = System.DateTime.UtcNow;
                await _activeUsersRegistry.StoreAsync(coll);
                return coll.Users;
            }
            catch
            {
                return new List<User>();
            }
        }
    }

}
