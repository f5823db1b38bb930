using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Footprints.ChatServer.Client.Models;

namespace Footprints.ChatServer.Client.ViewModels
{
    /// <summary>
    /// The friends kept on this device. Call the commands on the UI thread: Friends is changed
    /// where the command was called.
    /// </summary>
    public class FriendsViewModel : BaseViewModel
    {
        string loadingMessage;

        /// <summary>Sorted by name.</summary>
        public ObservableCollection<Friend> Friends { get; } = new ObservableCollection<Friend>();

        public bool Initialized { get; set; }

        public string LoadingMessage
        {
            get { return loadingMessage; }
            set { Set(ref loadingMessage, value); }
        }

        public async Task ExecutLoadFriendsFromDbCommand()
        {
            var friends = await ChatApp.DataManager.GetFriendsAsync();
            Friends.Clear();
            foreach (var friend in friends)
                Friends.Add(friend);
        }

        /// <summary>
        /// With forceRefresh, first connects to the chat server, which brings the messages kept for
        /// this user (and adds their senders as friends).
        /// </summary>
        public async Task ExecuteLoadFriendsCommand(bool forceRefresh)
        {
            if (IsBusy)
                return;
            LoadingMessage = "Loading friends...";
            IsBusy = true;
            try
            {
                if (forceRefresh)
                    await ChatApp.Client.ConnectAsync();
                await ExecutLoadFriendsFromDbCommand();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>Removes the friend from this device; the conversation stays.</summary>
        public Task ExecuteDeleteFriendCommand(long friendId) => ChatApp.DataManager.DeleteFriendAsync(friendId);

        /// <summary>Asks the chat server for the user with this e-mail address and adds them as a friend.</summary>
        public async Task ExecuteSearchForFriendCommand(string email)
        {
            if (IsBusy || string.IsNullOrWhiteSpace(email))
                return;
            LoadingMessage = "Searching...";
            IsBusy = true;
            Friend found = null;
            string error = null;
            try
            {
                found = await ChatApp.Client.FindUserAsync(email);
                if (found == null)
                    error = $"No user has the e-mail address {email}.";
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
            if (error != null)
            {
                ChatApp.MessageDialog?.SendMessage(error);
                return;
            }
            await ChatApp.DataManager.AddOrSaveFriendAsync(found);
            await ExecutLoadFriendsFromDbCommand();
        }
    }
}
