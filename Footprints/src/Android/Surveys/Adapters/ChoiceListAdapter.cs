/*
 * Binds a caller-owned list of question choices to an Android list, one row per choice showing its
 * text with remove and edit buttons. GetView inflates a row only when no recycled view is offered
 * and wires both buttons at that moment. On every call it stores the position in the row's Tag. A
 * tap looks up the choice through that Tag and passes its Id to the matching handler inside a
 * ChoiceEventArgs.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Footprints.Payload;

namespace Footprints.Android.Surveys.Adapters
{
    public class ChoiceListAdapter : BaseAdapter<QuestionChoice>
    {
        /// <summary>
        /// Held by reference, so Count and the indexer always read the caller's list as it
        /// currently stands.
        /// </summary>
        List<QuestionChoice> _items;
        Activity _context;
        EventHandler _removeHandler;
        EventHandler _editHandler;

        public ChoiceListAdapter(Activity context, List<QuestionChoice> items, EventHandler removeHandler, EventHandler editHandler)
            :base()
        {
            _context = context;
            _items = items;
            _removeHandler = removeHandler;
            _editHandler = editHandler;
        }

        /// <summary>
        /// The id is just the position, so it does not follow a choice when the list is reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        public override QuestionChoice this[int position]
        {
            get { return _items[position]; }
        }
        public override int Count
        {
            get { return _items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = _items[position];

            View view = convertView;
            if (view == null) // no view to re-use, create new
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.SelectListItem, null);
                var row = view;

                // Click handlers are attached once per row and read the bound position from the row's Tag.
                view.FindViewById<ImageButton>(Resource.Id.choiceRemoveButton).Click += (src, e) =>
                    {
                        var ea = new ChoiceEventArgs();
                        ea.ChoiceId = _items[(int)row.Tag].Id;
                        _removeHandler(src, ea);
                    };

                view.FindViewById<ImageButton>(Resource.Id.choiceEditButton).Click += (src, e) =>
                    {
                        var ea = new ChoiceEventArgs();
                        ea.ChoiceId = _items[(int)row.Tag].Id;
                        _editHandler(src, ea);
                    };
            }
            // Must run on every call, reused or not. A row inflated for position 0 and later
            // reused for position 4 gets Tag 4, so its buttons report _items[4].Id.
            view.Tag = position;
            view.FindViewById<TextView>(Resource.Id.choiceTextView).Text = item.Text;
            return view;
        }

    }
}
