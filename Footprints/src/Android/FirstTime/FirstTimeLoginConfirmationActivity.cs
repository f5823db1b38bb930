/*
 * Asks a newly signed-in user whether to join the research community, saves the answer and then
 * opens the home screen. The Continue button builds an AskPreference from the checkbox and
 * executes the Continue command with it. The command's subscriber casts the value back, awaits the
 * account update through the view model, then starts HomeActivity and finishes this activity.
 */
using System;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Content.PM;
using Android.Runtime;
using ReactiveUI.AndroidSupport;
using Footprints.Android.Fragments;
using Footprints.Core.ViewModels;
using Android.Support.V7.App;
using Splat;
using Acr.UserDialogs;

namespace Footprints.Android.FirstTime
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class FirstTimeLoginConfirmationActivity : ReactiveActionBarActivity<FirstTimeLoginConfirmationViewData>
    {
        private IUserDialogs _dialog;

        public FirstTimeLoginConfirmationActivity() : base()
        {
            _dialog = Locator.Current.GetService<IUserDialogs>();
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.FirstTimeLoginConfirmationActivity);
            this.WireUpControls();
            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = this.GetString(Resource.String.accept_research_community);
            ViewModel = new FirstTimeLoginConfirmationViewData(MainApplication.CurrentUser);

            ViewModel.Continue.Subscribe(async x =>
                {
                    // The value is cast back to AskPreference, the type that the click handler
                    // below passes to Execute.
                    var ask = x as FirstTimeLoginConfirmationViewData.AskPreference;
                    bool isJoinPartOfResearchCommunity = ask.IsJoinPartOfResearchCommunity;                    
                    // The account update is awaited before HomeActivity starts, so navigation
                    // happens only after the update has finished.
                    await ViewModel.UpdateUserAccountAsync(isJoinPartOfResearchCommunity);

                    var intent = new global::Android.Content.Intent(this, typeof(HomeActivity));
                    StartActivity(intent);
                    Finish();
                });

            Continue.Click += (src, ev) =>
            {                                          
                // The checkbox is read when the button is clicked. Subscribe is what makes the
                // command run.
                ViewModel.Continue.Execute(new FirstTimeLoginConfirmationViewData.AskPreference()
                {
                    IsJoinPartOfResearchCommunity = IsJoinResearcherCommunity.Checked
                }).Subscribe();
            };
        }

        public Button Continue { get; set; }
        public CheckBox IsJoinResearcherCommunity { get; set; }
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
    }


}
