/*
 * Builds the home dashboard for a logged-in user. Boolean flags on HomeWizardViewModel show or
 * hide the card panels. Each command's result starts the matching activity, with HomeActivity
 * recorded in the intent as the origin. A country dialog loads nationalities from the lookup
 * service, saves the chosen country on the user and stores that user on the device. Two tasks that
 * are started without awaiting fill the current-country text and the outdated-surveys panel. The
 * surveys are cached in MainApplication.OutdatedSurveys. The fragment's cached _currentUser is
 * shared between ShowCurrentCountry and the country dialog.
 */
using Acr.UserDialogs;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Footprints.Android.Members;
using Footprints.Android.Notes;
using Footprints.Android.Projects;
using Footprints.Android.Surveys;
using Footprints.Android.Tasks;
using Footprints.Core;
using Footprints.Core.Services;
using Footprints.Core.Surveys;
using Footprints.Core.ViewModels;
using Footprints.Payload;
using Footprints.Payload.REST;
using HockeyApp.Android;
using ReactiveUI;
using Splat;
using System;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;

namespace Footprints.Android.Fragments
{
    public class LoggedInHomeWizardFragment : ReactiveFragment<HomeWizardViewModel>
    {
        /// <summary>
        /// The argument bundle is empty, and the fragment reads nothing from it.
        /// </summary>
        public static LoggedInHomeWizardFragment NewInstance()
        {
            var args = new Bundle();

            var fragment = new LoggedInHomeWizardFragment() { Arguments = args };

            return fragment;
        }

        /// <summary>
        /// These services are resolved from the Splat locator at construction. OnDestroy sets
        /// _dialog to null, which is why every use of it goes through ?. calls.
        /// </summary>
        private IUserDialogs _dialog = Locator.Current.GetService<IUserDialogs>();
        private SurveyRegistry _surveyRegistry = Locator.Current.GetService<SurveyRegistry>();
        private UserRegistry _userRegistry = Locator.Current.GetService<UserRegistry>();
        private LookupService _lookupService = Locator.Current.GetService<LookupService>();
        /// <summary>
        /// Stays null until ShowCurrentCountry finds a stored user or the country dialog falls back
        /// to MainApplication.CurrentUser.User.
        /// </summary>
        private User _currentUser;

        public LoggedInHomeWizardFragment() : base()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Android calls OnCreate before OnCreateView, so the view model already exists when
            // the subscriptions below are made.
            ViewModel = new HomeWizardViewModel();
		}

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.LoggedInHomeWizardFragment, container, false);
            // Binds the component properties at the bottom to views in the inflated layout. Every
            // panel access below depends on this step.
            this.WireUpControls(view);

            var hideCommunityPanels = false;

            // WhenAnyValue emits the current value when subscribed and then each later change.
            // Each panel therefore starts out matching its flag and stays in step with it.
            ViewModel.WhenAnyValue(x => x.IsConductSurvey)
                .Subscribe(x =>
                {
                    ConductSurveyPanel.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
                });

            ViewModel.WhenAnyValue(x => x.IsManageTasks)
                .Subscribe(x =>
                {
                    ManageTasksPanel.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
                });

            ViewModel.WhenAnyValue(x => x.IsManageNotes)
                .Subscribe(x =>
                {
                    NotesPanel.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
                });

            ViewModel.WhenAnyValue(x => x.IsDownloadLocations)
                .Subscribe(x =>
                {
                    DownloadLocationsPanel.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
                });

            ViewModel.WhenAnyValue(x => x.IsViewResearchCommunity)
                .Subscribe(x =>
                {
                    ViewResearchCommunityPanel.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
                });

            ViewModel.WhenAnyValue(x => x.IsOutdatedSurveys)
                .Subscribe(x =>
                {
                    // One flag controls both the outdated-surveys panel and its refresh button.
                    OutdatedSurveysPanel.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
                    RefreshSurveys.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
                });

            ViewModel.WhenAnyValue(x => x.IsCurrentCountry)
                .Subscribe(x =>
                {
                    CurrentCountryPanel.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
                });

            ViewModel.WhenAnyValue(x => x.IsFeedback)
                .Subscribe(x =>
                {
                    FeedbackPanel.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
                });

            ViewModel.WhenAnyValue(x => x.ShowWizard)
                .Subscribe(x =>
                {
                    Wizard.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
                });

            // Set before Init, so the flag is already true when Init runs.
            ViewModel.IsFirstTimeUser = true;
            HomeWizardViewModel.Init(ViewModel);

            ViewModel.CreateAProject
                .Subscribe(x => {
                    var intent = new global::Android.Content.Intent(Activity, typeof(ProjectFormActivity));
                    // Every navigation handler records nameof(HomeActivity) in the intent through
                    // Navigation.SetFrom before starting the activity.
                    Navigation.SetFrom(intent, nameof(HomeActivity));
                    StartActivity(intent);
                });

            ViewModel.ViewPublicData
                .Subscribe(x => _dialog?.Alert("View Public Data"));

            ViewModel.OpenTasks
                .Subscribe(x =>
                {
                    var intent = new global::Android.Content.Intent(Activity, typeof(TaskListEntryActivity));
                    Navigation.SetFrom(intent, nameof(HomeActivity));
                    Activity.StartActivity(intent);
                });

            ViewModel.DownloadLocations
                .Subscribe(x =>
                {
                    var intent = new global::Android.Content.Intent(Activity, typeof(CountryListActivity));
                    Navigation.SetFrom(intent, nameof(HomeActivity));
                    Activity.StartActivity(intent);
                });

            ViewModel.ViewResearchCommunity
                .Subscribe(x =>
                {
                    var intent = new global::Android.Content.Intent(Activity, typeof(CommunityMemberListActivity));
                    Navigation.SetFrom(intent, nameof(HomeActivity));
                    Activity.StartActivity(intent);
                });

            ViewModel.InputData
                .Subscribe(x => _dialog?.Alert("Input data"));

            ViewModel.CreateNote
                .Subscribe(x =>
                {
                    var intent = new global::Android.Content.Intent(Activity, typeof(NoteFormActivity));
                    Navigation.SetFrom(intent, nameof(HomeActivity));
                    StartActivity(intent);
                });

            ViewModel.DisplaySurveys
                .Subscribe(x =>
                {
                    var intent = new global::Android.Content.Intent(Activity, typeof(SurveyListActivity));
                    Navigation.SetFrom(intent, nameof(HomeActivity));
                    StartActivity(intent);
                });

            ViewModel.ChangeCountry
                .Subscribe(async x =>
                {
                    // A new dialog is built each time the command fires. The click handler below
                    // captures this dialog, spinner and country list.
                    var countryDialog = new Dialog(Activity);

                    countryDialog.SetTitle(GetString(Resource.String.where_are_you));
                    countryDialog.SetContentView(Resource.Layout.ChangeCountryDialogView);

                    var countryControl = countryDialog.FindViewById<Spinner>(Resource.Id.countryList);
                    var countryContinue = countryDialog.FindViewById<Button>(Resource.Id.btnChangeCountry);

                    // The lookups are awaited before the spinner is filled and the dialog is
                    // shown, so the dialog appears only once the list is ready.
                    var lookup = await _lookupService.GetLookupsAsync(false);

                    var countryList = lookup.Nationalities;

                    // Names are projected in list order, so a spinner position is also an index
                    // into countryList. The Continue handler relies on this.
                    countryControl.Adapter = new ArrayAdapter<string>(this.Activity, Resource.Layout.SimpleSpinnerCustomItem, countryList.Select(c => c.Name).ToArray());

                    // load previously viewed if any 
                    if (_currentUser?.CurrentCountry != null)
                    {
                        // The stored country is found by Id, not by name or object identity.
                        countryControl.SetSelection(countryList.FindIndex(c => c.Id == _currentUser.CurrentCountry.Id));
                    }

                    countryContinue.Click += async (src, ev) =>
                    {
                        // The bounds check skips the save when the spinner has no valid selection,
                        // such as position -1, so countryList is never indexed out of range.
                        if (countryControl.SelectedItemPosition >= 0 && countryControl.SelectedItemPosition < countryList.Count)
                        {
                            _dialog?.ShowLoading(this.GetString(Resource.String.setting_location));

                            var country = countryList[countryControl.SelectedItemPosition];

                            // If no stored user was loaded, the application's current user object
                            // is used. The country is also set on
                            // MainApplication.CurrentUser.User, so the in-memory user matches the
                            // copy that is stored.
                            _currentUser = _currentUser ?? MainApplication.CurrentUser.User;
                            _currentUser.CurrentCountry = country;
                            MainApplication.CurrentUser.User.CurrentCountry = country;

                            // store current user on the device
                            await _userRegistry.StoreCurrentUserAsync(_currentUser);

                            // show current country
                            await ShowCurrentCountry();

                            // The loading indicator stays up through both the store and the text
                            // refresh, and the dialog is hidden only after that.
                            _dialog?.HideLoading();

                            // close dialog
                            countryDialog.Hide();
                        }
                    };
                    countryDialog.Show();
                });

            // Execute returns an observable that does nothing until it is subscribed, so each
            // click handler calls Subscribe.
            OpenTasks.Click += (ev, src) => ViewModel.OpenTasks.Execute(null).Subscribe();
            DownloadLocations.Click += (ev, src) => ViewModel.DownloadLocations.Execute(null).Subscribe();
            ViewResearchCommunity.Click += (ev, src) => ViewModel.ViewResearchCommunity.Execute(null).Subscribe();
            AddNote.Click += (ev, src) => ViewModel.CreateNote.Execute(null).Subscribe();
            RefreshSurveys.Click += (ev, src) => ViewModel.DisplaySurveys.Execute(null).Subscribe();
            ChangeCurrentCountry.Click += (ev, src) => ViewModel.ChangeCountry.Execute(null).Subscribe();
            // Both tasks start without being awaited, so the view is returned at once and their
            // text and panel updates arrive later.
            ShowCurrentCountry();
            CheckOutdatedSurveys();

            if (hideCommunityPanels)
            {
                ViewResearchCommunityPanel.Visibility = ViewStates.Gone;
                ManageTasksPanel.Visibility = ViewStates.Gone;
                NotesPanel.Visibility = ViewStates.Gone;
            }

            // Feedback is registered with the HockeyApp id only when ActivateHockeyApp is set.
            // Otherwise the feedback panel is hidden and SendFeedback gets no handler.
            if (MainApplication.ActivateHockeyApp)
            {
                FeedbackManager.Register(Activity, MainApplication.HockeyAppId);
                SendFeedback.Click += (ev, src) => FeedbackManager.ShowFeedbackActivity(Activity.ApplicationContext);
            } else
            {
                FeedbackPanel.Visibility = ViewStates.Gone;
            }
            return view;
		}

        public override void OnDestroy()
        {
            // Dismisses any loading indicator still showing, for example during a country change.
            // Clearing the field turns later ?. calls from pending handlers into no-ops.
            if (_dialog != null)
            {
                _dialog.HideLoading();
                _dialog = null;
            }
            base.OnDestroy();
        }

        private async Task CheckOutdatedSurveys()
        {
            // The survey registry is queried only when the cache is empty and
            // IsOutdatedSurveysLoaded is false. A non-empty cache is reused as it is.
            if (!MainApplication.OutdatedSurveys.Any() && !MainApplication.IsOutdatedSurveysLoaded)
            {
                await GetOutdatedSurveys();
            }

            if (MainApplication.OutdatedSurveys.Any())
            {
                ViewModel.IsOutdatedSurveys = true;

                var message = "";

                foreach (var survey in MainApplication.OutdatedSurveys)
                {
                    // Builds one HTML bullet line per survey; two surveys A and B give "&#8226;  A
                    // <br></br>&#8226;  B <br></br>".
                    message = $"{message}{"&#8226; "} {survey.Name} <br></br>";
                }
                // The message is a bold description line, two line breaks, and then the bullet
                // lines built above.
                message = $"<b>{GetString(Resource.String.surveys_outdated_description)}{"</b>"}{"<br></br><br></br>"}{message}";

                // ToString keeps only the parsed text: the &#8226; entity becomes a bullet
                // character and each <br> becomes a line break, but span styling is not kept.
                OutdatedSurveysMessage.Text = global::Android.Text.Html.FromHtml(message).ToString();
            }
            else
            {
                // SHOW/HIDE PANEL
                ViewModel.IsOutdatedSurveys = false;
            }
        }

        private async Task ShowCurrentCountry()
        {
            if (_currentUser == null)
            {
                // The registry is read only while no user is cached. If IsFound is false,
                // _currentUser stays null and the message is left unchanged.
                var user = await _userRegistry.GetCurrentUserAsync();
                if (user.IsFound)
                {
                    _currentUser = user.Item;
                }
            }

            if (_currentUser != null && _currentUser.CurrentCountry != null)
            {
                // The country name is appended directly to the resource string, so any separator
                // between them must be part of that string.
                CurrentCountryMessage.Text = GetString(Resource.String.home_wizard_current_country) + _currentUser.CurrentCountry.Name;
            }
        }

        private async Task GetOutdatedSurveys()
        {
            // Loads every survey version from the registry, keeps those whose survey is marked
            // outdated, and maps each one to a summary holding Id, Name and LastUpdated.
            var versions = (await _surveyRegistry.GetAllVersionsAsync()).Items.ToList();
            var outdatedSurveys = versions.Where(c => c.Survey.IsOutDated).ToList()
                .Select(c => new SurveySummary()
                {
                    Id = c.Survey.Id,
                    Name = c.Survey.Name,
                    LastUpdated = c.Survey.LastUpdated
                });
            // ToList runs the deferred Select once, so the cache holds a fixed list rather than a
            // query.
            MainApplication.OutdatedSurveys = outdatedSurveys.ToList();
        }

        // Components

        public CardView ConductSurveyPanel { get; set; }
        public CardView ManageTasksPanel { get; set; }
        public Button OpenTasks { get; set; }
        public CardView ViewResearchCommunityPanel { get; set; }
        public Button ViewResearchCommunity { get; set; }
        public CardView DownloadLocationsPanel { get; set; }
        public Button DownloadLocations { get; set; }
        public CardView OutdatedSurveysPanel { get; set; }
        public TextView OutdatedSurveysMessage { get; set; }
        public Button RefreshSurveys { get; set; }
        public CardView NotesPanel { get; set; }
        public Button AddNote { get; set; }
        public CardView FeedbackPanel { get; set; }
        public Button SendFeedback { get; set; }
        public CardView CurrentCountryPanel { get; set; }
        public TextView CurrentCountryMessage { get; set; }
        public Button ChangeCurrentCountry { get; set; }
        public LinearLayout Wizard { get; set; }
    }
}
