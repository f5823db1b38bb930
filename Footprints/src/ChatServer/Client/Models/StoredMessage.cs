using System;
using SQLite;

namespace Footprints.ChatServer.Client.Models
{
    /// <summary>
    /// A message of a conversation as kept in the local database. Timestamp is local time.
    /// </summary>
    public class StoredMessage
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        public long FriendId { get; set; }
        public bool IsIncoming { get; set; }
        public MessageStatus Status { get; set; }
        public string Text { get; set; }
        public byte[] Image { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
