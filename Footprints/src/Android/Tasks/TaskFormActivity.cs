/*
 * Edits one task, loaded by the "TaskId" intent extra through TaskFormViewModel, whose fields are
 * bound two-way to the form views. The status radio buttons and the member spinner are mapped by
 * hand, and the task is saved on Save once the due-date rule passes; the screen finishes when
 * OnTaskSaved emits true. A menu item chains two action sheets into camera or gallery intents.
 * Their results are named in a tagging dialog, copied into app folders, added to the task and
 * saved at once. Returning from TaskResourcesActivity reloads the task's media from the registry.
 * ViewModel.Loaded gates spinner events so that filling the spinner during load does not overwrite
 * the delegate.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Android.OS;
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.Provider;
using Android.Widget;
using Android.Views;
using Footprints.Core.Offline;
using Footprints.Core.Projects.ViewModels;
using Footprints.Core.Tasks;
using Footprints.Payload;
using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Footprints.Android.Utils;
using Acr.UserDialogs;
using Android.Support.V7.App;
using Footprints.Core.Projects;
using Android.Support.V7.Widget;
using Android.Graphics;
using Splat;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Java.IO;
using Permission = Plugin.Permissions.Abstractions.Permission;

namespace Footprints.Android.Tasks
{
    [Activity (ScreenOrientation = ScreenOrientation.Portrait)]
    public class TaskFormActivity : ReactiveActionBarActivity<TaskFormViewModel>
	{
		/// <summary>
		/// Services resolved from the Splat locator when the activity is constructed; _dialog is
		/// cleared in OnDestroy, which is why later calls use the null-conditional form.
		/// </summary>
		IUserDialogs _dialog;
	    TaskRegistry _registry;
	    ProjectRegistry _projectRegistry;
	    PendingActionExecutor _executor;

        /// <summary>
        /// Request codes let OnActivityResult tell which launched screen is returning: image
        /// capture or pick, video capture or pick, or the task resources screen.
        /// </summary>
        const int PICK_IMAGE_CODE = 0;
        const int PICK_VIDEO_CODE = 1;
        const int MEDIA_CODE = 2;

        /// <summary>
        /// Captured in OnCreateOptionsMenu and toggled by UpdateMenu; it stays null until the
        /// options menu has been created.
        /// </summary>
        IMenuItem _multiMediaMenuItem;
        /// <summary>
        /// Holds the rules added in OnCreate; IsValid is checked before every Save.
        /// </summary>
        Validation _validation;

	    public TaskFormActivity()
	    {
		    _dialog = Locator.Current.GetService<IUserDialogs>();
            _registry = Locator.Current.GetService<TaskRegistry>();
            _projectRegistry = Locator.Current.GetService<ProjectRegistry>();
            _executor = Locator.Current.GetService<PendingActionExecutor>();
            _validation = new Validation(this);
	    }

        /// <summary>
        /// Because this is async void, Android regains control at the awaited Init; the validation
        /// rule, the Save handler, the OnTaskSaved subscription and Loaded = true are only set up
        /// after the task has loaded, so until then Save does nothing.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ActivityTaskForm);

            this.WireUpControls();

            // A fresh view model is built on every OnCreate, so the task is always reloaded from
            // the registry, not carried over.
            ViewModel = new TaskFormViewModel(_registry, _projectRegistry, _executor, MainApplication.CurrentUser);

            SetSupportActionBar(Toolbar);

            SupportActionBar.Title = GetString(Resource.String.title_tasks);

            Window.SetSoftInputMode(SoftInput.AdjustResize);

            // Up navigation is shown only when launched from the task list entry screen; the Home
            // item simply finishes this activity.
            if (Navigation.IsFrom(Intent, "TaskListEntryActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            // The extra is parsed with new Guid later, which throws if it is missing or not in a
            // GUID format.
            var id = Intent.GetStringExtra("TaskId");

            this.OneWayBind(ViewModel, x => x.Task.Project.Name, x => x.TaskProject.Text);
            this.Bind(ViewModel, x => x.Task.Title, x => x.TaskTitle.Text);
            this.Bind(ViewModel, x => x.Task.Description, x => x.TaskDescription.Text);
            // The converter maps DueDate to and from the text field in both directions, so edits
            // to the text update the task.
            this.Bind(ViewModel, x => x.Task.DueDate, x => x.TaskDueDate.Text, new DateTimeToStringTypeConverter());
            this.Bind(ViewModel, x => x.Task.Tag, x => x.TaskTags.Text);

            // The picker only writes "yyyy-MM-dd" into the text field; the two-way binding above
            // is what carries the picked date into Task.DueDate.
            TaskDueDate.Click += (src, ev) =>
            {
                var datePickerFragment = DatePickerFragment.NewInstance(
                    delegate (DateTime time)
                    {
                        TaskDueDate.Text = time.ToString("yyyy-MM-dd");
                    });

                datePickerFragment.Show(FragmentManager, DatePickerFragment.TAG);
            };

            Members.ItemSelected += Members_ItemSelected;

            // The subscription itself does nothing; the reaction to a successful save is the
            // OnTaskSaved subscription further down.
            ViewModel.SaveAsync.Subscribe(x =>
            {
                // noop - saved
            });

            // The project label and value are hidden when the task has no project.
            ViewModel.WhenAnyValue(x => x.Task.Project)
                     .Subscribe(x =>
                     {
                         var visibility = x == null ? ViewStates.Gone : ViewStates.Visible;
                         TaskProjectLabel.Visibility = visibility;
                         TaskProject.Visibility = visibility;
                     });

            // Status ids 10, 20 and 40 check Active, Completed and Delegated. For example, Id 20
            // checks only Completed, and an id outside these three leaves all three unchecked.
            ViewModel.WhenAnyValue(x => x.Task.Status)
                     .Subscribe(x =>
                     {
                         if (x == null)
                             return;

                         Active.Checked = x.Id == 10;
                         Completed.Checked = x.Id == 20;
                         Delegated.Checked = x.Id == 40;
                     });

            // Spinner positions are one past the ProjectMembers index because position 0 is the
            // placeholder. A member at index 2 selects position 3, and a member not in the list
            // gives FindIndex -1, which selects the placeholder.
            ViewModel.WhenAnyValue(x => x.Task.DelegatedTo)
                     .Subscribe(x =>
                     {
                         if (x == null)
                             return;

                         if (ViewModel.ProjectMembers?.Any() == true)
                         {
                             var index = ViewModel.ProjectMembers.ToList().FindIndex(c => c.UserId == x.UserId);

                             Members.SetSelection(index + 1);
                         }
                    });

            // Rebuilds the spinner adapter whenever the member list is replaced.
            ViewModel.WhenAnyValue(x => x.ProjectMembers)
                .Subscribe(x =>
                {
                    LoadMembers();
                });

            // DateTime.MinValue marks an unset due date, so the field is blanked instead of
            // showing that date.
            ViewModel.WhenAnyValue(x => x.Task.DueDate)
                .Subscribe(x =>
                {
                    if (x.Date == DateTime.MinValue.Date)
                    {
                        TaskDueDate.Text = "";
                    }
                });

            // Once Init finishes, the spinner is filled again so it shows the loaded members and
            // the current delegate.
            await ViewModel.Init(new Guid(id));

            LoadMembers();

            // A task can only be saved with a due date of today or later, so a past date must be
            // changed before Save succeeds.
            _validation.AddValidation(TaskDueDate, x => ViewModel.Task.DueDate >= DateTime.Today, GetString(Resource.String.validation_due_date));

            // Status is read from the radio buttons at save time, overriding the bound value, and
            // LastUpdated is stamped with local time.
            Save.Click += async (src, ev) =>
            {
                if (_validation.IsValid())
                {
                    ViewModel.Task.Status = GetTaskStatus();
                    ViewModel.Task.LastUpdated = DateTime.Now;

                    await ViewModel.SaveAsync.Execute();
                }
            };

            // Only a true result closes the form; a false emission leaves it open.
            ViewModel.OnTaskSaved.Where(x => x)
                                 .Subscribe(x => Finish());

            // From here on, spinner selections write into Task.DelegatedTo.
            ViewModel.Loaded = true;
        }

	    /// <summary>
	    /// Dismisses any loading overlay and drops the dialog reference, so later _dialog?. calls
	    /// do nothing.
	    /// </summary>
	    protected override void OnDestroy()
		{
			if (_dialog != null)
			{
				_dialog.HideLoading();
				_dialog = null;
			}

			base.OnDestroy();
		}

	    /// <summary>
	    /// The resources menu item is shown only while the task has at least one image or video.
	    /// </summary>
	    void UpdateMenu()
	    {
            if (ViewModel.Task.Images.Any() || ViewModel.Task.Videos.Any())
                _multiMediaMenuItem.SetVisible(true);
            else
                _multiMediaMenuItem.SetVisible(false);
        }

        /// <summary>
        /// If the view model lost its task, for example when state is restored, the task is loaded
        /// again from the same intent extra.
        /// </summary>
        protected override async void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            if(ViewModel.Task == null)
            {
                var id = Intent.GetStringExtra("TaskId");

                await ViewModel.Init(new Guid(id));
            }
        }

        /// <summary>
        /// userId stays -1 when there is no delegate, so no selection is made. The adapter lists
        /// "First Last" names after a "Select Member" entry at position 0.
        /// </summary>
        void LoadMembers()
        {
            var userId = -1;

            if (ViewModel.Task != null)
            {
                if (ViewModel.Task.DelegatedTo != null)
                {
                    userId = ViewModel.Task.DelegatedTo.UserId;
                }
            }

            var list = ViewModel.ProjectMembers.Select(c => c.FirstName + " " + c.LastName).ToList();

            list.Insert(0, "Select Member");

            Members.Adapter = new ArrayAdapter<string>(this, Resource.Layout.SpinnerItem, list.ToArray());

            if (userId > 0)
            {
                var index = ViewModel.ProjectMembers.ToList().FindIndex(c => c.UserId == userId);

                Members.SetSelection(index + 1);
            }
        }

        /// <summary>
        /// Repeats the reload done on restore for the case where the activity resumes without a
        /// loaded task.
        /// </summary>
        protected override async void OnResume()
	    {
	        base.OnResume();

	        if (ViewModel.Task == null)
	        {
	            var id = Intent.GetStringExtra("TaskId");

	            await ViewModel.Init(new Guid(id));
	        }
	    }

        /// <summary>
        /// Loads the task named by the TaskId extra, the same step OnResume and
        /// OnRestoreInstanceState take when Task is null.
        /// </summary>
        async System.Threading.Tasks.Task LoadTaskAsync()
        {
            var id = Intent.GetStringExtra("TaskId");

            await ViewModel.Init(new Guid(id));
        }

	    /// <summary>
	    /// Position 0 is the placeholder and clears the delegate. Any other position is shifted
	    /// down by one to index ProjectMembers; position 1, for example, picks the first member.
	    /// </summary>
	    void Members_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
	    {
            if (!ViewModel.Loaded)
                return;

			if (e.Position == 0)
			{
				ViewModel.Task.DelegatedTo = null;

				return;
			}

			var member = ViewModel.ProjectMembers.ElementAt(e.Position - 1);

			ViewModel.Task.DelegatedTo = member;            
	    }

        /// <summary>
        /// The inflated resources item is kept so UpdateMenu can show or hide it after media
        /// changes.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.TaskFormActivityMenu, menu);

            _multiMediaMenuItem = menu.FindItem(Resource.Id.action_resource);

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Handles three items. The resources item opens the media screen, the save item opens the
        /// attachment action sheet (it does not save the task), and Home finishes the activity.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_resource)
            {
                var intent = new Intent(this, typeof(TaskResourcesActivity));

                Navigation.SetFrom(intent, "TaskFormActivity");

                intent.PutExtra("TaskId", ViewModel.Task.Id.ToString());
                // Launched with MEDIA_CODE so OnActivityResult reloads the task's media on return.
                StartActivityForResult(intent, MEDIA_CODE);
            }
            else if (item.ItemId == Resource.Id.action_save)
            {
                _dialog?.ActionSheet(ConfigureAttachmentCommands());
            }
            else if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
            }

            return base.OnOptionsItemSelected(item);
        }


        /// <summary>
        /// The MEDIA_CODE reload runs before the result check, so it happens even when the media
        /// screen returns without Ok. The image and video branches run only on Ok.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Back from the media screen: the task takes its media as that screen left them, so
            // Save keeps their renames and deletions.
            if (requestCode == MEDIA_CODE)
            {
                var stored = await _registry.GetTaskAsync(ViewModel.Task.Id);
                // If the task is not found in the registry, the in-memory images and videos are
                // left as they were.
                if (stored.IsFound)
                {
                    ViewModel.Task.Images = stored.Item.Images;
                    ViewModel.Task.Videos = stored.Item.Videos;
                }
            }

            if (resultCode == Result.Ok)
            {
                if (requestCode == PICK_IMAGE_CODE)
                {
                    TaskImage.Visibility = ViewStates.Visible;

                    // The id is generated up front and also names the saved file, media_<id>.jpg.
                    var image = new Image
                    {
                        Id = Guid.NewGuid(),
                        IsLocal = true
                    };

                    // The dialog acts only on a non-blank title. Pressing save with an empty title
                    // leaves the dialog open with nothing stored.
                    var dialogLayout = SetupDialog(GetString(Resource.String.dialog_task_form_image_label), GetString(Resource.String.dialog_task_form_image_title), async (title, description, tags, dlg) =>
                    {
                        if (!string.IsNullOrWhiteSpace(title))
                        {
                            image.Name = title;
                            image.Description = description;
                            image.Tag = tags;

                            try
                            {
                                Bitmap bmp = null;

                                // Camera capture without an output URI returns a thumbnail bitmap
                                // in the "data" extra, while a gallery pick returns a content URI
                                // that is decoded here.
                                if (data.Data == null)
                                {
                                    bmp = (Bitmap)data.Extras.Get("data");
                                }
                                else
                                {
                                    bmp = BitmapFactory.DecodeStream(this.ContentResolver.OpenInputStream(data.Data));
                                }

                                // The bitmap is resized to the 320 by 200 arguments and then
                                // written as a JPEG at quality 100 into the pictures folder.
                                bmp = FileUtils.ResizeBitmap(bmp, 320, 200);

                                var filePath = System.IO.Path.Combine(FileUtils.GetPicturesFolder(this).Path, "media_" + image.Id.ToString() + ".jpg");

                                FileUtils.ExportBitmapAsJpeg(bmp, filePath, 100);

                                image.Path = filePath;

                                // The image is added and the task saved immediately, with status
                                // taken from the radio buttons, so the media persists without
                                // pressing the form's Save.
                                ViewModel.Task.AddOrUpdateImage(image);

                                ViewModel.Task.Status = GetTaskStatus();

                                await ViewModel.SaveTaskAsync();

                                dlg.Cancel();

                                _dialog?.ShowSuccess("Image Added");

                                UpdateMenu();
                            }
                            catch (Exception ex)
                            {
                                _dialog?.ShowError(ex.Message);
                                dlg.Cancel();
                            }
                        }
                    });

                    dialogLayout.Show();
                }

                if (requestCode == PICK_VIDEO_CODE)
                {
                    TaskVideo.Visibility = ViewStates.Visible;
                    TaskVideo.SetVideoURI(data.Data);

                    // Path is resolved from the returned content URI and may be null, which the
                    // save callback checks.
                    var video = new Video
                    {
                        Id = Guid.NewGuid(),
                        Path = FileUtils.GetFilePath(this, data.Data),
                        IsLocal = true
                    };

                    var dialog = SetupDialog(GetString(Resource.String.dialog_task_form_video_label), GetString(Resource.String.dialog_task_form_video_title), async (title, description, tags, dlg) =>
                    {
                        if (!string.IsNullOrWhiteSpace(title))
                        {
                            video.Name = title;
                            video.Description = description;
                            video.Tag = tags;

                            // The video is copied into the videos folder as media_<id>.mp4. If the
                            // copy fails (no path, missing file or an I/O error), the video keeps
                            // its original path.
                            var file = video.Path == null ? null : new Java.IO.File(video.Path);

                            var filePath = System.IO.Path.Combine(FileUtils.GetVideosFolder(this).Path, "media_" + video.Id.ToString() + ".mp4");

                            var exists = file != null && file.Exists();

                            var status = MoveFile(file, filePath);

                            if (status)
                            {
                                video.Path = filePath;
                            }

                            ViewModel.Task.AddOrUpdateVideo(video);

                            ViewModel.Task.Status = GetTaskStatus();

                            await ViewModel.SaveTaskAsync();

                            dlg.Cancel();

                            _dialog?.ShowSuccess("Video Added");

                            UpdateMenu();
                        }
                    });

                    dialog.Show();
                }
            }
        }

        /// <summary>
        /// Builds the tagging dialog. Cancel hides it, and Save hands the current title,
        /// description and tags plus the dialog to onSave, which decides whether to close it.
        /// </summary>
        private Dialog SetupDialog(string label, string title, Action<string, string, string, Dialog> onSave)
        {
            var dialog = new Dialog(this);

            dialog.SetContentView(Resource.Layout.DialogImageTaggingView);

            var txtLabel = dialog.FindViewById<TextView>(Resource.Id.txtDialogLabel);
            var txtTitle = dialog.FindViewById<EditText>(Resource.Id.txtDialogTitle);
            var txtDescription = dialog.FindViewById<EditText>(Resource.Id.txtDialogDescription);
            var txtTags = dialog.FindViewById<EditText>(Resource.Id.txtDialogTags);
            var btnSave = (Button)dialog.FindViewById(Resource.Id.btnDialogSave);
            var btnCancel = (Button)dialog.FindViewById(Resource.Id.btnDialogCancel);

            txtLabel.Text = label;

            dialog.SetTitle(title);

            btnCancel.Click += (src, ev) => { dialog.Hide(); };

            btnSave.Click += (src, ev) =>
                             {
                                 onSave?.Invoke(txtTitle.Text, txtDescription.Text, txtTags.Text, dialog);
                             };

            return dialog;
        }

        /// <summary>
        /// Copies by reading the whole source into memory and writing it to newPath, replacing any
        /// existing file; the source file is left in place. Returns false for a null or missing
        /// file, a blank path, or any exception.
        /// </summary>
        private bool MoveFile(Java.IO.File file, string newPath)
        {
            if (file == null || file.Exists() == false || string.IsNullOrWhiteSpace(newPath))
                return false;

            try
            {
                var bytes = FileUtils.GetBytes(new FileInputStream(file));

                using (FileStream fs = new FileStream(newPath, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(bytes, 0, bytes.Length);
                }

                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Completed takes precedence over Delegated, and Active is the result when neither is
        /// checked; TaskStatusMap turns the type into a TaskStatus.
        /// </summary>
        TaskStatus GetTaskStatus()
        {
            var type = TaskStatusType.Active;

            if (Completed.Checked)
                type = TaskStatusType.Completed;
            else if (Delegated.Checked)
                type = TaskStatusType.Delegated;

            return TaskStatusMap.Convert(type);
        }

        /// <summary>
        /// The first sheet only chooses image or video; each option opens a second sheet that
        /// chooses the source.
        /// </summary>
        ActionSheetConfig ConfigureAttachmentCommands()
        {
            var config = new ActionSheetConfig();

            config.SetCancel(GetString(Resource.String.cancel), null);

            var imageOption = new ActionSheetOption(GetString(Resource.String.saveImageAs), () =>
            {
                _dialog?.ActionSheet(ConfigureImageOptions());
            });

            config.Options.Add(imageOption);

            var videoOption = new ActionSheetOption(GetString(Resource.String.saveVideoAs), () =>
            {
                _dialog?.ActionSheet(ConfigureVideoOptions());
            });

            config.Options.Add(videoOption);

            return config;
        }

        ActionSheetConfig ConfigureImageOptions()
        {
            var config = new ActionSheetConfig();

            config.SetCancel(GetString(Resource.String.cancel), null);

            // Offered only when some app can handle capture. Camera permission is requested if not
            // already granted, and a denial shows an alert and launches nothing.
            var takeImageOption = new ActionSheetOption(GetString(Resource.String.saveAsImage_takePhoto), async () =>
            {
                var intent = new Intent(MediaStore.ActionImageCapture);

                if (intent.ResolveActivity(PackageManager) != null)
                {
                    if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera) != PermissionStatus.Granted)
                    {
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);

                        if (results[Permission.Camera] != PermissionStatus.Granted)
                        {
                            _dialog?.Alert("Sorry, we cannot access your camera");

                            return;
                        }
                    }

                    StartActivityForResult(intent, PICK_IMAGE_CODE);
                }
            });

            config.Options.Add(takeImageOption);

            // Picks an existing image through a system chooser over ACTION_GET_CONTENT; no
            // permission check is made on this path.
            var selectImageOption = new ActionSheetOption(GetString(Resource.String.saveAsImage_fromRepo), () =>
            {
                var intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(Intent.CreateChooser(intent, "Select photo"), PICK_IMAGE_CODE);
            });

            config.Options.Add(selectImageOption);

            return config;
        }

        ActionSheetConfig ConfigureVideoOptions()
        {
            var config = new ActionSheetConfig();

            config.SetCancel(GetString(Resource.String.cancel), null);

            var videoTakeOption = new ActionSheetOption(GetString(Resource.String.saveAsVideo_takeVideo), async () =>
            {
                var intent = new Intent(MediaStore.ActionVideoCapture);
                // Recording is limited to 10 seconds, since the duration extra is in seconds.
                intent.PutExtra(MediaStore.ExtraDurationLimit, 10);

                if (intent.ResolveActivity(PackageManager) != null)
                {
                    if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera) != PermissionStatus.Granted)
                    {
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);

                        if (results[Permission.Camera] != PermissionStatus.Granted)
                        {
                            _dialog?.Alert("Sorry, we cannot access your camera");

                            return;
                        }
                    }

                    StartActivityForResult(intent, PICK_VIDEO_CODE);
                }
            });

            config.Options.Add(videoTakeOption);

            var videoSelectOption = new ActionSheetOption(GetString(Resource.String.saveAsVideo_fromRepo), () =>
            {
                var intent = new Intent();
                intent.SetType("video/*");
                intent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(Intent.CreateChooser(intent, "Select video"), PICK_VIDEO_CODE);
            });

            config.Options.Add(videoSelectOption);

            return config;
        }

        /// <summary>
        /// These view properties are filled by WireUpControls in OnCreate, which matches each
        /// property name to a view id in the layout.
        /// </summary>
        public TextView TaskProjectLabel { get; set; }
        public TextView TaskTitleLabel { get; set; }
        public TextView TaskDescriptionLabel { get; set; }
        public TextView TaskTagsLabel { get; set; }

        public TextView TaskProject { get; set; }
        public EditText TaskTitle { get; set; }
        public EditText TaskDescription { get; set; }
        public EditText TaskDueDate { get; set; }
        public EditText TaskTags { get; set; }
        public Spinner Members { get; set; }
        public RadioButton Active { get; set; }
        public RadioButton Delegated { get; set; }
        public RadioButton Completed { get; set; }
        public ImageView TaskImage { get; set; }
        public VideoView TaskVideo { get; set; }
        public Button Save { get; set; }
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
    }
}
