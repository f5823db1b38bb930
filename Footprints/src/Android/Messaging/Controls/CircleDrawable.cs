using Android.Graphics;
using Android.Graphics.Drawables;

namespace Footprints.Android.Messaging.Controls
{
	/// <summary>
	/// A bitmap shown as a circle (CircleImageView's image). The bitmap may be null.
	/// </summary>
	public class CircleDrawable : Drawable
	{
		public CircleDrawable(Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; private set; }
	}
}
