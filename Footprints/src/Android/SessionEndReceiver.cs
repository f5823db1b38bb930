using System;

using Android.Content;

using Acr.UserDialogs;
using Splat;

using Footprints.Core;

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
			alertConfig.OnOk = async () => {
				// The stored PIN would sign in again with the refused session, as "Forgot PIN" shows.
				await Locator.Current.GetService<LocalPassword> ().EraseAsync ();
				var login = new Intent (context, typeof(LoginActivity));
				login.SetFlags (ActivityFlags.NewTask | ActivityFlags.ClearTask);
				context.StartActivity (login);
			};
			UserDialogs.Instance.Alert (alertConfig);
		}
	}
}
