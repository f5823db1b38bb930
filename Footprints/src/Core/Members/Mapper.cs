/*
 * Builds a chat Friend from a REST User, joining first and last name and always marking the avatar
 * as a Gravatar URL.
 */
using Footprints.ChatServer.Client.Models;
using Footprints.ChatServer.ServerClient.Entities;
using Footprints.Payload.REST;

namespace Footprints.Core.Members
{
    public static class Mapper 
    {
        public static Friend FromUser (User usr) 
        {
            return new Friend () {
                FriendId = usr.Id,
                Name = usr.FirstName + " " + usr.LastName,
                Email = usr.Email,
                AvatarType = AvatarType.GravatarUrl
            };
        }
    }
}
