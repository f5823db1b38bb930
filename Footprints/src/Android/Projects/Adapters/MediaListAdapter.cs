/*
 * Binds a list of project media records to grid cells, inflating a cell or reusing a recycled one,
 * loading the record's file image asynchronously through the shared ImageLoader and showing the
 * record's name. Each cell also shows or hides a remove icon according to whether the record is
 * submitted.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Net;
using Android.Views;
using Android.Widget;
using Com.Nostra13.Universalimageloader.Core;
using Footprints.Android.Utils;
using Footprints.Payload;
using Footprints.Payload.REST;
using Android.App;
using Java.IO;

namespace Footprints.Android.Projects.Adapters
{
    /// <summary>
    /// Adapter for ProjectMedia
    /// </summary>
    public class MediaListAdapter : BaseAdapter<ProjectMedia>
    {
        List<ProjectMedia> _items;
        Activity _context;
        ImageLoader _imageLoader;

        /// <summary>
        /// Each construction initialises the ImageLoader singleton with a default configuration for
        /// the given activity. The activity's LayoutInflater is later used to build new cells.
        /// </summary>
        public MediaListAdapter(Activity context , List<ProjectMedia> items)
            : base()
        {
            _context = context;
            _items = items;
            _imageLoader = ImageLoader.Instance;
            var config = ImageLoaderConfiguration.CreateDefault(context);
            ImageLoader.Instance.Init(config);
        }

        #region implemented abstract members of BaseAdapter

        /// <summary>
        /// Ids are simply positions, so an item's id changes if the list is reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override ProjectMedia this[int position]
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
            if (view == null) // no view to re-use, create new
                view = _context.LayoutInflater.Inflate(Resource.Layout.n_media_item, null);

            var imageView = view.FindViewById<ImageView>(Resource.Id.media_imageView);
            var imageTitle = view.FindViewById<TextView>(Resource.Id.media_textView);
            var removeImageView = view.FindViewById<ImageView>(Resource.Id.media_remove);
            var path = item.Path;
            // Images load only for a non-blank path to an existing file; otherwise the image view
            // is left empty.
            _imageLoader.CancelDisplayTask(imageView);
            // Cancelling any pending load and clearing the drawable keeps a recycled cell from
            // showing the previous row's picture while this one loads, or when no file exists.
            imageView.SetImageDrawable(null);
            if (!string.IsNullOrWhiteSpace(path))
            {
                var file = new File(path);
                if (file.Exists())
                {
                    var uri = global::Android.Net.Uri.FromFile(file);
                    _imageLoader.DisplayImage(uri.ToString(), imageView, ImageLoaderUtils.ImageOptions);
                }
            }
            imageTitle.Text = item.Name;
            // Submitted records show the remove icon. Unsubmitted ones hide it with Gone, so it
            // takes no layout space.
            if (!item.IsSubmitted)
            {
                removeImageView.Visibility = ViewStates.Gone;
            }
            else
            {
                removeImageView.Visibility = ViewStates.Visible;
            }
            return view;
        }

        #endregion
    }
}
