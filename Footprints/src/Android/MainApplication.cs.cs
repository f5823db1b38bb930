/*
 * Application object that sets up global state at process start. In order, it registers itself for
 * activity lifecycle callbacks, runs Bootstrap.Register, names the Akavache cache, takes the API
 * base URL from an environment variable when set, registers chat services, sets the chat database
 * path, and initialises ChatApp. It also holds static session state shared by the activities, such
 * as the current user, outdated surveys and the authorization failure count. Its lifecycle
 * callbacks keep CrossCurrentActivity pointing at the most recently created, started or resumed
 * activity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Runtime;
using Android.OS;

using Plugin.CurrentActivity;

using Footprints.Payload.REST;
using Footprints.Core;

using ChatApp = Footprints.ChatServer.Client.ChatApp;
using ServiceContainer = Footprints.ChatServer.Client.Helpers.ServiceContainer;
using IUIThreadDispacher = Footprints.ChatServer.Client.IUIThreadDispacher;
using ILiveConnection = Footprints.ChatServer.ServerClient.Interfaces.ILiveConnection;
using IMessageDialog = Footprints.ChatServer.Client.Helpers.IMessageDialog;
using ChatDatabase = Footprints.ChatServer.Client.DataLayer.ChatDatabase;
using Akavache;
using Android.Views;
using Android.Widget;

namespace Footprints.Android
{
	[Application]
	public class MainApplication : Application, Application.IActivityLifecycleCallbacks
	{
		public const string REALM_DB = "Realm.realm";

		/// <summary>
		/// Xamarin.Android needs this handle constructor to create the managed Application object
		/// for the Java side.
		/// </summary>
		public MainApplication(IntPtr handle, JniHandleOwnership transer)
			:base(handle, transer)
		{
		}

		public override void OnCreate ()
		{			
			base.OnCreate ();

			RegisterActivityLifecycleCallbacks (this);

			// Bootstrap only registers factories, so no user needs to be logged in yet; user-bound
			// registries are built later, on lookup.
			Bootstrap.Register ();
			// Akavache uses ApplicationName to place its caches, so it has to be set before any
			// BlobCache store is used.
			BlobCache.ApplicationName = "Footprints";
			// The backend's address is a setting given at start.
			Core.API.ApiConfig.BaseUrl = System.Environment.GetEnvironmentVariable ("FOOTPRINTS_API_URL") ?? Core.API.ApiConfig.BaseUrl;

			//register service
			ServiceContainer.Register<IUIThreadDispacher> (() => new Messaging.Infrastructure.UIThreadDispacher ());
			// ServiceContainer factories belong to the chat client and are separate from the Splat
			// registrations made in Bootstrap.
			ServiceContainer.Register<ILiveConnection>(() => new Messaging.Infrastructure.WebSocketConnection());
			ServiceContainer.Register<IMessageDialog>(() => new Messaging.Helpers.MessageDialog());

			//get local database location
			string databaseName = "footprints-chat.db3";
			// The chat SQLite file sits in the app's Personal folder, which is app-private storage
			// on Android.
			var databaseLocation = System.IO.Path.Combine (System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal), databaseName);
			ChatDatabase.DatabaseLocation = databaseLocation;

			//init
			ChatApp.Init();
		}			

		public override void OnTerminate ()
		{			
			base.OnTerminate ();
			UnregisterActivityLifecycleCallbacks (this);
		}			

		/// <summary>
		/// Twelve hours, expressed as 12 hours, 0 minutes and 0 seconds.
		/// </summary>
		public static TimeSpan RELOGIN_DISPLAY_INTERVAL = new TimeSpan (12, 0, 0);
		/// <summary>
		/// Set by LoginActivity on success; null means no user is logged in, as CurrentUserInfo
		/// reports.
		/// </summary>
		public static UserInfo CurrentUser { get; set; }
		public static List<SurveySummary> OutdatedSurveys = new List<SurveySummary> ();
		public static int NumberOfAuthoritationFailures { get; set; }
		public static DateTime ReLoginLastDisplay { get; set; }
		public static bool IsOutdatedSurveysLoaded { get; set; }

		public static string HockeyAppId = "YOUR_HOCKEYAPP_APP_ID";
		public static bool ActivateHockeyApp = true;
		/// <summary>
		/// A threshold of 4, compared against NumberOfAuthoritationFailures, which both login
		/// callbacks reset to 0.
		/// </summary>
		public const int AUTHORIZATION_FAILURE_LIMIT = 4;

		public void OnActivityCreated (Activity activity, Bundle savedInstanceState)
		{
			// Created, started and resumed each update CrossCurrentActivity, so it tracks the
			// activity most recently brought forward.
			CrossCurrentActivity.Current.Activity = activity;
		}

		public void OnActivityDestroyed (Activity activity)
		{
			
		}

		public void OnActivityPaused (Activity activity)
		{
			
		}

		public void OnActivityResumed (Activity activity)
		{
			CrossCurrentActivity.Current.Activity = activity;
		}

		public void OnActivitySaveInstanceState (Activity activity, Bundle outState)
		{
			
		}

		public void OnActivityStarted (Activity activity)
		{
			CrossCurrentActivity.Current.Activity = activity;
		}

		public void OnActivityStopped (Activity activity)
		{
			
		}				
	}
}
