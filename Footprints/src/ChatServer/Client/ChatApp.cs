using Footprints.ChatServer.Client.DataLayer;
using Footprints.ChatServer.Client.Helpers;
using Footprints.ChatServer.Client.ViewModels;
using Footprints.ChatServer.ServerClient.Interfaces;

namespace Footprints.ChatServer.Client
{
    /// <summary>
    /// The chat part of the app. Init runs once, after the platform services are registered in
    /// ServiceContainer and ChatDatabase.DatabaseLocation is set.
    /// </summary>
    public static class ChatApp
    {
        public static IDataManager DataManager { get; private set; }
        public static FriendsViewModel FriendsViewModel { get; private set; }
        public static IMessageDialog MessageDialog => ServiceContainer.Resolve<IMessageDialog>();
        internal static ChatClient Client { get; private set; }

        public static void Init()
        {
            DataManager = new ChatDatabase();
            Client = new ChatClient(DataManager, ServiceContainer.Resolve<ILiveConnection>());
            FriendsViewModel = new FriendsViewModel();
        }
    }
}
