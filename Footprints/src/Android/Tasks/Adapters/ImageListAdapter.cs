/*
 * Adapter that shows Image items as rows with a thumbnail and a name. The constructor sets up the
 * shared ImageLoader singleton with its default configuration. GetView reuses or inflates a
 * listitem_photo row, stops any load still pending on the row's ImageView and clears it, then
 * starts an asynchronous load from a file URI only when the file exists. Item ids are simply row
 * positions.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Android.Net;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Graphics;
using Android.App;
using Java.IO;
using Com.Nostra13.Universalimageloader.Core;
using Footprints.Payload;
using Footprints.Android.Utils;

namespace Footprints.Android.Tasks.Adapters
{
    public class ImageListAdapter : BaseAdapter<Image>
    {
        List<Image> _items;
        Activity _context;
        ImageLoader _imageLoader;

        public ImageListAdapter (Activity context, List<Image> items) : base ()
        {
            _context = context;
            _items = items;

            //Download thumb images
            _imageLoader = ImageLoader.Instance;

            var config = ImageLoaderConfiguration.CreateDefault(context);
            // Init acts on the process-wide ImageLoader instance, so this configuration is shared
            // with every other user of ImageLoader.Instance.
            ImageLoader.Instance.Init(config);
        }

        public override long GetItemId (int position)
        {
            // The position doubles as the id, so ids change whenever items are inserted or removed
            // before a row.
            return position;
        }

        public override Image this [int position] {  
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

            var imgFile = new Java.IO.File(item.Path);
            // A path with no file on disk skips loading, and the image is left empty.
            _imageLoader.CancelDisplayTask(thumbImg);
            // Rows are recycled, so the old load is cancelled and the drawable cleared first;
            // otherwise a late thumbnail from an earlier position could appear on this row.
            thumbImg.SetImageDrawable(null);
            if (imgFile.Exists()) {
                var uriAsString = global::Android.Net.Uri.FromFile(imgFile).ToString();
                _imageLoader.DisplayImage(uriAsString, thumbImg, ImageLoaderUtils.ImageOptions);
            }

            titleTxt.Text = item.Name;

            return view;
        } 
    }
}
