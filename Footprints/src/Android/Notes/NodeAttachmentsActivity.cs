/*
 * Shows the attachments of one note in four grids (images, videos, audios and files) and lets the
 * user open, retitle or delete each one. OnCreate builds a NoteFormViewModel, subscribes to its
 * Note property, and then loads the note whose id came in the "NoteId" extra. Each non-null Note
 * value rebinds all four grids. A tap on a grid cell finds the attachment at that position and
 * shows an action sheet built by the matching Configure method. Each rename or delete changes the
 * shared ViewModel.Note, saves it through SaveNote and rebinds only the grid of that kind.
 */
using System;
using System.IO;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.V7.App;

using Android.Views;
using Android.Widget;
using ReactiveUI.AndroidSupport;
using ReactiveUI;

using Acr.UserDialogs;

using Footprints.Core.Notes;
using Footprints.Core.Notes.ViewModels;
using Footprints.Payload;
using Footprints.Android.Notes.Adapters;

using Splat;
using Footprints.Android.Utils;

using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Footprints.Android.Notes
{
    /// <summary>
    /// The grid and toolbar properties at the end of the class are filled by WireUpControls in
    /// OnCreate, so they are null until that call has run.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class NodeAttachmentsActivity : ReactiveActionBarActivity<NoteFormViewModel>
    {
        /// <summary>
        /// Set to null in OnDestroy, which is why later uses, such as callbacks that finish after
        /// the screen closes, go through the ?. operator.
        /// </summary>
        private IUserDialogs _dialog;
        private NoteRegistry _registry;


        /// <summary>
        /// Both services are taken from the Splat locator when Android constructs the activity, so
        /// they must already be registered by then.
        /// </summary>
        public NodeAttachmentsActivity()
        {
            _dialog = Locator.Current.GetService<IUserDialogs>();
            _registry = Locator.Current.GetService<NoteRegistry>();
        }


        /// <summary>
        /// Android does not wait for an async void override, so the lifecycle goes on while
        /// LoadAsync runs; the grids stay empty until Note becomes non-null.
        /// </summary>
        protected async override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);
            this.SetContentView (Resource.Layout.NoteAttachmentsActivity);

            // Must follow SetContentView, because the controls are looked up in the layout it
            // inflates.
            this.WireUpControls ();


            // A fresh view model is made for each activity instance; only the note id comes from
            // the caller.
            ViewModel = new NoteFormViewModel(_registry);

            SetSupportActionBar (Toolbar);
            SupportActionBar.Title = GetString(Resource.String.formAttachmentsTitle);

            // The up arrow is enabled only when the intent records that it was started from the
            // note list or the note form.
            if (Navigation.IsFrom(Intent, "NoteListActivity", "NoteFormActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            // The extra must hold a Guid string, because new Guid parses it at the end of
            // OnCreate.
            var noteIdStr = Intent.GetStringExtra("NoteId");

            // WhenAnyValue also emits the current value on subscription; the null check skips any
            // emission made while no note is loaded.
            ViewModel.WhenAnyValue(x => x.Note)
                .Subscribe(x => {
                    if (x != null)
                    {
                        LoadImages();
                        LoadVideos();
                        LoadAudios();
                        LoadFiles();
                    }
                });

            // Awaited last, so the subscription above is already in place when the loaded note is
            // assigned.
            await ViewModel.LoadAsync(new Guid(noteIdStr));
        }


        /// <summary>
        /// Hides any loading indicator shown through the dialog service, then drops the reference
        /// so pending callbacks show nothing on a destroyed activity.
        /// </summary>
        protected override void OnDestroy ()
        {
            if (_dialog != null)
            {
                _dialog.HideLoading();
                _dialog = null;
            }
            base.OnDestroy ();
        }


        /// <summary>
        /// Rebinds the image grid from the current note. It is called again after every edit, so
        /// the ItemClick handler is removed before it is added, to keep one.
        /// </summary>
        private void LoadImages ()
        {
            if (ViewModel.Note != null)
            {
                // Each image is cast to the base NoteAttachment, so one adapter type serves all
                // four grids.
                var imageList = ViewModel.Note.Images.Select(c => (NoteAttachment)c).ToList();
                var adapter = new NoteAttachmentListAdapter(this, imageList);
                ImageGrid.Adapter = adapter;
                ImageGrid.ItemClick -= ImageGrid_ItemClick;
                ImageGrid.ItemClick += ImageGrid_ItemClick;
            }
        }


        /// <summary>
        /// Same steps as LoadImages, for Note.Videos; removing the handler before adding it keeps a
        /// single handler across rebinds.
        /// </summary>
        private void LoadVideos ()
        {
            if (ViewModel.Note != null)
            {
                var imageList = ViewModel.Note.Videos.Select(c => (NoteAttachment)c).ToList();
                var adapter = new NoteAttachmentListAdapter(this, imageList);
                VideoGrid.Adapter = adapter;
                VideoGrid.ItemClick -= VideoGrid_ItemClick;
                VideoGrid.ItemClick += VideoGrid_ItemClick;
            }
        }


        /// <summary>
        /// Same steps as LoadImages, for Note.Audios.
        /// </summary>
        private void LoadAudios ()
        {
            if (ViewModel.Note != null)
            {
                var imageList = ViewModel.Note.Audios.Select(c => (NoteAttachment)c).ToList();
                var adapter = new NoteAttachmentListAdapter(this, imageList);
                AudioGrid.Adapter = adapter;
                AudioGrid.ItemClick -= AudioGrid_ItemClick;
                AudioGrid.ItemClick += AudioGrid_ItemClick;
            }
        }


        /// <summary>
        /// Same steps as LoadImages, for Note.Files.
        /// </summary>
        private void LoadFiles ()
        {
            if (ViewModel.Note != null)
            {
                var imageList = ViewModel.Note.Files.Select(c => (NoteAttachment)c).ToList();
                var adapter = new NoteAttachmentListAdapter(this, imageList);
                FileGrid.Adapter = adapter;
                FileGrid.ItemClick -= FileGrid_ItemClick;
                FileGrid.ItemClick += FileGrid_ItemClick;
            }
        }


        /// <summary>
        /// e.Position indexes Note.Files directly, so the adapter's list must keep the same order.
        /// Only the Id is passed on, and each sheet option looks the item up again when chosen.
        /// </summary>
        private void FileGrid_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
        {
            var fileItem = ViewModel.Note.Files.ElementAt(e.Position);
            if (fileItem != null) {
                _dialog?.ActionSheet(this.ConfigureFileOptions(fileItem.Id));
            }
        }

        /// <summary>
        /// Same lookup as FileGrid_ItemClick, over Note.Videos.
        /// </summary>
        private void VideoGrid_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
        {
            var videoItem = ViewModel.Note.Videos.ElementAt(e.Position);
            if (videoItem != null) {
                _dialog?.ActionSheet (this.ConfigureVideoOptions (videoItem.Id));
            }
        }

        /// <summary>
        /// Same lookup as FileGrid_ItemClick, over Note.Images.
        /// </summary>
        private void ImageGrid_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
        {
            var imageItem = ViewModel.Note.Images.ElementAt(e.Position);
            if (imageItem != null) {
                _dialog?.ActionSheet (this.ConfigureImageOptions (imageItem.Id));
            }
        }


        /// <summary>
        /// Same lookup as FileGrid_ItemClick, over Note.Audios.
        /// </summary>
        private void AudioGrid_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
        {
            var audioItem = ViewModel.Note.Audios.ElementAt(e.Position);
            if (audioItem != null) {
                _dialog?.ActionSheet(this.ConfigureAudioOptions(audioItem.Id));
            }
        }


        /// <summary>
        /// The up button closes this activity and returns to whichever screen started it; other
        /// items go to the base handler.
        /// </summary>
        public override bool OnOptionsItemSelected (global::Android.Views.IMenuItem item)
        {
            if (item.ItemId == 16908332) // home/up button pressed
            {
                this.Finish();
            }
            return base.OnOptionsItemSelected (item);
        }

        /// <summary>
        /// Builds a new dialog on each call. The label text comes from titleLabel, the window title
        /// from the header resource id, and the text box is prefilled with the attachment's current
        /// title. Update awaits onSave with the entered text and then closes the dialog, while
        /// Cancel only hides it.
        /// </summary>
        private void DisplayEditDialog (NoteAttachment attachment, int titleLabel, int header, Func<string, System.Threading.Tasks.Task> onSave)
        {
            var titleDialog = new Dialog(this);
            titleDialog.SetContentView(Resource.Layout.NoteAttachmentEditDialog);
            var lblTitle = titleDialog.FindViewById<TextView> (Resource.Id.editTitle);
            var txtTitle = titleDialog.FindViewById<EditText> (Resource.Id.editText);
            var updateButton = (Button)titleDialog.FindViewById (Resource.Id.editPerformUpdateButton);

            var cancelButton = (Button)titleDialog.FindViewById (Resource.Id.editCloseWindowButton);
            cancelButton.Click += (src, ev) => {
                titleDialog.Hide();
            };

            lblTitle.Text = this.GetString (titleLabel);
            titleDialog.SetTitle(header);
            txtTitle.Text = attachment.Title;
            // Each onSave passed in by the Configure methods ignores blank or whitespace text, so
            // blank input just closes the dialog with nothing changed.
            updateButton.Click += async (src, ev) => {
                await onSave(txtTitle.Text);
                titleDialog.Cancel();
            };

            titleDialog.Show ();
        }

        /// <summary>
        /// Builds the image sheet with three options (open, edit title and delete) plus cancel. The
        /// options capture only imageId and look the image up in ViewModel.Note when chosen, so
        /// they act on the note as it is at that moment.
        /// </summary>
        private ActionSheetConfig ConfigureImageOptions (Guid imageId)
        {
            var actionSheetOptions = new ActionSheetConfig();
            actionSheetOptions.SetCancel(this.GetString(Resource.String.unsavedCancelButton));

            var preview = new ActionSheetOption(this.GetString(Resource.String.actionsheetOpen), () => {
                var imageItem = ViewModel.Note.Images.FirstOrDefault(c => c.Id == imageId);
                var intent = new Intent();
                intent.SetAction(Intent.ActionView);
                if (imageItem.IsLocal) {
                    intent.SetDataAndType(global::Android.Net.Uri.Parse("file://" + imageItem.Path), "image/*");
                } else {
                    intent.SetDataAndType(global::Android.Net.Uri.Parse(imageItem.Path), "image/*");
                }
                // Checked first because StartActivity throws when no installed activity can handle
                // the intent; in that case an error toast shows for 2000 ms.
                if (IntentUtils.IntentCanBeHandled(this, intent)) {
                    StartActivity(intent);
                } else {
                    _dialog?.ShowError("No app can play this file", 2000);
                }
            });
            actionSheetOptions.Options.Add(preview);

            var rename = new ActionSheetOption(this.GetString(Resource.String.editOption), () => {
                var imageItem = ViewModel.Note.Images.FirstOrDefault(c => c.Id == imageId);
                // The image object is changed in place, written back with AddOrUpdateImage, and
                // then the whole note is saved before the image grid is rebuilt.
                Func<string, System.Threading.Tasks.Task> updateImageTitle = async (title) => {
                    if (!string.IsNullOrWhiteSpace(title)) {
                        imageItem.Title = title;
                        this.ViewModel.Note.AddOrUpdateImage(imageItem);
                        await ViewModel.SaveNote();
                        LoadImages();
                        _dialog?.ShowSuccess("Image Updated", 1000);
                    }
                };
                this.DisplayEditDialog(imageItem, Resource.String.formAttachmentImageTitleLabel, Resource.String.formAttachmentImageTitle, updateImageTitle);
            });
            actionSheetOptions.Options.Add(rename);

            // The image is removed from the in-memory note first; the grid is rebuilt only when
            // SaveNote's result has IsTrue set.
            var delete = new ActionSheetOption(this.GetString(Resource.String.deleteOption), async () => {
                this.ViewModel.Note.DeleteImage(imageId);
                if ((await ViewModel.SaveNote()).IsTrue) {
                    this.LoadImages();
                }
            });
            actionSheetOptions.Options.Add(delete);

            return actionSheetOptions;
        }

        private ActionSheetConfig ConfigureVideoOptions (Guid videoId)
        {
            var actionSheetOptions = new ActionSheetConfig();
            actionSheetOptions.SetCancel(this.GetString(Resource.String.unsavedCancelButton));

            var preview = new ActionSheetOption(this.GetString(Resource.String.actionsheetPlay), () => {
                var videoItem = ViewModel.Note.Videos.FirstOrDefault(c => c.Id == videoId);
                var intent = new Intent();
                intent.SetAction(Intent.ActionView);
                intent.SetDataAndType(global::Android.Net.Uri.Parse(videoItem.IsLocal ? "file://" + videoItem.Path : videoItem.Path), "video/*");
                if (IntentUtils.IntentCanBeHandled(this, intent)) {
                    StartActivity(intent);
                } else {
                    _dialog?.ShowError("No app can play this file", 2000);
                }
            });
            actionSheetOptions.Options.Add(preview);

            var rename = new ActionSheetOption(this.GetString(Resource.String.editOption), () => {
                var videoItem = ViewModel.Note.Videos.FirstOrDefault(c => c.Id == videoId);
                Func<string, System.Threading.Tasks.Task> updateVideoTitle = async (title) => {
                    if (!string.IsNullOrWhiteSpace(title)) {
                        videoItem.Title = title;
                        this.ViewModel.Note.AddOrUpdateVideo(videoItem);
                        await ViewModel.SaveNote();
                        LoadVideos();
                        _dialog?.ShowSuccess("Video Updated", 1000);
                    }
                };
                this.DisplayEditDialog(videoItem, Resource.String.formAttachmentVideoTitleLabel, Resource.String.formAttachmentVideoTitle, updateVideoTitle);
            });
            actionSheetOptions.Options.Add(rename);

            var delete = new ActionSheetOption(this.GetString(Resource.String.deleteOption), async () => {
                this.ViewModel.Note.DeleteVideo(videoId);
                if ((await ViewModel.SaveNote()).IsTrue) {
                    this.LoadVideos();
                }
            });
            actionSheetOptions.Options.Add(delete);

            return actionSheetOptions;
        }

        private ActionSheetConfig ConfigureAudioOptions (Guid audioId)
        {
            var actionSheetOptions = new ActionSheetConfig();
            actionSheetOptions.SetCancel(this.GetString(Resource.String.unsavedCancelButton));

            var play = new ActionSheetOption(this.GetString(Resource.String.actionsheetPlay), () => {
                var audioItem = ViewModel.Note.Audios.FirstOrDefault(c => c.Id == audioId);
                var intent = new Intent();
                intent.SetAction(Intent.ActionView);
                if (audioItem.IsLocal) {
                    intent.SetDataAndType(global::Android.Net.Uri.Parse("file://" + audioItem.Path), "audio/*");
                } else {
                    intent.SetDataAndType(global::Android.Net.Uri.Parse(audioItem.Path), "audio/*");
                }
                if (IntentUtils.IntentCanBeHandled(this, intent)) {
                    StartActivity(intent);
                } else {
                    _dialog?.ShowError("No app can play this file", 2000);
                }
            });
            actionSheetOptions.Options.Add(play);

            var rename = new ActionSheetOption(this.GetString(Resource.String.editOption), () => {
                var audioItem = ViewModel.Note.Audios.FirstOrDefault(c => c.Id == audioId);
                Func<string, System.Threading.Tasks.Task> updateAudioTitle = async (title) => {
                    if (!string.IsNullOrWhiteSpace(title)) {
                        audioItem.Title = title;
                        this.ViewModel.Note.AddOrUpdateAudio(audioItem);
                        await ViewModel.SaveNote();
                        LoadAudios();
                        _dialog?.ShowSuccess("Audio Updated", 1000);
                    }
                };
                this.DisplayEditDialog(audioItem, Resource.String.formAttachmentAudioTitleLabel, Resource.String.formAttachmentAudioTitle, updateAudioTitle);
            });
            actionSheetOptions.Options.Add(rename);

            var delete = new ActionSheetOption(this.GetString(Resource.String.deleteOption), async () => {
                this.ViewModel.Note.DeleteAudio(audioId);
                if ((await ViewModel.SaveNote()).IsTrue) {
                    this.LoadAudios();
                }
            });
            actionSheetOptions.Options.Add(delete);

            return actionSheetOptions;
        }

        /// <summary>
        /// Same three options as ConfigureImageOptions for a generic file, opened with the wildcard
        /// type through an open-with label.
        /// </summary>
        private ActionSheetConfig ConfigureFileOptions (Guid fileId)
        {
            var actionSheetOptions = new ActionSheetConfig();
            actionSheetOptions.SetCancel(this.GetString(Resource.String.unsavedCancelButton));

            var preview = new ActionSheetOption(this.GetString(Resource.String.actionsheetOpenWith), () => {
                var fileItem = ViewModel.Note.Files.FirstOrDefault(c => c.Id == fileId);
                var intent = new Intent();
                intent.SetAction(Intent.ActionView);
                // The intent carries the any-type MIME type with its URI, so that apps which view a
                // type can resolve it.
                intent.PutExtra ("CONTENT_TYPE", "*/*");
                if (fileItem.IsLocal) {
                    intent.SetDataAndType (global::Android.Net.Uri.Parse("file://" + fileItem.Path), "*/*");
                } else {
                    intent.SetDataAndType (global::Android.Net.Uri.Parse(fileItem.Path), "*/*");
                }
                if (IntentUtils.IntentCanBeHandled(this, intent)) {
                    StartActivity(intent);
                } else {
                    _dialog?.ShowError("No app can play this file", 2000);
                }
            });
            actionSheetOptions.Options.Add(preview);

            var rename = new ActionSheetOption(this.GetString(Resource.String.editOption), () => {
                var fileItem = ViewModel.Note.Files.FirstOrDefault(c => c.Id == fileId);
                Func<string, System.Threading.Tasks.Task> updateFileTitle = async (title) => {
                    if (!string.IsNullOrWhiteSpace(title)) {
                        fileItem.Title = title;
                        this.ViewModel.Note.AddOrUpdateFile(fileItem);
                        await ViewModel.SaveNote();
                        LoadFiles();
                        _dialog?.ShowSuccess("File Updated", 1000);
                    }
                };
                this.DisplayEditDialog(fileItem, Resource.String.formAttachmentFileTitleLabel, Resource.String.formAttachmentFileTitle, updateFileTitle);
            });
            actionSheetOptions.Options.Add(rename);

            var delete = new ActionSheetOption(this.GetString(Resource.String.deleteOption), async () => {
                this.ViewModel.Note.DeleteFile(fileId);
                if ((await ViewModel.SaveNote()).IsTrue) {
                    this.LoadFiles();
                }
            });
            actionSheetOptions.Options.Add(delete);

            return actionSheetOptions;
        }

        /// <summary>
        /// The four grids and the toolbar are set from the layout by WireUpControls in OnCreate.
        /// </summary>
        public GridView ImageGrid {get;set;}
        public GridView VideoGrid {get;set;}
        public GridView AudioGrid {get;set;}
        public GridView FileGrid {get;set;}

        public Toolbar Toolbar {get;set;}
    }
}
