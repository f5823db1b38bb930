/*
 * Creates a new survey or edits an existing survey version. The constructor resolves registries
 * and services from the Splat locator and opens a Realm, and OnCreate passes all of them into a
 * SurveyFormViewModel. OnCreate binds the inputs to ViewModel.Form, loads lookups, and loads the
 * version when a SurveyVersionId extra is present. It then fills the location list and both
 * multi-select spinners. The Create button copies the spinner choices into the form, checks the
 * required fields and runs the Create command. When OnSurveyCompleted turns true, edit mode
 * returns Ok to the caller, while create mode opens QuestionFormActivity for the new survey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Acr.UserDialogs;
using Footprints.Core.Projects;
using Footprints.Core.Services;
using Footprints.Core.Surveys;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Payload.REST;
using Splat;
using Location = Footprints.Core.Services.ViewModel.Location;
using Android.Text;
using Footprints.Android.Utils;
using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Realms;
using IntegerToStringTypeConverter = Footprints.Android.Utils.IntegerToStringTypeConverter;

namespace Footprints.Android.Surveys
{
    [Activity(ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class SurveyFormActivity : ReactiveActionBarActivity<SurveyFormViewModel>
    {
        public EditText SurveyName { get; set; }

        public ListView CurrentLocations { get; set; }
        public EditText NewLocation { get; set; }
        public Spinner Location { get; set; }

        public EditText DateFrom { get; set; }

        public EditText DateTo { get; set; }

        public Footprints.Android.Widgets.MultiSelectSpinner TargetGroup { get; set; }

        public EditText NumberOfInterviews { get; set; }

        public Footprints.Android.Widgets.MultiSelectSpinner SurveyCategory { get; set; }
        public EditText Objective { get; set; }

        public CheckBox MakeTemplate { get; set; }

        public TextView LabelConsentForm { get; set; }

        public EditText ConsentForm { get; set; }

        public CheckBox RequireConsent { get; set; }

        public Button Create { get; set; }

        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }

       
        private SurveyRegistry _registry;
        private ProjectRegistry _projectRegistry;
        private IUserDialogs _dialog = null;
        private LocationService _locationService;
        private LookupService _lookupService;
        private Realm _realm;
        Lookup _lookup;

        public SurveyFormActivity()
        {
            _registry = Locator.Current.GetService<SurveyRegistry>();
            _projectRegistry = Locator.Current.GetService<ProjectRegistry>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
            _locationService = Locator.Current.GetService<LocationService>();
            _lookupService = Locator.Current.GetService<LookupService>();

            var config = new RealmConfiguration("Realm.realm");
            _realm = Realm.GetInstance(config);
        }


        /// <summary>
        /// Holds the required-field rules registered in WireValidations; it is created in OnCreate,
        /// before those rules are added.
        /// </summary>
        Validation _validation;

        protected async override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.activity_survey_form);

            this.WireUpControls();

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.page_title_surveys);

            // Keeps the soft keyboard hidden when the form first opens.
            Window.SetSoftInputMode(SoftInput.StateHidden);

            // BindControls and every later step read ViewModel.Form, so the view model is created
            // first.
            ViewModel = new SurveyFormViewModel(_registry, _projectRegistry, _locationService, _realm, MainApplication.CurrentUser);

            _validation = new Validation(this);

            BindControls();

            
            if(Navigation.IsFrom(Intent, "SurveyDetailsActivity", "SurveyListActivity", "ProjectDetailsActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            // ProjectId is optional; when present it must parse as a Guid, or new Guid throws.
            var projectId = Intent.GetStringExtra("ProjectId");
            if (!string.IsNullOrWhiteSpace(projectId))
            {
                ViewModel.Form.ProjectId = new Guid(projectId);
            }
            var surveyId = Intent.GetStringExtra("SurveyId");
            var surveyVersionId = Intent.GetStringExtra("SurveyVersionId");
            // The lookups must be loaded before the spinners are filled and before any Create
            // click, because GetSelectedSurveyCategories and GetSelectedSurveyTargets index into
            // _lookup.
            _lookup = await _lookupService.GetLookupsAsync(false);
            // A SurveyVersionId switches the form to edit mode: the button text changes and the
            // stored version is loaded. The same check decides what happens after completion.
            if (!string.IsNullOrWhiteSpace(surveyVersionId))
            {
                Create.Text = GetString(Resource.String.save_changes);
                await ViewModel.LoadSurveyAsync(new Guid(surveyVersionId));
            }
            
            LoadLocations();

            Location.ItemSelected += Location_ItemSelected;
            NewLocation.TextChanged += NewLocation_TextChanged;
            CurrentLocations.ItemClick += CurrentLocations_ItemClick;

            TargetGroup.SetItems(_lookup.Nationalities.Select(x => x.Name).ToArray());
            // Restores the saved selection by mapping stored ids to names. The spinner items
            // follow lookup order, and GetSelectedSurveyTargets relies on that order to map
            // positions back.
            TargetGroup.SetSelection(_lookup.Nationalities.Where(c => ViewModel.Form.TargetGroups.Contains(c.Id)).Select(c => c.Name).ToArray());

            SurveyCategory.SetItems(_lookup.SurveyCategories.Select(x => x.Name).ToArray());
            SurveyCategory.SetSelection(_lookup.SurveyCategories.Where(c => ViewModel.Form.SurveyCategories.Contains(c.Id)).Select(c => c.Name).ToArray());

            ViewModel.Create.Subscribe(x => {});
            
            WireValidations();

            Create.Click += (src, ev) =>
            {
                var selectedSurveyCategories = GetSelectedSurveyCategories();
                // Both lists are rebuilt from the current spinner choices on every click, so an
                // item that was deselected is dropped. Categories are refilled in place, while
                // target groups get a new array.
                ViewModel.Form.SurveyCategories.Clear();
                ViewModel.Form.SurveyCategories.AddRange(selectedSurveyCategories.Select(x => x.Id));

                var selectedTargetGroups = GetSelectedSurveyTargets();
                ViewModel.Form.TargetGroups = selectedTargetGroups.Select(x => x.Id).ToArray();

                // Categories are not among the required-field rules, so their error is shown
                // directly on the spinner's selected view when that view is a TextView.
                if (!ViewModel.Form.SurveyCategories.Any())
                {
                    if (SurveyCategory.SelectedView is TextView surveyCategoryView)
                    {
                        surveyCategoryView.ShowError(this, Resource.String.validation_survey_category_required);
                    }
                }

                // Create runs only when the registered rules pass; the Subscribe call starts the
                // command.
                if(_validation.IsValid())
                {
                    ViewModel.Create.Execute(null).Subscribe();
                }
            };


            // Only a true value passes, so a reset to false does not navigate.
            ViewModel
                .WhenAnyValue(x => x.OnSurveyCompleted)
                .Where(x => x)
                .Subscribe(x =>
                {
                    // In edit mode the caller receives Result.Ok and the form closes without
                    // opening questions.
                    if(!string.IsNullOrWhiteSpace(surveyVersionId))
                    {
                        SetResult(Result.Ok);
                        Finish();
                        return;
                    }
                    var intent = new Intent(this, typeof(QuestionFormActivity));
                    // Form.Id and Form.VersionId are nullable; .Value expects Create to have set
                    // both before OnSurveyCompleted turns true.
                    intent.PutExtra("SurveyId", ViewModel.Form.Id.Value.ToString());
                    intent.PutExtra("SurveyVersionId", ViewModel.Form.VersionId.Value.ToString());
                    StartActivity(intent);
                    this.Finish();
                });

            // WhenAnyValue emits the current value first, so the consent label and field start
            // hidden or shown to match the loaded form.
            ViewModel
                .WhenAnyValue(x => x.Form.RequireConsent)
                .Subscribe(x =>
                {
                    if (x)
                    {
                        LabelConsentForm.Visibility = ViewStates.Visible;
                        ConsentForm.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        LabelConsentForm.Visibility = ViewStates.Gone;
                        ConsentForm.Visibility = ViewStates.Gone;
                    }
                });
		}

        /// <summary>
        /// Hides any loading overlay and clears _dialog, so later handler calls written as
        /// _dialog?. do nothing.
        /// </summary>
        protected override void OnDestroy()
        {
            if (_dialog != null)
            {
                _dialog.HideLoading();
                _dialog = null;
            }

            base.OnDestroy();
        }

        private void CurrentLocations_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var position = e.Position;
            // List positions match Form.Locations one to one, because LoadLocations builds the
            // adapter from that same collection.
            if (position >= 0 && position < ViewModel.Form.Locations.Count)
            {
                var locationId = ViewModel.Form.Locations.ElementAt(position);
                // The GeoName id is passed rather than the position, and removal later finds the
                // location by that id.
                _dialog?.ActionSheet(ConfigureLocationChoice(locationId.GeoName.Id.Value));
            }
        }

        /// <summary>
        /// Rebuilds the adapter on every change and sizes the list from its rows, using the
        /// listview_survey_wizard dimension as the width.
        /// </summary>
        void LoadLocations()
        {
            if(ViewModel.Form.Locations != null)
            {
                var viewAdapter = new ArrayAdapter<string>(this, Resource.Layout.listitem_activity_uilist, ViewModel.Form.Locations.Select(x => x.GeoName.Name).ToArray());
                CurrentLocations.Adapter = viewAdapter;
                float width = this.Resources.GetDimension(Resource.Dimension.listview_survey_wizard);
                ListViewUtils.SetListViewHeightBasedOnChildren(CurrentLocations, (int) width);
            }
        }

        private void NewLocation_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            // Searching starts at two characters: "Be" searches, while "B" or an empty field does
            // not. The search call is synchronous, between showing and hiding the loading overlay.
            if (NewLocation.Text.Length >= 2)
            {
                _dialog?.ShowLoading(GetString(Resource.String.text_loading_searching));
                var locations = ViewModel.SearchLocations(NewLocation.Text);
                _dialog?.HideLoading();

                var viewAdapterValues = locations.Select(x => x.Name).ToList();
                // A prompt is inserted at position 0, which shifts every match down by one;
                // Location_ItemSelected subtracts that one back.
                viewAdapterValues.Insert(0, GetString(Resource.String.select_choose_location));
                Location.Adapter = new ArrayAdapter<string>(this, Resource.Layout.listitem_activity_uilist, viewAdapterValues.ToArray());
            }
        }

        /// <summary>
        /// Two-way bindings between ViewModel.Form and the inputs; dates and the interview count go
        /// through string converters.
        /// </summary>
        void BindControls()
        {
            this.Bind(ViewModel, 
                    x => x.Form.Name, 
                    x => x.SurveyName.Text);

            this.Bind(ViewModel,
                    x => x.Form.DateFrom, 
                    x => x.DateFrom.Text,
                    new DateTimeToStringTypeConverter());

            // The picker writes the date as "yyyy-MM-dd" text, and the binding then carries it
            // back through the converter into Form.DateFrom; DateTo below works the same way.
            DateFrom.Click += (src, ev) => 
            {
                DatePickerFragment.NewInstance(delegate (DateTime time) 
                {
                    DateFrom.Text = time.ToString("yyyy-MM-dd");
                }).Show(this.FragmentManager, DatePickerFragment.TAG);
            };

            this.Bind(ViewModel, 
                    x => x.Form.DateTo, 
                    x => x.DateTo.Text,
                    new DateTimeToStringTypeConverter());
            DateTo.Click += (src, ev) => 
            {
                DatePickerFragment.NewInstance(delegate (DateTime time) 
                {
                    DateTo.Text = time.ToString("yyyy-MM-dd");
                }).Show(this.FragmentManager, DatePickerFragment.TAG);
            };

            this.Bind(ViewModel,
                    x => x.Form.Objectives,
                    x => x.Objective.Text);

            this.Bind(ViewModel, 
                    x => x.Form.NumberOfInterviews, 
                    x => x.NumberOfInterviews.Text,
                    new IntegerToStringTypeConverter());

            this.Bind(ViewModel, 
                    x => x.Form.MakeTemplate, 
                    x => x.MakeTemplate.Checked);

            this.Bind(ViewModel,
                    x => x.Form.ConsentForm,
                    x => x.ConsentForm.Text);

            this.Bind(ViewModel,
                    x => x.Form.RequireConsent,
                    x => x.RequireConsent.Checked);
            
        }

        /// <summary>
        /// Each required field gets a rule plus the shared Validation handlers for text changes and
        /// focus changes.
        /// </summary>
        void WireValidations()
        {
            _validation.AddRequiredValidation(SurveyName, Resource.String.validation_survey_name_required);
            SurveyName.TextChanged += _validation.View_TextChanged;
            SurveyName.FocusChange += _validation.View_FocusChange;

            _validation.AddRequiredValidation(DateFrom, Resource.String.validation_date_from_required);
            DateFrom.TextChanged += _validation.View_TextChanged;
            DateFrom.FocusChange += _validation.View_FocusChange;

            _validation.AddRequiredValidation(DateTo, Resource.String.validation_date_to_required);
            DateTo.TextChanged += _validation.View_TextChanged;
            DateTo.FocusChange += _validation.View_FocusChange;

            _validation.AddRequiredValidation(NumberOfInterviews, Resource.String.validation_number_of_interviews_required);
            NumberOfInterviews.TextChanged += _validation.View_TextChanged;
            NumberOfInterviews.FocusChange += _validation.View_FocusChange;

            _validation.AddRequiredValidation(Objective, Resource.String.validation_objective_required);
            Objective.TextChanged += _validation.View_TextChanged;
            Objective.FocusChange += _validation.View_FocusChange;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if(item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Turns selected spinner indices back into lookup items by position, so it depends on
        /// SetItems having used the same lookup order.
        /// </summary>
        IEnumerable<SurveyCategory> GetSelectedSurveyCategories()
        {
            return SurveyCategory.GetSelectedIndicies().Select(x => _lookup.SurveyCategories.ElementAt(x));
        }

        IEnumerable<Nationality> GetSelectedSurveyTargets()
        {
            return TargetGroup.GetSelectedIndicies().Select(x => _lookup.Nationalities.ElementAt(x));
        }

        private void Location_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // For example, the first real match at spinner position 1 maps to index 0, and the
            // prompt at position 0 maps to -1 and is ignored.
            var position = e.Position - 1;
            if(position >= 0 && position < ViewModel.MatchedLocations.Count)
            {  
                var location = ViewModel.MatchedLocations[position];
                var restLocation = _locationService.GetRestLocation(location);
                ViewModel.Form.Locations.Add(restLocation);
                // Clearing the text raises TextChanged, but with length 0 no new search runs.
                NewLocation.Text = "";
                LoadLocations();
            }
        }

        /// <summary>
        /// Offers cancel and one remove option. Removal looks up the first location whose GeoName
        /// id matches and does nothing if none is left.
        /// </summary>
        private ActionSheetConfig ConfigureLocationChoice(int locationId)
        {
            var config = new ActionSheetConfig();
            config.SetCancel(GetString(Resource.String.cancel), null);
            var removeOption = new ActionSheetOption(GetString(Resource.String.label_remove_location),
                                                    () =>
                                                    {
                                                        var location =  ViewModel.Form.Locations.FirstOrDefault(x => x.GeoName.Id == locationId);
                                                        if(location != null)
                                                        {
                                                            ViewModel.Form.Locations.Remove(location);
                                                            LoadLocations();
                                                        }
                                                    });
            
            config.Options.Add(removeOption);
            return config;
        }
    }
}
