/*
 * Drives a task list, either for one project when Project is set or for the user's tasks
 * otherwise. Load fills Tasks from a supplied list, and the add and status-change commands edit
 * Tasks in memory and queue an UpdateTask pending action for each change. RefreshTasksAsync pulls
 * tasks from the server into the registry and reports through subjects. It does not touch Tasks,
 * so a later Load is needed to show them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Footprints.Core;
using Footprints.Core.API;
using Footprints.Core.Offline;
using Footprints.Payload;
using Newtonsoft.Json;
using ReactiveUI;

namespace Footprints.Core.Projects.ViewModels
{
	public class TaskListViewModel : ReactiveObject
	{
		ProjectMeta _project;
		Subject<bool> _onNoConnection;
		Subject<bool> _onRefreshDone;
		Subject<string> _onRefreshMessage;
		Subject<bool> _onUnauthorized;

		public ProjectMeta Project { get { return _project; } set { this.RaiseAndSetIfChanged(ref _project, value, "Project"); } }
		public ReactiveList<TaskInfoViewModel> Tasks { get; set; }
		public ReactiveCommand<object, object> OpenTask { get; set; }
		public ReactiveCommand<object, TaskInfo> AddTaskAsync { get; set; }
		public ReactiveCommand<object, object> DeleteTask { get; set; }
		public ReactiveCommand<object, UpdateTaskStatusCommand> ChangeTaskStatusAsync { get; set; }
		public ReactiveCommand<object, Unit> RefreshTasksAsync { get; set; }

		public IObservable<bool> OnNoConnection => _onNoConnection;
		public IObservable<bool> OnRefreshDone => _onRefreshDone;
		public IObservable<string> OnRefreshMessage => _onRefreshMessage;
		public IObservable<bool> OnUnAuthorized => _onUnauthorized;

		public TaskListViewModel(Sensors sensors, PendingActionExecutor executor, TaskRegistry registry, UserInfo currentUser)
		{
			// Change tracking makes the list relay property changes raised by its items.
			Tasks = new ReactiveList<TaskInfoViewModel> { ChangeTrackingEnabled = true };

			OpenTask = ReactiveCommand.Create<object, object>(p => p);

			// Expects a TaskInfo parameter. The task is tagged with the current project, shown in
			// the list and queued as an UpdateTask action with a fresh Id.
			AddTaskAsync = ReactiveCommand.CreateFromTask<object, TaskInfo>(async x =>
			{
				TaskInfo task = x as TaskInfo;
				if (Project != null) task.Project = Project;
				if (task != null) Tasks.Add(new TaskInfoViewModel(task));

				Payload.REST.TaskItem item = task.ToREST();
				PendingAction action = new PendingAction()
				{
					Type = PendingActionType.UpdateTask,
					Payload = JsonConvert.SerializeObject(item),
					DateCreated = DateTime.UtcNow,
					Id = Guid.NewGuid()
				};

				await executor.AppendAsync(action);

				return task;
			});

			DeleteTask = ReactiveCommand.Create<object, object>(p => p);

			// Finds the task by Id, updates its status and UTC stamp, then swaps in a new view
			// model at the same index so the list reports a replacement. An unknown Id or a wrong
			// parameter type queues nothing, and the parameter is returned either way.
			ChangeTaskStatusAsync = ReactiveCommand.CreateFromTask<object, UpdateTaskStatusCommand>(async x =>
			{
				UpdateTaskStatusCommand taskChange = x as UpdateTaskStatusCommand;
				if (taskChange != null)
				{
					TaskInfoViewModel vm = Tasks.FirstOrDefault(m => m.Task.Id == taskChange.TaskId);
					if (vm != null)
					{
						int index = Tasks.IndexOf(vm);
						TaskInfo qModel = vm.Task;
						qModel.Status = taskChange.TaskStatus;
						qModel.LastUpdated = Stamp.Utc;
						Tasks[index] = new TaskInfoViewModel(qModel);

						//Create pending action
						PendingAction action = new PendingAction
						{
							Type = PendingActionType.UpdateTask,
							Payload = JsonConvert.SerializeObject(qModel.ToREST()),
							DateCreated = DateTime.UtcNow,                            
							Id = Guid.NewGuid()
						};

						await executor.AppendAsync(action);
					}
				}

				return taskChange;
			});

			// One API client is reused by every refresh run.
			TaskAPI taskAPI = new TaskAPI();

			RefreshTasksAsync = ReactiveCommand.CreateFromTask<object, Unit>(async x =>
			{
				try
				{
					SensorData<ConnectivitySensorData> connectivity = await sensors.GetConnectivityAsync();
					if (!connectivity.Value.IsOK)
					{
						_onNoConnection.OnNext(true);
						return Unit.Default;
					}

					Payload.REST.TaskItem.ListReply tasksAPIResult = null;

					// With a project set, only that project's tasks are requested; otherwise the
					// signed-in user's tasks are.
					if(Project != null)
					{
						tasksAPIResult = await taskAPI.GetProjectTasksAsync(currentUser.User.SessionId, Project.Id);
					}
					else
					{
						tasksAPIResult = await taskAPI.GetUserTasksAsync(currentUser.User.SessionId, currentUser.User.Id);
					}

					if(tasksAPIResult == null)
					{
						_onRefreshDone.OnNext(false);
						_onRefreshMessage.OnNext("Unknown error occurred, Please try again later.");

						return Unit.Default;
					}

					if (tasksAPIResult.Status == Payload.REST.TaskItem.ListTaskResult.OK && tasksAPIResult.Tasks != null)
					{
						List<TaskInfo> tasks = new List<TaskInfo>();

						foreach (Payload.REST.TaskItem item in tasksAPIResult.Tasks)
						{
							TaskInfo task = new TaskInfo();
							task.Update(item);
							tasks.Add(task);
						}

						// Tasks go only to the registry; the displayed list is unchanged.
						await registry.SaveNewOrUpdateAsync(tasks);
						_onRefreshDone.OnNext(true);
					}
					else
					{
						// A non-OK status or missing tasks send only the message, with no
						// OnRefreshDone value.
						_onRefreshMessage.OnNext(tasksAPIResult.Message);
					}
				}
				catch(UnauthorizedAccessException uaex)
				{
					_onRefreshMessage.OnNext(uaex.Message);
					_onUnauthorized.OnNext(true);
				}
				catch(Exception ex)
				{
					_onRefreshMessage.OnNext(ex.Message);
				}

				return Unit.Default;
			});

			_onNoConnection = new Subject<bool>();
			_onRefreshDone  = new Subject<bool>();
			_onRefreshMessage = new Subject<string>();
			_onUnauthorized = new Subject<bool>();

			// The parameter must be a boxed Guid or the unboxing cast throws. The task is removed
			// from the list only, and no pending action is queued.
			DeleteTask.Subscribe(x => {
				Guid taskId = (Guid)x;
				TaskInfoViewModel vm = Tasks.FirstOrDefault(m => m.Task.Id == taskId);
				if(vm != null)
				{
					Tasks.Remove(vm);
				}
			});
		}

		public void Load(List<TaskInfo> tasks)
		{
			Tasks.Clear();
			using(Tasks.SuppressChangeNotifications())
			{
				// Only tasks whose project Id matches are kept. Example: with Project set, a task
				// with no Project gives null for x.Project?.Id, which never equals the Guid, so it
				// is dropped.
				if (Project != null)
				{
					Tasks.AddRange(tasks.Where(x => x.Project?.Id == Project.Id).Select(x =>
					{
						return new TaskInfoViewModel(x);
					}));
				}
				else
				{
					Tasks.AddRange(tasks.Select(x =>
					{
						return new TaskInfoViewModel(x);
					}));
				}
			}
			Tasks.Reset();
		}
	}
}
