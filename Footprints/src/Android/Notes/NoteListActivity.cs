/*
 * Lists the saved notes and opens NoteFormActivity, either blank for a new note or with the tapped
 * note's id. OnCreate builds the NoteListViewModel and routes each NewNote execution to the form.
 * OnResume reloads the notes every time the screen returns, rebinds the list and attaches the tap
 * handler, which OnPause removes. A tap indexes into _summaries, the snapshot taken on the last
 * resume, and passes that note's Id as the "NoteId" extra.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.V7.App;

using Android.Views;
using Android.Widget;
using ReactiveUI.AndroidSupport;
using ReactiveUI;

using Footprints.Core.Notes;
using Footprints.Core.Notes.ViewModels;
using Footprints.Android.Notes.Adapters;

using Splat;

using Acr.UserDialogs;

using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Footprints.Android.Notes
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class NoteListActivity : ReactiveActionBarActivity<NoteListViewModel>
    {
        private NoteRegistry _registry;
        private IUserDialogs _dialog;
        /// <summary>
        /// Holds the same list object the adapter is built from, so a tapped position maps straight
        /// to its summary.
        /// </summary>
        private List<NoteSummaryViewModel> _summaries;


        public NoteListActivity()
        {
            _registry = Locator.Current.GetService<NoteRegistry>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
        }


        /// <summary>
        /// Nothing in this method is awaited, so it completes and sets ViewModel before OnResume
        /// reads it.
        /// </summary>
        protected async override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);
            this.SetContentView (Resource.Layout.NoteListActivity);

            this.WireUpControls ();

            SetSupportActionBar (Toolbar);
            SupportActionBar.Title = GetString(Resource.String.noteListTitle);

            // The up arrow is enabled only when the intent records that it was started from
            // HomeActivity.
            if (Navigation.IsFrom(Intent, "HomeActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            ViewModel = new NoteListViewModel(_registry);

            // Each NewNote execution starts the form with no NoteId extra, marked as coming from
            // this list.
            ViewModel.NewNote.Subscribe(x => {
                var intent = new global::Android.Content.Intent(this, typeof (NoteFormActivity));
                Navigation.SetFrom(intent, "NoteListActivity");
                this.StartActivity(intent);
            });
        }


        protected async override void OnResume()
        {
            base.OnResume ();

            await ViewModel.LoadAsync();
            // ToList copies the notes as they are now, so later changes to ViewModel.Notes do not
            // reach the list until the next resume.
            _summaries = ViewModel.Notes.CreateDerivedCollection(x => x).ToList();
            List.Adapter = new NoteListAdapter(this, _summaries);
            // Subscribed here and removed in OnPause; removed first as well, since a pause during
            // the load above runs before this line, so the list keeps exactly one handler.
            List.ItemClick -= List_ItemClick;
            List.ItemClick += List_ItemClick;
        }


        protected override void OnPause()
        {
            base.OnPause ();
            List.ItemClick -= List_ItemClick;
        }


        /// <summary>
        /// Hides any loading indicator and drops the dialog service reference before the base
        /// teardown.
        /// </summary>
        protected override void OnDestroy()
        {
            if (_dialog != null)
            {
                _dialog.HideLoading();
                _dialog = null;
            }
            base.OnDestroy ();
        }


        private void List_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
        {
            // Uses the snapshot from the last OnResume, the same list bound to the adapter.
            var note = _summaries[e.Position];

            var intent = new global::Android.Content.Intent(this, typeof (NoteFormActivity));
            Navigation.SetFrom(intent, "NoteListActivity");
            intent.PutExtra("NoteId", note.Id.ToString());
            this.StartActivity(intent);
        }


        public override bool OnCreateOptionsMenu (global::Android.Views.IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.menuNoteList, menu);
            return base.OnCreateOptionsMenu(menu);
        }


        public override bool OnOptionsItemSelected (global::Android.Views.IMenuItem item)
        {
            // The menuRefresh item runs NewNote, which opens a blank note form through the
            // subscription made in OnCreate.
            if (item.ItemId == Resource.Id.menuRefresh) 
            {
                ViewModel.NewNote.Execute(null).Subscribe();
            }
            else if (item.ItemId == 16908332) // home/up button pressed
            {
                this.Finish();
            }
            return base.OnOptionsItemSelected (item);
        }


        public Toolbar Toolbar {get;set;}
        public ListView List {get;set;}
    }
}
