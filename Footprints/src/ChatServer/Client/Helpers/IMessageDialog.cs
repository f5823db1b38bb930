using System;

namespace Footprints.ChatServer.Client.Helpers
{
    /// <summary>
    /// Dialogs shown by the platform; callable from any thread.
    /// </summary>
    public interface IMessageDialog
    {
        void SendMessage(string message, string title = null);
        void SendToast(string message);
        /// <summary>returnString is called only with non-blank input.</summary>
        void AskForString(string message, string title, Action<string> returnString);
    }
}
