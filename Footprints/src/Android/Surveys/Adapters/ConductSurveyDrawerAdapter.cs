/*
 * Builds the rows of the survey drawer, one per ConductSurveyDrawerViewModel. Each row shows the
 * question number and text, plus an optional segment name and headline that are hidden when
 * absent. A selected row is painted blue, and a row that prevents navigation has its text greyed.
 * Both of those rows also have their click listener cleared.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;
using Android.App;
using Footprints.Core.Surveys.ViewModels;
using Acr.UserDialogs;

namespace Footprints.Android.Surveys.Adapters
{
    public class ConductSurveyDrawerAdapter : global::Android.Widget.BaseAdapter<ConductSurveyDrawerViewModel>
    {
        List<ConductSurveyDrawerViewModel> _items;
        Activity _context;

        public ConductSurveyDrawerAdapter(Activity context, List<ConductSurveyDrawerViewModel> items)
        {
            _context = context;
            _items = items;
        }

        public override ConductSurveyDrawerViewModel this[int position]
        {
            get
            {
                // ElementAt on a List reaches the same element as the indexer; an out-of-range
                // position throws.
                return _items.ElementAt(position);
            }
        }

        public override int Count
        {
            get
            {
                return _items.Count;
            }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override global::Android.Views.View GetView(int position, global::Android.Views.View convertView, ViewGroup parent)
        {
            var item = _items[position]; // get the current item for this position in the list

            var view = convertView;
            // The convertView value is overwritten, so every call inflates a fresh row. No colour
            // or listener change from an earlier item carries over to this one.
            view = _context.LayoutInflater.Inflate(Resource.Layout.ConductSurveyDrawerItem, null); // inflate the view from the XML layout file

            var qNameText = view.FindViewById<TextView>(Resource.Id.surveyDrawerQuestionText);
            var headlineText = view.FindViewById<TextView>(Resource.Id.surveyDrawerHeadlineText);
            var segmentText = view.FindViewById<TextView>(Resource.Id.surveyDrawerSegmentText);

            // The label is the display number, a dot and a space, then the content, e.g. "3. Age".
            qNameText.Text = item.Question.NumberForDisplay + ". " + item.Question.Content;

            if (item.Segment != null)
            {
                segmentText.Text = item.Segment.Name;
                segmentText.Visibility = ViewStates.Visible;
            }
            else
            {
                // Gone rather than Invisible, so a row with no segment takes no space for it.
                segmentText.Visibility = ViewStates.Gone;
            }

            if (item.Headline != null)
            {
                headlineText.Text = item.Headline.Text;
                headlineText.Visibility = ViewStates.Visible;
            }
            else
            {
                headlineText.Visibility = ViewStates.Gone;
            }

            if (item.IsSelected)
            {
                view.SetBackgroundColor(global::Android.Graphics.Color.DodgerBlue);
                // Clearing the listener keeps the currently selected question from acting as a
                // navigation target.
                view.SetOnClickListener(null);
            }
            else
            {
                // Only unselected rows drop their background; selected rows keep the blue set
                // above.
                view.Background = null;
            }

            if (item.PreventNavigation)
            {
                // Also runs for a selected row, where the listener is already cleared; the grey
                // text marks the row as not navigable.
                view.SetOnClickListener(null);
                qNameText.SetTextColor(global::Android.Graphics.Color.Gray);
                headlineText.SetTextColor(global::Android.Graphics.Color.Gray);
                segmentText.SetTextColor(global::Android.Graphics.Color.Gray);
                
            }
            return view;
        }
    }

}
