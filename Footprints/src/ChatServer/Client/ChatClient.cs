using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Footprints.ChatServer.Client.Helpers;
using Footprints.ChatServer.Client.Models;
using Footprints.ChatServer.ServerClient.Entities;
using Footprints.ChatServer.ServerClient.Interfaces;

namespace Footprints.ChatServer.Client
{
    /// <summary>
    /// Talks to the chat server for the user in Settings: signs in, sends messages (and again those
    /// still Created on each sign-in), stores incoming ones and reports them Delivered, and keeps
    /// the status of outgoing ones. Events are raised on the connection's thread.
    /// </summary>
    internal class ChatClient
    {
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        readonly IDataManager data;
        readonly ILiveConnection connection;
        readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        readonly Dictionary<string, TaskCompletionSource<Friend>> searches = new Dictionary<string, TaskCompletionSource<Friend>>();
        TaskCompletionSource<bool> auth;
        Task handling = Task.CompletedTask;
        long signedInAs;

        public event Action<StoredMessage> MessageReceived;
        public event Action<Guid, MessageStatus> StatusChanged;

        public ChatClient(IDataManager data, ILiveConnection connection)
        {
            this.data = data;
            this.connection = connection;
            // One after another: the kept packets that come before AuthResult are stored when ConnectAsync returns.
            connection.Received += p => handling = handling.ContinueWith(_ => HandleAsync(p)).Unwrap();
            connection.Closed += () => signedInAs = 0;
        }

        bool SignedIn => signedInAs != 0 && signedInAs == Settings.MyId && connection.IsConnected;

        /// <summary>Connects and signs in unless already signed in; false when that fails.</summary>
        public async Task<bool> ConnectAsync()
        {
            await gate.WaitAsync();
            try
            {
                if (SignedIn)
                    return true;
                signedInAs = 0;
                if (Settings.MyId == 0)
                    return false;
                var open = connection.OpenAsync();
                if (await Task.WhenAny(open, Task.Delay(Timeout)) != open)
                    return false;
                await open;
                auth = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                connection.Send(new Authenticate { UserId = Settings.MyId, DeviceId = Settings.UserDeviceId, AccessToken = Settings.AccessToken, PublicKey = Settings.PublicKey });
                if (await Task.WhenAny(auth.Task, Task.Delay(Timeout)) != auth.Task || !auth.Task.Result)
                {
                    connection.Close();
                    return false;
                }
                signedInAs = Settings.MyId;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                gate.Release();
            }
            foreach (var m in await data.GetUnsentMessagesAsync())
                Send(ToPacket(m));
            return true;
        }

        /// <summary>Sends when signed in; otherwise the message stays Created and goes on the next sign-in.</summary>
        public async Task SendAsync(StoredMessage message)
        {
            if (await ConnectAsync())
                Send(ToPacket(message));
        }

        /// <summary>Null when no user has the address; throws when the chat server cannot be reached.</summary>
        public async Task<Friend> FindUserAsync(string email)
        {
            if (!await ConnectAsync())
                throw new InvalidOperationException("Cannot sign in to the chat server.");
            var key = email.Trim().ToLowerInvariant();
            var found = new TaskCompletionSource<Friend>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (searches)
                searches[key] = found;
            Send(new FindUser { Email = key });
            if (await Task.WhenAny(found.Task, Task.Delay(Timeout)) != found.Task)
                throw new TimeoutException("The chat server did not answer.");
            return found.Task.Result;
        }

        /// <summary>Marks an incoming message Read here and, when signed in, tells its sender.</summary>
        public async Task MarkReadAsync(Guid id)
        {
            if (await data.UpdateStatusAsync(id, MessageStatus.Read) && SignedIn)
                Send(new StatusUpdate { MessageId = id, Status = MessageStatus.Read });
        }

        void Send(Packet packet)
        {
            try
            {
                connection.Send(packet);
            }
            catch (Exception)
            {
                signedInAs = 0;
            }
        }

        static ChatMessage ToPacket(StoredMessage m) => new ChatMessage
        {
            Id = m.Id, From = Settings.MyId, To = m.FriendId, Text = m.Text, Image = m.Image, Timestamp = m.Timestamp.ToUniversalTime()
        };

        async Task HandleAsync(Packet packet)
        {
            switch (packet)
            {
                case AuthResult r:
                    auth?.TrySetResult(r.Success);
                    break;
                case UserFound u:
                    TaskCompletionSource<Friend> found;
                    lock (searches)
                        if (searches.TryGetValue(u.Email, out found))
                            searches.Remove(u.Email);
                    found?.TrySetResult(u.Friend);
                    break;
                case StatusUpdate s:
                    if (await data.UpdateStatusAsync(s.MessageId, s.Status))
                        StatusChanged?.Invoke(s.MessageId, s.Status);
                    break;
                case ChatMessage m:
                    // A message sent again (its report was lost) is stored once; the server gets its current status.
                    var known = await data.GetMessageAsync(m.Id);
                    if (known == null)
                    {
                        known = new StoredMessage { Id = m.Id, FriendId = m.From, IsIncoming = true, Status = MessageStatus.Delivered, Text = m.Text, Image = m.Image, Timestamp = m.Timestamp.ToLocalTime() };
                        await data.SaveMessageAsync(known);
                        if (m.Sender != null && await data.GetFriendAsync(m.From) == null)
                            await data.AddOrSaveFriendAsync(m.Sender);
                        Send(new StatusUpdate { MessageId = m.Id, Status = known.Status });
                        MessageReceived?.Invoke(known);
                    }
                    else
                        Send(new StatusUpdate { MessageId = m.Id, Status = known.Status });
                    break;
            }
        }
    }
}
