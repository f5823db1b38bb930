/*
 * Backs a task detail screen. LoadAsync reads the task from the local registry, SaveAsync writes
 * it back, and RefreshAsync fetches the task with its media from the server. The refreshed copy is
 * not merged into Task; it is left in RefreshedTask and announced through OnTaskRefreshed.
 */
using System;
using System.Threading.Tasks;
using Footprints.Core.API;
using Footprints.Payload;
using Footprints.Payload.REST;
using ReactiveUI;
using System.Reactive.Subjects;

namespace Footprints.Core.Projects.ViewModels
{
	public class TaskDetailsViewModel : ReactiveObject
	{
		TaskRegistry _registry;
		UserInfo _currentUser;
		Sensors _sensors;

		//Observable for Task Refresh
		Subject<bool> _onTaskRefresh;
		Subject<bool> _onNoConnection;
		Subject<string> _onRefreshMessage;

		TaskInfo _task;

		//To handle refreshed tasks
		public TaskItem RefreshedTask;

		public TaskInfo Task { get { return _task; } set { this.RaiseAndSetIfChanged(ref _task, value, "Task"); } }

		public IObservable<bool> OnTaskRefreshed => _onTaskRefresh;
		public IObservable<bool> OnNoConnection => _onNoConnection;
		public IObservable<string> OnRefreshMessage => _onRefreshMessage;  

		public TaskDetailsViewModel(TaskRegistry registry, Sensors sensors, UserInfo currentUser)
		{
			_registry = registry;
			_currentUser = currentUser;
			_sensors = sensors;

			//Init Observable
			_onTaskRefresh    = new Subject<bool>();
			_onNoConnection   = new Subject<bool>();
			_onRefreshMessage = new Subject<string>();
		}

		/// <summary>
		/// When the task is not found, Task keeps its previous value.
		/// </summary>
		public async Task LoadAsync(Guid taskId)
		{
			IQuerySetOne<TaskInfo> query = await _registry.GetTaskAsync(taskId);
			if (query.IsFound) Task = query.Item;
		}

		public async Task<Result<TaskInfo>> SaveAsync()
		{
			return await _registry.SaveNewOrUpdateAsync(Task);
		}

		/// <summary>
		/// Needs Task to be loaded first, since its Id is used in the request. A non-OK reply or
		/// any exception only sends a message.
		/// </summary>
		public async Task RefreshAsync()
		{
			try
			{
				SensorData<ConnectivitySensorData> connectivity = await _sensors.GetConnectivityAsync();
				if (!connectivity.Value.IsOK)
				{
					_onNoConnection.OnNext(true);
					return;
				}

				TaskAPI taskAPI = new TaskAPI();
				TaskItem.Reply result = await taskAPI.GetTaskWithMediaAsync(_currentUser.User.SessionId, _task.Id);

				if (result.Status == TaskItem.UpdateTaskResult.OK)
				{
					// Set before the notification so subscribers read the new copy.
					RefreshedTask = result.Task;

					_onTaskRefresh.OnNext(true);
				}
				else
				{
					_onRefreshMessage.OnNext(result.Message);
				}

			}
			catch(Exception ex)
			{
				_onRefreshMessage.OnNext(ex.Message);
			}
		}
	}
}
