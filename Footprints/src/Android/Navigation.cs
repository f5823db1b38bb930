/*
 * Records and checks which screen started an activity. SetFrom stores a name under the "NAV" extra
 * on an outgoing intent, and IsFrom compares it with the accepted names.
 */
using System.Linq;
using Android.Content;

namespace Footprints.Android
{
    public class Navigation
    {
        public const string Param = "NAV";

        public static bool IsFrom(Intent intent, params string[] sources)
        {
            var value = intent?.GetStringExtra(Param);
            // A null intent or a blank extra is normalized first, so such an intent never matches
            // an activity name.
            if (string.IsNullOrWhiteSpace(value))
            {
                value = string.Empty;
            }

            return sources.Contains(value);
        }

        public static void SetFrom(Intent intent, string source)
        {
            intent.PutExtra(Param, source);
        }
    }
}
