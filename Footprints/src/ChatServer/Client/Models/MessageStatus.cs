namespace Footprints.ChatServer.Client.Models
{
    /// <summary>
    /// How far an outgoing message got; a status only ever moves forward.
    /// </summary>
    public enum MessageStatus
    {
        /// <summary>Saved on this device, not yet taken by the chat server.</summary>
        Created,
        /// <summary>The chat server has it and delivers it when the friend connects.</summary>
        Dispatched,
        /// <summary>The friend's device has it.</summary>
        Delivered,
        /// <summary>The friend has opened the conversation.</summary>
        Read
    }
}
