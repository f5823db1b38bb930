/*
 * Shows one task's images and videos in two grids, and lets the user view, edit, remove or queue
 * each item through an action sheet. OnCreate builds the view model, rebinds the grids whenever
 * its Task changes, and loads the task whose id comes from the intent. Only after that load does
 * it subscribe to the refresh outcome streams. The refresh menu item starts RefreshAsync, and a
 * true OnTaskRefreshed triggers SaveImagesAndVideos, which writes media not yet known locally to
 * files, saves the task and rebinds both grids. Click handlers and action sheet options all read
 * ViewModel.Task, so grid positions and item ids resolve against that shared list.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Acr.UserDialogs;
using Footprints.Android.Adapters;
using Footprints.Android.Tasks.Adapters;
using Footprints.Android.Utils;
using Footprints.Core;
using Footprints.Core.Offline;
using Footprints.Core.Projects;
using Footprints.Core.Projects.ViewModels;
using Footprints.Payload;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Splat;

namespace Footprints.Android.Tasks
{
    /// <summary>
    /// The activity is fixed to portrait orientation.
    /// </summary>
    [Activity(ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class TaskResourcesActivity : ReactiveActionBarActivity<TaskDetailsViewModel>
    {
        /// <summary>
        /// ImageGrid, VideoGrid and Toolbar are filled by WireUpControls in OnCreate, which matches
        /// these property names to view ids in the TaskResources layout.
        /// </summary>
        public GridView ImageGrid { get; set; }
        public GridView VideoGrid { get; set; }
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }

        /// <summary>
        /// These services are resolved once in the constructor. _dialog is set to null in
        /// OnDestroy, which is why every dialog call uses the null-conditional operator.
        /// </summary>
        IUserDialogs _dialog;
        TaskRegistry _registry;
        PendingActionExecutor _executor;
        Sensors _sensors;

        public TaskResourcesActivity()
        {
            _dialog = Locator.Current.GetService<IUserDialogs>();
            _registry = Locator.Current.GetService<TaskRegistry>();
            _executor = Locator.Current.GetService<PendingActionExecutor>();
            _sensors = Locator.Current.GetService<Sensors>();
        }

        /// <summary>
        /// Async void fits the Android lifecycle signature. Because of the await on LoadAsync, the
        /// refresh-related subscriptions below are attached only after the initial load finishes.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.TaskResources);
            // Must run after SetContentView so that the views it looks up already exist.
            this.WireUpControls();

            ViewModel = new TaskDetailsViewModel(_registry, _sensors, MainApplication.CurrentUser);

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.capture_task_media);
            // The up arrow is offered only when the activity was opened from one of these two
            // screens. A tap on it is handled in OnOptionsItemSelected by calling Finish.
            if (Navigation.IsFrom(Intent, "TaskFormActivity", "TaskDetailsActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            // The TaskId extra must be a Guid string. The Guid constructor throws when it is null
            // or badly formatted.
            var taskId = Intent.GetStringExtra("TaskId");

            // Subscribed before LoadAsync, so the grids are bound as soon as the loaded Task is
            // set and rebound on every later Task replacement.
            ViewModel.WhenAnyValue(x => x.Task)
                     .Subscribe(x =>
                     {
                         if (x != null)
                         {
                             var imageAdapter = new ImageListAdapter(this, x.Images.ToList());
                             ImageGrid.Adapter = imageAdapter;
                             // Removing the handler before adding it keeps exactly one
                             // subscription. Without this, each Task change would stack another
                             // handler, and one tap would open several action sheets.
                             ImageGrid.ItemClick -= ImageGrid_ItemClick;
                             ImageGrid.ItemClick += ImageGrid_ItemClick;
                             var videoAdapter = new VideoListAdapter(this, x.Videos.ToList());
                             VideoGrid.Adapter = videoAdapter;
                             VideoGrid.ItemClick -= VideoGrid_ItemClick;
                             VideoGrid.ItemClick += VideoGrid_ItemClick;
                         }
                     });

            await ViewModel.LoadAsync(new Guid(taskId));

            // A true value means the refresh produced new task data. The finally block hides the
            // spinner shown by the refresh menu item, whether or not saving succeeded.
            ViewModel.OnTaskRefreshed
                     .Where(x => x == true)
                     .Subscribe(async x =>
                     {
                         // There is new information
                         // Get the images and save them
                         try
                         {
                             await SaveImagesAndVideos();
                         }
                         catch (Exception ex)
                         {
                             _dialog?.ShowError(ex.Message, 3000);
                         }
                         finally
                         {
                             _dialog?.HideLoading();
                         }
                     });

            // Null and empty messages are filtered out. Any other text hides the spinner and is
            // shown as an error alert.
            ViewModel.OnRefreshMessage
                     .Where(x => x != null)
                     .Subscribe(x =>
                     {
                         if (x != "")
                         {
                             _dialog?.HideLoading();
                             _dialog?.Alert(x, GetString(Resource.String.error), null);
                         }
                     });

            // This is the no-connectivity outcome of a refresh: the spinner is hidden and an
            // explanatory alert is shown.
            ViewModel.OnNoConnection
                     .Where(x => x == true)
                     .Subscribe(x =>
                     {
                         _dialog?.HideLoading();
                         _dialog?.Alert(GetString(Resource.String.full_connection_required), GetString(Resource.String.no_connectivity), null);
                     });
        }



        /// <summary>
        /// Hides any spinner still showing so it does not outlive the activity. Clearing the field
        /// afterwards makes later dialog calls from still-active subscriptions do nothing.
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
        /// Merges RefreshedTask into Task by id. Example: Task holds image A, RefreshedTask holds A
        /// and B. Only B gets a new record and a media_{B.Id}.png file. A keeps its current
        /// metadata and path.
        /// </summary>
        async Task SaveImagesAndVideos()
        {
            // There is nothing to merge when no refreshed copy exists.
            if (ViewModel.RefreshedTask == null) return;

            var dataPath = this.ApplicationInfo.DataDir;
            var picturesFolder = FileUtils.GetPicturesFolder(this);
            var videosFolder = FileUtils.GetVideosFolder(this);

            // Falls back to the app's private data directory when no pictures folder is available.
            if (picturesFolder == null)
                picturesFolder = new Java.IO.File(dataPath);

            foreach (var img in ViewModel.RefreshedTask.Images)
            {
                // Save the image if it doesn't already exist
                var imageItem = ViewModel.Task.Images.FirstOrDefault(c => c.Id == img.Id);
                if (imageItem == null)
                {
                    imageItem = new Footprints.Payload.Image
                    {
                        Id = img.Id,
                        Name = img.Name,
                        Description = img.Description,
                        Tag = img.Tag
                    };

                    // The file name is derived only from the id, so the same media always maps to
                    // the same file.
                    var imgFilename = $"media_{img.Id}.png";
                    var cachedImgFile = Path.Combine(picturesFolder.Path, imgFilename);

                    if (cachedImgFile != null)
                    {
                        var file = new Java.IO.File(cachedImgFile);
                        // An existing file is reused without being rewritten. Its path is still
                        // recorded, and the record is still added below.
                        if (file == null || !file.Exists())
                        {
                            // Start a file stream and write the image to the phone
                            using (var fs = new FileStream(cachedImgFile, FileMode.Create, FileAccess.Write))
                            {
                                // The whole byte array is written in one call. FileMode.Create is
                                // reached only when the file is missing.
                                fs.Write(img.Content, 0, img.Content.Length);
                            }
                        }

                        // Update the path
                        imageItem.Path = cachedImgFile;

                        // Update the task
                        ViewModel.Task.AddOrUpdateImage(imageItem);
                    }
                }
            }

            // Videos use the same data-directory fallback as images.
            if (videosFolder == null)
                videosFolder = new Java.IO.File(dataPath);

            foreach (var vid in ViewModel.RefreshedTask.Videos)
            {
                // Save the video if it doesn't already exist
                var videoItem = ViewModel.Task.Videos.FirstOrDefault(c => c.Id == vid.Id);
                if (videoItem == null)
                {
                    videoItem = new Footprints.Payload.Video
                    {
                        Id = vid.Id,
                        Name = vid.Name,
                        Description = vid.Description,
                        Tag = vid.Tag
                    };

                    // Videos are stored with an .mp4 extension, using the same id-based naming as
                    // images.
                    var vidFilename = $"media_{vid.Id}.mp4";
                    var cachedVidFile = Path.Combine(videosFolder.Path, vidFilename);

                    if (cachedVidFile != null)
                    {
                        var file = new Java.IO.File(cachedVidFile);
                        if (file == null || !file.Exists())
                        {
                            // Start a file stream and write the video to the phone
                            using (var fs = new FileStream(cachedVidFile, FileMode.Create, FileAccess.Write))
                            {
                                fs.Write(vid.Content, 0, vid.Content.Length);
                            }
                        }

                        // Update the path
                        videoItem.Path = cachedVidFile;

                        // Update the task
                        ViewModel.Task.AddOrUpdateVideo(videoItem);
                    }
                }
            }

            // SaveAsync persists the merged task. The grids must then be rebuilt, because each
            // adapter holds a ToList snapshot that does not see later changes to Task.
            if (picturesFolder != null || videosFolder != null)
            {
                await ViewModel.SaveAsync();

                LoadImages();
                LoadVideos();
            }
        }

        /// <summary>
        /// Rebuilds the image adapter from the current Task.Images, with the same single-handler
        /// rewiring as OnCreate. LoadVideos does the same for videos.
        /// </summary>
        void LoadImages()
        {
            if (ViewModel.Task != null)
            {
                var imageAdapter = new ImageListAdapter(this, ViewModel.Task.Images.ToList());
                ImageGrid.Adapter = imageAdapter;
                ImageGrid.ItemClick -= ImageGrid_ItemClick;
                ImageGrid.ItemClick += ImageGrid_ItemClick;
            }
        }

        void LoadVideos()
        {
            if (ViewModel.Task != null)
            {
                var videoAdapter = new VideoListAdapter(this, ViewModel.Task.Videos.ToList());
                VideoGrid.Adapter = videoAdapter;
                VideoGrid.ItemClick -= VideoGrid_ItemClick;
                VideoGrid.ItemClick += VideoGrid_ItemClick;
            }
        }

        /// <summary>
        /// The clicked position indexes straight into Task.Videos. This matches the grid because
        /// the adapter was built from the same sequence in the same order.
        /// </summary>
        void VideoGrid_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var item = ViewModel.Task.Videos.ElementAt(e.Position);
            if (item != null)
                _dialog?.ActionSheet(ConfigureVideoOptions(item.Id));
        }

        void ImageGrid_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var item = ViewModel.Task.Images.ElementAt(e.Position);
            if (item != null)
                _dialog?.ActionSheet(ConfigureImageOptions(item.Id));
        }

        /// <summary>
        /// Adds the refresh action from the RefreshMenu resource.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.RefreshMenu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // RefreshAsync is not awaited. The spinner shown here is hidden by the
            // OnTaskRefreshed, OnRefreshMessage or OnNoConnection subscriptions set up in
            // OnCreate.
            if (item.ItemId == Resource.Id.action_refresh)
            {
                _dialog?.ShowLoading(GetString(Resource.String.refreshing_latest));
                ViewModel.RefreshAsync();
            }

            else if (item.ItemId == global::Android.Resource.Id.Home)
                Finish();


            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Builds a sheet with Cancel and four options for one image. Each option looks the image
        /// up again by imageId when tapped, so it acts on the current Task contents and not on a
        /// copy taken when the sheet was built.
        /// </summary>
        ActionSheetConfig ConfigureImageOptions(Guid imageId)
        {
            var config = new ActionSheetConfig();
            config.SetCancel(GetString(Resource.String.cancel));

            config.Options.Add(new ActionSheetOption(
                GetString(Resource.String.view_image),
                () =>
                {
                    // Hands the stored file path to any app that can display images, through an
                    // ACTION_VIEW intent with a file Uri.
                    var img = ViewModel.Task.Images.FirstOrDefault(c => c.Id == imageId);

                    Intent i = new Intent(Intent.ActionView);
                    Java.IO.File file = new Java.IO.File(img.Path);
                    i.SetDataAndType(global::Android.Net.Uri.FromFile(file), "image/*");
                    StartActivity(i);
                })
            );


            config.Options.Add(new ActionSheetOption(
                GetString(Resource.String.edit_image_title),
                () => {
					try
					{
                        // The onSave callback ignores a blank name. Otherwise it updates the
                        // record, saves, rebinds the grid and shows a brief success message.
                        var imageItem = ViewModel.Task.Images.FirstOrDefault(c => c.Id == imageId);
						Func<String, String, String, Task> onSave = async (name, desc, tag) =>
						{
							if (!String.IsNullOrWhiteSpace(name))
							{
								imageItem.Name = name;
								imageItem.Description = desc;
								imageItem.Tag = tag;
								ViewModel.Task.AddOrUpdateImage(imageItem);

								var res = await ViewModel.SaveAsync();

								LoadImages();
								_dialog?.ShowSuccess("Image Updated", 1000);
							}
						};

                        DisplayEditDialog(imageItem.Name, imageItem.Description, imageItem.Tag, Resource.String.image_title, Resource.String.edit_image_title, onSave);
					}
					catch (Exception ex)
					{

					}
				}
            ));

            // Deletes the file at the stored path. If that fails, it tries a file with the same
            // name in the public Pictures directory. The record is then removed whatever the file
            // outcome was, and the grid is rebuilt only if the save reports IsTrue.
            config.Options.Add(new ActionSheetOption(
                GetString(Resource.String.delete_image),
                async () => 
                {
                    try
                    {

                        var img = ViewModel.Task.Images.FirstOrDefault(x => x.Id == imageId);

                        Java.IO.File picturesFolder = new Java.IO.File(img.Path);

                        var res = picturesFolder.Delete();
                        if(res == false) {
                            var newFile = new Java.IO.File(FileUtils.GetPublicExternalDirectory("Pictures"), picturesFolder.Name);

                            if(newFile.Exists())
                                res = newFile.Delete();
                        }

                        ViewModel.Task.DeleteImage(imageId);
                        var saveRes = await ViewModel.SaveAsync();

                        if(saveRes.IsTrue)
                            LoadImages();
                    }
                    catch (Exception ex)
                    {

                    }
                })
            );

            // Queues the image for upload instead of deleting anything. The file bytes and
            // metadata, with nulls replaced by empty strings, are serialized to JSON as the
            // payload of an UpdateTaskMedia pending action. A missing file shows an error, and
            // nothing is queued.
            config.Options.Add(new ActionSheetOption(
                GetString(Resource.String.delete),
                async () =>
                {
                    try
                    {
                        var img = ViewModel.Task.Images.FirstOrDefault(x => x.Id == imageId);

                        Java.IO.File picturesFolder = new Java.IO.File(img.Path);

                        if (!picturesFolder.Exists()) {
                            _dialog?.ShowError("File Not Found", 3000);
                            return;
                        }

                        // The whole file is read into memory to become the Content of the payload.
                        byte[] bytes = FileUtils.GetBytes(new Java.IO.FileInputStream(picturesFolder));

                        var taskMedia = new Footprints.Payload.REST.TaskMedia
                        {
                            Id = img.Id,
                            Type = Footprints.Payload.REST.MediaType.Image,
                            Content = bytes,
                            TaskId = ViewModel.Task.Id,
                            Name = img.Name ?? "",
                            Description = img.Description ?? "",
                            Tag = img.Tag ?? "",
                            FileName = picturesFolder.Name ?? "",
                        };

                        var pendingAction = new PendingAction
                        {
                            Type = PendingActionType.UpdateTaskMedia,
                            DateCreated = DateTime.UtcNow,
                            Payload = JsonConvert.SerializeObject(taskMedia)
                        };

                        // Log the action
                        await _executor.AppendAsync(pendingAction);
                    }
                    catch (Exception ex) {
                        _dialog?.ShowError(ex.Message, 3000);
                    }
                })
            );

            return config;
        }

        /// <summary>
        /// Builds the same four-option sheet for one video. The differences are the view intent,
        /// the folder check on delete and the Video media type.
        /// </summary>
        ActionSheetConfig ConfigureVideoOptions(Guid videoId)
        {
            var config = new ActionSheetConfig();
            config.SetCancel(GetString(Resource.String.cancel));

            config.Options.Add(new ActionSheetOption(
                GetString(Resource.String.view_video),
                () =>
                {
                    var img = ViewModel.Task.Videos.FirstOrDefault(c => c.Id == videoId);

                    Intent i = new Intent(Intent.ActionView);
                    // The path is parsed as a Uri; a path without a scheme is wrapped in a file Uri.
                    var uri = global::Android.Net.Uri.Parse(img.Path);
                    // Paths written by SaveImagesAndVideos, such as a data-directory path ending
                    // in media_{id}.mp4, have no scheme and take this branch.
                    if (uri.Scheme == null)
                        uri = global::Android.Net.Uri.FromFile(new Java.IO.File(img.Path));
                    i.SetDataAndType(uri, "video/*");
                    StartActivity(i);
                })
            );


            config.Options.Add(new ActionSheetOption(
                GetString(Resource.String.edit_video_title),
                () => {
					try
					{
						var videoItem = ViewModel.Task.Videos.FirstOrDefault(c => c.Id == videoId);
						Func<String, String, String, Task> onSave = async (name, desc, tag) =>
						{
							if (!String.IsNullOrWhiteSpace(name))
							{
								videoItem.Name = name;
								videoItem.Description = desc;
								videoItem.Tag = tag;
								ViewModel.Task.AddOrUpdateVideo(videoItem);

								var res = await ViewModel.SaveAsync();

								LoadVideos();
								_dialog?.ShowSuccess("Video Updated", 1000);
							}
						};

						DisplayEditDialog(videoItem.Name, videoItem.Description, videoItem.Tag, Resource.String.video_title, Resource.String.edit_video_title, onSave);
					}
					catch (Exception ex)
					{

					}

				}
            ));

            // The file is removed only if it exists and its parent path contains the videos folder
            // path. Otherwise only the record is removed. A failed delete falls back to the same
            // name in the public Movies directory.
            config.Options.Add(new ActionSheetOption(
                GetString(Resource.String.delete_video),
                async () => 
                {
                    try
                    {

                        var vid = ViewModel.Task.Videos.FirstOrDefault(x => x.Id == videoId);

                        Java.IO.File picturesFolder = new Java.IO.File(vid.Path);
                        var videosFolder = FileUtils.GetVideosFolder(this);

                        if (picturesFolder.Exists())
                        {
                            // This is a substring test. A parent such as the videos folder plus
                            // "/sub" also passes.
                            if (picturesFolder.Parent.Contains(videosFolder.Path)) {
                                var res = picturesFolder.Delete();
                                if (res == false)
                                {
                                    var newFile = new Java.IO.File(FileUtils.GetPublicExternalDirectory("Movies"), picturesFolder.Name);

                                    if (newFile.Exists())
                                        res = newFile.Delete();
                                }
                            }
                        }

                        // The record is removed and saved regardless of whether any file was
                        // deleted, and the grid is rebuilt only on a successful save.
                        ViewModel.Task.DeleteVideo(videoId);
                        var saveRes = await ViewModel.SaveAsync();

                        if (saveRes.IsTrue)
                            LoadVideos();
                    }
                    catch (Exception ex)
                    {

                    }
                })
            );

            // Queues the video as an UpdateTaskMedia pending action, exactly as the image variant
            // does but with the Video media type.
            config.Options.Add(new ActionSheetOption(
                GetString(Resource.String.delete),
                async () =>
                {
                    try
                    {
                        var img = ViewModel.Task.Videos.FirstOrDefault(x => x.Id == videoId);

                        Java.IO.File picturesFolder = new Java.IO.File(img.Path);

                        if (!picturesFolder.Exists()) {
                            _dialog?.ShowError("File Not Found", 3000);
                            return;
                        }

                        byte[] bytes = FileUtils.GetBytes(new Java.IO.FileInputStream(picturesFolder));

                            var taskMedia = new Footprints.Payload.REST.TaskMedia
                            {
                                Id = img.Id,
                                Type = Footprints.Payload.REST.MediaType.Video,
                                Content = bytes,
                                TaskId = ViewModel.Task.Id,
                                Name = img.Name ?? "",
                                Description = img.Description ?? "",
                                Tag = img.Tag ?? "",
                                FileName = picturesFolder.Name ?? "",
                            };

							var pendingAction = new PendingAction
							{
								Type = PendingActionType.UpdateTaskMedia,
								DateCreated = DateTime.UtcNow,
								Payload = JsonConvert.SerializeObject(taskMedia)
							};

							// Log the action
							await _executor.AppendAsync(pendingAction);
						}
                    catch (Exception ex) {
                        _dialog?.ShowError(ex.Message, 3000);
                    }
                })
            );

            return config;
        }

        /// <summary>
        /// Shows a fresh EditMedia dialog pre-filled with the current values. titleLabel and header
        /// are string resource ids. Save awaits onSave and then closes the dialog, even when onSave
        /// ignored a blank name. Cancel just hides it.
        /// </summary>
        void DisplayEditDialog(String title, String desc, String tag, int titleLabel, int header, Func<String, String, String, Task> onSave)
        {
            var editDialog = new Dialog(this);
            editDialog.SetContentView(Resource.Layout.EditMedia);

            var titleTextField = editDialog.FindViewById<TextView>(Resource.Id.lblTitleEditMedia);
            var titleValueField = editDialog.FindViewById<EditText>(Resource.Id.txtTitleEditMedia);
            var descriptionField = editDialog.FindViewById<EditText>(Resource.Id.txtDescMedia);
            var tagField = editDialog.FindViewById<EditText>(Resource.Id.txtTagMedia);
            var saveButton = (Button)editDialog.FindViewById(Resource.Id.btnEditMediaOk);
            var cancelButton = (Button)editDialog.FindViewById(Resource.Id.btnEditMediaCancel);
            cancelButton.Click += (src, ev) =>
            {
                editDialog.Hide();
            };

            // Sets the field label and the dialog header from the caller's resource ids before the
            // current values are filled in.
            titleTextField.Text = GetString(titleLabel);
            editDialog.SetTitle(header);
            titleValueField.Text = title;
            descriptionField.Text = desc;
            tagField.Text = tag;
            saveButton.Click += async (src, ev) =>
            {
                // The dialog stays open until the awaited save and grid rebind complete.
                await onSave(titleValueField.Text, descriptionField.Text, tagField.Text);
                editDialog.Cancel();
            };
            editDialog.Show();
        }
    }
}
