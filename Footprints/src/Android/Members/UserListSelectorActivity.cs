/*
 * Lets the user tick several community users in a multi-select UserListFragment. The clicks build
 * up a list, and the Done button hands that list back to the calling activity as JSON.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;
using ReactiveUI.AndroidSupport;

using Footprints.Android.Members.Fragments;
using Footprints.Payload;

namespace Footprints.Android.Members
{
	/// <summary>
	/// Picks several community users; Done returns them in SelectedMembers.
	/// </summary>
	[Activity (ScreenOrientation = ScreenOrientation.Portrait)]
	public class UserListSelectorActivity : ReactiveActionBarActivity
	{
		/// <summary>
		/// Holds members in the order they were ticked. It lives only as long as this activity
		/// instance.
		/// </summary>
		List<Member> _selected = new List<Member> ();

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.UserListSelectorLayout);
			this.WireUpControls ();
			SetSupportActionBar (Toolbar);
			SupportActionBar.Title = GetString (Resource.String.select_members);

			var users = UserListFragment.NewInstance ();
			users.MultipleSelections = true;
			// Any status other than Clicked counts as unticking. Remove drops only the first equal
			// entry, so a member added twice stays once.
			users.OnItemClick = (member, status) => {
				if (status == ClickStatus.Clicked)
					_selected.Add (member);
				else
					_selected.Remove (member);
			};
			var transaction = FragmentManager.BeginTransaction ();
			transaction.Replace (Resource.Id.fragment_container, users);
			transaction.Commit ();

			// Without pressing Done, no result is set, and the caller receives Android's default
			// Canceled result with no data.
			Done.Click += (src, ev) => {
				var data = new Intent ();
				// The whole list is serialized to one JSON string under
				// ParameterConfig.SELECTED_MEMBERS. The caller must deserialize it as a list of
				// Member.
				data.PutExtra (ParameterConfig.SELECTED_MEMBERS, JsonConvert.SerializeObject (_selected));
				SetResult (Result.Ok, data);
				Finish ();
			};
		}

		global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
		Button Done { get; set; }
	}
}
