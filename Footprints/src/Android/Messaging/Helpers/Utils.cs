/*
 * Converts a Drawable to a Bitmap, either reusing the bitmap behind a BitmapDrawable or drawing
 * the drawable into a new bitmap of its intrinsic size.
 */
using Android.Graphics.Drawables;
using Android.Graphics;

namespace Footprints.Android.Messaging.Helpers
{
	public static class Utils
	{
		public static Bitmap DrawableToBitmap(Drawable drawable)
		{
			if (drawable is BitmapDrawable)
				return (drawable as BitmapDrawable).Bitmap;

			// An intrinsic size of -1 means the drawable has no natural size, so there is nothing
			// to size a bitmap by.
			if (drawable.IntrinsicWidth == -1 || drawable.IntrinsicHeight == -1)
				return null;

			var bitmap = Bitmap.CreateBitmap(drawable.IntrinsicWidth, drawable.IntrinsicHeight, Bitmap.Config.Argb8888);
			var canvas = new Canvas(bitmap);

			// Bounds match the canvas, so a 48 by 48 drawable fills the whole 48 by 48 ARGB
			// bitmap.
			drawable.SetBounds(0, 0, canvas.Width, canvas.Height);
			drawable.Draw(canvas);

			return bitmap;
		}
	}
}
