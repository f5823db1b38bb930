/*
 * Static helpers for Android media files: they resolve a content URI to a file path through the
 * media store, locate the app's own and the shared picture and movie folders, read a Java stream
 * into a byte array, write a Bitmap as PNG or JPEG, and scale a Bitmap. ProjectMediaUploader
 * chains GetFilePath, ResizeBitmap, ExportBitmapAsJpeg and GetBytes to turn a picked image into
 * stored bytes.
 */
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Java.IO;

namespace Footprints.Android.Utils
{
	public static class FileUtils
	{
		public static string GetFilePath(Activity activity, Uri uri)
		{
			string path = null;

			string[] projection = new[] { global::Android.Provider.MediaStore.Images.Media.InterfaceConsts.Data };
			// Queries only the media-store data column and reads it from the first row; when the
			// query yields no cursor the method returns null.
			using (var cursor = activity.ManagedQuery(uri, projection, null, null, null))
			{
				if (cursor != null)
				{
					int columnIndex = cursor.GetColumnIndexOrThrow(global::Android.Provider.MediaStore.Images.Media.InterfaceConsts.Data);
					cursor.MoveToFirst();

					path = cursor.GetString(columnIndex);
				}
			}

			return path;
		}

		public static Java.IO.File GetPicturesFolder(Activity activity)
		{
			return activity.GetExternalFilesDir(Environment.DirectoryPictures);
		}

		public static Java.IO.File GetVideosFolder(Activity activity)
		{
			return activity.GetExternalFilesDir(Environment.DirectoryMovies);
		}

		public static Java.IO.File GetVideosFolder()
		{
			return Environment.GetExternalStoragePublicDirectory(Environment.DirectoryMovies);
		}

		/// <summary>
		/// The shared public folder of the given type, such as "Pictures" or "Movies".
		/// </summary>
		public static Java.IO.File GetPublicExternalDirectory(string type)
		{
			return Environment.GetExternalStoragePublicDirectory(type);
		}

		public static byte[] GetBytes(InputStream inputStream)
		{
			using (var byteBuffer = new ByteArrayOutputStream())
			{
				int bufferSize = 1024;
				var buffer = new byte[bufferSize];

				int len;
				// Read returns -1 at end of stream, and each pass copies only the len bytes
				// actually read. The input stream is left open for the caller.
				while ((len = inputStream.Read(buffer)) != -1)
				{
					byteBuffer.Write(buffer, 0, len);
				}
				return byteBuffer.ToByteArray();
			}
		}

		public static void ExportBitmapAsPNG(Bitmap bitmap, string filePath, int quality = 100)
		{
			FileStream stream = new FileStream(filePath, FileMode.Create);
			bitmap.Compress(Bitmap.CompressFormat.Png, quality, stream);
			stream.Close();
		}

		public static void ExportBitmapAsJpeg(Bitmap bitmap, string filePath, int quality = 100)
		{
			FileStream stream = new FileStream(filePath, FileMode.Create);
			bitmap.Compress(Bitmap.CompressFormat.Jpeg, quality, stream);
			stream.Close();
		}

		public static Bitmap ResizeBitmap(Bitmap bitmap, int width, int height)
		{
			Bitmap b = Bitmap.CreateScaledBitmap(bitmap, width, height, true);
			// Recycle frees the source bitmap's pixels, so callers must use only the returned
			// scaled copy afterwards.
			bitmap.Recycle();
			return b;
		}
	}
}
