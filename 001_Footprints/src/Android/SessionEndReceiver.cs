using System;

using Android.Content;

using Acr.UserDialogs;

namespace Footprints.Android
{
	/// <summary>
	/// Told by the offline service that the backend keeps refusing the session: asks the user to
	/// sign in again.
	/// </summary>
	public class SessionEndReceiver : BroadcastReceiver
	{
		public const string SESSION_ENDED = "footprints.android.SESSION_ENDED";

		public override void OnReceive (Context context, Intent intent)
		{
			// The service asks again only once RELOGIN_DISPLAY_INTERVAL has passed since now.
			MainApplication.ReLoginLastDisplay = DateTime.UtcNow;

			var alertConfig = new AlertConfig ();
			alertConfig.SetMessage ("Your session has ended. Please sign in again.");
			alertConfig.OnOk = () => {
				var login = new Intent (context, typeof(LoginActivity));
				login.SetFlags (ActivityFlags.NewTask | ActivityFlags.ClearTask);
				context.StartActivity (login);
			};
			UserDialogs.Instance.Alert (alertConfig);
		}
	}
}
