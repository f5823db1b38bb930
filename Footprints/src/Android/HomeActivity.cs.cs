/*
 * Sets up the home screen, choosing its navigation drawer, drawer click handler and wizard
 * fragment in OnCreate from whether the user is signed in at that moment. Signed-in users also
 * start the offline executor service. A session-end broadcast receiver is registered only while
 * the activity is resumed. The options menu either opens the drawer or starts the conversation
 * list, marking HomeActivity as the caller.
 */
using System;

using ReactiveUI;
using ReactiveUI.AndroidSupport;

using Android.App;
using Android.Content.PM;
using Android.Support.V7.App;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;

using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

using Splat;
using Acr.UserDialogs;
using ModernHttpClient;

using Footprints.Android.Navigations;
using Footprints.Android.Messaging;
using Footprints.Core.ViewModels;
using Footprints.Core;
using Footprints.Android.Fragments;

namespace Footprints.Android
{
	[Activity (ScreenOrientation = ScreenOrientation.Portrait)]
	public class HomeActivity : ReactiveActionBarActivity<HomeWizardViewModel>
	{		
		IUserDialogs _dialog;
		ICurrentUserInfo _currentUser;
		SessionEndReceiver _receiver;

		/// <summary>
		/// The services come from Splat, so Bootstrap.Register in MainApplication.OnCreate must
		/// already have run. Each resolve of ICurrentUserInfo builds a new CurrentUserInfo.
		/// </summary>
		public HomeActivity()
		{
			_dialog = Locator.Current.GetService<IUserDialogs>();
			_currentUser = Locator.Current.GetService<ICurrentUserInfo>();
		}			

		protected override async void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			this.SetContentView (Resource.Layout.HomeLayout);
			// WireUpControls fills Toolbar, Drawer and LeftDrawer by matching their property names
			// to layout ids, so it must run before those properties are used below.
			this.WireUpControls ();
			this.SetSupportActionBar (Toolbar);
			SupportActionBar.Title = this.GetString (Resource.String.indicators);

			// The drawer, its click handler and the wizard fragment are chosen once per creation
			// from the login state at that moment.
			if (_currentUser.IsLoggedIn) {
				LeftDrawer.Adapter = CommonNavigationDrawer.LoggedInHomeAdapter (this);
				// The handler is added once per activity instance because OnCreate runs once per
				// instance, so clicks are not handled twice.
				LeftDrawer.ItemClick += CommonNavigationDrawer.LoggedInHomeClick (this, _dialog, "HomeActivity", Drawer);

				Drawer.Background = new PaintDrawable (Color.White);
				LeftDrawer.Background = new PaintDrawable (Color.White);

				this.LoggedInHomeWizard = LoggedInHomeWizardFragment.NewInstance ();

				// A signed-in user's pending actions are sent by the offline service; starting it
				// again while it runs does nothing.
				this.StartService (new Intent (this, typeof(Services.OfflineExecutorService)));

				var transaction = this.FragmentManager.BeginTransaction ();
				transaction.Replace (Resource.Id.fragment_container, this.LoggedInHomeWizard);
				transaction.Commit ();
			} 
			else {
				LeftDrawer.Adapter = CommonNavigationDrawer.NoLoginHomeAdapter (this);
				LeftDrawer.ItemClick += CommonNavigationDrawer.NoLoginHomeClick (this, _dialog, "HomeActivity", Drawer);

				this.NoLogInHomeWizard = NoLoginHomeWizardFragment.NewInstance ();

				var transaction = this.FragmentManager.BeginTransaction ();
				transaction.Replace (Resource.Id.fragment_container, this.NoLogInHomeWizard);
				transaction.Commit ();
			}	

			// The receiver is created once, registered on every resume and unregistered on every
			// pause.
			_receiver = new SessionEndReceiver ();
		}			

		protected override void OnResume ()
		{
			base.OnResume ();

			var filter = new IntentFilter (SessionEndReceiver.SESSION_ENDED);
			filter.AddCategory (Intent.CategoryDefault);
			// This registration is paired with the unregister in OnPause; Android throws when
			// unregistering a receiver that is not registered.
			this.RegisterReceiver (_receiver, filter);
		}

		protected override void OnPause ()
		{
			this.UnregisterReceiver (_receiver);

			base.OnPause ();
		}

		protected override void OnDestroy ()
		{
			// _dialog is cleared after its loading indicator is hidden, so a second OnDestroy call
			// skips this block.
			if (_dialog != null) {
				_dialog?.HideLoading ();
				_dialog = null;
			}

			base.OnDestroy ();
		}

		/// <summary>
		/// When opened from QuestionFormActivity, Back does nothing, so the user cannot return to
		/// the form.
		/// </summary>
		public override void OnBackPressed ()
		{
			if(!Navigation.IsFrom(this.Intent, "QuestionFormActivity"))
				base.OnBackPressed ();
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			this.MenuInflater.Inflate (Resource.Menu.HomeMenu, menu);

			// Messaging is hidden from users who are not signed in.
			if (!_currentUser.IsLoggedIn) {
				// FindItem returns null if HomeMenu lacks this id, and SetVisible would then
				// throw.
				menu.FindItem (Resource.Id.toMessageList).SetVisible (false);
			}

			return base.OnCreateOptionsMenu (menu);
		}			

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			if (item.ItemId == Resource.Id.homeMenu) {
				Drawer.OpenDrawer (LeftDrawer);
			}
			else if(item.ItemId == Resource.Id.toMessageList) {
				Intent intent = new Intent(this, typeof(Messaging.ConversationListActivity));
				// The target activity can test this marker with Navigation.IsFrom, as
				// OnBackPressed here does for QuestionFormActivity.
				Navigation.SetFrom(intent, "HomeActivity");
				this.StartActivity(intent);
			}

			// Both handled items still fall through to the base call, whose result is returned.
			return base.OnOptionsItemSelected (item);
		}			

		public NoLoginHomeWizardFragment NoLogInHomeWizard { get; set; }
		public LoggedInHomeWizardFragment LoggedInHomeWizard { get; set; }

		/// <summary>
		/// Toolbar, Drawer and LeftDrawer are assigned by WireUpControls, and their names must
		/// match the layout ids.
		/// </summary>
		public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
		public DrawerLayout Drawer { get; set; }
		public ListView LeftDrawer { get; set; }
	}
}
