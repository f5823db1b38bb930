/*
 * Lists questions with their content and an icon marking which ones have a visualization. The icon
 * is chosen from the numeric question type on every call, so a recycled row's image is always
 * replaced.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Footprints.Payload;

namespace Footprints.Android.Surveys.Adapters
{
    public class SurveyVisualizationListAdapter : BaseAdapter<Question>
    {
        List<Question> _items;
        Activity _context;

        public SurveyVisualizationListAdapter(Activity context, List<Question> items)
            :base()
        {
            _context = context;
            _items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }
        public override Question this[int position]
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
                view = _context.LayoutInflater.Inflate(Resource.Layout.SurveyVisualizationListItem, null);
            view.FindViewById<TextView>(Resource.Id.questionTextTextView).Text = item.Content;

            var visualizationImageView = view.FindViewById<ImageView>(Resource.Id.visualizationImageView);

            // Types 3, 4, 8, 9 and 13 get the visualize drawable. By the labels in
            // QuestionListAdapter, these are drop down list, multiple choice, yes/no, integer and
            // scale range. Text, float and date types fall to the default.
            switch (item.QuestionTypeId)

            {
                case 3:
                case 4:
                case 8:
                case 9:
                case 13:
                    {
                        visualizationImageView.SetImageResource(Resource.Drawable.visualize);
                        break;
                    }
                default:
                    {
                        // The default sets the platform's transparent color as the image, blanking
                        // any icon a reused row showed for a visualizable question.
                        visualizationImageView.SetImageResource(global::Android.Resource.Color.Transparent);
                        break;
                    }
            }

            return view;
        }
    }
}
