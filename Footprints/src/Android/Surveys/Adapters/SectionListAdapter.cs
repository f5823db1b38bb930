/*
 * Lists survey sections by name, reusing a recycled row when Android offers one and inflating a
 * SectionListItem layout otherwise.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using Footprints.Core.Surveys.ViewModels;
using System.Collections.Generic;

namespace Footprints.Android.Surveys.Adapters
{
    public class SectionListAdapter : BaseAdapter<SectionViewModel>
    {
        /// <summary>
        /// Held by reference, so the list seen by Count and the indexer is the caller's own.
        /// </summary>
        List<SectionViewModel> _items;
        Activity _context;

        public SectionListAdapter(Activity context, List<SectionViewModel> items)
            : base()
        {
            _context = context;
            _items = items;
        }

        /// <summary>
        /// Returns the position, not a section id.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override SectionViewModel this[int position]
        {
            get
            {
                return _items[position];
            }
        }

        public override int Count
        {
            get
            {
                return _items.Count;
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = _items[position];

            var view = convertView;
            if (view == null)  // no view to re-use, create new
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.SectionListItem, null);
            }

            // The name comes from the Section nested in each view model, so both the item and its
            // Section must be non-null here.
            view.FindViewById<TextView>(Resource.Id.sectionTextbox).Text = item.Section.Name;

            return view;
        }
    }
}
