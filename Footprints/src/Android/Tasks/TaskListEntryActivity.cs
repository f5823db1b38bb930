/*
 * Activity that hosts TaskListFragment above a title field and an add button. OnCreate sets up the
 * toolbar, optionally loads the project named by the ProjectId extra into the fragment's view
 * model, and then attaches the fragment. It wires the view model's streams to the UI: opening a
 * task shows an action sheet, and refresh results, refresh errors and lost connections hide the
 * loading dialog and show alerts. New tasks come from the button or the Enter key, and the refresh
 * menu item starts a reload behind a loading dialog.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive.Linq;
using ReactiveUI;
using Acr.UserDialogs;
using Splat;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Footprints.Android.Tasks.Fragments;
using Footprints.Core;
using Footprints.Core.Extensions;
using Footprints.Core.Tasks;
using Footprints.Core.Projects;
using Footprints.Core.Projects.ViewModels;
using Footprints.Payload;

namespace Footprints.Android.Tasks
{
    /// <summary>
    /// The screen is locked to portrait orientation.
    /// </summary>
    [Activity (ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class TaskListEntryActivity : ReactiveUI.AndroidSupport.ReactiveActionBarActivity
    {
        /// <summary>
        /// Cleared in OnDestroy. Every later use goes through ?., so callbacks arriving after
        /// destruction show nothing.
        /// </summary>
        IUserDialogs _dialog;
        ProjectRegistry _projectRegistry;

        public TaskListEntryActivity () : base ()
        {
            _dialog = Locator.Current.GetService<IUserDialogs> ();
            _projectRegistry = Locator.Current.GetService<ProjectRegistry>();
        }

        protected override async void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);

            SetContentView (Resource.Layout.activity_task);
						this.WireUpControls ();

            SetSupportActionBar (Toolbar);
            SupportActionBar.Title = GetString (Resource.String.title_tasks);

            // Keep the keyboard hidden initially
            this.Window.SetSoftInputMode (SoftInput.StateHidden);

            // Activities navigate to TaskListEntryActivity
            var navigatedFrom = Navigation.IsFrom (Intent, "HomeActivity", "ProjectListActivity", "ProjectDetailsActivity");
            // Up navigation appears only when Navigation.IsFrom matches the intent to one of the
            // three named activities.
            if (navigatedFrom) {
                SupportActionBar.SetDisplayHomeAsUpEnabled (true);
                SupportActionBar.SetDisplayShowHomeEnabled (true);
            }

            TaskList = TaskListFragment.NewInstance ();
            ProjectMeta project = null;
            // A non-blank ProjectId goes through new Guid, which throws FormatException for text
            // that isn't a valid Guid. The project is assigned only if the registry finds it.
            var projectId = Intent.GetStringExtra ("ProjectId");
            if (!string.IsNullOrWhiteSpace (projectId)) {
                var getProjectResult = await _projectRegistry.GetProjectAsync (new Guid (projectId));
                if (getProjectResult.IsFound)
                    project = getProjectResult.Item.GetProjectMeta ();
            }

            if (project != null)
                TaskList.ViewModel.Project = project;

            // OnCreate awaited the registry above, so the activity may already be finishing; in
            // that case the fragment is not attached. CommitAllowingStateLoss lets the commit
            // proceed even if the instance state was saved during the wait.
            if (IsFinishing || IsDestroyed)
                return;
            var fragmentTransaction = FragmentManager.BeginTransaction ();
            fragmentTransaction.Replace (Resource.Id.frameLayout1, TaskList);
            fragmentTransaction.CommitAllowingStateLoss ();

            // OpenTask receives the TaskInfoViewModel clicked in the fragment. Values of any other
            // type are ignored.
            TaskList.ViewModel.OpenTask
                .Subscribe (x => {
                    if (x is TaskInfoViewModel) {
                        var taskInfo = x as TaskInfoViewModel;
                        _dialog?.ActionSheet (ConfigureNextChoice (taskInfo.Task.Id, (TaskStatusType)taskInfo.Task.Status.Id));
                    }
                });

            // Blank titles are ignored. New tasks start as Active, and the field is cleared only
            // after the add command has finished.
            AddTask.Click += async (src, ev) => {
                var title = TaskTitle.Text;
                if (!string.IsNullOrWhiteSpace (title)) {
                    var task = new TaskInfo () { Title = title, Status = TaskStatusMap.Convert(TaskStatusType.Active) };
                    await TaskList.ViewModel.AddTaskAsync.Execute(task);
                    TaskTitle.Text = string.Empty;
                }
            };

            TaskTitle.KeyPress += async (sender, ev) => {
                // Keys are passed on to the EditText by default. Only an Enter key-down adds the
                // task and consumes the event, so an Enter key-up still goes through unhandled.
                ev.Handled = false;
                if (ev.Event.Action == KeyEventActions.Down && ev.KeyCode == Keycode.Enter) {
                    var title = TaskTitle.Text;
                    if (!string.IsNullOrWhiteSpace (title)) {
                        var task = new TaskInfo () { Title = title, Status = TaskStatusMap.Convert(TaskStatusType.Active) };
                        await TaskList.ViewModel.AddTaskAsync.Execute(task);
                        TaskTitle.Text = string.Empty;
                    }
                    ev.Handled = true;
                }
            };

            // A successful refresh hides the loading dialog shown by the refresh menu item, then
            // runs this activity's OnResume.
            TaskList.ViewModel.OnRefreshDone
                .Where (x => x)
                .Subscribe(x => {
                    _dialog?.HideLoading();
                    OnResume();
                });
            
            TaskList.ViewModel.OnRefreshMessage
                .Where (x => x != null)
                .Subscribe(x => {
                    // Null messages are filtered out above and empty ones here, so only real error
                    // text closes the loader and shows an alert.
                    if (!string.Equals(x, string.Empty)) {
                        _dialog?.HideLoading();
                        _dialog?.Alert (x, GetString (Resource.String.dialog_title_sorry), null);
                    }
                });

            TaskList.ViewModel.OnNoConnection
                .Where(x => x)
                .Subscribe (x => {
                    _dialog?.HideLoading();
                    _dialog?.Alert (GetString (Resource.String.dialog_msg_loading_tasks_error),
                        GetString (Resource.String.dialog_title_no_connection), null);
                });

            TaskList.ViewModel.OnUnAuthorized
                .Where(x => x)
                .Subscribe(x=>{
                    // Each unauthorized signal adds one to the application-wide failure counter.
                    MainApplication.NumberOfAuthoritationFailures++;
                });
        }

        protected override void OnDestroy ()
        {
            // The loading dialog is hidden before the reference is dropped, so a spinner can't
            // outlive the activity.
            if (_dialog != null) {
                _dialog.HideLoading ();
                _dialog = null;
            }

            base.OnDestroy ();
        }

        // Show more details about the selected task or edit the task
        ActionSheetConfig ConfigureNextChoice (Guid taskId, TaskStatusType taskStatus)
        {
            // The sheet offers Details, Edit, Mark completed and Delete, plus a cancel button.
            // Mark completed is left out for tasks that are already Completed, so those get three
            // options.
            var actionSheet = new ActionSheetConfig();
            actionSheet.SetCancel(GetString (Resource.String.askbar_cancel), null);

            // View task details
            var actionOption = new ActionSheetOption(GetString (Resource.String.message_task_details), () => {
                // Navigate to task detail view
                var intent = new Intent(this, typeof(TaskDetailsActivity));
                // Both navigation options record this activity as the origin and pass the task id
                // as a string extra named TaskId.
                Navigation.SetFrom(intent, "TaskListEntryActivity");
                intent.PutExtra("TaskId", taskId.ToString());
                StartActivity(intent);
            });
            actionSheet.Options.Add(actionOption);

            // Edit
            actionOption = new ActionSheetOption(GetString (Resource.String.message_edit), () => {
                // Navigate to task form view
                var intent = new Intent(this, typeof(TaskFormActivity));
                Navigation.SetFrom(intent, "TaskListEntryActivity");
                intent.PutExtra("TaskId", taskId.ToString());
                StartActivity(intent);
            });
            actionSheet.Options.Add(actionOption);

            if (taskStatus != TaskStatusType.Completed) {
                // Mark as completed
                actionOption = new ActionSheetOption(GetString (Resource.String.menu_mark_completed), async () => {
                    var change = new UpdateTaskStatusCommand() {
                        TaskId = taskId,
                        TaskStatus = TaskStatusMap.Convert(TaskStatusType.Completed)
                    };
                    // The status change goes through the view model command, and the fragment's
                    // subscription writes it to the registry.
                    await TaskList.ViewModel.ChangeTaskStatusAsync.Execute(change);
                });

                actionSheet.Options.Add(actionOption);
            }

            // Delete
            actionOption = new ActionSheetOption(GetString (Resource.String.message_delete), () => {
                // Execute returns an observable that does nothing until it is subscribed to, which
                // is why Subscribe is called here while the other call sites await it.
                TaskList.ViewModel.DeleteTask.Execute(taskId).Subscribe();
            });
            actionSheet.Options.Add(actionOption);

            return actionSheet;
        }

        public override bool OnCreateOptionsMenu (IMenu menu)
        {
            MenuInflater.Inflate (Resource.Menu.task_list, menu);
            return base.OnCreateOptionsMenu (menu);
        }

        public override bool OnOptionsItemSelected (IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_refresh) {
                // The loading dialog stays up until the OnRefreshDone, OnRefreshMessage or
                // OnNoConnection subscriptions hide it.
                _dialog?.ShowLoading (GetString (Resource.String.dialog_msg_loading_tasks), null);
                TaskList.ViewModel.RefreshTasksAsync.Execute().Subscribe();
            } else if (item.ItemId == global::Android.Resource.Id.Home) {
                // The toolbar's up arrow just finishes this activity instead of starting a parent
                // activity.
                Finish (); // Go back
            }

            return base.OnOptionsItemSelected (item);
        }

		/// <summary>
		/// WireUpControls in OnCreate fills this and the other view properties from the inflated
		/// layout.
		/// </summary>
		public EditText TaskTitle { get; set; }

        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }

        public TaskListFragment TaskList { get; set; }

        public ImageButton AddTask { get; set; }
    }
}
