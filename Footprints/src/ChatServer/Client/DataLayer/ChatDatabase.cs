/*
 * Keeps the chat client's friends and messages in the SQLite file named by DatabaseLocation
 * through one async connection. It lists, finds, saves and deletes them, picks out outgoing
 * messages still in the Created status, and moves a message's status forward.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Footprints.ChatServer.Client.Models;
using SQLite;

namespace Footprints.ChatServer.Client.DataLayer
{
    /// <summary>
    /// The SQLite file at DatabaseLocation holding friends and messages.
    /// </summary>
    public class ChatDatabase : IDataManager
    {
        /// <summary>Must be set before ChatApp.Init.</summary>
        public static string DatabaseLocation { get; set; }

        /// <summary>
        /// One connection for this object's whole life. All queries share it.
        /// </summary>
        readonly SQLiteAsyncConnection db;

        public ChatDatabase()
        {
            // DatabaseLocation is read here, so setting it after construction has no effect on
            // this instance.
            db = new SQLiteAsyncConnection(DatabaseLocation);
            // Wait blocks the constructor until both tables exist. A failure surfaces as an
            // AggregateException from the constructor.
            db.CreateTablesAsync<Friend, StoredMessage>().Wait();
        }

        public Task<List<Friend>> GetFriendsAsync() => db.Table<Friend>().OrderBy(f => f.Name).ToListAsync();

        public Task<Friend> GetFriendAsync(long friendId) => db.FindAsync<Friend>(friendId);

        /// <summary>
        /// Saving uses the primary key, so a friend with an existing key replaces the stored row
        /// instead of adding one.
        /// </summary>
        public Task AddOrSaveFriendAsync(Friend friend) => db.InsertOrReplaceAsync(friend);

        public Task DeleteFriendAsync(long friendId) => db.DeleteAsync<Friend>(friendId);

        /// <summary>
        /// Ascending by Timestamp, so the oldest message comes first and the newest last.
        /// </summary>
        public Task<List<StoredMessage>> GetMessagesAsync(long friendId) =>
            db.QueryAsync<StoredMessage>("select * from StoredMessage where FriendId = ? order by Timestamp", friendId);

        public Task<StoredMessage> GetMessageAsync(Guid id) => db.FindAsync<StoredMessage>(id);

        public Task SaveMessageAsync(StoredMessage message) => db.InsertOrReplaceAsync(message);

        /// <summary>
        /// Only outgoing messages (IsIncoming = 0) still in the Created status, oldest first.
        /// </summary>
        public Task<List<StoredMessage>> GetUnsentMessagesAsync() =>
            db.QueryAsync<StoredMessage>("select * from StoredMessage where IsIncoming = 0 and Status = ? order by Timestamp", MessageStatus.Created);

        /// <summary>
        /// Status &lt; ? lets a status only rise by its numeric value. Setting a lower or equal
        /// status changes no row and gives false, and true means one row was updated.
        /// </summary>
        public async Task<bool> UpdateStatusAsync(Guid id, MessageStatus status) =>
            await db.ExecuteAsync("update StoredMessage set Status = ? where Id = ? and Status < ?", status, id, status) > 0;
    }
}
