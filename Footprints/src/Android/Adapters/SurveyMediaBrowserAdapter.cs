/*
 * Lists stored media items for browsing, one row per StoredMedia. Each row shows the upload time
 * in UTC, the name, the size and, for media tied to a survey answer, a tag derived from that
 * answer's id. Rows are recycled, so every field is rewritten for each position.
 */
using Android.App;
using Android.Views;
using System.Collections.Generic;
using Android.Widget;
using Footprints.Payload;

namespace Footprints.Android.Adapters
{
    public class SurveyMediaBrowserAdapter : BaseAdapter<StoredMedia>
    {
        List<StoredMedia> _items;
        Activity _context;

        public SurveyMediaBrowserAdapter(Activity context, List<StoredMedia> items)
        {
            _context = context;
            _items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override StoredMedia this[int position]
        {
            get { return _items[position]; }
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            StoredMedia media = _items[position];

            View view = convertView;
            if (view == null)
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.MediaCell, null);
            }

            // ToUniversalTime followed by ToString prints the time in the current culture's
            // default date and time format.
            view.FindViewById<TextView>(Resource.Id._MediaCell_DateUploaded).Text = media.TimeUploaded.ToUniversalTime().ToString();
            view.FindViewById<TextView>(Resource.Id._MediaCell_MediaName).Text = media.Name;
            // Size is printed as its raw number, with no unit or formatting.
            view.FindViewById<TextView>(Resource.Id._MediaCell_Size).Text = media.Size.ToString();

            // Media not linked to an answer hides the answer row. Linked media shows it again, so a
            // recycled row hidden earlier still shows the answer.
            if (media.SurveyAnswerId.HasValue)
            {
                view.FindViewById<TableRow>(Resource.Id._MediaCell_SurveyAnswerIDRow).Visibility = ViewStates.Visible;
                // The answer tag is the absolute value of the id's hash code, not the id itself,
                // so different answers can show the same tag.
                view.FindViewById<TextView>(Resource.Id._MediaCell_SurveyAnswerID).Text = System.Math.Abs(media.SurveyAnswerId.Value.GetHashCode()).ToString();
            }
            else
            {
                view.FindViewById<TableRow>(Resource.Id._MediaCell_SurveyAnswerIDRow).Visibility = ViewStates.Gone;
            }


            return view;
        }
    }
}
