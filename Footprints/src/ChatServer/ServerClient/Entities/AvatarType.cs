namespace Footprints.ChatServer.ServerClient.Entities
{
    /// <summary>
    /// How a contact's picture is found.
    /// </summary>
    public enum AvatarType
    {
        None,
        GravatarUrl
    }
}
