/*
 * Displays read-only details of one survey version: objective, dates, target interviews,
 * locations, categories, target group, sync state and consent form. NewInstance stores the version
 * id in the fragment arguments, and OnCreate parses it back, creates the view model from the
 * registry and waits for lookups before binding. FillControls writes every field and resolves
 * category and nationality ids to names through the lookups. It runs from OnCreateView when the
 * version is already loaded, and otherwise when the view model raises OnSurveyLoaded. Its check on
 * Locations stops it from running before the controls are wired.
 */
using System;
using System.Linq;
using System.Reactive.Linq;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

using ReactiveUI;
using Footprints.Core.Surveys;
using Footprints.Core.Surveys.ViewModels;
using Splat;
using Footprints.Core.Services;
using Footprints.Payload.REST;

namespace Footprints.Android.Surveys.Fragments
{
    public class SurveyInfoFragment : ReactiveFragment<SurveyInfoViewModel>
    {
        Guid SurveyVersionId;

        SurveyRegistry _registry;
        LocationService _locationService;
        LookupService _lookupService;

        Lookup _lookup;

        /// <summary>
        /// The Guid is stored as a string in the Bundle and parsed back in OnCreate.
        /// </summary>
        public static SurveyInfoFragment NewInstance(Guid surveyVersionId)
        {
            var fragment = new SurveyInfoFragment { Arguments = new Bundle() };

            fragment.Arguments.PutString("SurveyVersionId", surveyVersionId.ToString());

            return fragment;
        }

        public SurveyInfoFragment()
        {
            _registry = Locator.Current.GetService<SurveyRegistry>();
            _locationService = Locator.Current.GetService<LocationService>();
            _lookupService = Locator.Current.GetService<LookupService>();
        }

        public override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var surveyVersionString = Arguments.GetString("SurveyVersionId", "");
            // A missing argument yields an empty string, which the Guid constructor rejects with a
            // FormatException.
            SurveyVersionId = new Guid(surveyVersionString);

            ViewModel = new SurveyInfoViewModel(_registry, SurveyVersionId);
            // Execution resumes here only after the lookups return, so the bindings and the
            // loaded-survey subscription below are set up after that.
            _lookup = await _lookupService.GetLookupsAsync();
            //For One Way Binding
            this.OneWayBind(ViewModel, x => x.SurveyVersion.Survey.Objective, x => x.Objective.Text);
            this.OneWayBind(ViewModel, x => x.SurveyVersion.Survey.DateFrom, x => x.DateFrom.Text);
            this.OneWayBind(ViewModel, x => x.SurveyVersion.Survey.DateTo, x => x.DateTo.Text);
            this.OneWayBind(ViewModel, x => x.SurveyVersion.Survey.TargetNumberOfInterviews, x => x.NumberOfInterviews.Text);

            // Only true values trigger filling, so a false emission does nothing.
            ViewModel.WhenAnyValue(x => x.OnSurveyLoaded).Where(x => x == true).Subscribe(x =>
            {
                FillControls();
            });
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.StartFormFragment, container, false);

            this.WireUpControls(view);
            // Tells the view model the controls exist. If the version has already loaded,
            // FillControls runs directly below.
            ViewModel.OnViewCreated = true;

            if (ViewModel.SurveyVersion != null)
                FillControls();

            return view;
        }

        public TextView Locations { get; set; }
        public TextView DateFrom { get; set; }
        public TextView DateTo { get; set; }
        public TextView NumberOfInterviews { get; set; }
        public TextView SurveyCategory { get; set; }
        public TextView Objective { get; set; }
        public TextView IsFinalized { get; set; }
        public TextView RequireConsent { get; set; }
        public TextView LabelConsentForm { get; set; }
        public TextView ConsentForm { get; set; }
        public TextView TargetGroup { get; set; }

        void FillControls()
        {
            // Locations is checked as a marker for all the controls, since WireUpControls sets
            // them together in OnCreateView; null means the view is not built yet.
            if (Locations != null)
            {
                Locations.Text = String.Join(" , ", ViewModel.SurveyVersion.Survey.Locations.Select(c => c.GeoName.Name));
                // Dates print as two-digit day, two-digit month and four-digit year, separated by
                // slashes. A null date leaves the text null.
                DateFrom.Text = ViewModel.SurveyVersion.Survey.DateFrom?.ToString("dd/MM/yyyy");
                DateTo.Text = ViewModel.SurveyVersion.Survey.DateTo?.ToString("dd/MM/yyyy");
                NumberOfInterviews.Text = ViewModel.SurveyVersion.Survey.TargetNumberOfInterviews?.ToString();
                Objective.Text = ViewModel.SurveyVersion.Survey.Objective;
                if (_lookup?.Nationalities != null)
                {
                    // Each id is matched by Id. An id with no match gives null, which string.Join
                    // prints as empty, so ids 1 and 9 with only 1 known give "Name , ".
                    TargetGroup.Text = string.Join(" , ", ViewModel.SurveyVersion.Survey.TargetGroupIds.Select(c => _lookup.Nationalities.FirstOrDefault(x => x.Id == c)?.Name));
                }
                if (_lookup?.SurveyCategories != null)
                {
                    SurveyCategory.Text = string.Join(" , ", ViewModel.SurveyVersion.Survey.SurveyCategoryIds.Select(c => _lookup.SurveyCategories.FirstOrDefault(x => x.Id == c)?.Name));
                }
                // The finalized field shows the survey's sync flag as yes or no.
                if (ViewModel.SurveyVersion.Survey.IsSynchronized)
                    IsFinalized.Text = GetString(Resource.String.yes);
                else
                    IsFinalized.Text = GetString(Resource.String.no);
                // The consent text and its label are shown only when consent is required.
                // Otherwise they are hidden with Gone and take no space.
                if (ViewModel.SurveyVersion.Survey.IsRequireConsent)
                {
                    RequireConsent.Text = GetString(Resource.String.yes);
                    ConsentForm.Text = ViewModel.SurveyVersion.Survey.ConsentForm;
                    LabelConsentForm.Visibility = global::Android.Views.ViewStates.Visible;
                    ConsentForm.Visibility = global::Android.Views.ViewStates.Visible;
                }
                else
                {
                    RequireConsent.Text = GetString(Resource.String.no);
                    LabelConsentForm.Visibility = global::Android.Views.ViewStates.Gone;
                    ConsentForm.Visibility = global::Android.Views.ViewStates.Gone;
                }
            }
        }
    }
}
