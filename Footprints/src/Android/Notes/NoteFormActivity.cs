/*
 * Shows a form for creating or editing a note: its title and body, plus image, video, audio and
 * file attachments. OnCreate binds the text fields to the view model, loads the note named by the
 * "NoteId" intent extra (or none), and subscribes to the view model's save and delete results. The
 * options menu reaches the attachments screen, the add-attachment action sheets and delete.
 * Pickers started from the sheets answer in OnActivityResult, where a title dialog from
 * SetupDialog adds the item to the note and saves it when the form validates. The shared dialog
 * service shows loading, success and alert messages throughout.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Footprints.Android.Utils;
using Footprints.Core.Notes;
using Footprints.Core.Notes.ViewModels;
using Footprints.Payload;
using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Acr.UserDialogs;
using Plugin.Media;
using Splat;

namespace Footprints.Android.Notes
{
    [Activity(ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class NoteFormActivity : ReactiveActionBarActivity<NoteFormViewModel>
	{
        /// <summary>
        /// Resolved in the constructor and passed to the view model; OnActivityResult also reads
        /// the stored note from it directly after the attachments screen closes.
        /// </summary>
        NoteRegistry _registry;
        /// <summary>
        /// Every use goes through ?. or a null check. OnDestroy sets it to null, so callbacks that
        /// arrive after destruction show nothing.
        /// </summary>
        IUserDialogs _dialog;
        /// <summary>
        /// Created in OnCreate before any save can run. Every save path, from the Save button or
        /// from an attachment dialog, checks IsValid first.
        /// </summary>
        Validation _validation;
        /// <summary>
        /// The request codes are how OnActivityResult tells which picker answered. Camera and
        /// gallery share a code per media type, so both results are handled by the same branch.
        /// </summary>
        const int PICK_IMAGE_CODE = 0;
        const int PICK_VIDEO_CODE = 1;
        const int PICK_AUDIO_CODE = 2;
        const int PICK_FILE_CODE = 3;
        /// <summary>
        /// Unlike the picker codes, this result is handled before the Ok check, so it runs even
        /// when the attachments screen returns Canceled.
        /// </summary>
        const int ATTACHMENTS_CODE = 4;
        /// <summary>
        /// Captured when the menu is built and stays null until then, which is why the save
        /// subscription reaches it through ?.
        /// </summary>
        IMenuItem _deleteMenuItem;

        public NoteFormActivity()
        {
            // Services come from the Splat locator at construction, so they are available before
            // OnCreate runs.
            _registry = Locator.Current.GetService<NoteRegistry>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
        }

        /// <summary>
        /// Steps run in a fixed order. Controls are wired before anything touches them, the view
        /// model exists before the bindings, and validation exists before its handlers are
        /// attached. The awaited load comes before the menu rebuild and the result subscriptions.
        /// </summary>
        protected async override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			
            SetContentView(Resource.Layout.NoteForm);
			// Fills the properties in the UI Access region from the inflated layout, so it must
			// run before Toolbar, NoteTitle, NoteBody or Save are read.
			this.WireUpControls();

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.notes_creation_title);
            // only display home button in case it came from the list of notes or home
            if(Navigation.IsFrom(Intent, new[] { "HomeActivity", "NoteListActivity" }))
            {
                // Without this, an intent from any other source shows no up arrow, and the Home
                // item handled in OnOptionsItemSelected is never offered.
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            // load view model
            ViewModel = new NoteFormViewModel(_registry);

            // setup validation
            _validation = new Validation(this);


            // Both bindings are two-way along the Note property path, so the fields fill in once
            // LoadAsync assigns Note. Edits flow back into that Note before a save.
            this.Bind(ViewModel, x => x.Note.Title, x => x.NoteTitle.Text);
            this.Bind(ViewModel, x => x.Note.Body, x => x.NoteBody.Text);

            // Needs _validation from the line above; calling it earlier would attach handlers of a
            // null instance.
            WireValidations();
            
            // The loading indicator is shown before validation. The invalid branch hides it here;
            // the valid branch leaves it up until OnNoteSaved reports the save's result.
            Save.Click += async (src, ev) =>
            {
                _dialog?.ShowLoading(GetString(Resource.String.validation_saving_message));
                if (_validation.IsValid())
                {
                    // Awaiting the command's observable runs the save; its outcome also arrives
                    // through OnNoteSaved, which hides the indicator.
                    await ViewModel.SaveAsync.Execute();
                }
                else
                {
                    _dialog?.HideLoading();
                }
            };

            // The extra is absent for a new note, giving null and so LoadAsync(null). A present
            // value must be a Guid string, or the Guid constructor throws FormatException.
            var noteId = this.Intent.GetStringExtra("NoteId");
            if (!string.IsNullOrWhiteSpace(noteId))
            {
                await ViewModel.LoadAsync(new Guid(noteId));
            }
            else
            {
                await ViewModel.LoadAsync(null);
            }
            // The menu may have been built before the load finished; it is built again with the note.
            InvalidateOptionsMenu();

            // wire up after save command
            ViewModel.OnNoteSaved
                .Where(x => x)
                .Subscribe(x => {
                    // Pairs with the ShowLoading in the Save click handler and ends the valid
                    // branch's wait.
                    _dialog?.HideLoading();
                    // activate delete option menu
                    _deleteMenuItem?.SetVisible(true);
                    _dialog?.ShowSuccess("Note Saved", 1000);
                });
            // A failed save takes the indicator down too, so the form can be used again.
            ViewModel.OnNoteSaved
                .Where(x => !x)
                .Subscribe(x => _dialog?.HideLoading());

            // wire up delete note event
            ViewModel.OnNoteDeleted
                .Where(x => x)
                .Subscribe(x =>
                {
                    var intent = new Intent(this, typeof(HomeActivity));
                    // ClearTask with NewTask empties the back stack, so Back from Home cannot
                    // return to the form of the deleted note.
                    intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                    StartActivity(intent);

                    // close the activity 
                    Finish();
                });
        }

        /// <summary>
        /// Runs after OnCreate when the activity is recreated. It reloads only if Note is still
        /// null, using the same NoteId parsing as OnCreate.
        /// </summary>
        protected async override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);

            if(ViewModel.Note == null)
            {
                var noteId = this.Intent.GetStringExtra("NoteId");
                if (!string.IsNullOrWhiteSpace(noteId))
                {
                    await ViewModel.LoadAsync(new Guid(noteId));
                }
                else
                {
                    await ViewModel.LoadAsync(null);
                }
            }
        }

        /// <summary>
        /// Can run before OnCreate's awaited LoadAsync has set Note; the attachments item is then
        /// hidden until OnCreate builds the menu again after the load.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // main menu containing add attachments and delete
            this.MenuInflater.Inflate(Resource.Menu.notesFormMenu, menu);

            // attachments will be shown if note info has attachments (in case note was loaded)
            if(ViewModel.Note == null ||
                !ViewModel.Note.Images.Any() &&
                !ViewModel.Note.Videos.Any() &&
                !ViewModel.Note.Audios.Any() &&
                !ViewModel.Note.Files.Any())
            {
                // Reached when Note is null or all four lists are empty, because && binds tighter
                // than ||. For example, a note with no images but one video makes Videos.Any()
                // true, so this block is skipped and the item stays visible.
                var showAttachmentsMenuItem = menu.FindItem(Resource.Id.menu_showAttachment);
                showAttachmentsMenuItem.SetVisible(false);
            }

            // Kept in a field so the save subscription can reveal it later without rebuilding the
            // menu.
            _deleteMenuItem = menu.FindItem(Resource.Id.menu_delete);
            // when is new, dont show delete menu option
            if (string.IsNullOrWhiteSpace(Intent.GetStringExtra("NoteId")))
            {
                // The test reads the intent, not Note, so a note created in this session keeps
                // delete hidden until the save subscription shows it.
                _deleteMenuItem.SetVisible(false);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Each branch handles one item, and every path still falls through to the base call.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Show attachments
            if(item.ItemId == Resource.Id.menu_showAttachment)
            {
                // Started for a result so that OnActivityResult, under ATTACHMENTS_CODE, copies
                // back whatever the attachments screen changed in storage.
                var intent = new Intent(this, typeof(NodeAttachmentsActivity));
                Navigation.SetFrom(intent, "NoteFormActivity");
                intent.PutExtra("NoteId", ViewModel.Note.Id.ToString());
                StartActivityForResult(intent, ATTACHMENTS_CODE);
            }
            // Add attachments
            else if(item.ItemId == Resource.Id.menu_addAttachment)
            {
                // The first sheet only picks the media type; audio, image and video open a second
                // sheet, while file goes straight to a chooser.
                _dialog?.ActionSheet(ConfigureAttachmentCommands());
            }
            // Delete note
            else if (item.ItemId == Resource.Id.menu_delete)
            {
                var config = new ConfirmConfig
                {
                    Title = GetString(Resource.String.validation_confirm),
                    Message = GetString(Resource.String.notes_delete_confirm),
                    OkText = GetString(Resource.String.tasks_ok),
                    CancelText = GetString(Resource.String.cancel),
                    OnConfirm = val => {
                        if (val)
                        {
                            // Subscribing starts the command. Success is handled by the
                            // OnNoteDeleted subscription in OnCreate, which navigates Home and
                            // finishes this activity.
                            ViewModel.DeleteAsync.Execute(null).Subscribe();
                        }
                    }
                };

                _dialog?.Confirm(config);
            }
            // Activity dismissing
            else if (item.ItemId == global::Android.Resource.Id.Home)
            {
                // Ends this activity instead of navigating to a parent, so the previous screen on
                // the back stack reappears.
                Finish();
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Hides any loading indicator still up from a pending save, so it does not outlive the
        /// screen. It clears the field so later callbacks skip all dialog calls.
        /// </summary>
        protected override void OnDestroy()
        {
            if(_dialog != null)
            {
                _dialog.HideLoading();
                _dialog = null;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Built fresh on each menu tap. The nested sheets are also built only when their option is
        /// chosen, so the resource strings are read at that time.
        /// </summary>
        ActionSheetConfig ConfigureAttachmentCommands()
        {
            var config = new ActionSheetConfig();


            config.SetCancel(GetString(Resource.String.cancel));

            var audioOption = new ActionSheetOption(GetString(Resource.String.notes_add_audio), () => _dialog?.ActionSheet(ConfigureAudioOptions()));
            config.Options.Add(audioOption);

            var imageOption = new ActionSheetOption(GetString(Resource.String.notes_add_image), () => _dialog?.ActionSheet(ConfigureImageOptions()));
            config.Options.Add(imageOption);

            var videoOption = new ActionSheetOption(GetString(Resource.String.notes_add_video), () => _dialog?.ActionSheet(ConfigureVideoOptions()));
            config.Options.Add(videoOption);

            var fileOption = new ActionSheetOption(GetString(Resource.String.notes_add_file), () => {
                // Opens a chooser over the pick action set below, with any content type. The
                // result comes back under PICK_FILE_CODE.
                var fileIntent = new Intent();
                fileIntent.SetAction("com.sec.android.app.myfiles.PICK_DATA");
                fileIntent.PutExtra("CONTENT_TYPE", "*/*");
                StartActivityForResult(Intent.CreateChooser(fileIntent, "Select File"), PICK_FILE_CODE);
            });
            config.Options.Add(fileOption);

            return config;
        }

        /// <summary>
        /// Makes the title required and hands its text and focus events to the Validation instance,
        /// so its state tracks edits before IsValid is called on save.
        /// </summary>
        void WireValidations()
        {
            _validation.AddRequiredValidation(NoteTitle, Resource.String.notes_creation_title_notempty);

            NoteTitle.TextChanged += _validation.View_TextChanged;
            NoteTitle.FocusChange += _validation.View_FocusChange;
        }

        /// <summary>
        /// Returns the dialog without showing it, so each caller calls Show. Cancel only hides it.
        /// Save passes the raw title text and the dialog to onSave, which decides whether to close
        /// it. The callers in this activity close it only for a non-blank title, so a blank title
        /// leaves it open.
        /// </summary>
        Dialog SetupDialog(string label, string title, Action<string, Dialog> onSave)
        {
            var dialog = new Dialog(this);

            dialog.SetContentView(Resource.Layout.notesImageAndVideosForm);

            var lblAttachmentTitle = dialog.FindViewById<TextView>(Resource.Id.lblAttachmentTitle);
            var txtTitle = dialog.FindViewById<EditText>(Resource.Id.txtAttachmentTitle);

            var btnSave = dialog.FindViewById<Button>(Resource.Id.btnSaveAttachment);
            var btnCancel = dialog.FindViewById<Button>(Resource.Id.btnCancelAttachment);
            lblAttachmentTitle.Text = label;
            dialog.SetTitle(title);

            btnCancel.Click += (src, ev) => {
                dialog.Hide();
            };

            btnSave.Click += (src, ev) =>
            {
                onSave?.Invoke(txtTitle.Text, dialog);
            };

            return dialog;
        }

        /// <summary>
        /// Declared async void, so the awaited registry read runs after the base call returns. Any
        /// later result is handled independently of this one.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Back from the attachments screen: the note takes its attachments as that screen left
            // them, so Save keeps their renames and deletions.
            if (requestCode == ATTACHMENTS_CODE)
            {
                // If the note is not found, the in-memory lists are left as they were.
                var stored = await _registry.GetNoteAsync(ViewModel.Note.Id);
                if (stored.IsFound)
                {
                    ViewModel.Note.Images = stored.Item.Images;
                    ViewModel.Note.Videos = stored.Item.Videos;
                    ViewModel.Note.Audios = stored.Item.Audios;
                    ViewModel.Note.Files = stored.Item.Files;
                }
            }

            // A cancelled picker, camera or recorder returns a non-Ok code, so nothing is added
            // and no dialog appears.
            if (resultCode == Result.Ok)
            {
                // PICKED IMAGE
                if (requestCode == PICK_IMAGE_CODE)
                {
                    var image = new NoteImage()
                    {
                        Id = Guid.NewGuid(),
                        Path = data.Data == null ? null : FileUtils.GetFilePath(this, data.Data),
                        IsLocal = true
                    };
                    // A camera capture started without an output Uri returns only a small bitmap
                    // under the "data" extra, which is stored as the image's file.
                    if (data.Data == null)
                    {
                        // The file name comes from the new image Id, so each capture gets its own
                        // file in the pictures folder. It is written as a JPEG at quality 100.
                        image.Path = System.IO.Path.Combine(FileUtils.GetPicturesFolder(this).Path, "media_" + image.Id + ".jpg");
                        FileUtils.ExportBitmapAsJpeg((global::Android.Graphics.Bitmap)data.Extras.Get("data"), image.Path, 100);
                    }

                    // The item joins the note only after a non-blank title is entered; dismissing
                    // the dialog drops it.
                    SetupDialog(GetString(Resource.String.notes_image_title_label), GetString(Resource.String.notes_image_title), async (title, dlg) =>
                        {
                            if (!string.IsNullOrWhiteSpace(title))
                            {
                                image.Title = title;
                                // add to view model, post the service
                                ViewModel.Note.AddOrUpdateImage(image);
                                dlg.Cancel();

                                // The save runs only when the note's own title passes validation;
                                // otherwise the attachment stays on the in-memory note until the
                                // next successful save. The success toast below is shown in both
                                // cases.
                                if (_validation.IsValid())
                                {
                                    await ViewModel.SaveAsync.Execute();
                                }

                                // show toast message
                                _dialog?.ShowSuccess("Image Added", 1000);
                            }
                        }).Show();
                }
                // PICKED VIDEO
                else if (requestCode == PICK_VIDEO_CODE)
                {
                    // Same title-dialog flow as the image branch. The path is always resolved from
                    // data.Data, with no fallback for a result that carries only extras.
                    var video = new NoteVideo()
                    {
                        Id = Guid.NewGuid(),
                        Path = FileUtils.GetFilePath(this, data.Data),
                        IsLocal = true
                    };

                    SetupDialog(GetString(Resource.String.notes_video_title_label), GetString(Resource.String.notes_video_title), async (title, dlg) =>
                        {
                            if (!string.IsNullOrWhiteSpace(title))
                            {
                                video.Title = title;
                                // add to view model, post the service
                                ViewModel.Note.AddOrUpdateVideo(video);
                                dlg.Cancel();

                                if (_validation.IsValid())
                                {
                                    await ViewModel.SaveAsync.Execute();
                                }

                                // show toast message
                                _dialog?.ShowSuccess("Video Added", 1000);
                            }
                        }).Show();
                }
                //  PICK AUDIO
                else if (requestCode == PICK_AUDIO_CODE)
                {
                    // Reached from both the recorder and the audio chooser, since they share
                    // PICK_AUDIO_CODE; the flow matches the video branch.
                    var audio = new NoteAudio()
                    {
                        Id = Guid.NewGuid(),
                        Path = FileUtils.GetFilePath(this, data.Data),
                        IsLocal = true
                    };

                    SetupDialog(GetString(Resource.String.notes_audio_title_label), GetString(Resource.String.notes_audio_title), async (title, dlg) =>
                        {
                            if (!string.IsNullOrWhiteSpace(title))
                            {
                                audio.Title = title;
                                // add to view model, post the service
                                ViewModel.Note.AddOrUpdateAudio(audio);
                                dlg.Cancel();

                                if (_validation.IsValid())
                                {
                                    await ViewModel.SaveAsync.Execute();
                                }

                                // show toast message
                                _dialog?.ShowSuccess("Audio Added", 1000);
                            }
                        }).Show();
                }
                // PICK FILE
                else if(requestCode == PICK_FILE_CODE)
                {
                    // Reached only from the file chooser; the dialog flow matches the other
                    // branches.
                    var file = new NoteFile()
                    {
                        Id = Guid.NewGuid(),
                        Path = FileUtils.GetFilePath(this, data.Data),
                        IsLocal = true
                    };

                    SetupDialog(GetString(Resource.String.notes_file_title_label), GetString(Resource.String.notes_file_title), async (title, dlg) =>
                        {
                            if (!string.IsNullOrWhiteSpace(title))
                            {
                                file.Title = title;
                                // add to view model, post the service
                                ViewModel.Note.AddOrUpdateFile(file);
                                dlg.Cancel();

                                if (_validation.IsValid())
                                {
                                    await ViewModel.SaveAsync.Execute();
                                }

                                // show toast message
                                _dialog?.ShowSuccess("File Added", 1000);
                            }
                        }).Show();
                }
            }
        }

        /// <summary>
        /// Two image sources with different return paths. The camera option answers through
        /// OnActivityResult, while the gallery option gets the file back from the media plugin and
        /// opens the title dialog itself.
        /// </summary>
        ActionSheetConfig ConfigureImageOptions()
        {
            var config = new ActionSheetConfig();

            config.SetCancel(GetString(Resource.String.cancel));

            var takeAPictureOption = new ActionSheetOption(GetString(Resource.String.notes_add_image_camera), async () => {
                Intent takePictureIntent = new Intent(MediaStore.ActionImageCapture);
                // The option does nothing when no app can handle image capture.
                if (takePictureIntent.ResolveActivity(PackageManager) != null)
                {
                    // The camera permission is requested only when not already granted; a refusal
                    // shows an alert and the camera is not started.
                    if(await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera) != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        var result = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                        if(result[Plugin.Permissions.Abstractions.Permission.Camera] != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            _dialog?.Alert("Sorry, we cannot access your camera");
                            return;
                        }
                    }
                    // No output Uri is put on the intent, which is why the PICK_IMAGE_CODE branch
                    // also handles a result with a null Data and a bitmap in the extras.
                    StartActivityForResult(takePictureIntent, PICK_IMAGE_CODE);
                }
            });
            config.Options.Add(takeAPictureOption);

            var galleryImageOption = new ActionSheetOption(GetString(Resource.String.notes_add_image_gallery), async () => {
                // When the plugin reports that picking is unsupported, tapping the option does
                // nothing.
                if (CrossMedia.Current.IsPickPhotoSupported)
                {
                    var media = await CrossMedia.Current.PickPhotoAsync();

                    // A null result means nothing was chosen, so no image is created.
                    if(media == null)
                    {
                        _dialog?.Alert("No picture taken");
                        return;
                    }

                    // create a note image
                    var image = new NoteImage()
                    {
                        Id = Guid.NewGuid(),
                        Path = media.Path,
                        IsLocal = true
                    };

                    // Same title, add, validate and save sequence as in OnActivityResult, run here
                    // because this pick never reaches OnActivityResult.
                    SetupDialog(GetString(Resource.String.notes_image_title_label), GetString(Resource.String.notes_image_title), async (title, dlg) =>
                    {
                        if (!string.IsNullOrWhiteSpace(title))
                        {
                            image.Title = title;
                            // add to view model, post the service
                            ViewModel.Note.AddOrUpdateImage(image);
                            dlg.Cancel();

                            if (_validation.IsValid())
                            {
                                await ViewModel.SaveAsync.Execute();
                            }

                            // show toast message
                            _dialog?.ShowSuccess("Image Added", 1000);
                        }
                    }).Show();
                }
            });
            config.Options.Add(galleryImageOption);

            return config;
        }


        /// <summary>
        /// Both options answer under PICK_VIDEO_CODE, so camera captures and chosen files share one
        /// branch in OnActivityResult.
        /// </summary>
        ActionSheetConfig ConfigureVideoOptions()
        {
            var config = new ActionSheetConfig();

            config.SetCancel(GetString(Resource.String.cancel));

            // Same app and camera-permission checks as the image camera option; a refusal alerts
            // and stops.
            var takeAVideoOption = new ActionSheetOption(GetString(Resource.String.notes_add_video_camera), async () => {
                Intent takeVideoIntent = new Intent(MediaStore.ActionVideoCapture);
                if (takeVideoIntent.ResolveActivity(PackageManager) != null)
                {
                    if(await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera) != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        var result = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                        if(result[Plugin.Permissions.Abstractions.Permission.Camera] != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        {
                            _dialog?.Alert("Sorry, we cannot access your camera");
                            return;
                        }
                    }
                    StartActivityForResult(takeVideoIntent, PICK_VIDEO_CODE);
                }
            });
            config.Options.Add(takeAVideoOption);

            var galleryVideoOption = new ActionSheetOption(GetString(Resource.String.notes_add_video_gallery), () => {
                Intent intent = new Intent();
                intent.SetType("video/*");
                intent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(Intent.CreateChooser(intent, "Select video"), PICK_VIDEO_CODE);
            });
            config.Options.Add(galleryVideoOption);

            return config;
        }

        ActionSheetConfig ConfigureAudioOptions()
        {
            var config = new ActionSheetConfig();

            config.SetCancel(GetString(Resource.String.cancel));

            // Like the camera options, the recorder is started only when some app handles it; unlike
            // them, no permission is checked first.
            var recordAudioOption = new ActionSheetOption(GetString(Resource.String.notes_add_audio_record), () => {
                Intent audioRecorder = new Intent(MediaStore.Audio.Media.RecordSoundAction);
                if (audioRecorder.ResolveActivity(PackageManager) != null)
                {
                    StartActivityForResult(audioRecorder, PICK_AUDIO_CODE);
                }
            });
            config.Options.Add(recordAudioOption);

            var galleryOption = new ActionSheetOption(GetString(Resource.String.notes_add_audio_gallery), () => {
                Intent audioPicker = new Intent();
                audioPicker.SetType("audio/*");
                audioPicker.SetAction(Intent.ActionGetContent);
                StartActivityForResult(Intent.CreateChooser(audioPicker, "Select audio"), PICK_AUDIO_CODE);
            });
            config.Options.Add(galleryOption);

            return config;
        }

        #region UI Access
        /// <summary>
        /// These properties are filled by WireUpControls in OnCreate, which matches each property
        /// name to a view id in the inflated layout, so a rename here must follow the layout.
        /// </summary>
        public global::Android.Support.V7.Widget.Toolbar Toolbar
        {
            get;
            set;
        }

        public global::Android.Widget.EditText NoteTitle
        {
            get;
            set;
        }

        public global::Android.Widget.EditText NoteBody
        {
            get;
            set;
        }

        public global::Android.Widget.Button Save
        {
            get;
            set;
        }
        #endregion
    }
}
