/*
 * Three portrait screens for chat, plus a fourth that only calls the base OnCreate.
 * ConversationActivity reads a conversation id from the launching intent and builds a
 * ConversationViewModel for it. It binds that model's messages to a list through per-row layout
 * and fill callbacks, and reflects the model's busy and typing changes on the UI thread.
 * ConversationListActivity and ContactListActivity each host a fragment. ContactListActivity also
 * launches a member picker and, when it resumes after a successful pick, saves the new members as
 * friends. Both chat screens write the signed-in user's id into the shared Settings before using
 * the chat client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using Footprints.Android.Messaging.Infrastructure;
using Footprints.ChatServer.Client;
using Footprints.ChatServer.Client.Converters;
using Footprints.ChatServer.Client.Helpers;
using Footprints.ChatServer.Client.Models;
using Footprints.ChatServer.Client.ViewModels;
using Footprints.ChatServer.Client.ViewModels.Messages;
using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Splat;


namespace Footprints.Android.Messaging
{
    [Activity (ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class ConversationActivity : ReactiveActionBarActivity<ConversationViewModel>
    {
		private Acr.UserDialogs.IUserDialogs _dialog;
		public ConversationActivity ()
		{
			_dialog = Splat.Locator.Current.GetService<Acr.UserDialogs.IUserDialogs>();
		}
        protected override async void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);

			// Returns before SetContentView, so the screen stays blank and ViewModel stays null;
			// OnDestroy checks for that null.
			if(MainApplication.CurrentUser?.User == null)
			{
				_dialog?.ErrorToast("Sorry we cannot retrieve your info. This screen cannot continue further.", null, 3000);
				return;
			}

            SetContentView (Resource.Layout.ConversationsLayout);
            this.WireUpControls ();

			// Settings are written before the conversation id check, so they are set even when the
			// screen then stops because the id is missing.
			Settings.UserDeviceId = $"{MainApplication.CurrentUser.User.Id}";
			Settings.MyId = MainApplication.CurrentUser.User.Id;
			Settings.AccessToken = "fake";
			Settings.PublicKey = new byte[] { 0x01,0x02,0x03 };

			// A missing extra reads as 0, which ends setup with no view model, no adapter and no
			// handlers attached.
			var conversationId = Intent.GetLongExtra ("SingleMessagingId", 0);
			if (conversationId == 0) {
				return;
			}

            // The view model must exist before the adapter, because the adapter binds directly to
            // ViewModel.Messages.
            this.ViewModel = new ConversationViewModel (conversationId);

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.conversation_title_single);

			// The Up arrow is shown only when the intent says it came from one of these three
			// screens.
			if (Navigation.IsFrom(Intent, "HomeActivity", "ConversationListActivity", "ContactListActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            var adapter = new ObservableAdapterBase<MessageViewModel>(
                this.ApplicationContext,
                ViewModel.Messages,
                template: OnMessageTemplate,
                onViewCreate: OnMessageViewCreate);
                
            adapter.AssignListView (MessagesList);
            Send.Click += async delegate(object sender, System.EventArgs ev) {
                var text = InputText.Text;

                // An empty box sends nothing, and the box is cleared only after SendMessage
                // finishes.
                if(!string.IsNullOrEmpty(text))
                {
                    await ViewModel.SendMessage(text, null);
                    InputText.Text = string.Empty;
                }
            };

			// This points the shared dispatcher at this screen so chat client callbacks reach its
			// UI thread.
			UIThreadDispacher.CurrentActivity = this;

			InputText.AfterTextChanged += InputTextChanged;
			this.ViewModel.PropertyChanged += ViewModel_PropertyChanged;
			// The load runs after the PropertyChanged handler is attached, so the IsBusy changes
			// it raises show and hide the HUD.
			await this.ViewModel.ExecuteLoadMessagesCommand ();
        }

		protected override void OnResume ()
		{
			base.OnResume ();
			// Set again on resume because another screen may have taken the shared dispatcher slot
			// while this one was paused.
			UIThreadDispacher.CurrentActivity = this;
		}

		protected override void OnDestroy ()
		{
			_dialog?.HideLoading ();
			_dialog = null;

			base.OnDestroy ();
			// ViewModel is null when OnCreate returned early, so unsubscribing and OnClose happen
			// only for a screen that finished setup.
			if (this.ViewModel != null)
			{
				this.ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
				this.ViewModel.OnClose ();
			}
		}

		/// <summary>
		/// Chooses one of four row layouts by type and direction; an incoming ImageMessageViewModel
		/// gives ChatMessageImageIncomingCell, and an outgoing text message gives
		/// ChatMessageOutgoingCell.
		/// </summary>
		private int OnMessageTemplate (int position, MessageViewModel msg) {
			if (msg is ImageMessageViewModel) {
				if (msg.IsIncoming) return Resource.Layout.ChatMessageImageIncomingCell;
				return Resource.Layout.ChatMessageImageOutgoingCell;
			}

			if (msg.IsIncoming) return Resource.Layout.ChatMessageIncomingCell;
			return Resource.Layout.ChatMessageOutgoingCell;
		}

        public override bool OnOptionsItemSelected (IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Fills a row that was inflated from the layout OnMessageTemplate chose; the view ids
        /// looked up here must exist in that layout.
        /// </summary>
        private void OnMessageViewCreate (int position, View view, MessageViewModel msgVm) {
			try
			{
				var textMsg = msgVm as TextMessageViewModel;
				var imgMsg = msgVm as ImageMessageViewModel;
				var timestamp = view.FindViewById<TextView> (Resource.Id.message_time);
				timestamp.Text = new TimestampConverter ().Convert (msgVm.Timestamp);

				// The delivery icon is set only for outgoing messages; a status outside these four
				// cases leaves the icon unchanged.
				if (!msgVm.IsIncoming)
				{
					var deliveryStatus = view.FindViewById<ImageView>(Resource.Id.message_delivery_status);
					switch(msgVm.Status)
					{
					case MessageStatus.Created:
						deliveryStatus.SetImageResource (Resource.Drawable.ic_msg_pending);
						break;
					case MessageStatus.Delivered:
						deliveryStatus.SetImageResource (Resource.Drawable.ic_msg_delivered);
						break;
					case MessageStatus.Dispatched:
						deliveryStatus.SetImageResource (Resource.Drawable.ic_msg_dispatched);
						break;
					case MessageStatus.Read:
						deliveryStatus.SetImageResource (Resource.Drawable.ic_msg_read);
						break;
					}
				}

				// Image rows are checked before text rows, and the thumbnail bytes are decoded
				// into a bitmap on each bind.
				if (imgMsg != null) {
					var imageView = view.FindViewById<ImageView> (Resource.Id.message_image);
					imageView.SetImageBitmap (global::Android.Graphics.BitmapFactory.DecodeByteArray (imgMsg.Thumbnail, 0, imgMsg.Thumbnail.Length));
				} else if (textMsg != null) {
					var textMessage = view.FindViewById<TextView> (Resource.Id.message_text);
					textMessage.Text = textMsg.Text;
				}

				// Set user's image
				var image = view.FindViewById<ImageView> (Resource.Id.user_image);
				var imageUrl = string.Empty;
				imageUrl = $"http://chat-server.example{Settings.Avatar}";
				// Every row's avatar URL is built from Settings.Avatar, with photo_icon shown
				// until the download completes or if it fails.
				Koush.UrlImageViewHelper.SetUrlDrawable (image, imageUrl, Resource.Drawable.photo_icon);
			}
			catch(Exception)
			{
			}
        }
		/// <summary>
		/// The switch runs inside RunOnUiThread because the view model may raise PropertyChanged
		/// off the UI thread.
		/// </summary>
		private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			RunOnUiThread(() =>
				{
					switch (e.PropertyName)
					{
						case nameof(this.ViewModel.IsBusy):
						if (ViewModel.IsBusy)
						{
							AndHUD.Shared.Show (this, Resources.GetString (Resource.String.loading), progress: -1, maskType: AndroidHUD.MaskType.Clear);
						}
						else
						{
							AndHUD.Shared.Dismiss(this);
							// The toolbar title changes to the friend's name only once a load
							// finishes and Friend is set.
							if (ViewModel.Friend != null)
							{
								SupportActionBar.Title = ViewModel.Friend.Name;
							}
						}
						break;

						case nameof(this.ViewModel.IsTyping):
						// The typing label is updated only when the friend's name is known;
						// Invisible keeps its layout space so the list does not shift.
						if(!string.IsNullOrEmpty(ViewModel.Friend?.Name))
						{
							TypingText.Text = string.Format("{0} is typing...", ViewModel.Friend.Name);
							TypingText.Visibility = (ViewModel.IsTyping ? ViewStates.Visible : ViewStates.Invisible);
						}
						break;
					}
				});
		}

		private void InputTextChanged(object sender, AfterTextChangedEventArgs e)
		{
		}
		global::Android.Support.V7.Widget.Toolbar Toolbar { get; set;}
		public ListView MessagesList { get; set; }
		public TextView TypingText { get; set; }
		public EditText InputText { get; set; }
		public ImageButton Send { get; set; }
		public ImageButton Attach { get; set; }
	}

	[Activity (ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
	public class ConversationListActivity : ReactiveActionBarActivity
	{
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.ConversationListLayout);

			this.WireUpControls ();

			SetSupportActionBar (Toolbar);
			SupportActionBar.Title = base.GetString(Resource.String.conversation_list_title);

			// Up navigation is shown only when the screen was opened from HomeActivity.
			if (Navigation.IsFrom (Intent, "HomeActivity"))
				{
				SupportActionBar.SetDisplayHomeAsUpEnabled (true);
				SupportActionBar.SetDisplayShowHomeEnabled (true);

			}

			// The fragment replaces whatever is in the conversations container, so a recreated
			// activity does not stack a second copy.
			this.Conversations = Fragments.ConversationsFragment.NewInstance ();

			var trans = FragmentManager.BeginTransaction ();
			trans.Replace (Resource.Id.conversations, this.Conversations);
			trans.Commit ();
		}
		public bool ShowContactConfirmMenu { get; set; }

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.StartConversation, menu);
			var menuItem = menu.FindItem (Resource.Id.startConversationFromMessage);
			// Visibility is read only when the menu is built, so a later change to
			// ShowContactConfirmMenu appears only after Android rebuilds the menu.
			menuItem.SetVisible (ShowContactConfirmMenu);

			return base.OnCreateOptionsMenu (menu);
		}
	
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			if (item.ItemId == global::Android.Resource.Id.Home)
			{
				Finish ();
			}
			return base.OnOptionsItemSelected (item);
		}
		private global::Android.Support.V7.Widget.Toolbar Toolbar { get; set;}
		private Fragments.ConversationsFragment Conversations { get; set;}
	}
	[Activity (ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
	public class ContactListActivity : ReactiveActionBarActivity
	{
		Acr.UserDialogs.IUserDialogs _dialog;

		/// <summary>
		/// Request code 0 identifies the member picker's result in OnActivityResult.
		/// </summary>
		int SELECT_CONTACT = 0;
		IDataManager _chatDataManager;
		bool _isReturn;
		/// <summary>
		/// Starts empty so Any() in OnResume is false until a pick returns.
		/// </summary>
		List<Footprints.Payload.Member> _selectedMembers = new List<Footprints.Payload.Member>();
		public ContactListActivity()
		{
			_dialog = Splat.Locator.Current.GetService<Acr.UserDialogs.IUserDialogs>();
			_chatDataManager = ChatServer.Client.ChatApp.DataManager;
		}
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.ContactListLayout);

			this.WireUpControls ();

			SetSupportActionBar (Toolbar);
			SupportActionBar.Title = base.GetString (Resource.String.contact_list_title);

			// Refreshing the friends signs in to the chat server as the signed-in user.
			Settings.UserDeviceId = $"{MainApplication.CurrentUser.User.Id}";
			Settings.MyId = MainApplication.CurrentUser.User.Id;
			Settings.AccessToken = "fake";
			Settings.PublicKey = new byte[] { 0x01,0x02,0x03 };

			if (Navigation.IsFrom (Intent, "HomeActivity")) {
				SupportActionBar.SetDisplayHomeAsUpEnabled (true);
				SupportActionBar.SetDisplayShowHomeEnabled (true);

			}

			this.Friends = Fragments.FriendsFragment.NewInstance ();
			this.Friends.OnAddPressed = () =>
			{
				var contactSearch = new Intent(this, typeof(Members.UserListSelectorActivity));
				Navigation.SetFrom(contactSearch, "ContactListActivity");
				// Flow: the picker returns through OnActivityResult, which stores the members, and
				// then OnResume merges them into friends.
				StartActivityForResult(contactSearch, SELECT_CONTACT);
			};

			var trans = FragmentManager.BeginTransaction ();
			trans.Replace (Resource.Id.friends, this.Friends);
			trans.Commit ();
		}

		protected async override void OnResume()
		{
			base.OnResume();
			// Init runs on every resume, before any picked members are merged.
			await this.Friends.Init();
			if(_isReturn)
			{
				if (_selectedMembers.Any())
				{
					var existingFriends = await _chatDataManager.GetFriendsAsync();
					// Drops members already stored as friends; with picked UserIds 5 and 7 and an
					// existing FriendId of 7, only 5 is mapped and saved.
					var actualFriends = _selectedMembers.Where(x => !existingFriends.Any(m => m.FriendId == x.UserId)).Select(x => Footprints.Core.Members.Mapper.FromUser(x.ToUser()));
					foreach (var friend in actualFriends)
					{
						await _chatDataManager.AddOrSaveFriendAsync(friend);
					}
					await this.Friends.ViewModel.ExecutLoadFriendsFromDbCommand();
				}
				// The flag is cleared so that later resumes do not process the same selection
				// again.
				_isReturn = false;
			}
		}
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			if (resultCode == Result.Ok && requestCode == SELECT_CONTACT)
			{
				_isReturn = true;
				// Replaces any earlier selection with the JSON list the picker put in the
				// SelectedMembers extra.
				_selectedMembers = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Footprints.Payload.Member>>(data.GetStringExtra("SelectedMembers"));
			}
		}
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			if (item.ItemId == global::Android.Resource.Id.Home)
			{
				Finish ();
			}
			return base.OnOptionsItemSelected (item);
		}
		private global::Android.Support.V7.Widget.Toolbar Toolbar { get; set;}
		private Fragments.FriendsFragment Friends { get; set;}

	}
	[Activity (ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
	public class GroupConversationListActivity : Activity
	{
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

		}
	}
}
