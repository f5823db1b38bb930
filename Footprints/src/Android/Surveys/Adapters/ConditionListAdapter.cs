/*
 * Shows a caller-owned list of conditional navigation rules as rows holding the rule's name and
 * three buttons: remove, add question and show questions. Rows are inflated only when Android
 * offers no recycled view, and the three click handlers are attached at that moment. Each tap
 * reads the row's Tag, finds the rule at that position and forwards its Id to the matching
 * constructor handler, wrapped in a ConditionEventArgs.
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
    public class ConditionListAdapter : BaseAdapter<QuestionConditionalNavigation>
    {
        List<QuestionConditionalNavigation> _items;
        Activity _context;
        EventHandler _removeHandler;
        EventHandler _addQuestionHandler;
        /// <summary>
        /// Receivers get the ConditionEventArgs through the EventArgs parameter of EventHandler and
        /// must cast it to read ConditionId.
        /// </summary>
        EventHandler _showQuestionsHandler;

        public ConditionListAdapter(Activity context, List<QuestionConditionalNavigation> items, EventHandler removeHandler, EventHandler addQuestionHandler, EventHandler showQuestionsHandler)
            :base()
        {
            _context = context;
            _items = items;
            _removeHandler = removeHandler;
            _addQuestionHandler = addQuestionHandler;
            _showQuestionsHandler = showQuestionsHandler;
        }

        /// <summary>
        /// Ids are positions, not rule Ids; the rule Id travels only through the click event args.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        public override QuestionConditionalNavigation this[int position]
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
                view = _context.LayoutInflater.Inflate(Resource.Layout.ConditionListItem, null);
                var row = view;

                // Handlers are added once per inflated row; the bound position is read from the
                // row's Tag at tap time so a reused row reports its current item.
                view.FindViewById<ImageButton>(Resource.Id.conditionRemoveButton).Click += (src, e) =>
                    {
                        // The sender passed on is the tapped ImageButton, not the row.
                        var ea = new ConditionEventArgs();
                        ea.ConditionId = _items[(int)row.Tag].Id;
                        _removeHandler(src, ea);
                    };

                view.FindViewById<ImageButton>(Resource.Id.conditionAddQuestionButton).Click += (src, e) =>
                    {
                        var ea = new ConditionEventArgs();
                        ea.ConditionId = _items[(int)row.Tag].Id;
                        _addQuestionHandler(src, ea);
                    };

                view.FindViewById<ImageButton>(Resource.Id.conditionViewButton).Click += (src, e) => 
                    {
                        var ea = new ConditionEventArgs();
                        ea.ConditionId = _items[(int)row.Tag].Id;
                        _showQuestionsHandler(src, ea);
                    };
            }
            // Set after the inflate branch so that both new and recycled rows carry the position
            // the handlers above will look up.
            view.Tag = position;
            view.FindViewById<TextView>(Resource.Id.conditionTextView).Text = item.Name;
            return view;
        }
    }
}
