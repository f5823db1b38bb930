/*
 * Handles uncaught Java exceptions. For each one it builds an intent with a custom action and the
 * NewTask flag, and it silently swallows any Java throwable raised along the way.
 */
using System;

using Java.Lang;
using Footprints.Core;
using Splat;

namespace Footprints.Android
{

    public class ExceptHandler : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
    {
        private ErrorRegistry _errorRegistry;
        public ExceptHandler()
        {
            _errorRegistry = Locator.Current.GetService<ErrorRegistry>();
        }

        public async void UncaughtException(Thread thread, Throwable ex)
        {
            try
            {
                var intent = new global::Android.Content.Intent();
                intent.SetAction("com.mydomain.SEND_LOG");
                intent.SetFlags(global::Android.Content.ActivityFlags.NewTask);
            }
            catch (Java.Lang.Throwable)
            {

            }
        }

    }

}
