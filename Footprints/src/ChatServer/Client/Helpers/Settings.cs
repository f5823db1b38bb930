namespace Footprints.ChatServer.Client.Helpers
{
    /// <summary>
    /// The signed-in user as the chat server knows it; the app sets these before opening a conversation.
    /// </summary>
    public static class Settings
    {
        public static string UserDeviceId { get; set; }
        public static long MyId { get; set; }
        public static string AccessToken { get; set; }
        public static byte[] PublicKey { get; set; }
        /// <summary>The path of the user's picture on the chat server.</summary>
        public static string Avatar { get; set; }
    }
}
