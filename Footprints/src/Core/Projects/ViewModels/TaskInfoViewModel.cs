/*
 * Wraps a task for list display and defines the request object used to change a task's status.
 */
using System;
using ReactiveUI;

namespace Footprints.Core.Projects.ViewModels
{
    /// <summary>
    /// Parameter for TaskListViewModel.ChangeTaskStatusAsync: the Id selects the task and the
    /// status replaces its current one.
    /// </summary>
    public class UpdateTaskStatusCommand
    {
        public Guid TaskId { get; set; }
        public Payload.TaskStatus TaskStatus { get; set; }
    }

    public class TaskInfoViewModel : ReactiveObject
    {
        public Payload.TaskInfo Task { get; set; }

        bool _isDirty;
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isDirty, value, "IsDirty");
            }
        }

        public TaskInfoViewModel()
        {
        }

        public TaskInfoViewModel(Payload.TaskInfo task)
        {
            Task = task;
        }
    }
}
