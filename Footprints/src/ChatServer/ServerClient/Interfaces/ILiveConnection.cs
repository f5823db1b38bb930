using System;
using System.Threading.Tasks;
using Footprints.ChatServer.ServerClient.Entities;

namespace Footprints.ChatServer.ServerClient.Interfaces
{
    /// <summary>
    /// The live link to the chat server, given by the platform. Received and Closed are raised on
    /// the connection's own thread.
    /// </summary>
    public interface ILiveConnection
    {
        event Action<Packet> Received;
        event Action Closed;
        bool IsConnected { get; }
        /// <summary>Opens a new link (closing any previous one); fails when the server cannot be reached.</summary>
        Task OpenAsync();
        void Send(Packet packet);
        void Close();
    }
}
