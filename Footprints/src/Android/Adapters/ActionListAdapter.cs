/*
 * Feeds queued offline actions to an Android list, one row per PendingAction, read from the list
 * reference given to the constructor. Each row shows the creation time in UTC, the display type
 * and a short numeric tag derived from the action's Id.
 */
using Android.App;
using Android.Views;
using System.Collections.Generic;
using Footprints.Core.Offline;
using Android.Widget;

namespace Footprints.Android.Adapters
{
    public class ActionListAdapter : BaseAdapter<PendingAction>
    {
        List<PendingAction> _items;
        Activity _context;

        public ActionListAdapter(Activity context, List<PendingAction> items)
        {
            this._context = context;
            this._items = items;
        }

        public override long GetItemId(int position)
        {
            // Ids are just positions, so an id follows the row and not the action if the list
            // changes order.
            return position;
        }

        public override PendingAction this[int position]
        {
            get { return _items[position]; }
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            PendingAction action = _items[position];

            View view = convertView;
            if (view == null)
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.PendingActionCell, null);
            }

            var date = view.FindViewById<TextView>(Resource.Id._PendingActionCell_DateCreated);
            date.Text = action.DateCreated.ToUniversalTime().ToString();

            view.FindViewById<TextView>(Resource.Id._PendingActionCell_ActionType).Text = action.TypeForDisplay;
            // The tag is the absolute value of the Id's hash code, not the Id itself, so different
            // actions can show the same tag.
            view.FindViewById<TextView>(Resource.Id._PendingActionCell_ActionId).Text = System.Math.Abs(action.Id.GetHashCode()).ToString();
            return view;
        }
    }
}
