/*
 * Fragment that lists tasks from TaskRegistry through a TaskListViewModel built in the constructor
 * from services resolved by Splat. OnCreate ties the view model's add, delete and status-change
 * commands to registry writes, and reloads when a refresh completes. OnResume reads the task
 * collection, loads it into the view model, copies a derived collection into _list, which backs a
 * new TaskListAdapter, and mirrors later additions, removals and changes into _list. IsLoaded
 * stops reloading while the fragment stays resumed; OnPause clears it and disposes the derived
 * collection.
 */
using System;
using System.Reactive;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Acr.UserDialogs;
using Splat;
using Footprints.Core;
using Footprints.Core.Extensions;
using Footprints.Core.Offline;
using Footprints.Core.Projects;
using Footprints.Core.Projects.ViewModels;
using Footprints.Android.Tasks.Adapters;
using System.Collections.Generic;

namespace Footprints.Android.Tasks.Fragments
{
    public class TaskListFragment : ReactiveFragment<TaskListViewModel>
    {
        IUserDialogs _dialog;
        TaskRegistry _registry;
        Footprints.Core.Sensors _sensors;
        /// <summary>
        /// This list backs the adapter. It is filled from the derived collection and then kept in
        /// step by the subscriptions in OnResume, so row clicks can index it directly.
        /// </summary>
        List<TaskInfoViewModel> _list = new List<TaskInfoViewModel>();
        PendingActionExecutor _executor;
        IReactiveDerivedList<TaskInfoViewModel> derived;
        /// <summary>
        /// Set true only after OnResume has finished loading. It is set false by OnPause and by a
        /// completed refresh, so the next OnResume reloads.
        /// </summary>
        public bool IsLoaded;

        public static TaskListFragment NewInstance ()
        {
            var args = new Bundle ();
            return new TaskListFragment { Arguments = args };
        }

        public TaskListFragment () : base ()
        {
            _dialog = Locator.Current.GetService<IUserDialogs> ();
            _registry = Splat.Locator.Current.GetService<TaskRegistry>();
            _sensors = Locator.Current.GetService<Sensors>();
            _executor = Locator.Current.GetService<PendingActionExecutor>();
            ViewModel = new TaskListViewModel(_sensors, _executor, _registry, MainApplication.CurrentUser);
        }

        public override async void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);
            // Registrations -> add
            ViewModel.AddTaskAsync.Subscribe (async (task) => {
                // Null results from the add command are ignored; otherwise the task is stored as
                // new or as an update.
                if (task != null) await _registry.SaveNewOrUpdateAsync (task);
            });

            // Registrations -> delete
            ViewModel.DeleteTask.Subscribe (async (x) => {
                // The command parameter is expected to be a Guid; any other type makes this cast
                // throw inside the subscription.
                var taskId = (Guid)x;
                await _registry.DeleteAsync(taskId);
            });

            // Registrations -> change status
            ViewModel.ChangeTaskStatusAsync.Subscribe (async (taskStatusChange) => {
                var task = (await _registry.GetTaskAsync(taskStatusChange.TaskId));
                // The change is applied only if the registry finds the task. LastUpdated is set to
                // the current UTC stamp before saving.
                if (task.IsFound) {
                    task.Item.Status = taskStatusChange.TaskStatus;
                    task.Item.LastUpdated = Core.Stamp.Utc;
                    await _registry.SaveNewOrUpdateAsync(task.Item);
                }
            });

            // Only true values reload. IsLoaded is cleared first so that the direct OnResume call
            // doesn't return early.
            ViewModel.OnRefreshDone
                .Where (x => x)
                .Subscribe(x => {
                    IsLoaded = false;
                    OnResume();
                });
        }

        public async override void OnResume ()
        {
            base.OnResume ();
            if (IsLoaded) return;
            // A refresh reloads without a pause: the previous list stops updating first.
            derived?.Dispose();

            var collection = await _registry.GetCollectionAsync ();
            ViewModel.Load (collection.Tasks);
            // The identity selector gives a list that tracks ViewModel.Tasks. Its ItemsAdded,
            // ItemsRemoved and ItemChanged streams drive the updates to _list below.
            derived = ViewModel.Tasks.CreateDerivedCollection(x => x);
            _list.Clear();
            _list.AddRange(derived.ToList());
            var adapter = new TaskListAdapter (Activity, _list);
            List.Adapter = adapter;
            derived.ItemsAdded.Subscribe(x => {
                _list.Add(x);
                adapter.NotifyDataSetChanged();
                // After each addition or removal the list selects its last row; for example, with
                // 5 rows it selects position 4.
                List.SetSelection(adapter.Count - 1);
            });
            derived.ItemsRemoved.Subscribe(x => {
                _list.Remove(x);
                adapter.NotifyDataSetChanged();
                List.SetSelection(adapter.Count - 1);
            });
            derived.ItemChanged.Subscribe(x => {
                var taskInfo = x.Sender;
                // Changed items are matched by Task.Id and copied into the entry already held in
                // _list, so the adapter's object is updated in place rather than replaced.
                var localTask = _list.FirstOrDefault(m => m.Task.Id == taskInfo.Task.Id);
                if (localTask != null) {
                    localTask.Task.Update(taskInfo.Task);
                    adapter.NotifyDataSetChanged();
                }
            });
            IsLoaded = true;
        }

        public override void OnPause ()
        {
            base.OnPause ();
            IsLoaded = false;
            derived?.Dispose();
        }

        public override View OnCreateView (global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate (Resource.Layout.fragment_task_list, container, false);
            this.WireUpControls (view);

            // Handle the list item and show the dialog
            List.ItemClick += (sender, e) => {
                // e.Position indexes _list, the same list the adapter displays, so the clicked row
                // and the item stay aligned.
                var taskInfo = _list[e.Position];
                ViewModel.OpenTask.Execute (taskInfo).Subscribe ();
            };

            return view;
        }

        public ListView List { get; set; }
    }
}
