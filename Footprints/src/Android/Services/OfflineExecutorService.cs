/*
 * Runs a background loop that, while the device has connectivity, drains queued offline actions
 * through a shared PendingActionExecutor about once a minute. Each pass either asks the
 * session-end receiver to show a re-login prompt after repeated authorization failures, or wires
 * the answer, survey and project registries into the executor, makes sure a survey-summary request
 * is queued or outdated surveys are loaded, and executes the queue with the current session id.
 * Failures reported by execution feed MainApplication's counter, which the next pass reads.
 * OnDestroy cancels the loop's token.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Footprints.Core.Offline;
using Footprints.Core.Projects;
using Footprints.Core.Surveys;
using Splat;
using Footprints.Core;
using Footprints.Payload;
using Footprints.Payload.REST;

namespace Footprints.Android.Services
{
	[Service]
	public class OfflineExecutorService : Service
	{
		readonly PendingActionExecutor _executor;
		/// <summary>
		/// These registries stay null until a user is signed in; the loop resolves each one once
		/// and hands it to _executor.
		/// </summary>
		AnswerRegistry _answerRegistry;
		SurveyRegistry _surveyRegistry;
		ProjectRegistry _projectRegistry;
		readonly Sensors _sensors;
		readonly LocalPassword _localPassword;
		CancellationTokenSource _cts;

		public OfflineExecutorService()
		{
			_executor = Locator.Current.GetService<PendingActionExecutor> ();
			_sensors = Locator.Current.GetService<Sensors> ();
			_localPassword = Locator.Current.GetService<LocalPassword> ();
		}

		public override void OnCreate()
		{
			base.OnCreate ();
			// Local to this loop, so the summary request is queued at most once per service
			// instance.
			bool areSurveysChecked = false;
			// The loop runs until OnDestroy cancels its token.
			_cts = new CancellationTokenSource ();
			var token = _cts.Token;
			new Thread (async () => {
				while (!token.IsCancellationRequested) {
					try {
					if ((await _sensors.GetConnectivityAsync ()).Value.IsOK) {
						Log.Debug ("OfflineService", "Start Executor");
						// Show RE-LOGIN after X authorization auth-message failed (maybe password is changed)
						bool showReloginIfNeeded = MainApplication.NumberOfAuthoritationFailures > 4;
						if (showReloginIfNeeded) {
							DateTime time = DateTime.UtcNow;
							if (time.Subtract (MainApplication.ReLoginLastDisplay) > MainApplication.RELOGIN_DISPLAY_INTERVAL) {
								Intent intent = new Intent (this, typeof(SessionEndReceiver));
								intent.SetAction (SessionEndReceiver.SESSION_ENDED);
								intent.AddCategory ("android.intent.category.DEFAULT");
								SendBroadcast (intent);
							}
						}

						// Once failures exceed four, nothing is executed, so the counter stops
						// growing here.
						if (!showReloginIfNeeded) {
							if (_answerRegistry == null && MainApplication.CurrentUser != null) {
								_answerRegistry = Locator.Current.GetService<AnswerRegistry> ();
								_executor.AnswerRegistry = _answerRegistry;
							}
							if (_surveyRegistry == null && MainApplication.CurrentUser != null) {
								_surveyRegistry = Locator.Current.GetService<SurveyRegistry> ();
								_executor.SurveyRegistry = _surveyRegistry;
							}
							if (_projectRegistry == null && MainApplication.CurrentUser != null) {
								_projectRegistry = Locator.Current.GetService<ProjectRegistry> ();
								_executor.ProjectRegistry = _projectRegistry;
							}
							if (!string.IsNullOrWhiteSpace(MainApplication.CurrentUser?.User?.SessionId)) {
								// While a queued summary action exists, the else branch is
								// skipped; after it has run, outdated surveys are loaded once
								// until IsOutdatedSurveysLoaded is reset.
								bool surveySummaryActionExist = await _executor.HasSurveySummmaryAction ();
								if (surveySummaryActionExist) {
									areSurveysChecked = true;
								}
								if (!areSurveysChecked) {
									MainApplication.IsOutdatedSurveysLoaded = false;
									await _executor.AppendAsync (
										new PendingAction { 
											Type = PendingActionType.GetSurveysSummary,
											DateCreated = DateTime.Now,
											Payload = MainApplication.CurrentUser.User.Id.ToString ()
										});
									areSurveysChecked = true;
								} else if (!surveySummaryActionExist && !MainApplication.IsOutdatedSurveysLoaded) {
									await GetOutdatedSurveys ();
								}
								// Item3 is added to the authorization failure count; for example
								// three failures on top of two gives five, which stops execution
								// on the next pass.
								var res = await _executor.ExecuteAsync (MainApplication.CurrentUser?.User?.SessionId);
								if (res.Item3 > 0) {
									MainApplication.NumberOfAuthoritationFailures += res.Item3;
								}
							}
						}
					}
					} catch (Exception e) {
						// Errors are only logged, so one failed pass does not end the loop.
						Log.Error ("OfflineService", e.ToString ());
					}
					// Waits 60 seconds, or returns early when OnDestroy cancels the token.
					token.WaitHandle.WaitOne (60 * 1000);
				}
			}).Start ();
		}

		async Task GetOutdatedSurveys()
		{
			// Keeps only versions whose survey is marked outdated and stores id, name and last
			// update for each.
			MainApplication.OutdatedSurveys = (await _surveyRegistry.GetAllVersionsAsync()).Items.Where (c => c.Survey.IsOutDated).ToList().Select
				(c => new SurveySummary { 
					Id = c.Survey.Id,
					Name = c.Survey.Name,
					LastUpdated = c.Survey.LastUpdated
				}).ToList ();
			MainApplication.IsOutdatedSurveysLoaded = true;
		}

		public override IBinder OnBind (Intent intent)
		{
            return new OfflineExecutorBinder(this);
		}

		[return: GeneratedEnum]
		public override StartCommandResult OnStartCommand (Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
		{
			// Sticky asks Android to recreate the service after it is killed, which starts the
			// loop again.
			return StartCommandResult.Sticky;
		}

		public override void OnDestroy ()
		{
			_cts?.Cancel ();
			base.OnDestroy ();
		}
	}
}
