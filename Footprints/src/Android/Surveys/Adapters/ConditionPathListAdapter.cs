/*
 * Shows the questions on one condition path as a list of rows, each with its text and a close
 * button. The adapter reads from the list it was given and never changes it. The close button's
 * click handler is attached only when a row is first inflated. It finds the question from the
 * position stored in the button's Tag, which every GetView call updates. It then passes the
 * condition id and question id to the remove handler.
 */
using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;
using Android.App;
using Footprints.Android.Projects.Adapters;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Core.Projects.ViewModels;
using Acr.UserDialogs;

namespace Footprints.Android.Surveys.Adapters
{
    public class ConditionPathListAdapter : global::Android.Widget.BaseAdapter<Footprints.Payload.Question>
    {
        /// <summary>
        /// Backing list used by the indexer, Count, GetView and the click handler, so positions
        /// always index into this same list.
        /// </summary>
        List<Footprints.Payload.Question> _items;
        Activity _context;
        EventHandler _removeHandler;
        Guid _conditionId;

        public ConditionPathListAdapter(Activity context, Guid conditionId, List<Footprints.Payload.Question> items, EventHandler removeHandler)
        {
            _context = context;
            _items = items;
            _removeHandler = removeHandler;
            _conditionId = conditionId;
        }

        public override long GetItemId(int position)
        {
            // The row id is just the position, so ids are not stable if the list is reordered.
            return position;
        }

        public override Footprints.Payload.Question this[int position]
        {
            get
            {
                return _items[position];
            }
        }

        public override int Count
        {
            get
            {
                return _items.Count;
            }
        }

        public override global::Android.Views.View GetView(int position, global::Android.Views.View convertView, ViewGroup parent)
        {
            var item = _items[position];

            var view = convertView; // re-use an existing view, if one is available
            if (view == null) // otherwise create a new one
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.FootprintListItem, null);
                // The Click handler is attached once, when the row is created, and reads the row's
                // current position from the button's Tag.
                view.FindViewById<ImageButton>(Resource.Id.footprintCloseButton).Click += (src, e) =>
                {
                    // The Tag holds the position boxed as an int by the last GetView call for this
                    // row, so a recycled row resolves to the question it now shows rather than the
                    // one it was created for.
                    var current = _items[(int)((global::Android.Views.View)src).Tag];
                    var v = new ConditionQuestionEventArgs();
                    v.ConditionId = _conditionId;
                    v.QuestionId = current.Id;
                    // The remove handler gets the button as sender and ConditionQuestionEventArgs
                    // instead of plain EventArgs, so it must cast the args to read ConditionId and
                    // QuestionId.
                    _removeHandler(src, v);
                };
            }

            // Text longer than 100 characters is cut: a 150-character question shows its first 100
            // characters plus "...", while one of exactly 100 shows unchanged.
            view.FindViewById<TextView>(Resource.Id.footprintNameTextView).Text = item.Content.Length> 100 ? item.Content.Substring(0,100) + "..." : item.Content;
            view.FindViewById<ImageButton>(Resource.Id.footprintCloseButton).Tag = position;

            return view;
        }
    }
}
