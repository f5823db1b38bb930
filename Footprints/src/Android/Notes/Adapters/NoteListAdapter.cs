/*
 * Shows note summaries as list rows, each with a title and counts of the note's images, files,
 * videos and audio. The adapter reads directly from the caller's list, and GetView fills a reused
 * or newly inflated row from one summary.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Footprints.Core.Notes.ViewModels;

namespace Footprints.Android.Notes.Adapters
{
	/// <summary>
	/// 笔记列表适配
	/// </summary>
    public class NoteListAdapter : BaseAdapter<NoteSummaryViewModel>
    {
        List<NoteSummaryViewModel> _items;
        Activity _context;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="context">当前上下文环境</param>
        /// <param name="items">笔记列表</param>
        public NoteListAdapter(Activity context, List<NoteSummaryViewModel> items):base()
        {
            _context = context;
            // The list is kept by reference, so rows reflect later edits to it once the list view
            // redraws.
            _items = items;
        }

		/// <summary>
		/// 获取索引
		/// </summary>
        public override long GetItemId(int position)
        {
            // Using the position as the id means ids do not follow items after insertions or
            // removals.
            return position;
        }
        /// <summary>
        /// 重载[]运算符
        /// </summary>
        public override NoteSummaryViewModel this[int position]
        {
            get { return _items[position]; }
        }
		/// <summary>
		/// 获取总数
		/// </summary>
        public override int Count
        {
            get { return _items.Count; }
        }
        /// <summary>
        /// 重绘控件
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            NoteSummaryViewModel item = _items[position];
            View view = convertView;
            if (view == null) // no view to re-use, create new
                view = _context.LayoutInflater.Inflate(Resource.Layout.list_item_note, null);
            // All five views are looked up and overwritten on every call, so a recycled row never
            // shows another note's values.
            var title = view.FindViewById<TextView>(Resource.Id.title);
            var imageCount = view.FindViewById<TextView>(Resource.Id.countImage);
            var fileCount = view.FindViewById<TextView>(Resource.Id.countFile);
            var videoCount = view.FindViewById<TextView>(Resource.Id.countVideo);
            var audioCount = view.FindViewById<TextView>(Resource.Id.countAudio);
            title.Text = item.Title;
            // Counts are shown as plain integers, so an empty note shows "0" in each count field.
            imageCount.Text = item.ImageCount.ToString();
            audioCount.Text = item.AudioCount.ToString();
            videoCount.Text = item.VideoCount.ToString();
            fileCount.Text = item.FileCount.ToString();
            return view;
        }
    }
}
