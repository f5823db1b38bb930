/*
 * Displays one project's media in a grid and offers per-item actions to view, delete or queue the
 * item for upload. OnCreate reads the project id from the intent and subscribes to the view
 * model's Project, so every non-null project with media rebuilds the grid adapter. It then
 * initialises the view model with that id. Tapping a cell opens an action sheet whose choices look
 * the item up again by id in the current media list. Deleting saves the project before touching
 * the file, and submitting serialises the item into a pending upload action handed to the
 * executor.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Footprints.Android.Projects.Adapters;
using Footprints.Core;
using Footprints.Core.Offline;
using Footprints.Core.Projects;
using Footprints.Core.Projects.ViewModels;
using Java.IO;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Splat;

namespace Footprints.Android.Projects
{
    /// <summary>
    /// Project Media Activity
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProjectMediaActivity:ReactiveActionBarActivity<ProjectDetailsViewModel>
    {
        #region Private Member Variables

        IUserDialogs _dialog;
        readonly ProjectRegistry _registry;
        readonly PendingActionExecutor _executor;
        readonly Sensors _sensors;

        #endregion

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ProjectMediaActivity()
            : base()
        {
            _dialog = Locator.Current.GetService<IUserDialogs>();
            _registry = Locator.Current.GetService<ProjectRegistry>();
            _executor = Locator.Current.GetService<PendingActionExecutor>();
            _sensors = Locator.Current.GetService<Sensors>();
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Start up method for activity
        /// </summary>
        /// <param name="savedInstanceState"></param>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.n_project_media);
            // WireUpControls fills ImageGrid and Toolbar from the layout just set, so it must run
            // before either is used.
            this.WireUpControls();
            ViewModel = new ProjectDetailsViewModel(_registry,_executor, MainApplication.CurrentUser);
            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.project_media_title);
            // The up arrow appears when the intent records either project details or the project
            // list as its origin.
            if (Navigation.IsFrom(Intent, typeof(ProjectDetailsActivity).Name) ||
                Navigation.IsFrom(Intent, typeof(ProjectListActivity).Name))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
            // The id arrives as a string extra. new Guid throws if it is missing or not a valid
            // GUID.
            var idString = Intent.GetStringExtra("ProjectId");
            // The subscription is made before Init, so a project set during initialisation fills
            // the grid. A null project or null media list leaves the grid unchanged.
            ViewModel.WhenAnyValue(x => x.Project)
                .Subscribe(
                    x =>
                    {
                        if (x != null && x.MediaList != null)
                        {
                            //load images
                            var images = x.MediaList.ToList();
                            var adapter = new MediaListAdapter(this, images);
                            ImageGrid.Adapter = adapter;
                            ImageGrid.ItemClick -= ImageGrid_ItemClick;
                            ImageGrid.ItemClick += ImageGrid_ItemClick;
                        }
                    });

            await ViewModel.Init(new Guid(idString));
        }

        /// <summary>
        /// Event to handle when we destroy this Activity.
        /// </summary>
        protected override void OnDestroy()
        {
            // Hiding the loading dialog and clearing the reference turns later null-conditional
            // dialog calls into no-ops.
            if (_dialog != null)
            {
                _dialog.HideLoading();
                _dialog = null;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Load the images
        /// </summary>
        void LoadImages()
        {
            // Called after a delete to rebuild the grid from the current media list. A null
            // project leaves the grid as it is.
            if (ViewModel.Project != null)
            {
                //load images
                var images = ViewModel.Project.MediaList;
                var adapter = new MediaListAdapter(this, images.ToList());
                ImageGrid.Adapter = adapter;
                ImageGrid.ItemClick -= ImageGrid_ItemClick;
                ImageGrid.ItemClick += ImageGrid_ItemClick;
            }
        }

        /// <summary>
        /// Event to handle when one of the image grid item is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Arguments of the click event</param>
        void ImageGrid_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The adapter was built from this media list in the same order, so the position maps
            // to the same item. Its id and submitted flag are captured for the sheet.
            var item = ViewModel.Project.MediaList.ElementAt(e.Position);
            if (item != null)
            {
                _dialog?.ActionSheet(ConfigureImageOptions(item.Id, item.IsSubmitted));
            }
        }

        /// <summary>
        /// Overridden method to handle Options item clicked
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Method to configure the ActionSheet which gives the options for a grid image
        /// </summary>
        /// <param name="imageId">The id of the project media</param>
        /// <returns></returns>
        ActionSheetConfig ConfigureImageOptions(Guid imageId, bool isSubmitted)
        {

            // Each option looks the item up by id when chosen, so it acts on the media list as it
            // is at that moment.
            var config = new ActionSheetConfig();
            config.SetCancel(GetString(Resource.String.cancel));

            var viewOption = new ActionSheetOption(GetString(Resource.String.view_photo), () =>
            {
                var item = ViewModel.Project.MediaList.FirstOrDefault(x => x.Id == imageId);
                //Open the photo
                var intent = new Intent(Intent.ActionView);
                if (item.Path != null)
                {
                    var file = new File(item.Path);
                    intent.SetDataAndType(global::Android.Net.Uri.FromFile(file), "image/*");
                    StartActivity(intent);
                };
            });
            config.Options.Add(viewOption);
            var deleteOption = new ActionSheetOption(GetString(Resource.String.delete_photo),
                async () =>
                {
                    // The item is fetched before DeleteMedia so its path is still known for
                    // removing the file afterwards.
                    var item = ViewModel.Project.MediaList.FirstOrDefault(x => x.Id == imageId);
                    // The file on disk is removed only after the record has been saved.
                    ViewModel.Project.DeleteMedia(imageId);
                    var saveResult = await ViewModel.Save();
                    // If the save result is not true, or the path is null, the file stays on disk.
                    if (saveResult.IsTrue && item.Path != null)
                    {
                        var file = new File(item.Path);
                        if (file.Exists())
                        {
                            file.Delete();
                        }
                    }
                    // The grid is redrawn so it matches the current media list.
                    LoadImages();
                });
            config.Options.Add(deleteOption);
            // The label reads as a submitted status for items already submitted, but choosing it
            // still queues a new upload action.
            var submitOption = new ActionSheetOption(GetString(isSubmitted ? Resource.String.submitted_status_title : Resource.String.submit_photo),
                async () =>
                {
                    var item = ViewModel.Project.MediaList.FirstOrDefault(x => x.Id == imageId);
                    // The whole media item is serialised to JSON as the payload and stamped with
                    // the current UTC time.
                    var pending = new PendingAction
                    {
                        Type = PendingActionType.UploadProjectMedia,
                        DateCreated = DateTime.UtcNow,
                        Payload = JsonConvert.SerializeObject(item),
                    };

                    try
                    {
                        // The executor queues the action. Any exception is shown as an error for
                        // 3000 milliseconds instead of escaping the async handler.
                        await _executor.AppendAsync(pending, "");
                    }
                    catch (Exception ex)
                    {
                        _dialog?.ShowError(ex.Message, 3000);
                    }
                });

            config.Options.Add(submitOption);

            return config;
        }

        #endregion

        #region Properties

        public GridView ImageGrid { get; set; }

        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }

        #endregion
    }
}
