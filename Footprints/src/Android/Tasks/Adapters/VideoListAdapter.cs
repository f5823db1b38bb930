/*
 * Adapter for Video items that reuses the listitem_photo row layout. The constructor sets up the
 * shared ImageLoader singleton with its default configuration. GetView reuses or inflates a row,
 * builds a micro-size thumbnail from the video at item.Path with ThumbnailUtils, and sets that
 * bitmap and the item's name on the row. Item ids are row positions.
 */
using System.IO;
using System.Collections.Generic;
using Android.Widget;
using Android.Views;
using Android.Media;
using Android.Content;
using Android.Provider;
using Android.Graphics;
using Android.App;
using Java.IO;
using Footprints.Payload;
using Com.Nostra13.Universalimageloader.Core;
using Com.Nostra13.Universalimageloader.Core.Assist;
using Com.Nostra13.Universalimageloader.Core.Display;

namespace Footprints.Android.Tasks.Adapters
{
	public class VideoListAdapter : BaseAdapter<Video>
	{
		List<Video> _items;
		Activity _context;
		ImageLoader _imageLoader;
		DisplayImageOptions options = new DisplayImageOptions.Builder().ShowImageOnLoading(Resource.Drawable.contact_picture).ShowImageForEmptyUri(Resource.Drawable.contact_picture).ShowImageOnFail(Resource.Drawable.contact_picture).CacheInMemory(true).ConsiderExifParams(true).ImageScaleType(ImageScaleType.ExactlyStretched).Displayer(new FadeInBitmapDisplayer(0)).Build();

		public VideoListAdapter (Activity context, List<Video> items) : base ()
		{
			_context = context;
			_items = items;

			//Download thumb images
			_imageLoader = ImageLoader.Instance;

			var config = ImageLoaderConfiguration.CreateDefault(context);
			// Init acts on the process-wide ImageLoader instance, the same one ImageListAdapter
			// configures.
			ImageLoader.Instance.Init(config);
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		public override Video this [int position] {  
			get { return _items [position]; }
		}

		public override int Count {
			get { return _items.Count; }
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var item = _items [position];
			var view = convertView; // re-use an existing view, if one is available

			if (view == null) // otherwise create a new one
				view = _context.LayoutInflater.Inflate (Resource.Layout.listitem_photo, null);

			var thumbImg = view.FindViewById<ImageView> (Resource.Id.imgPhoto);
			var titleTxt = view.FindViewById<TextView> (Resource.Id.txtName);

			var thumbPath = item.Path;
			if (item.IsLocal) thumbPath = "file://" + thumbPath;

			// The thumbnail is decoded on the calling thread each time a row is bound. Android
			// returns null when the video can't be read, and SetImageBitmap(null) then leaves the
			// image empty.
			var thumb = ThumbnailUtils.CreateVideoThumbnail(item.Path, ThumbnailKind.MicroKind);
			thumbImg.SetImageBitmap(thumb);
			titleTxt.Text = item.Name;

			return view;
		} 
	}
}
