/*
 * Shows the details of one survey template chosen from the bank list. The template id arrives as
 * the SurveyTemplateId intent extra, is parsed to a Guid and is passed to a SurveyInfoFragment
 * placed in the survey_info container. WireUpControls binds the control properties from the
 * inflated layout, so the Toolbar and Back button can be used only after it runs.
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
using Footprints.Android.Surveys.Fragments;
using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Splat;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.App;
using Android.Widget;
using Footprints.Payload.REST;
using Acr.UserDialogs;

namespace Footprints.Android.Surveys
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class SurveyBankDetailsActivity : ReactiveActionBarActivity<SurveyBankDetailsViewModel>
    {

        #region Private Properties
        private SurveyRegistry _registry;
        Lookup _lookup;
        Guid _surveyVersionId;
        LookupService _lookupService;
        #endregion

        /// <summary>
        /// Services come from Splat's Locator when Android constructs the activity, so they must be
        /// registered before then or the fields stay null.
        /// </summary>
        public SurveyBankDetailsActivity()
        {
            _registry = Locator.Current.GetService<SurveyRegistry>();
            _lookupService = Locator.Current.GetService<LookupService>();
        }

        #region LifeCycle

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_survey_bank_detail);

            // This must follow SetContentView, because it looks up views in the inflated layout,
            // and Toolbar and Back would otherwise stay null.
            this.WireUpControls();

            // SupportActionBar is only available after SetSupportActionBar, so the title can't be
            // set before this call.
            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.survey_bank_details_label);

            ViewModel = new SurveyBankDetailsViewModel();
            // SurveyBankListActivity's item click puts the chosen template's SurveyId under this
            // key.
            var surveyVersionId = this.Intent.GetStringExtra("SurveyTemplateId") ?? "";
            // With the "" fallback, a missing extra still throws in new Guid rather than producing
            // Guid.Empty.
            _surveyVersionId = new Guid(surveyVersionId);

            // Setup Fragments
            SurveyInfo = SurveyInfoFragment.NewInstance(_surveyVersionId);

            // Replace swaps out any fragment already in survey_info, so the container holds only
            // this info fragment.
            FragmentTransaction transaction = FragmentManager.BeginTransaction();
            transaction.Replace(Resource.Id.survey_info, SurveyInfo);
            transaction.Commit();

            // The on-screen Back button behaves the same as the system back key.
            Back.Click += Back_Click;
        }

        private void Back_Click(object sender, EventArgs e)
        {
            OnBackPressed();
        }
        #endregion LifeCycle

        #region Controls

        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
        public SurveyInfoFragment SurveyInfo { get; set; }
        public Button ReadQuestions { get; set; }
        public Button UseTemplate { get; set; }
        public Button Back { get; set; }

        #endregion Controls
    }
}
