/*
 * Runs actions on the UI thread of whichever activity was last stored in the static
 * CurrentActivity.
 */
using System;
using Android.App;
using Footprints.ChatServer.Client;

namespace Footprints.Android.Messaging.Infrastructure
{
	public class UIThreadDispacher : IUIThreadDispacher
	{
		public static Activity CurrentActivity { get; set; }
		public void Dispatch(Action action)
		{
			// CurrentActivity must be set before any dispatch.
			CurrentActivity.RunOnUiThread(action);
		}
	}
}
