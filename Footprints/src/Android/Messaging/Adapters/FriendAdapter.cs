using Android.App;
using Android.Widget;
using Footprints.ChatServer.Client.Models;
using Footprints.ChatServer.Client.ViewModels;

namespace Footprints.Android.Messaging.Adapters
{
	/// <summary>
	/// Lists the view model's friends by name, in the order of Friends, following its changes.
	/// </summary>
	public class FriendAdapter : ObservableAdapterBase<Friend>
	{
		public FriendAdapter(Activity context, FriendsViewModel viewModel)
			: base(context, viewModel.Friends,
				(position, friend) => global::Android.Resource.Layout.SimpleListItem1,
				(position, view, friend) => view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = friend.Name)
		{
		}
	}
}
