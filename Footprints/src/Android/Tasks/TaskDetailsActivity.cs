/*
 * Shows one task's details on a portrait-only screen. The constructor gets the dialog, task
 * registry and sensor services from the Splat locator. OnCreate inflates the layout, lets
 * WireUpControls fill the view properties and builds the view model. It then binds the task's
 * fields to text views and hides each label and value pair whose field is empty, and finally loads
 * the task whose id came in the "TaskId" string extra. The menu hides its save item, opens the
 * resources screen for the loaded task and closes on the Up button.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ReactiveUI;
using System.Reactive.Linq;
using Footprints.Core.Projects.ViewModels;
using Acr.UserDialogs;
using Splat;
using Footprints.Android.Utils;

namespace Footprints.Android.Tasks
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class TaskDetailsActivity : ReactiveUI.AndroidSupport.ReactiveActionBarActivity<TaskDetailsViewModel>
    {
        IUserDialogs _dialog;
        Core.Projects.TaskRegistry _registry;
        Core.Sensors _sensors;

        public TaskDetailsActivity()
        {
            // These services are resolved in the constructor, before OnCreate runs, so they must
            // already be registered with the locator when Android creates this activity; _registry
            // and _sensors are passed to the view model.
            _dialog = Locator.Current.GetService<IUserDialogs>();
            _registry = Locator.Current.GetService<Core.Projects.TaskRegistry>();
            _sensors = Locator.Current.GetService<Core.Sensors>();
        }

        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.task_details_activity);

            // WireUpControls fills the TextView and Toolbar properties by matching their names to
            // view ids in the layout, so it must follow SetContentView and come before any binding
            // or visibility code.
            this.WireUpControls();

            // The view model is created before the bindings below, because each binding and
            // WhenAnyValue subscription is built on this instance.
            ViewModel = new TaskDetailsViewModel(_registry, _sensors, MainApplication.CurrentUser);

            SetSupportActionBar(Toolbar);
            SupportActionBar.Title = GetString(Resource.String.task_title_text);

            // The Up arrow is only shown when the task list started this screen; pressing it
            // reaches the Home branch in OnOptionsItemSelected, which finishes the activity.
            if (Navigation.IsFrom(Intent, "TaskListEntryActivity"))
            {
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                SupportActionBar.SetDisplayShowHomeEnabled(true);
            }

            // The id stays a string until LoadAsync, where new Guid throws if the extra is missing
            // or not a valid Guid.
            var taskId = Intent.GetStringExtra("TaskId");

            this.OneWayBind(ViewModel, x => x.Task.Project.Name, x => x.TaskProject.Text);
            this.OneWayBind(ViewModel, x => x.Task.Title, x => x.TaskTitle.Text);
            this.OneWayBind(ViewModel, x => x.Task.Description, x => x.TaskDescription.Text);
            // Unlike the other fields, the due date uses a two-way Bind, with
            // DateTimeToStringTypeConverter turning between DateTime and the view's text.
            this.Bind(ViewModel, x => x.Task.DueDate, x  => x.TaskDueDate.Text, new DateTimeToStringTypeConverter());
            this.OneWayBind(ViewModel, x => x.Task.Status.Name, x => x.Status.Text);
            this.OneWayBind(ViewModel, x => x.Task.Tag, x => x.TaskTags.Text);
            // Each subscription shows or hides a label together with its value; Gone also frees
            // the row's space in the layout, so empty fields leave no gap.
            ViewModel.WhenAnyValue(x => x.Task.Project)
                     .Subscribe(x => {
                         var visibility = x == null ? ViewStates.Gone : ViewStates.Visible;
                         TaskProjectLabel.Visibility = visibility;
                         TaskProject.Visibility = visibility;
                     });

            ViewModel.WhenAnyValue(x => x.Task.Title)
                     .Subscribe(x => {
                         var visibility = string.IsNullOrWhiteSpace(x) ? ViewStates.Gone : ViewStates.Visible;
                         TaskTitleLabel.Visibility = visibility;
                         TaskTitle.Visibility = visibility;
                     });

            ViewModel.WhenAnyValue(x => x.Task.Description)
                     .Subscribe(x => {
                         var visibility = string.IsNullOrWhiteSpace(x) ? ViewStates.Gone : ViewStates.Visible;
                         TaskDescriptionLabel.Visibility = visibility;
                         TaskDescription.Visibility = visibility;
                     });

            ViewModel.WhenAnyValue(x => x.Task.DueDate)
                     .Subscribe(x => {
                         // Comparing only the date part with DateTime.MinValue treats a default
                         // DateTime as "no due date", so an unset 0001-01-01 value hides the row
                         // while any real date shows it.
                         var visibility = x.Date == DateTime.MinValue.Date ? ViewStates.Gone : ViewStates.Visible;
                         TaskDueDateLabel.Visibility = visibility;
                         TaskDueDate.Visibility = visibility;
                     });

            ViewModel.WhenAnyValue(x => x.Task.Status)
                     .Subscribe(x => {
                         var visibility = x == null ? ViewStates.Gone : ViewStates.Visible;
                         TaskStatusLabel.Visibility = visibility;
                         Status.Visibility = visibility;
                     });

            // The assignee has no OneWayBind, so its text is built here; when DelegatedTo becomes
            // null the old name stays in Member but the row is hidden.
            ViewModel.WhenAnyValue(x => x.Task.DelegatedTo)
                     .Subscribe(x =>
                     {
                         var visibility = x == null ? ViewStates.Gone : ViewStates.Visible;
                         TaskAssignToLabel.Visibility = visibility;
                         Member.Visibility = visibility;
                         if (x != null)
                         {
                             // For FirstName "Ana" and LastName "Reyes" this shows "Ana Reyes".
                             Member.Text = x.FirstName + " " + x.LastName;    
                         }
                     });

            ViewModel.WhenAnyValue(x => x.Task.Tag)
                     .Subscribe(x => {
                         var visibility = string.IsNullOrWhiteSpace(x) ? ViewStates.Gone : ViewStates.Visible;
                         TaskTagsLabel.Visibility = visibility;
                         TaskTags.Visibility = visibility;
                     });

            // Loading comes last so the loaded task reaches the views through the bindings and
            // subscriptions above; because OnCreate is async void, Android continues before the
            // load finishes.
            await ViewModel.LoadAsync(new Guid(taskId));
        }
            
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.task_details_menu, menu);
            // The null-conditional call skips hiding when the inflated menu has no save item.
            menu.FindItem(Resource.Id.task_details_save)?.SetVisible(false);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.task_details_resources)
            {
                var intent = new Intent(this, typeof(TaskResourcesActivity));

                Navigation.SetFrom(intent, "TaskDetailsActivity");

                // The id is sent as a string under the same "TaskId" key this activity reads in
                // OnCreate.
                intent.PutExtra("TaskId", ViewModel.Task.Id.ToString());

                StartActivity(intent);
            }

            // This is a separate if rather than else-if, and base.OnOptionsItemSelected is called
            // for every item, including ones handled here.
            if (item.ItemId == global::Android.Resource.Id.Home) 
            {
                Finish ();
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// WireUpControls finds each of these by name, so renaming a property requires renaming its
        /// view id in the layout too.
        /// </summary>
        public TextView TaskProjectLabel { get; set; }
        public TextView TaskTitleLabel { get; set; }
        public TextView TaskDescriptionLabel { get; set; }
        public TextView TaskDueDateLabel { get; set; }
        public TextView TaskAssignToLabel { get; set; }
        public TextView TaskStatusLabel { get; set; }
        public TextView TaskTagsLabel { get; set; }

        public TextView TaskProject { get; set; }
        public TextView TaskTitle { get; set; }
        public TextView TaskDescription { get; set; }
        public TextView TaskDueDate { get; set; }
        public TextView TaskTags { get; set; }
        public TextView Member { get; set; }
        public TextView Status { get; set; }

        public global::Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
    }
}
