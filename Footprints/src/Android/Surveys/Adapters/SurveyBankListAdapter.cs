/*
 * Shows survey summaries as bank entries, each row holding the survey's name and objective. A
 * recycled row is reused when offered, and both texts are rewritten on every call.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Footprints.Core.Surveys.ViewModels;

namespace Footprints.Android.Surveys.Adapters
{
    public class SurveyBankListAdapter : BaseAdapter<SurveySummaryViewModel>
    {
        List<SurveySummaryViewModel> _items;
        Activity _context;

        public SurveyBankListAdapter(Activity context, List<SurveySummaryViewModel> items)
            :base()
        {
            _context = context;
            _items = items;
        }

        /// <summary>
        /// Position doubles as the id, so ids shift when items are inserted or removed ahead of a
        /// row.
        /// </summary>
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
                view = _context.LayoutInflater.Inflate(Resource.Layout.SurveyBankItem, null);
            // Both fields are set every time, so a reused row never keeps the previous survey's
            // text.
            view.FindViewById<TextView>(Resource.Id.titleTextView).Text = item.Name;
            view.FindViewById<TextView>(Resource.Id.objectiveTextView).Text = item.Objective;
            return view;
        }
    }
}
