/*
 * Lists every media file recorded in the stored survey answers that still exists on the device.
 * Each file becomes a StoredMedia row built from its path, size, file time and the ids of its
 * media and answer. The registry is read once, when the activity is created.
 */
using System.IO;
using System.Linq;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using ReactiveUI.AndroidSupport;
using Splat;

using Footprints.Android.Adapters;
using Footprints.Core.Surveys;
using Footprints.Payload;

namespace Footprints.Android
{
	/// <summary>
	/// Lists the media files kept with the answers on this phone.
	/// </summary>
	[Activity (ScreenOrientation = ScreenOrientation.Portrait)]
	public class SurveyMediaBrowserActivity : ReactiveActionBarActivity
	{
		/// <summary>
		/// Taken from the Splat locator, so an AnswerRegistry must be registered before this
		/// activity is built.
		/// </summary>
		AnswerRegistry _registry;

		public SurveyMediaBrowserActivity ()
		{
			_registry = Locator.Current.GetService<AnswerRegistry> ();
		}

		protected override async void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.ToolbarListLayout);
			this.WireUpControls ();
			SetSupportActionBar (Toolbar);
			SupportActionBar.Title = GetString (Resource.String.media_browser);
			SupportActionBar.SetDisplayHomeAsUpEnabled (true);
			SupportActionBar.SetDisplayShowHomeEnabled (true);

			// Awaited inside async void OnCreate, so the list stays empty until reading finishes,
			// and any exception is not returned to a caller.
			var answers = await _registry.GetAllAnswersAsync ();
			// Each media entry is paired with its answer so the row can carry the answer's
			// QuestionId. Answers with a null MediaList are skipped. For example, two answers with
			// three media, one of whose files is deleted, give two rows.
			var media = answers.Items
				.SelectMany (x => x.Answers.Where (a => a.MediaList != null).SelectMany (a => a.MediaList.Select (m => new { Answer = a, Media = m })))
				.Where (x => File.Exists (x.Media.Path))
				.Select (x => new StoredMedia {
					Path = x.Media.Path,
					Name = Path.GetFileName (x.Media.Path),
					TimeUploaded = File.GetLastWriteTime (x.Media.Path),
					Size = new FileInfo (x.Media.Path).Length,
					MediaId = x.Media.Id,
					SurveyId = x.Media.SurveyId,
					SurveyAnswerId = x.Media.SurveyAnswerId,
					QuestionId = x.Answer.QuestionId,
					IsSubmited = x.Media.IsSubmitted
				}).ToList ();
			List.Adapter = new SurveyMediaBrowserAdapter (this, media);
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			if (item.ItemId == global::Android.Resource.Id.Home)
				Finish ();
			return base.OnOptionsItemSelected (item);
		}

		global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
		ListView List { get; set; }
	}
}
