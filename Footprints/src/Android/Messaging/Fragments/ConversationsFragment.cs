/*
 * Builds the conversation list from local chat data on every resume. It keeps the friends who have
 * at least one message, sorts them newest message first, and shows one text row per friend. A tap
 * opens ConversationActivity for the friend in that row. Rows and the _friends list are kept in
 * the same order so a row's position picks the right friend.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Footprints.ChatServer.Client;
using Footprints.ChatServer.Client.Models;

namespace Footprints.Android.Messaging.Fragments
{
	/// <summary>
	/// The conversations kept on this device: each friend with messages, by name and last message,
	/// the latest first. A row opens the conversation. The list is read again on every resume.
	/// </summary>
	internal class ConversationsFragment : Fragment
	{
		ListView _list;
		/// <summary>
		/// Parallel to the rows shown: index i is the friend of row i. It must be replaced together
		/// with the adapter.
		/// </summary>
		List<Friend> _friends = new List<Friend>();

		public static ConversationsFragment NewInstance()
		{
			return new ConversationsFragment { Arguments = new Bundle() };
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// The list view is built in code rather than inflated, and the fragment's whole view
			// is this single list.
			_list = new ListView(Activity);
			_list.ItemClick += (sender, e) =>
			{
				var intent = new Intent(Activity, typeof(ConversationActivity));
				Navigation.SetFrom(intent, "ConversationListActivity");
				// The friend is found by the tapped row's position, which is only valid because
				// _friends and the adapter were built from the same sorted list.
				intent.PutExtra("SingleMessagingId", _friends[e.Position].FriendId);
				Activity.StartActivity(intent);
			};
			return _list;
		}

		public override async void OnResume()
		{
			base.OnResume();
			var conversations = new List<(Friend Friend, StoredMessage Last)>();
			// Messages are fetched one friend at a time. The number of queries grows with the
			// number of friends.
			foreach (var friend in await ChatApp.DataManager.GetFriendsAsync())
			{
				// LastOrDefault takes the final element of the returned list. Friends with no
				// messages get null and are left out.
				var last = (await ChatApp.DataManager.GetMessagesAsync(friend.FriendId)).LastOrDefault();
				if (last != null)
					conversations.Add((friend, last));
			}
			// Sorting latest first, for example last messages at 10:05 and 09:30 show the 10:05
			// friend on top.
			conversations = conversations.OrderByDescending(c => c.Last.Timestamp).ToList();
			_friends = conversations.Select(c => c.Friend).ToList();
			// A message with null Text is shown as "(picture)". For example, friend "Sam" with
			// last text "see you" shows "Sam: see you".
			_list.Adapter = new ArrayAdapter<string>(Activity, global::Android.Resource.Layout.SimpleListItem1,
				conversations.Select(c => c.Friend.Name + ": " + (c.Last.Text ?? "(picture)")).ToList());
		}
	}
}
