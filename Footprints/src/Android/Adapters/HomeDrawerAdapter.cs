/*
 * Supplies the drawer entries, each a HomeDrawerViewModel, to an Android list view, showing each
 * entry's text and, when it has one, its icon drawable. Positions double as item ids.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Footprints.Core.ViewModels;

namespace Footprints.Android.Adapters
{
    public class HomeDrawerAdapter : BaseAdapter<HomeDrawerViewModel>
    {
        private List<HomeDrawerViewModel> _items;
        private Activity _context;

        public HomeDrawerAdapter(Activity context, List<HomeDrawerViewModel> items)
        {
            this._context = context;
            this._items = items;
        }

        public override HomeDrawerViewModel this[int position]
        {
            get
            {
                // ElementAt on a List uses its indexer, so this matches _items[position] and
                // throws ArgumentOutOfRangeException for a position outside the list.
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

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            HomeDrawerViewModel vm = this._items[position];

            View view = convertView;
            if (view == null)
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.HomeDrawerCell, null);
            }

            var textView = view.FindViewById<TextView>(Resource.Id._HomeDrawerCell_Text);
            var imgView = view.FindViewById<ImageView>(Resource.Id._HomeDrawerCell_Image);
            textView.Text = vm.Text;
            // Icon is passed to GetDrawable as a resource id; zero or a negative value means no
            // icon, and the image view is not touched.
            if (vm.Icon > 0)
            {
                imgView.SetImageDrawable(_context.Resources.GetDrawable(vm.Icon));
            }
            return view;
        }
    }
}
