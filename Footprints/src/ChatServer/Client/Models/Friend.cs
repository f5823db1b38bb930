using Footprints.ChatServer.ServerClient.Entities;
using SQLite;

namespace Footprints.ChatServer.Client.Models
{
    /// <summary>
    /// A contact of the signed-in user, by the user's id on the backend.
    /// </summary>
    public class Friend
    {
        [PrimaryKey]
        public long FriendId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public AvatarType AvatarType { get; set; }
    }
}
