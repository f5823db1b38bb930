/*
 * Collects text-field rules as tuples of view, condition and message, and shows or clears the
 * platform error icon as rules fail or pass. AddValidation rules are re-checked as the text
 * changes and when the field loses focus. Required-text rules are checked only by IsValid, or by
 * those handlers when the same field also has an AddValidation rule. IsValid checks all rules at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V4.Content;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace Footprints.Android
{
	public class Validation
	{
		private Context _context;

		private List<Tuple<EditText, Func<EditText, bool>, string>> _validations = new List<Tuple<EditText, Func<EditText, bool>, string>>();

		public Validation(Context context)
		{
			_context = context;
		}

		public void AddValidation(EditText view, Func<EditText, bool> condition, string message)
		{
			if (view == null || condition == null || message == null)
			{
				return;
			}

			var validation = Tuple.Create(view, condition, message);

			// Each call subscribes again, so a field with two such rules runs its rule list twice
			// per event.
			view.TextChanged += View_TextChanged;
			view.FocusChange += View_FocusChange;

			_validations.Add(validation);
		}

		public void View_FocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if (!e.HasFocus)
			{
				var controllers = _validations.Where(c => c.Item1 == sender);

				// assume valid at start
				var valid = true;
				// Runs the same rule pass as View_TextChanged, but only when the field loses
				// focus.
				foreach (var c in controllers)
				{
					var view = c.Item1;
					if (!c.Item2(view))
					{
						view.ShowError(_context, c.Item3);
						valid = false;
					}
					else
					{
						if (valid)
						{
							view.ClearError();
						}
					}
				}
			}
		}

		public void View_TextChanged(object sender, TextChangedEventArgs e)
		{
			var controllers = _validations.Where(c => c.Item1 == sender);

			// assume valid at start
			var valid = true;
			// Rules run in the order they were added. A failing rule shows its message, a later
			// passing rule clears the error only if nothing failed before it, and a later failure
			// overwrites the earlier message.
			foreach (var c in controllers)
			{
				var view = c.Item1;
				if (!c.Item2(view))
				{
					view.ShowError(_context, c.Item3);
					valid = false;
				}
				else
				{
					if (valid)
					{
						view.ClearError();
					}
				}
			}
		}

		public void AddRequiredValidation(EditText view, string message)
		{
			if (view == null || message == null)
			{
				return;
			}

			// Passes when the trimmed text is not empty, so input of only whitespace fails.
			Func<EditText, bool> condition = x => x.Text.Trim().Length > 0;

			var validation = Tuple.Create(view, condition, message);
			_validations.Add(validation);
		}

		public void AddRequiredValidation(EditText view, int messageId)
		{
			if (view == null)
			{
				return;
			}

			Func<EditText, bool> condition = x => x.Text.Trim().Length > 0;

			var validation = Tuple.Create(view, condition, _context.GetString(messageId));
			_validations.Add(validation);
		}

		/// <summary>
		/// Does not clear errors; it only marks failing fields and reports whether all rules pass.
		/// </summary>
		public bool IsValid()
		{
			var valid = true;
			foreach (var c in _validations)
			{
				var view = c.Item1;
				if (!c.Item2(view))
				{
					view.ShowError(_context, c.Item3);
					valid = false;
				}
			}
			return valid;
		}
	}

	public static class ValidationExtensions
	{
		public static void ShowError(this EditText self, Context ctx, int message)
		{
			// Shows the message with a drawable resource as the error icon; ClearError passes null
			// for both to remove it.
			self.SetError(ctx.GetString(message), ContextCompat.GetDrawable(ctx, Resource.Drawable.core_common_googleplayservices)); 
		}

		public static void ShowError(this EditText self, Context ctx, string message)
		{
			self.SetError(message, ContextCompat.GetDrawable(ctx, Resource.Drawable.core_common_googleplayservices));
		}

		public static void ShowError(this TextView self, Context ctx, int message)
		{
			self.SetError(ctx.GetString(message), ContextCompat.GetDrawable(ctx, Resource.Drawable.core_common_googleplayservices));
		}

		public static void ShowError(this TextView self, Context ctx, string message)
		{
			self.SetError(message, ContextCompat.GetDrawable(ctx, Resource.Drawable.core_common_googleplayservices));
		}

		public static void ClearError(this EditText self)
		{
			self.SetError(null, null);
		}
	}
}
