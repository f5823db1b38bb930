/*
 * Reports whether at least one installed activity matches an intent, using a package manager
 * query.
 */
using System;
using System.Linq;
using Android.Content;

namespace Footprints.Android.Utils
{
	public class IntentUtils
	{
		public static bool IntentCanBeHandled(Context context, Intent intent)
		{
			var list = context.PackageManager.QueryIntentActivities(intent, global::Android.Content.PM.PackageInfoFlags.Activities);

			return list.Count() > 0;
		}
	}
}
