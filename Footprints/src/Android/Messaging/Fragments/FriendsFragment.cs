/*
 * Shows the friend grid, bound to the app-wide ChatApp.FriendsViewModel. A tap opens a
 * conversation, a long press deletes the friend and then reloads from the local database,
 * pull-to-refresh runs the other load command, and the floating button calls OnAddPressed. While
 * resumed, the fragment listens to the view model's PropertyChanged and mirrors IsBusy into the
 * refresh spinner and a HUD. Init loads from the database only the first time for the shared view
 * model.
 */
using System;
using System.Threading.Tasks;

using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidHUD;
using com.refractored.fab;
using Footprints.Android.Messaging.Adapters;
using Footprints.ChatServer.Client;
using ReactiveUI;
using Android.Support.V4.Widget;
using Footprints.ChatServer.Client.ViewModels;

namespace Footprints.Android.Messaging.Fragments
{
	internal class FriendsFragment : ReactiveFragment<FriendsViewModel>, IDialogInterfaceOnClickListener
	{
		SwipeRefreshLayout refresher;

		public Action OnAddPressed { get; set; }
		
		public static FriendsFragment NewInstance()
		{
			return new FriendsFragment { Arguments = new Bundle() };
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Retained across configuration changes; the view model is the shared app-level
			// instance, so friend data survives when the view is rebuilt.
			RetainInstance = true;
			ViewModel = ChatApp.FriendsViewModel;
		}
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.FriendListLayout, container, false);

			GridView messagesList = view.FindViewById<GridView>(Resource.Id.MemberList);
			messagesList.ItemClick += FriendClicked;          
			messagesList.Adapter = new FriendAdapter(Activity, ViewModel);
			messagesList.LongClickable = true;
			// The position indexes ViewModel.Friends directly, so the adapter must list friends in
			// that same order.
			messagesList.ItemLongClick += async (sender,e) => {
				var friend = ViewModel.Friends [e.Position];
				await ViewModel.ExecuteDeleteFriendCommand(friend.FriendId);
				// Reloading from the database after the delete brings the grid back in step with
				// what is stored.
				await ViewModel.ExecutLoadFriendsFromDbCommand();
			};

			FloatingActionButton fab = view.FindViewById<FloatingActionButton>(Resource.Id.fabAdd);
			fab.AttachToListView(messagesList);
		  
			fab.Click += (sender, e) =>
			{
				// The callback is optional; with nothing assigned the button does nothing.
				if (OnAddPressed != null)
				{
					OnAddPressed();
				}
			};

			refresher = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefresher);
			refresher.Refresh += async (sender, e) => 
			{
				await ViewModel.ExecuteLoadFriendsCommand(true);
			};
			return view;
		}
		public void OnClick(IDialogInterface dialog, int which)
		{
			if (which == 0)
			{
				// AskForString ignores blank input, so the search runs only when the user enters
				// non-whitespace text.
				ChatApp.MessageDialog.AskForString(Resources.GetString(Resource.String.AddFriendMessage), Resources.GetString(Resource.String.AddFriendMessage),(email)=>
                    {
						ViewModel.ExecuteSearchForFriendCommand(email);
				});
			}
		}
		void FriendClicked(object sender, AdapterView.ItemClickEventArgs e)
		{
			var friend = ViewModel.Friends [e.Position];
            var intent = new Intent(Activity, typeof(ConversationActivity));
            Navigation.SetFrom(intent, "ContactListActivity");
            intent.PutExtra("SingleMessagingId", friend.FriendId);
            Activity.StartActivity(intent);
		}
		void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Views may only be touched on the UI thread, so the handling is posted there.
			Activity.RunOnUiThread(() =>
			{
				switch (e.PropertyName)
				{
					case "IsBusy":
						this.refresher.Refreshing = ViewModel.IsBusy;
						if (ViewModel.IsBusy)
						{
							AndHUD.Shared.Show(Activity, ViewModel.LoadingMessage, -1, MaskType.Clear);
						}
						else
						{
							AndHUD.Shared.Dismiss(Activity);
						}
						break;
				}
			});
		}
		public override void OnResume()
		{
			base.OnResume();
			// Subscribed in OnResume and removed in OnStop; these must stay paired, or a handler
			// is added twice or keeps the fragment alive.
			ViewModel.PropertyChanged += ViewModelPropertyChanged;
		}
		public override void OnStop()
		{
			base.OnStop();
			ViewModel.PropertyChanged -= ViewModelPropertyChanged;
		}
		public async Task Init()
		{
			if (!ViewModel.Initialized)
			{
				// The flag is set before awaiting, so a second Init during the load finds it true
				// and does not start another load.
				ViewModel.Initialized = true;
				await ViewModel.ExecutLoadFriendsFromDbCommand();
			}
		}
	}
}
