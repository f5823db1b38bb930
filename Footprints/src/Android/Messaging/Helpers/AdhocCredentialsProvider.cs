/*
 * Holds a device id, access token, user id and public key as plain settable ICredentialsProvider
 * properties.
 */
using Footprints.ChatServer.ServerClient.Ws.Proxy;

namespace Footprints.Android.Messaging.Helpers
{
	public class AdhocCredentialsProvider : ICredentialsProvider
	{
		public string DeviceId { get; set; }
		public string AccessToken { get; set; }
		public long UserId { get; set; }
		public byte[] PublicKey { get; set; }
	}
}
