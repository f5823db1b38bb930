/*
 * Sets a ListView's height to the total of its rows plus its dividers, building every row through
 * the adapter.
 */
using Android.Widget;
using Android.Views;

namespace Footprints.Android.Utils
{
	public class ListViewUtils
	{
		public static void SetListViewHeightBasedOnChildren(ListView listView, int? height = null)
		{
			IListAdapter listAdapter = listView.Adapter;
			if (listAdapter == null)
				return;

			int totalHeight = 0;
			// For 3 rows of 48 px and a 2 px divider the height is 48*3 + 2*(3-1) = 148. When a
			// fixed height is given, rows are not measured.
			for (int i = 0; i < listAdapter.Count; i++)
			{
				View listItem = listAdapter.GetView(i, null, listView);

				if (height != null)
				{
					totalHeight += height.Value;
					continue;
				}
				else if (listItem is ViewGroup)
				{
					listItem.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
					listItem.Measure(0, 0);
				}
				else
				{
					listItem.Measure(0, 0);
				}

				totalHeight += listItem.MeasuredHeight;
			}

			ViewGroup.LayoutParams lp = listView.LayoutParameters;
			lp.Height = totalHeight + listView.DividerHeight * (listAdapter.Count - 1);
			listView.LayoutParameters = lp;
		}
	}
}
