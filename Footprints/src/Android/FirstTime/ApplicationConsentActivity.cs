/*
 * Shows the consent agreement as HTML and routes the user on the answer: approving opens the login
 * screen, and declining closes the activity and ends the process. The consent condition is
 * resolved from the Splat locator when the activity is constructed, and OnCreate passes it to the
 * view model. All command handlers and the text subscription are attached before
 * ApplicationConsentViewModel.Init runs, and the button clicks only execute the commands.
 */
using System;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Content.PM;
using ReactiveUI.AndroidSupport;
using Footprints.Core;
using Footprints.Core.ViewModels;
using System.Reactive;
using ReactiveUI;
using Android.Support.V7.App;
using Splat;
using System.Reactive.Linq;

namespace Footprints.Android.FirstTime
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ApplicationConsentActivity : ReactiveActionBarActivity<ApplicationConsentViewModel>
    {
        ConditionHasSignedConsent _conditionConsent;
        public ApplicationConsentActivity() : base()
        {
            _conditionConsent = Locator.Current.GetService<ConditionHasSignedConsent>();
        }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ApplicationConsentActivity);

            // WireUpControls fills the control properties at the bottom from the inflated layout,
            // so it must come after SetContentView and before Toolbar or any button is used.
            this.WireUpControls();

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = this.GetString(Resource.String.application_consent_title);

            ViewModel = new ApplicationConsentViewModel(_conditionConsent);

            var agreementText = ViewModel.AgreementText.CreateDerivedCollection(
                x => x);

            // Every change re-renders the whole collection, joined with newlines, so the text view
            // always shows all lines rather than only the latest one.
            agreementText.Changed.Subscribe(x =>
                {
                    var content = string.Join("\n", agreementText);
                    
                    AgreementText.TextFormatted = Html.FromHtml(content);                    
                });

            ViewModel.Decline.Subscribe(x =>
                {
                    Finish();
                    // Exit(0) ends the whole process after finishing the activity, so declining
                    // leaves nothing of the app running.
                    System.Environment.Exit(0);
                });

            ViewModel.ApproveAsync.Subscribe(x =>
                {
                    
                    this.StartActivity(new global::Android.Content.Intent(this, typeof(LoginActivity)));
                    Finish();
                });

            // Init runs after every subscription is in place, so changes it makes to the agreement
            // text or the commands reach the handlers above.
            ApplicationConsentViewModel.Init(ViewModel);

            Accept.Click += async (src, ev) =>
            {
                // Awaiting the observable returned by Execute subscribes to it, which runs the
                // command; its result then reaches the ApproveAsync handler that opens
                // LoginActivity.
                await ViewModel.ApproveAsync.Execute();
            };

            Decline.Click += (src, ev) =>
            {
                ViewModel.Decline.Execute(null).Subscribe();
            };      
        }

        public TextView AgreementText { get; set; }
        public Button Accept { get; set; }
        public Button Decline { get; set; }
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
	}
}
