/*
 * Lists the survey answer locations from the answer registry through SegmentsViewModel and uploads
 * them when the Upload button is pressed. View-model events drive the screen: a refresh replaces
 * the list adapter, failures raise alerts, and a completed upload shows a success message and
 * reloads the answers.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using Acr.UserDialogs;
using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Splat;

using Footprints.Android.Adapters;
using Footprints.Core;
using Footprints.Core.Surveys;
using Footprints.Core.ViewModels;
using System.Reactive.Linq;

namespace Footprints.Android
{
	/// <summary>
	/// The typed-in places of the submitted answers' journeys, not yet sent, and their upload.
	/// </summary>
	[Activity (ScreenOrientation = ScreenOrientation.Portrait)]
	public class SegmentsActivity : ReactiveActionBarActivity<SegmentsViewModel>
	{
		/// <summary>
		/// May be null if no IUserDialogs is registered. Every use goes through ?. so a missing
		/// service only silences alerts.
		/// </summary>
		IUserDialogs _dialog;

		public SegmentsActivity ()
		{
			_dialog = Locator.Current.GetService<IUserDialogs> ();
			// Dependencies are resolved in the constructor, before OnCreate, so the subscriptions
			// there always find a view model.
			ViewModel = new SegmentsViewModel (Locator.Current.GetService<AnswerRegistry> (), Locator.Current.GetService<Sensors> (), MainApplication.CurrentUser);
		}

		protected override async void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.SegmentsLayout);
			this.WireUpControls ();
			SetSupportActionBar (Toolbar);
			SupportActionBar.Title = GetString (Resource.String.segment_locations);
			SupportActionBar.SetDisplayHomeAsUpEnabled (true);
			SupportActionBar.SetDisplayShowHomeEnabled (true);

			// Each refresh builds a new adapter from a snapshot (ToList) of the current locations
			// rather than updating the old one.
			ViewModel.OnRefreshDone.Subscribe (x => List.Adapter = new SurveyAnswerLocationsAdapter (this, ViewModel.SurveyAnswerLocations.ToList ()));
			ViewModel.OnNoConnection.Subscribe (x => _dialog?.Alert (GetString (Resource.String.no_connection_msg), GetString (Resource.String.no_connection)));
			ViewModel.OnUploadMessage.Subscribe (x => _dialog?.Alert (x, GetString (Resource.String.error)));
			// Only true values count as a finished upload. After the 3 * 1000 ms success message,
			// the answers are loaded again so the list matches the new state.
			ViewModel.OnUploadAllDone.Where (x => x).Subscribe (async x => {
				_dialog?.ShowSuccess (GetString (Resource.String.upload_label), 3 * 1000);
				await ViewModel.LoadSurveyAnswers ();
			});

			// Pressing Upload repeatedly starts overlapping uploads, since the button is not
			// disabled here.
			Upload.Click += async (src, ev) => await ViewModel.UploadSegments ();

			// The first load runs after all subscriptions are made, so the events it raises find
			// their handlers.
			await ViewModel.LoadSurveyAnswers ();
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			if (item.ItemId == global::Android.Resource.Id.Home)
				Finish ();
			return base.OnOptionsItemSelected (item);
		}

		global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
		ListView List { get; set; }
		Button Upload { get; set; }
	}
}
