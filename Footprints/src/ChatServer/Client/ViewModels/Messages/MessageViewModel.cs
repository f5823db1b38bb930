using System;
using Footprints.ChatServer.Client.Models;

namespace Footprints.ChatServer.Client.ViewModels.Messages
{
    /// <summary>
    /// A message as listed in a conversation: an ImageMessageViewModel when it holds an image,
    /// otherwise a TextMessageViewModel.
    /// </summary>
    public abstract class MessageViewModel
    {
        public Guid Id { get; private set; }
        public bool IsIncoming { get; private set; }
        public MessageStatus Status { get; internal set; }
        /// <summary>Local time.</summary>
        public DateTime Timestamp { get; private set; }

        internal static MessageViewModel Create(StoredMessage m)
        {
            MessageViewModel vm = m.Image != null
                ? new ImageMessageViewModel { Thumbnail = m.Image }
                : new TextMessageViewModel { Text = m.Text };
            vm.Id = m.Id;
            vm.IsIncoming = m.IsIncoming;
            vm.Status = m.Status;
            vm.Timestamp = m.Timestamp;
            return vm;
        }
    }

    public class TextMessageViewModel : MessageViewModel
    {
        public string Text { get; internal set; }
    }

    public class ImageMessageViewModel : MessageViewModel
    {
        /// <summary>The encoded image (PNG or JPEG bytes).</summary>
        public byte[] Thumbnail { get; internal set; }
    }
}
