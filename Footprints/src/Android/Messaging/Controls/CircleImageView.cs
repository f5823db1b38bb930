/*
 * An ImageView that turns every image given through its three setters into a bitmap, wraps it in a
 * CircleDrawable and passes that to the base SetImageDrawable. Measuring then forces the view's
 * height to match its width.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Footprints.Android.Messaging.Controls
{
	public class CircleImageView : ImageView
	{
		public CircleImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public CircleImageView(Context context) : base(context)
		{
		}

		/// <summary>
		/// Constructor the Xamarin runtime uses when it wraps an existing Java-side instance.
		/// </summary>
		protected CircleImageView(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public override void SetImageDrawable(Drawable drawable)
		{
			// DrawableToBitmap returns null for a drawable without an intrinsic size, and that
			// null is passed on to CircleDrawable.
			CircleDrawable circleDrawable = new CircleDrawable(Helpers.Utils.DrawableToBitmap(drawable));
			base.SetImageDrawable(circleDrawable);
		}
		
		public override void SetImageBitmap(global::Android.Graphics.Bitmap bm)
		{
			var circleDrawable = new CircleDrawable(bm);
			base.SetImageDrawable(circleDrawable);
		}

		public override void SetImageResource(int resId)
		{
			var circleDrawable = new CircleDrawable(Helpers.Utils.DrawableToBitmap(Resources.GetDrawable(resId)));
			base.SetImageDrawable(circleDrawable);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			// Forces a square: a measured width of 120 px gives a 120 by 120 view, whatever height
			// the parent offered.
			SetMeasuredDimension(this.MeasuredWidth, this.MeasuredWidth);
		}
	}
}
