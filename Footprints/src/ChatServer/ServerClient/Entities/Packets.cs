using System;
using Footprints.ChatServer.Client.Models;
using Footprints.ChatServer.ServerClient.Ws.Proxy;

namespace Footprints.ChatServer.ServerClient.Entities
{
    /// <summary>
    /// A frame between the app and the chat server, written as JSON with its $type.
    /// </summary>
    public abstract class Packet
    {
    }

    /// <summary>App to server, first: who is connecting. The server answers with AuthResult, after the packets kept for the user.</summary>
    public class Authenticate : Packet, ICredentialsProvider
    {
        public string DeviceId { get; set; }
        public string AccessToken { get; set; }
        public long UserId { get; set; }
        public byte[] PublicKey { get; set; }
    }

    public class AuthResult : Packet
    {
        public bool Success { get; set; }
        public string Error { get; set; }
    }

    /// <summary>App to server: the user with this e-mail address. The server answers with UserFound.</summary>
    public class FindUser : Packet
    {
        public string Email { get; set; }
    }

    /// <summary>Friend is null when no user has the e-mail address.</summary>
    public class UserFound : Packet
    {
        public string Email { get; set; }
        public Friend Friend { get; set; }
    }

    /// <summary>
    /// A message, both ways. The server sets From and Sender to the signed-in sender, answers with
    /// StatusUpdate Dispatched and keeps the message until the recipient reports it delivered.
    /// </summary>
    public class ChatMessage : Packet
    {
        public Guid Id { get; set; }
        public long From { get; set; }
        public long To { get; set; }
        public string Text { get; set; }
        public byte[] Image { get; set; }
        public DateTime Timestamp { get; set; }
        public Friend Sender { get; set; }
    }

    /// <summary>
    /// Recipient to server (Delivered, Read), server to sender (Dispatched, Delivered, Read).
    /// </summary>
    public class StatusUpdate : Packet
    {
        public Guid MessageId { get; set; }
        public MessageStatus Status { get; set; }
    }
}
