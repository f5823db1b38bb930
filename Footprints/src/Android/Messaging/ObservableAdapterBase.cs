using System;
using System.Collections.ObjectModel;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Footprints.Android.Messaging
{
	/// <summary>
	/// Lists an ObservableCollection and tells the list whenever the collection changes. Each row is
	/// inflated from the layout the template gives for its item, then filled by onViewCreate; rows
	/// are not recycled, as items of one list may use different layouts.
	/// </summary>
	public class ObservableAdapterBase<T> : BaseAdapter<T>
	{
		readonly Context _context;
		readonly ObservableCollection<T> _items;
		readonly Func<int, T, int> _template;
		readonly Action<int, View, T> _onViewCreate;

		public ObservableAdapterBase(Context context, ObservableCollection<T> items, Func<int, T, int> template, Action<int, View, T> onViewCreate)
		{
			_context = context;
			_items = items;
			_template = template;
			_onViewCreate = onViewCreate;
			_items.CollectionChanged += (sender, e) => NotifyDataSetChanged();
		}

		public void AssignListView(ListView listView)
		{
			listView.Adapter = this;
		}

		public override T this[int position]
		{
			get { return _items[position]; }
		}

		public override int Count
		{
			get { return _items.Count; }
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var item = _items[position];
			var view = LayoutInflater.From(_context).Inflate(_template(position, item), parent, false);
			_onViewCreate(position, view, item);
			return view;
		}
	}
}
