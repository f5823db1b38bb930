/*
 * Renders question summaries as rows with the question text, optionally prefixed by its number,
 * and a readable label for its numeric question type. GetView reuses a recycled row when given one
 * and fills both text fields on every call. GetQuestionType turns the type id into the label.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Footprints.Payload;
using Footprints.Core.Surveys.ViewModels;


namespace Footprints.Android.Surveys.Adapters
{
    public class QuestionListAdapter : BaseAdapter<QuestionSummaryViewModel>
    {
        List<QuestionSummaryViewModel> _items;
        Activity _context;
        /// <summary>
        /// Fixed at construction, so one adapter never mixes numbered and plain rows.
        /// </summary>
        bool _showNumber;

        public QuestionListAdapter(Activity context, List<QuestionSummaryViewModel> items, bool showNumber)
            :base()
        {
            _context = context;
            _items = items;
            _showNumber = showNumber;
        }

        public override long GetItemId(int position)
        {
            return position;
        }
        public override QuestionSummaryViewModel this[int position]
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
                view = _context.LayoutInflater.Inflate(Resource.Layout.QuestionListItem, null);
            if (_showNumber)
            {
                // String concatenation turns a null Content into an empty string, so question 3
                // with no content shows "3. ".
                view.FindViewById<TextView>(Resource.Id.questionTextView).Text = item.QuestionNumber + ". " + item.Content;
            }
            else
            {
                view.FindViewById<TextView>(Resource.Id.questionTextView).Text = item.Content ?? "";
            }
            view.FindViewById<TextView>(Resource.Id.questionTypeTextView).Text = GetQuestionType(item.QuestionTypeId);

            return view;
        }

        /// <summary>
        /// Maps ids 1 to 4 and 8 to 13 to labels. Any other id, such as 0, 5, 6 or 7, falls to the
        /// default and reads "Text", the same label as id 2.
        /// </summary>
        private string GetQuestionType(int questionTypeId)
        {
            switch (questionTypeId)
            {
                case  1: return "Short text";
                case  2: return "Text";
                case  3: return "Drop down list";
                case  4: return "Multiple choice";
                case  8: return "Yes/No";
                case  9: return "Integer";
                case 10: return "Float";
                case 11: return "Date";
                case 12: return "Date Range";
                case 13: return "Scale range";
                default:
                    return "Text";
            }
        }
    }
}
