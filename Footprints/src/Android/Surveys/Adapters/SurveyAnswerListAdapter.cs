/*
 * Lists survey answer records with their last-updated time, survey name, a status label, a
 * tracking number and, for coordinators only, who conducted the survey. Each GetView call fills
 * every field that depends on the item. This means a recycled row never keeps values from the
 * record it showed before.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Footprints.Payload;

namespace Footprints.Android.Surveys.Adapters
{
    public class SurveyAnswerListAdapter : BaseAdapter<SurveyAnswersMeta>
    {
        List<SurveyAnswersMeta> _items;
        Activity _context;
        /// <summary>
        /// Set once per adapter; it decides whether the conducted-by row is shown on every row.
        /// </summary>
        bool _isCoordinator;

        public SurveyAnswerListAdapter(Activity context, List<SurveyAnswersMeta> items, bool isCoordinator)
            : base()
        {
            _context = context;
            _items = items;
            _isCoordinator = isCoordinator;
        }

        public override long GetItemId(int position)
        {
            return position;
        }
        public override SurveyAnswersMeta this[int position]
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
                view = _context.LayoutInflater.Inflate(Resource.Layout.AnswerListItem, null);

            // The time is converted to UTC and formatted with DateTime's default ToString, which
            // follows the current culture.
            view.FindViewById<TextView>(Resource.Id.answerListItemLastUpdated).Text = item.LastUpdated.ToUniversalTime().ToString();
            view.FindViewById<TextView>(Resource.Id.answerListItemSurveyName).Text = item.SurveyName;

            var answerListItemStatus = view.FindViewById<TextView>(Resource.Id.answerListItemStatus);
            // Approval wins over submission: an item that is both approved and submitted shows the
            // approved label, and one that is neither shows in progress.
            if (item.IsApproved)
            {
                answerListItemStatus.Text = _context.GetString(Resource.String.MFPStatusApproved);
            }
            else if (item.IsSubmitted)
            {
                answerListItemStatus.Text = _context.GetString(Resource.String.MFPStatusSubmitted);
            }
            else
            {
                answerListItemStatus.Text = _context.GetString(Resource.String.MFPStatusInProgress);
            }

            var answerListItemTrackingId = view.FindViewById<TextView>(Resource.Id.answerListItemTrackingId);
            if (!string.IsNullOrWhiteSpace(item.UniqueNumber))
            {
                answerListItemTrackingId.Text = item.UniqueNumber;
            }
            else
            {
                // With no unique number, a number is derived from the hash of SurveyAnswersId and
                // made non-negative with Math.Abs.
                answerListItemTrackingId.Text = Math.Abs(item.SurveyAnswersId.GetHashCode()).ToString();
            }

            var conductedByRow = view.FindViewById<TableRow>(Resource.Id.AnswerListItemConductedByRow);
            if (_isCoordinator)
            {
                conductedByRow.Visibility = ViewStates.Visible;
                view.FindViewById<TextView>(Resource.Id.answerListItemConductedBy).Text = item.ConductedBy;
            }
            else
            {
                // Gone rather than Invisible, so the hidden row takes no layout space.
                conductedByRow.Visibility = ViewStates.Gone;
            }

            return view;
        }
    }
}
