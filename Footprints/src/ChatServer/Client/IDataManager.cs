using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Footprints.ChatServer.Client.Models;

namespace Footprints.ChatServer.Client
{
    /// <summary>
    /// The friends and messages kept on this device.
    /// </summary>
    public interface IDataManager
    {
        /// <summary>Sorted by name.</summary>
        Task<List<Friend>> GetFriendsAsync();
        /// <summary>Null when there is no such friend.</summary>
        Task<Friend> GetFriendAsync(long friendId);
        Task AddOrSaveFriendAsync(Friend friend);
        Task DeleteFriendAsync(long friendId);
        /// <summary>The conversation with a friend, oldest first.</summary>
        Task<List<StoredMessage>> GetMessagesAsync(long friendId);
        Task<StoredMessage> GetMessageAsync(Guid id);
        Task SaveMessageAsync(StoredMessage message);
        /// <summary>Outgoing messages the chat server has not taken yet.</summary>
        Task<List<StoredMessage>> GetUnsentMessagesAsync();
        /// <summary>Sets a later status only; returns false when the status was already that far.</summary>
        Task<bool> UpdateStatusAsync(Guid id, MessageStatus status);
    }
}
