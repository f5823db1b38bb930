/*
 * Feeds MenaCountry items to an Android list, reading from the list passed in. Each row shows the
 * country name, its location count and an availability word taken from string resources.
 */
using Android.App;
using Android.Views;
using Footprints.Core.Services.ViewModel;
using Android.Widget;
using System.Collections.Generic;

namespace Footprints.Android.Adapters
{
    public class CountryListAdapter : BaseAdapter<MenaCountry>
    {
        List<MenaCountry> _items;
        Activity _context;

        public CountryListAdapter(Activity context, List<MenaCountry> items)
        {
            _context = context;
            _items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override MenaCountry this[int position]
        {
            get { return _items[position]; }
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            MenaCountry country = _items[position];

            View view = convertView;
            // A null convertView means there is no row to recycle, so a new cell is inflated;
            // otherwise the old row is refilled below, and every text field is overwritten.
            if (view == null)
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.CountryCell, null);
            }

            view.FindViewById<TextView>(Resource.Id.textCountry_Text).Text = country.Name;
            view.FindViewById<TextView>(Resource.Id.textCountry_OrgCount).Text = string.Format("{0}", country.LocationCount);

            TextView indicator = view.FindViewById<TextView>(Resource.Id.textCountry_AvailabilityIndicator);
            // The indicator is set in both branches, so a recycled row never keeps the previous
            // country's availability text.
            if (country.IsAvailable)
            {
                indicator.Text = _context.GetString(Resource.String.available);
            }
            else
            {
                indicator.Text = _context.GetString(Resource.String.notavailable);
            }

            return view;
        }
    }
}
