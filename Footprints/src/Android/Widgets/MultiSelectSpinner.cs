/*
 * A Spinner whose tap opens a multi-choice dialog over the items set by SetItems. Two parallel
 * arrays hold the item strings and their checked flags, and the spinner's only row always shows
 * the checked items joined by commas. SetItems must be called before SetSelection, since selection
 * only marks strings already present.
 */
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Util;
using Android.Widget;

namespace Footprints.Android.Widgets
{
	/// <summary>
	/// A spinner whose tap opens a list of check boxes; it shows the checked items joined.
	/// </summary>
	public class MultiSelectSpinner : Spinner
	{
		string[] _items = new string[0];
		/// <summary>
		/// Must always have the same length as _items. Only SetItems replaces both together.
		/// </summary>
		bool[] _checked = new bool[0];

		public MultiSelectSpinner (Context context) : base (context)
		{
		}

		public MultiSelectSpinner (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		public void SetItems (string[] items)
		{
			_items = items;
			// New items start all unchecked, and the displayed text becomes empty.
			_checked = new bool[items.Length];
			ShowChecked ();
		}

		public void SetSelection (string[] selection)
		{
			for (int i = 0; i < _items.Length; i++)
				_checked [i] = selection.Contains (_items [i]);
			ShowChecked ();
		}

		public List<int> GetSelectedIndicies ()
		{
			// Indices come back in item order, not the order they were ticked.
			return Enumerable.Range (0, _items.Length).Where (i => _checked [i]).ToList ();
		}

		public override bool PerformClick ()
		{
			// The dialog writes straight into _checked, so each tick takes effect at once. OK only
			// closes the dialog, and dismissing it keeps the changes.
			new global::Android.Support.V7.App.AlertDialog.Builder (Context)
				.SetMultiChoiceItems (_items, _checked, (s, e) => {
					_checked [e.Which] = e.IsChecked;
					ShowChecked ();
				})
				.SetPositiveButton (global::Android.Resource.String.Ok, (s, e) => { })
				.Create ()
				.Show ();
			return true;
		}

		void ShowChecked ()
		{
			var text = string.Join (", ", GetSelectedIndicies ().Select (i => _items [i]));
			// The adapter always holds one string. For example, items A, B, C with 0 and 2 checked
			// show "A, C", and none checked shows an empty row.
			Adapter = new ArrayAdapter<string> (Context, global::Android.Resource.Layout.SimpleSpinnerItem, new [] { text });
		}
	}
}
