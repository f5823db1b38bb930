/*
 * Lets the user filter the survey bank by category and opens the details screen for a tapped
 * survey. OnCreate loads the lookups and fills the multi-select spinner with category names.
 * Search copies the selected category ids into the view model and runs its Search command. When
 * OnSearchCompleted becomes true, the list is rebuilt and its click handler replaced. A spinner
 * index maps to the same position in _lookup.SurveyCategories, so both must keep the same order.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Footprints.Core.Offline;
using Footprints.Core.Services;
using Footprints.Core.Surveys;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Android;
using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Splat;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.App;
using Android.Widget;
using Footprints.Payload.REST;
using System.Reactive.Linq;
using Footprints.Android.Surveys.Adapters;
using Footprints.Android.Widgets;
using System.Linq;
using Acr.UserDialogs;

namespace Footprints.Android.Surveys
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class SurveyBankListActivity : ReactiveActionBarActivity<SurveyBankListViewModel>
    {
        #region Private

        private SurveyRegistry _registry;
        private IUserDialogs _dialog;
        Lookup _lookup;
        LookupService _lookupService;
        /// <summary>
        /// Stored so that the handler from the previous search can be detached before a new one is
        /// attached.
        /// </summary>
        EventHandler<AdapterView.ItemClickEventArgs> _listItemClick;
        #endregion Private

        #region LifeCycle

        public SurveyBankListActivity()
        {
            _registry = Locator.Current.GetService<SurveyRegistry>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
            _lookupService = Locator.Current.GetService<LookupService>();
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Set layout from xml
            SetContentView(Resource.Layout.activity_survey_bank_list);

            this.WireUpControls();

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.survey_bank_list_label);

            ViewModel = new SurveyBankListViewModel(_registry);


            // The Search click handler is attached after this await, so tapping Search before the
            // lookups arrive does nothing.
            _lookup = await _lookupService.GetLookupsAsync(false);
            SurveyCategory.SetItems((_lookup.SurveyCategories.Select(c => c.Name)).ToArray());

            Search.Click += (src, ev) =>
            {
                var categories = GetSelectedSurveyCategories();
                // Clearing first makes each search use exactly the current selection instead of
                // adding to earlier ones.
                ViewModel.SurveyCategories.Clear();
                ViewModel.SurveyCategories.AddRange(categories.Select(x => x.Id));
                // Execute returns an observable, and the command only runs once it is subscribed
                // to.
                ViewModel.Search.Execute(null).Subscribe();
            };

            // Only a true value triggers a rebuild, so a reset to false leaves the list as it is.
            ViewModel
                .WhenAnyValue(x => x.OnSearchCompleted)
                .Where(x => x == true)
                .Subscribe(x =>
                {
                    var list =  ViewModel.Surveys
                                             .CreateDerivedCollection(y => y)
                                             .ToList();
                    List.Adapter = new SurveyBankListAdapter(this, list);
                    if (_listItemClick != null)
                        List.ItemClick -= _listItemClick;
                    _listItemClick = (sender, e) =>
                    {
                        // Indexes the list captured for this search, which is the same snapshot
                        // the adapter shows.
                        var i = list[e.Position];
                        var intent = new Intent(this, typeof(SurveyBankDetailsActivity));
                        // The details activity receives the template id as a string extra.
                        intent.PutExtra("SurveyTemplateId", i.SurveyId.ToString());
                        StartActivity(intent);
                    };
                    List.ItemClick += _listItemClick;
                });
        }

        /// <summary>
        /// Maps selected spinner indices to categories by position, for example indices 0 and 2
        /// give the first and third lookup categories; the sequence is lazy and reads _lookup when
        /// it is enumerated.
        /// </summary>
        private System.Collections.Generic.IEnumerable<SurveyCategory> GetSelectedSurveyCategories()
        {
            return SurveyCategory
                .GetSelectedIndicies()
                .Select(x => _lookup.SurveyCategories.ElementAt(x));
        }

        /// <summary>
        /// Adds the category at the chosen position only if its id is not already in the view
        /// model's list, so repeated selections add no duplicates.
        /// </summary>
        private void SurveyCategory_ItemSelected(object sender, global::Android.Widget.AdapterView.ItemSelectedEventArgs e)
        {
            var i = _lookup.SurveyCategories.ElementAt(e.Position);
            if (i != null && !ViewModel.SurveyCategories.Contains(i.Id))
                ViewModel.SurveyCategories.Add(i.Id);
        }
        #endregion LifeCycle

        #region Controls


        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
        public MultiSelectSpinner SurveyCategory { get; set; }
        public Button Search { get; set; }
        public ListView List { get; set; }
        #endregion Controls

    }
}
