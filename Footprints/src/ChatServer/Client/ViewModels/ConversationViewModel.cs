using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Footprints.ChatServer.Client.Helpers;
using Footprints.ChatServer.Client.Models;
using Footprints.ChatServer.Client.ViewModels.Messages;

namespace Footprints.ChatServer.Client.ViewModels
{
    /// <summary>
    /// The conversation with one friend. Messages is changed on the UI thread: where the commands
    /// were called, or through IUIThreadDispacher for what the chat server sends. A status change
    /// replaces the message's item (CollectionChanged Replace). Incoming messages are marked Read
    /// while the conversation is open.
    /// </summary>
    public class ConversationViewModel : BaseViewModel
    {
        readonly long friendId;

        public ConversationViewModel(long friendId)
        {
            this.friendId = friendId;
            ChatApp.Client.MessageReceived += OnMessageReceived;
            ChatApp.Client.StatusChanged += OnStatusChanged;
        }

        /// <summary>Oldest first.</summary>
        public ObservableCollection<MessageViewModel> Messages { get; } = new ObservableCollection<MessageViewModel>();

        /// <summary>Null until ExecuteLoadMessagesCommand has run, or when the friend is not on this device.</summary>
        public Friend Friend { get; private set; }

        /// <summary>The chat server sends no typing notices, so this stays false.</summary>
        public bool IsTyping { get; private set; }

        public async Task ExecuteLoadMessagesCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                Friend = await ChatApp.DataManager.GetFriendAsync(friendId);
                var messages = await ChatApp.DataManager.GetMessagesAsync(friendId);
                Messages.Clear();
                foreach (var m in messages)
                    Messages.Add(MessageViewModel.Create(m));
            }
            finally
            {
                IsBusy = false;
            }
            await ChatApp.Client.ConnectAsync();
            foreach (var m in Messages.Where(m => m.IsIncoming && m.Status != MessageStatus.Read).ToList())
            {
                await ChatApp.Client.MarkReadAsync(m.Id);
                OnStatusChanged(m.Id, MessageStatus.Read);
            }
        }

        /// <summary>Saves and sends a message; one with neither text nor image is not sent.</summary>
        public async Task SendMessage(string text, byte[] image)
        {
            if (string.IsNullOrWhiteSpace(text) && image == null)
                return;
            var message = new StoredMessage
            {
                Id = Guid.NewGuid(), FriendId = friendId, Text = text, Image = image, Timestamp = DateTime.Now, Status = MessageStatus.Created
            };
            await ChatApp.DataManager.SaveMessageAsync(message);
            Messages.Add(MessageViewModel.Create(message));
            await ChatApp.Client.SendAsync(message);
        }

        public void OnClose()
        {
            ChatApp.Client.MessageReceived -= OnMessageReceived;
            ChatApp.Client.StatusChanged -= OnStatusChanged;
        }

        void OnMessageReceived(StoredMessage message)
        {
            if (message.FriendId != friendId)
                return;
            Dispatch(() =>
            {
                if (!Messages.Any(m => m.Id == message.Id))
                    Messages.Add(MessageViewModel.Create(message));
            });
            ChatApp.Client.MarkReadAsync(message.Id).ContinueWith(_ => OnStatusChanged(message.Id, MessageStatus.Read));
        }

        void OnStatusChanged(Guid id, MessageStatus status)
        {
            Dispatch(() =>
            {
                for (int i = 0; i < Messages.Count; i++)
                {
                    if (Messages[i].Id == id && Messages[i].Status < status)
                    {
                        Messages[i].Status = status;
                        Messages[i] = Messages[i];
                    }
                }
            });
        }

        static void Dispatch(Action action)
        {
            var dispatcher = ServiceContainer.Resolve<IUIThreadDispacher>();
            if (dispatcher != null)
                dispatcher.Dispatch(action);
            else
                action();
        }
    }
}
