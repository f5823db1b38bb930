/*
 * Shows the signed-in user's profile in a ProfileFragment inside the shared fragment-host layout.
 * The toolbar's up arrow closes the screen.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;

using ReactiveUI.AndroidSupport;

using Footprints.Android.Members.Fragments;

namespace Footprints.Android.Members
{
	/// <summary>
	/// The signed-in user's profile.
	/// </summary>
	[Activity (ScreenOrientation = ScreenOrientation.Portrait)]
	public class MyProfileActivity : ReactiveActionBarActivity
	{
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.FragmentHostLayout);
			// Fills the Toolbar property from the layout. This must happen before
			// SetSupportActionBar uses it.
			this.WireUpControls ();
			SetSupportActionBar (Toolbar);
			SupportActionBar.Title = GetString (Resource.String.my_profile);
			SupportActionBar.SetDisplayHomeAsUpEnabled (true);
			SupportActionBar.SetDisplayShowHomeEnabled (true);

			var transaction = FragmentManager.BeginTransaction ();
			// The user is read once, when the activity is created. If MainApplication.CurrentUser
			// is null at that point, reading .User throws.
			transaction.Replace (Resource.Id.fragment_container, ProfileFragment.NewInstance (MainApplication.CurrentUser.User));
			transaction.Commit ();
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// Home is the up arrow. It closes the screen, and the base handler's result is still
			// returned.
			if (item.ItemId == global::Android.Resource.Id.Home)
				Finish ();
			return base.OnOptionsItemSelected (item);
		}

		global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
	}
}
