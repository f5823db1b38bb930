// Stand-in for Android.Graphics and Android.Text: a bitmap is the encoded image bytes it was read from.
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b) : this(255, r, g, b) { }
        Color(int a, int r, int g, int b) { Argb = (a << 24) | (r << 16) | (g << 8) | b; }
        public int Argb { get; }
        public static Color Black => new Color(0, 0, 0);
        public static Color Blue => new Color(0, 0, 255);
        public static Color DodgerBlue => new Color(30, 144, 255);
        public static Color Gray => new Color(128, 128, 128);
        public static Color Transparent => new Color(0, 0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Yellow => new Color(255, 255, 0);
        public static Color ParseColor(string colorString)
        {
            var v = Convert.ToUInt32(colorString.TrimStart('#'), 16);
            if (colorString.Length <= 7) v |= 0xFF000000;
            return new Color((int)(v >> 24), (int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255);
        }
        public static implicit operator int(Color c) => c.Argb;
        public override string ToString() => "#" + Argb.ToString("X8");
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    [Flags]
    public enum PaintFlags { UnderlineText = 8, StrikeThruText = 16 }

    public class Typeface : Java.Lang.Object { }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height, byte[] data) { Width = width; Height = height; Data = data ?? new byte[0]; }
        internal byte[] Data { get; }
        public int Width { get; }
        public int Height { get; }

        public sealed class CompressFormat : Java.Lang.Object
        {
            public static readonly CompressFormat Jpeg = new CompressFormat();
            public static readonly CompressFormat Png = new CompressFormat();
        }

        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();
        }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, null);
        /// <summary>
        /// Only the reported size changes; the source's encoded bytes are carried over unscaled.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight, src.Data);
        /// <summary>
        /// The stored bytes are written out unchanged, whatever the format and quality; Android
        /// re-encodes the pixels.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream) { stream.Write(Data, 0, Data.Length); return true; }
        public void Recycle() { }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeStream(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            // Any bytes are accepted, and the size is always 640 by 480; Android reads the real
            // dimensions and returns null for data it cannot decode.
            return new Bitmap(640, 480, ms.ToArray());
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeStream(new MemoryStream(data, offset, length));
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap) { Width = bitmap.Width; Height = bitmap.Height; }
        public int Width { get; }
        public int Height { get; }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal string Name;
        /// <summary>
        /// Android's base Drawable reports -1 for both intrinsic sizes; this stub reports 48.
        /// </summary>
        public virtual int IntrinsicWidth => 48;
        public virtual int IntrinsicHeight => 48;
        public virtual void Draw(Canvas canvas) { }
        public void SetBounds(int left, int top, int right, int bottom) { }
        public override string ToString() => Name ?? GetType().Name;
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }

    public class PaintDrawable : Drawable
    {
        public PaintDrawable(Color color) { Name = color.ToString(); }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, NumberFlagDecimal = 8192, TextVariationPassword = 128, TextVariationEmailAddress = 32 }

    public interface ISpanned : Java.Lang.ICharSequence { }

    public static class Html
    {
        class Spanned : Java.Lang.Object, ISpanned
        {
            public string Text;
            public override string ToString() => Text;
        }

        public static ISpanned FromHtml(string source)
        {
            var text = Regex.Replace(source ?? "", @"\s+", " ");
            text = Regex.Replace(text, @"<\s*(br|/p|/h\d|/li|/div)\s*/?>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            return new Spanned { Text = Regex.Replace(text, @" *\n *", "\n").Trim() };
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public string Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs { }
}
