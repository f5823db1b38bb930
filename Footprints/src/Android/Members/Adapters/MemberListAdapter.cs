/*
 * Adapts a list of members to Android's built-in one-line list item. Each row's text is built from
 * the member at that position.
 */
using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Widget;

using Footprints.Payload;

namespace Footprints.Android.Members.Adapters
{
    /// <summary>
    /// Lists members by name and e-mail, coordinators marked.
    /// </summary>
    public class MemberListAdapter : BaseAdapter<Member>
    {
        /// <summary>
        /// The caller's list is kept by reference. Later changes to it appear on the next redraw,
        /// but nothing here notifies the list view.
        /// </summary>
        List<Member> _items;
        Activity _context;

        public MemberListAdapter(Activity context, List<Member> items)
        {
            this._context = context;
            this._items = items;
        }

        public override long GetItemId(int position)
        {
            // The id is the position itself, so ids are not stable if the list is reordered.
            return position;
        }

        public override Member this[int position]
        {
            get { return _items[position]; }
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Member member = _items[position];

            // A recycled row is reused as is. A new row is inflated with no parent, so the item
            // layout's own size settings are not applied against the list.
            View view = convertView ?? _context.LayoutInflater.Inflate(global::Android.Resource.Layout.SimpleListItem1, null);
            // For example, FirstName "Jo", LastName "Lee", email E and a coordinator give "Jo Lee
            // (E) - coordinator". A non-coordinator gets no suffix.
            view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text =
                string.Format("{0} {1} ({2}){3}", member.FirstName, member.LastName, member.Email, member.IsCoordinator ? " - coordinator" : "");
            return view;
        }
    }
}
