/*
 * Shows note attachments in an Android list or grid, each cell holding a thumbnail and a title.
 * The constructor keeps the caller's list and sets up the shared ImageLoader singleton with a
 * default configuration. GetView picks the thumbnail source by attachment subtype: images load
 * through ImageLoader, videos get a generated micro thumbnail, and audio and file attachments
 * share one built-in drawable.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Views;
using Android.Widget;
using Footprints.Android.Utils;
using Footprints.Payload;
using Com.Nostra13.Universalimageloader.Core;

namespace Footprints.Android.Notes.Adapters
{
	/// <summary>
	/// 笔记附件列表适配器
	/// </summary>
    public class NoteAttachmentListAdapter : BaseAdapter<NoteAttachment>
    {
        /// <summary>
        /// The caller's list object itself is kept, so Count and the indexer reflect later changes
        /// made to that list.
        /// </summary>
        List<NoteAttachment> _items;
        Activity _context;

        ImageLoader _imageLoader = null;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="context">当前上下文环境</param>
        /// <param name="items">笔记附件列表</param>
        public NoteAttachmentListAdapter(Activity context, List<NoteAttachment> items):base()
        {
            _context = context;
            _items = items;

            // Init runs again with a default configuration every time an adapter is constructed,
            // because the loader is shared.
            _imageLoader = ImageLoader.Instance;
            var config = ImageLoaderConfiguration.CreateDefault(context);
            //// Initialize ImageLoader with configuration
            ImageLoader.Instance.Init(config);
        }

		/// <summary>
		/// 获取item ID
		/// </summary>
        public override long GetItemId(int position)
        {
            // The id is simply the position, so it does not stay with an item when the list is
            // reordered.
            return position;
        }
        /// <summary>
        /// 重载[]运算符
        /// </summary>
        public override NoteAttachment this[int position]
        {
            get { return _items[position]; }
        }
        /// <summary>
        /// 获取总的数量
        /// </summary>
        public override int Count
        {
            get { return _items.Count; }
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            NoteAttachment item = _items[position];
            View view = convertView;
            if (view == null) // no view to re-use, create new
                view = _context.LayoutInflater.Inflate(Resource.Layout.grid_item_attachment, null);

            var container = view.FindViewById<ImageView>(Resource.Id.imageview_container);
            var title = view.FindViewById<TextView>(Resource.Id.textview_title);
            // A recycled ImageView may still have a load pending from the row it showed before, so
            // that load is cancelled before a new image is assigned.
            _imageLoader.CancelDisplayTask(container);
            if (item is NoteImage)
            {
                var image = item.Path;
                if (item.IsLocal)
                    image = "file://" + image;
                _imageLoader.DisplayImage(image, container, ImageLoaderUtils.ImageOptions);
                title.Text = item.Title;
            }
            else if (item is NoteVideo)
            {
                // The thumbnail is decoded from the video file on every call and is not cached.
                var video = ThumbnailUtils.CreateVideoThumbnail(item.Path, global::Android.Provider.ThumbnailKind.MicroKind);
                container.SetImageBitmap(video);
                title.Text = item.Title;
            }
			else if (item is NoteAudio)
		    {
                container.SetImageResource(Resource.Drawable.notepad_reading);
                title.Text = item.Title;
            }
            else if (item is NoteFile)
            { 
                container.SetImageResource(Resource.Drawable.notepad_reading);
                title.Text = item.Title;
            }
            // For an attachment of any other subtype, a recycled view keeps the previous row's
            // image and title.
            return view;
        }
    }
}
