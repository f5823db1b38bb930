/*
 * Shows survey summaries as rows with the name, a draft marker, the last-updated date and the
 * question count, reusing recycled rows when offered. Every field is written on each call, so
 * nothing from a row's previous item remains.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Payload;

namespace Footprints.Android.Surveys.Adapters
{
    public class SurveyListAdapter : BaseAdapter<SurveySummaryViewModel>
    {
        List<SurveySummaryViewModel> _items;
        Activity _context;

        public SurveyListAdapter(Activity context, List<SurveySummaryViewModel> items)
            :base()
        {
            _context = context;
            _items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }
        public override SurveySummaryViewModel this[int position]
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
                view = _context.LayoutInflater.Inflate(Resource.Layout.SurveyListItem, null);
            var titleTv = view.FindViewById<TextView>(Resource.Id.titleTextView);
            var statusTv = view.FindViewById<TextView>(Resource.Id.statusTextView);

            // The status text is cleared for non-drafts. Without the else branch, a recycled row
            // that once showed a draft would keep its draft label.
            if (item.IsDraft)
            {
                statusTv.Text = _context.GetString(Resource.String.MFPTaskStatusDraft);
            }
            else
            {
                statusTv.Text = string.Empty;
            }
            titleTv.Text = item.Name;
            // ToShortDateString gives the date only, in the current culture's short format.
            view.FindViewById<TextView>(Resource.Id.lastUpdatedTextView).Text = item.LastUpdated.ToShortDateString();
            // Appending an empty string converts the count to its string form.
            view.FindViewById<TextView>(Resource.Id.questionCountTextView).Text = item.QuestionCount + "";
            return view;
        }
    }
}
