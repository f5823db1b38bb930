namespace Footprints.ChatServer.ServerClient.Ws.Proxy
{
    /// <summary>
    /// What the app shows the chat server to sign in.
    /// </summary>
    public interface ICredentialsProvider
    {
        string DeviceId { get; }
        string AccessToken { get; }
        long UserId { get; }
        byte[] PublicKey { get; }
    }
}
