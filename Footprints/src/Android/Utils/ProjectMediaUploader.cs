/*
 * Turns a picked image into project media. It shrinks the bitmap, saves it as a JPEG in the app's
 * pictures folder, reads those bytes back, adds the media to the project stored in ProjectRegistry
 * and queues an upload action on PendingActionExecutor. Every failure, including any exception,
 * shows a 3-second error through the optional user dialog and returns false; only success cancels
 * the supplied dialog.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Footprints.Core;
using Footprints.Core.Offline;
using Footprints.Core.Projects;
using Footprints.Payload;
using Footprints.Payload.REST;
using Java.IO;
using Newtonsoft.Json;
using Acr.UserDialogs;

namespace Footprints.Android.Utils
{
	public class ProjectMediaUploader
	{
		private Activity _activity;
		private PendingActionExecutor _executor;
		private Dialog _dlg;
		private IUserDialogs _mainDialog;
		private ProjectRegistry _projectRegistry;

		public ProjectMediaUploader(Activity activity, PendingActionExecutor executor, Dialog dlg, IUserDialogs mainDialog, ProjectRegistry projectRegistry)
		{
			_activity = activity;
			_executor = executor;
			_dlg = dlg;
			_mainDialog = mainDialog;
			_projectRegistry = projectRegistry;
		}

		public async Task<bool> UploadMedia(global::Android.Net.Uri uri, Bitmap bitmap, Guid projectId, string title, string description, string tags)
		{
			try
			{
				ProjectMedia image = new ProjectMedia
				{
					Id = Guid.NewGuid(),
					ProjectId = projectId,
					Type = MediaType.Image,
					TypeId = 10
				};

				if (uri != null)
				{
					image.Path = FileUtils.GetFilePath(_activity, uri);
				}

				image.Name = title;
				image.FileName = title + ".jpg";
				image.Description = description;
				image.Tag = tags;

				Bitmap b = bitmap;
				if (b == null)
				{
					// With no bitmap, the image is decoded from the URI, so at least one of the
					// two must be non-null.
					var stream = _activity.ContentResolver.OpenInputStream(uri);
					b = BitmapFactory.DecodeStream(stream);
				}

				// The resize recycles the caller's bitmap, so that bitmap must not be used after
				// this call.
				b = FileUtils.ResizeBitmap(b, 320, 200);
				string fn = System.IO.Path.Combine(FileUtils.GetPicturesFolder(_activity).Path, "media_" + image.Id.ToString() + ".jpg");
				FileUtils.ExportBitmapAsJpeg(b, fn);

				Java.IO.File f = new Java.IO.File(fn);

				if (!f.Exists())
				{
					_mainDialog?.ShowError("File Not Found", 3000);
					return false;
				}

				FileInputStream stream2 = new FileInputStream(f);

				image.Path = fn;
				image.Content = FileUtils.GetBytes(stream2);

				// The payload is serialized here, so it holds the local file path and JPEG bytes
				// before the project is saved.
				var action = new PendingAction
				{
					Type = PendingActionType.UploadProjectMedia,
					DateCreated = DateTime.UtcNow,
					Payload = JsonConvert.SerializeObject(image)
				};

				var pr = await _projectRegistry.GetProjectAsync(projectId);
				if (!pr.IsFound)
				{
					_mainDialog?.ShowError("Project Not Found", 3000);
					return false;
				}
				var project = pr.Item;
				project.AddOrUpdateMedia(image);

				var saved = await _projectRegistry.SaveNewOrUpdateAsync(project);
				if (saved.IsFalse)
				{
					_mainDialog?.ShowError(saved.Message, 3000);
					return false;
				}

				// The upload action is queued only after the project save succeeds.
				await _executor.AppendAsync(action, "");

				_dlg.Cancel();
				return true;
			}
			catch (Exception e)
			{
				_mainDialog?.ShowError(e.Message, 3000);
				return false;
			}
		}
	}
}
