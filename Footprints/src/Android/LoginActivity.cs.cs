/*
 * Login screen that waits for LocalPassword.ExistsAsync and then places one of two fragments into
 * content_frame. If no local password is stored, it uses the normal remote login; if one is
 * stored, it uses local password login. Both success callbacks store the user in
 * MainApplication.CurrentUser, which the Bootstrap factories later read for the user id, and reset
 * the authorization failure counter to zero.
 */
using System;

using ReactiveUI;
using ReactiveUI.AndroidSupport;

using Android.App;
using Android.OS;
using Android.Content.PM;
using Android.Views;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Widget;

using Splat;
using Acr.UserDialogs;

using Footprints.Core.ViewModels;
using Footprints.Android.Fragments;
using Footprints.Core;

namespace Footprints.Android
{
	[Activity (ScreenOrientation = ScreenOrientation.Portrait)]			
	public class LoginActivity : ReactiveActionBarActivity<LoginViewModel>
	{
		IUserDialogs _dialog;
		LocalPassword _localPassword;

		public LoginActivity()
		{
			_dialog = Locator.Current.GetService<IUserDialogs>();
			_localPassword = Locator.Current.GetService<LocalPassword>();
		}			
			
		protected override async void OnCreate (Bundle savedInstanceState)
		{			
			base.OnCreate (savedInstanceState);

			this.SetContentView (Resource.Layout.LoginLayout);
			this.WireUpControls ();
			this.SetSupportActionBar (Toolbar);
			SupportActionBar.Title = this.GetString (Resource.String.loginTbTitle);

			#pragma warning disable CS0618 // Type or member is obsolete
			// Keeps the soft keyboard hidden when the screen first opens.
			this.Window.SetSoftInputMode (SoftInput.StateHidden);
			#pragma warning restore CS0618 // Type or member is obsolete

			var isExist = await _localPassword.ExistsAsync ();

			// The activity can be finished or destroyed while ExistsAsync is pending, so no
			// fragment is attached in that case.
			if (IsFinishing || IsDestroyed)
				return;
			if (isExist == false) {
				this.NormalLogin = NormalLoginFragment.NewInstance ();

				var transaction1 = this.FragmentManager.BeginTransaction ();
				transaction1.Replace (Resource.Id.content_frame, this.NormalLogin);
				// CommitAllowingStateLoss lets the commit go through even if the activity's state
				// was saved during the await.
				transaction1.CommitAllowingStateLoss ();

				// The callback is set on the fragment's view model right after the commit, so the
				// fragment must already expose a ViewModel when NewInstance returns.
				this.NormalLogin.ViewModel.OnUserRemoteAuthenticated = (user, sessionId) =>  {
					MainApplication.CurrentUser = new UserInfo(user);
					MainApplication.NumberOfAuthoritationFailures = 0;
				};
			}
			else {
				this.LocalPasswordLogin = LocalPasswordLoginFragment.NewInstance ();

				var transaction2 = this.FragmentManager.BeginTransaction ();
				transaction2.Replace (Resource.Id.content_frame, this.LocalPasswordLogin);			
				transaction2.CommitAllowingStateLoss ();

				this.LocalPasswordLogin.ViewModel.OnUserLocalAuthenticated = user => {
					MainApplication.CurrentUser = new UserInfo(user);
					MainApplication.NumberOfAuthoritationFailures = 0;
				};
			}	
		}			

		public NormalLoginFragment NormalLogin { get; set; }

		public LocalPasswordLoginFragment LocalPasswordLogin { get; set; }	

		public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
	}
}
