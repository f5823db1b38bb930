/*
 * Lists stored location sets for survey answers, one row each, showing a short tag made from the
 * answer id and the number of segment locations the set holds.
 */
using Android.App;
using Android.Views;
using System.Collections.Generic;
using Android.Widget;
using Footprints.Payload.REST;
using System.Linq;

namespace Footprints.Android.Adapters
{
    public class SurveyAnswerLocationsAdapter : BaseAdapter<SurveyAnswerLocations>
    {
        List<SurveyAnswerLocations> _items;
        Activity _context;

        public SurveyAnswerLocationsAdapter(Activity context, List<SurveyAnswerLocations> items)
        {
            _context = context;
            _items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override SurveyAnswerLocations this[int position]
        {
            get { return _items[position]; }
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            SurveyAnswerLocations item = _items[position];

            View view = convertView;
            if (view == null)
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.SurveyAnswerLocationsCell, null);
            }

            // The tag is the absolute value of the SurveyAnswerId hash code, not the id itself, so
            // two answers may share a tag.
            view.FindViewById<TextView>(Resource.Id._SurveyAnswerLocationsCell_ID).Text = System.Math.Abs(item.SurveyAnswerId.GetHashCode()).ToString();
            // Count() is the LINQ extension; it walks the whole sequence each time the row is
            // drawn unless the sequence is a collection with a known count.
            view.FindViewById<TextView>(Resource.Id._SurveyAnswerLocationsCell_SegmentCount).Text = item.SegmentLocations.Count().ToString();

            return view;
        }
    }
}
