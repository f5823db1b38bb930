/*
 * Chooses the first real screen at startup. Once SplashViewModel.Init has run with the consent
 * condition, the NavigateToMainScreen command is executed, and its subscriber opens the login when
 * consent is signed or the application consent otherwise.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Splat;

using Footprints.Core;
using Footprints.Core.ViewModels;

namespace Footprints.Android
{
	/// <summary>
	/// Opens the application consent while it is not signed, otherwise the login.
	/// </summary>
	[Activity (ScreenOrientation = ScreenOrientation.Portrait)]
	public class SplashActivity : ReactiveActionBarActivity<SplashViewModel>
	{
		ConditionHasSignedConsent _conditionConsent;

		public SplashActivity ()
		{
			// Resolved in the constructor so it is ready before OnCreate awaits Init.
			_conditionConsent = Locator.Current.GetService<ConditionHasSignedConsent> ();
		}

		protected override async void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			ViewModel = new SplashViewModel ();
			ViewModel.NavigateToMainScreen.Subscribe (x => {
				// HasSignedConsent is read only when the command fires, which is after Init has
				// finished.
				var next = ViewModel.HasSignedConsent ? typeof(LoginActivity) : typeof(FirstTime.ApplicationConsentActivity);
				StartActivity (new Intent (this, next));
				// Finishing the splash keeps it out of the back stack, so Back from the next
				// screen does not return here.
				Finish ();
			});

			await SplashViewModel.Init (ViewModel, _conditionConsent);
			// Execute gives an observable that does nothing until subscribed. The empty Subscribe
			// is what actually runs the command.
			ViewModel.NavigateToMainScreen.Execute (null).Subscribe ();
		}
	}
}
