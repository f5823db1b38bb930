/*
 * One shared option set for Universal Image Loader: the same default drawable while loading, for
 * empty URIs and on failure, in-memory caching, EXIF orientation applied, images stretched exactly
 * to the view, and a zero-length fade-in.
 */
using Com.Nostra13.Universalimageloader.Core;
using Com.Nostra13.Universalimageloader.Core.Assist;
using Com.Nostra13.Universalimageloader.Core.Display;

namespace Footprints.Android.Utils
{
	public static class ImageLoaderUtils
	{
		public static DisplayImageOptions ImageOptions = new DisplayImageOptions.Builder()
		.ShowImageOnLoading(Resource.Drawable.core_ic_product_default)
		.ShowImageForEmptyUri(Resource.Drawable.core_ic_product_default)
		.ShowImageOnFail(Resource.Drawable.core_ic_product_default)
		.CacheInMemory(true)
		.ConsiderExifParams(true)
		.ImageScaleType(ImageScaleType.ExactlyStretched)
		.Displayer(new FadeInBitmapDisplayer(0))
		.Build();
	}
}
