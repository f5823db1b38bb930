/*
 * Launcher activity. In OnCreate it binds Acr UserDialogs to this activity and registers HockeyApp
 * crash reporting when enabled. Each time it resumes, it reads connectivity and whether a local
 * password exists, starts SplashActivity, and finishes itself. If ConditionCanProceedToLogin then
 * reports false, it shows an alert whose OK button ends the process.
 */
using System;

using Android.App;

using Splat;
using Akavache;

using ReactiveUI;

using Acr.UserDialogs;

using Footprints.Core;

namespace Footprints.Android
{
	[Activity (Label = "Footprints", MainLauncher = true, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
	public class MainActivity : global::Android.App.Activity
	{
		Sensors _sensors;
		IUserDialogs _dialog;
		LocalPassword _localPassword;

		public MainActivity()
		{
			_sensors = Locator.Current.GetService<Sensors>();
			_dialog = Locator.Current.GetService<IUserDialogs>();
			_localPassword = Locator.Current.GetService<LocalPassword>();
		}			

		protected override async void OnCreate (global::Android.OS.Bundle savedInstanceState)
		{									
			base.OnCreate (savedInstanceState);

			// UserDialogs must be initialised with an activity before IUserDialogs can show
			// anything.
			Acr.UserDialogs.UserDialogs.Init (this);

			if (MainApplication.ActivateHockeyApp) {
				HockeyApp.Android.CrashManager.Register (this, MainApplication.HockeyAppId);
			}
		}

		protected override void OnResume ()
		{
			base.OnResume ();

			PerformChecks ();
		}

		protected override void OnDestroy ()
		{
			if (_dialog != null) {
				_dialog.HideLoading ();
				_dialog = null;
			}

			base.OnDestroy ();
		}				

		async void PerformChecks()
		{
			// check 1. connection availability
			var connectivity = (await _sensors.GetConnectivityAsync()).Value;
			var condition1 = new ConditionCanProceedToLogin (connectivity, await _localPassword.ExistsAsync ());

			// A local copy is taken because Finish leads to OnDestroy, which nulls _dialog; the
			// alert below still uses this copy after the awaits.
			var dialog = _dialog;
			// SplashActivity is started before the condition is checked, so the alert, if any,
			// appears after navigation has begun.
			this.StartActivity (new global::Android.Content.Intent (this, typeof(SplashActivity)));
			this.Finish ();

			if (await condition1.Determine () == false) {
				// display an error message "No Internet connection"
				var alertConfig = new AlertConfig ();
				alertConfig.SetMessage ("There is no Internet connection available at the moment. Please try again when the Internet connection is back.");
				alertConfig.OnOk = () => {
					this.Finish();
					// Environment.Exit(0) ends the whole process once the alert is acknowledged.
					System.Environment.Exit(0);
				};
				dialog?.Alert (alertConfig);
				return;
			}				
		}			
	}
}
