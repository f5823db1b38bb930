/*
 * Implements IMessageDialog using AlertDialogs and toasts attached to
 * UIThreadDispacher.CurrentActivity. Each method builds its dialog first and then posts Show to
 * that activity's UI thread. Answers reach callers only through the callbacks they pass in, so
 * every method returns before the user has responded.
 */
using System;

using Android.Content;
using Android.Support.V7.App;

using Footprints.Android.Messaging.Infrastructure;
using Footprints.ChatServer.Client.Helpers;

namespace Footprints.Android.Messaging.Helpers
{
	public class MessageDialog : IMessageDialog
	{
		public void SendMessage(string message, string title = null)
		{
			AlertDialog.Builder options = new AlertDialog.Builder(UIThreadDispacher.CurrentActivity);
			// A null title becomes an empty string; the OK button just closes the dialog.
			options.SetTitle(title ?? string.Empty)
				   .SetMessage(message)
				   .SetPositiveButton(global::Android.Resource.String.Ok, delegate {});
			UIThreadDispacher.CurrentActivity.RunOnUiThread(() =>
			{
				options.Create().Show();
			});

		}

		public void SendToast(String message)
		{
			UIThreadDispacher.CurrentActivity.RunOnUiThread(() =>
			{
				global::Android.Widget.Toast.MakeText(UIThreadDispacher.CurrentActivity, message, global::Android.Widget.ToastLength.Long).Show();
			});
		}
		public void SelectOption(string title, string[] options, Action<int> confirmationAction)
		{
			AlertDialog.Builder optionDialog = new AlertDialog.Builder(UIThreadDispacher.CurrentActivity);
			optionDialog.SetTitle(title).SetItems(options, 
				delegate (object sender, DialogClickEventArgs args)
			{
				// Which is the index of the tapped item in options, for example 0 for the first
				// entry.
				confirmationAction (args.Which);
			
			}).SetNegativeButton("Cancel", delegate
			{
			});
			// Cancel closes the list without calling confirmationAction.
			UIThreadDispacher.CurrentActivity.RunOnUiThread(() =>
			{
				optionDialog.Create().Show();
			});
		}
		public void SendConfirmation(string message, string title, Action<bool> confirmationAction)
		{
			AlertDialog.Builder options = new AlertDialog.Builder(UIThreadDispacher.CurrentActivity);
			options.SetTitle(title ?? string.Empty)
				   .SetMessage(message)
				   .SetPositiveButton(global::Android.Resource.String.Ok, delegate {confirmationAction(true);})
				   .SetNegativeButton(global::Android.Resource.String.Cancel, delegate {confirmationAction(false); });
			UIThreadDispacher.CurrentActivity.RunOnUiThread(() =>
			{
				options.Create().Show();
			});
		}

		public void AskForString(string message, string title, Action<string>returnString)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(UIThreadDispacher.CurrentActivity);
			builder.SetTitle(title ?? string.Empty);
			builder.SetMessage(message);
			// The inflated DialogueLayout provides the txtInput1 text box read below.
			global::Android.Views.View view = global::Android.Views.View.Inflate(UIThreadDispacher.CurrentActivity, Footprints.Android.Resource.Layout.DialogueLayout, null);
			builder.SetView(view);
			global::Android.Widget.EditText textBoxName = view.FindViewById<global::Android.Widget.EditText>(Footprints.Android.Resource.Id.txtInput1);
			builder.SetCancelable(true);
			builder.SetNegativeButton(global::Android.Resource.String.Cancel, (c,e) => {});
			builder.SetPositiveButton(global::Android.Resource.String.Ok, (sender, which) =>
				{
					// Blank or whitespace-only input such as "   " closes the dialog without
					// calling returnString.
					if(string.IsNullOrWhiteSpace(textBoxName.Text))
					{
						return;
					}
					// The text is passed on untrimmed.
					returnString(textBoxName.Text);
				});
			UIThreadDispacher.CurrentActivity.RunOnUiThread(() =>
			{
				builder.Create().Show();
			});
		}
	}
}
