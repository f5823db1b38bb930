/*
 * Shows the user's projects in a list and sends each project to its edit, survey, task and media
 * screens through an action sheet. The constructor resolves registries, dialogs, sensors and the
 * user service from the service locator. OnCreate builds the view model from them and subscribes
 * to its navigation, refresh, authorisation and connectivity signals. Every OnResume reloads the
 * view model and rebuilds the adapter from a snapshot of its projects, and the click handler
 * indexes that same snapshot. The refresh menu item shows a loading dialog that the refresh-done,
 * refresh-message and no-connection handlers close.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Footprints.Android.Surveys.Adapters;
using Footprints.Core;
using Footprints.Core.Offline;
using Footprints.Core.Projects;
using Footprints.Core.Projects.ViewModels;
using Footprints.Core.Services;
using Footprints.Core.Surveys;
using Footprints.Payload;
using ReactiveUI;
using ReactiveUI.AndroidSupport;
using Splat;

#endregion

namespace Footprints.Android.Projects
{
    /// <summary>
    /// Project List Activity
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProjectListActivity : ReactiveActionBarActivity<ProjectListViewModel>
    {
        #region Private variables

        readonly ProjectRegistry _registry;
        readonly TaskRegistry _taskRegistry;
        readonly SurveyRegistry _surveyRegistry;
        IUserDialogs _dialog;

        #endregion

        #region Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ProjectListActivity()
        {
            // Services come from the Splat locator. The dialog is always called with the
            // null-conditional operator, so a missing dialog service silently skips dialogs.
            _registry = Locator.Current.GetService<ProjectRegistry>();
            _taskRegistry = Locator.Current.GetService<TaskRegistry>();
            _surveyRegistry = Locator.Current.GetService<SurveyRegistry>();
            _dialog = Locator.Current.GetService<IUserDialogs>();
            _sensors = Locator.Current.GetService<Sensors>();
            _userService = Locator.Current.GetService<UserService>();
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Start up method for this Activity.
        /// </summary>
        /// <param name="savedInstanceState"></param>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.n_project_list);
            // WireUpControls fills the List and Toolbar properties from the layout just set, so it
            // must follow SetContentView and come before either property is used.
            this.WireUpControls();
            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.ProjectsTitle);
            // The up arrow is shown only when the intent records HomeActivity as its origin.
            if (Navigation.IsFrom(Intent, typeof(HomeActivity).Name))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }
            // Sensors and the user service are handed to the view model only; the activity itself
            // never reads them.
            ViewModel = new ProjectListViewModel(_registry, _taskRegistry,_surveyRegistry ,_sensors, _userService);
            // Executing NewProject from the add menu item lands here and opens the project form,
            // tagged with this activity as origin.
            ViewModel.NewProject.Subscribe(x =>
            {
                var intent = new Intent(this, typeof(ProjectFormActivity));
                Navigation.SetFrom(intent, typeof(ProjectListActivity).Name);
                StartActivity(intent);
            });
            // A true refresh-done value closes the loading dialog and calls OnResume directly,
            // which reloads the projects and rebuilds the list.
            ViewModel.OnRefreshDone.Where(x => x).Subscribe(x =>
            {
                _dialog?.HideLoading();
                OnResume();
            });
            // Null messages are filtered out and an empty string is ignored, so only a non-empty
            // message closes the loading dialog and is shown in an alert.
            ViewModel.OnRefreshMessage.Where(x => x != null)
                .Subscribe(
                    x =>
                    {
                        if (x != "")
                        {
                            _dialog?.HideLoading();
                            _dialog?.Alert(x, GetString(Resource.String.ok_message));
                        }
                    }
                );
            // An unauthorised result only increments the application-wide failure counter.
            ViewModel.OnUnAuthorized.Where(x => x).Subscribe(x =>
            {
                MainApplication.NumberOfAuthoritationFailures ++;
                });

            // A lost connection closes the loading dialog and explains the failure in an alert.
            ViewModel.OnNoConnection.Where(x => x).Subscribe(x =>
            {
                _dialog?.HideLoading();
                _dialog?.Alert(GetString(Resource.String.no_connection_lbl),
                    GetString(Resource.String.no_connection_msg));
            });

        }

        /// <summary>
        /// Event to handle when one of the Project List item is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void List_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The position indexes _summaries, the same list the adapter was built from, so the
            // clicked row and the summary line up.
            var item = _summaries[e.Position];
            _dialog?.ActionSheet(ConfigureNextChoice(item.Id));
        }

        /// <summary>
        /// Event to handle when we have resumed this Activity.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();
            await LoadProjects();
        }

        /// <summary>
        /// Event to handle when we destroy this Activity.
        /// </summary>
        protected override void OnDestroy()
        {
            // Hiding the loading dialog and dropping the reference turns later null-conditional
            // dialog calls from signal handlers into no-ops.
            if (_dialog != null)
            {
                _dialog.HideLoading();
                _dialog = null;
            }
            base.OnDestroy();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Method to Load Projects
        /// </summary>
        async Task LoadProjects()
        {
            // The view model must finish loading before its Projects and Tasks are read below.
            await ViewModel.Load();

            // The derived collection is copied into a plain list, a snapshot that the adapter and
            // the click handler share until the next load.
            var derivedList = ViewModel.Projects.CreateDerivedCollection(x => x);
            _summaries = derivedList.ToList();
            List.Adapter = new ProjectListAdapter(this, _summaries, ViewModel.Tasks.ToList());
            // Removing before adding keeps exactly one click handler attached, however many times
            // this runs through repeated OnResume calls.
            List.ItemClick -= List_ItemClick;
            List.ItemClick += List_ItemClick;
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Detaching clicks while paused stops taps from opening action sheets until the next
            // load re-attaches the handler.
            List.ItemClick -= List_ItemClick;
        }

        /// <summary>
        /// Overridden to create Options Menu
        /// </summary>
        /// <param name="menu"></param>
        /// <returns></returns>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.forms_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// to handle options item selected
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_add)
            {
                // Subscribing triggers the command. The navigation itself happens in the
                // NewProject subscription set up in OnCreate.
                ViewModel.NewProject.Execute(null).Subscribe();
            }
            else if (item.ItemId == Resource.Id.menu_refresh)
            {
                // The loading dialog stays up until one of the refresh-done, non-empty message or
                // no-connection handlers hides it.
                _dialog?.ShowLoading(GetString(Resource.String.refreshing));
                ViewModel.RefreshAsync.Execute().Subscribe();
            }
            else if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Builds a cancelable sheet with four options: edit, surveys, task list and media. Each
        /// option starts its activity with the project id as a string extra and this activity
        /// recorded as origin.
        /// </summary>
        ActionSheetConfig ConfigureNextChoice(Guid projectId)
        {
            var config = new ActionSheetConfig();
            config.SetCancel(GetString(Resource.String.cancel));
            var editOption = new ActionSheetOption(GetString(Resource.String.edit_project), () =>
            {
                var intent = new Intent(this, typeof(ProjectDetailsActivity));
                Navigation.SetFrom(intent,typeof(ProjectListActivity).Name);
                intent.PutExtra("ProjectId", projectId.ToString());
                StartActivity(intent);
            });
            config.Options.Add(editOption);
            var surveyOption = new ActionSheetOption(GetString(Resource.String.survey_work_in_progress), () =>
            {
                var intent = new Intent(this, typeof(Footprints.Android.Surveys.SurveyListActivity));
                Navigation.SetFrom(intent,typeof(ProjectListActivity).Name);
                intent.PutExtra("ProjectId", projectId.ToString());
                StartActivity(intent);
            });
            config.Options.Add(surveyOption);

            var taskListOption = new ActionSheetOption(GetString(Resource.String.task_list_title), () =>
            {
                var intent = new Intent(this,
                    typeof (Android.Tasks.TaskListEntryActivity));
                Navigation.SetFrom(intent, typeof (ProjectListActivity).Name);
                intent.PutExtra("ProjectId", projectId.ToString());
                StartActivity(intent);
            });
            config.Options.Add(taskListOption);
            var mediaOption = new ActionSheetOption(GetString(Resource.String.project_media_title), () =>
            {
                var intent = new Intent(this, typeof(ProjectMediaActivity));
                Navigation.SetFrom(intent,typeof(ProjectListActivity).Name);
                intent.PutExtra("ProjectId", projectId.ToString());
                StartActivity(intent);
            });
            config.Options.Add(mediaOption);
            return config;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Snapshot of project summaries from the last load; null until the first load completes.
        /// </summary>
        List<ProjectSummaryViewModel> _summaries;
        Sensors _sensors;
        UserService _userService;
        public ListView List { get; set; }
        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
        #endregion
    }
}
