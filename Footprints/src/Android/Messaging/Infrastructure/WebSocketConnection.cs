using System;
using System.Threading.Tasks;
using Footprints.ChatServer.ServerClient.Entities;
using Footprints.ChatServer.ServerClient.Interfaces;
using WebSocket4Net;

namespace Footprints.Android.Messaging.Infrastructure
{
	/// <summary>
	/// The link to the chat server over JsonNetWebSocket: each frame is "chat" and a Packet as JSON
	/// with its $type. The server's address (ws://host:port/chat) is read from the environment
	/// variable FOOTPRINTS_CHAT_URL when the link is opened.
	/// </summary>
	public class WebSocketConnection : ILiveConnection
	{
		public const string AddressVariable = "FOOTPRINTS_CHAT_URL";
		const string Command = "chat";
		JsonNetWebSocket _socket;

		public event Action<Packet> Received;
		public event Action Closed;

		public bool IsConnected => _socket?.State == WebSocketState.Open;

		public Task OpenAsync()
		{
			var address = Environment.GetEnvironmentVariable(AddressVariable);
			if (string.IsNullOrEmpty(address))
				throw new InvalidOperationException(AddressVariable + " is not set.");
			Close();
			var socket = new JsonNetWebSocket(address);
			var opened = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
			socket.On<Packet>(Command, packet => Received?.Invoke(packet));
			socket.Opened += (sender, e) => opened.TrySetResult(true);
			socket.Error += (sender, e) => opened.TrySetException(e.Exception);
			socket.Closed += (sender, e) =>
			{
				opened.TrySetException(new InvalidOperationException("The chat server closed the link."));
				// Only the current link reports; one replaced by OpenAsync or Close is over already.
				if (_socket == socket)
				{
					_socket = null;
					Closed?.Invoke();
				}
			};
			_socket = socket;
			socket.Open();
			return opened.Task;
		}

		public void Send(Packet packet)
		{
			var socket = _socket;
			if (socket == null)
				throw new InvalidOperationException("The chat server link is not open.");
			socket.Send(Command, packet);
		}

		public void Close()
		{
			var socket = _socket;
			_socket = null;
			socket?.Close();
		}
	}
}
