/*
 * Backs a task edit form. Init loads the task and, when it has a project, that project's members.
 * The SaveAsync command stores the task locally and, only if that succeeds, queues an UpdateTask
 * pending action carrying the task's REST form. OnTaskSaved reports whether the local save worked.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Footprints.Core.Offline;
using Footprints.Payload;
using Newtonsoft.Json;
using ReactiveUI;

namespace Footprints.Core.Projects.ViewModels
{
    public class TaskFormViewModel : ReactiveObject
    {
        TaskRegistry _registry;
        ProjectRegistry _projectRegistry;
        TaskInfo _task;
        Subject<bool> _onTaskSaved;

        public TaskInfo Task { get { return _task; } set { this.RaiseAndSetIfChanged(ref _task, value, "Task"); } }
        public ReactiveList<Member> ProjectMembers { get; set; }
        public ReactiveCommand<object, Unit> SaveAsync { get; set; }

        public IObservable<bool> OnTaskSaved => _onTaskSaved;
        public bool Loaded { get; set; }

        public TaskFormViewModel(TaskRegistry registry, ProjectRegistry projectRegistry, PendingActionExecutor executor, UserInfo currentUser)
        {
            _registry = registry;
            _projectRegistry = projectRegistry;

            // The command reads Task when it runs, so Init must have set it first. A failed local
            // save emits false and queues nothing.
            SaveAsync = ReactiveCommand.CreateFromTask<object, Unit>(async _ =>
            {                
                Result<TaskInfo> result = await _registry.SaveNewOrUpdateAsync(Task);
                if (result.IsTrue)
                {
                    //Create Pending Action
                    Payload.REST.TaskItem item = Task.ToREST();

                    // The action carries the task as JSON of its REST form and is stamped in UTC.
                    PendingAction action = new PendingAction
                    {
                        Type = PendingActionType.UpdateTask,
                        DateCreated = DateTime.UtcNow,
                        Payload = JsonConvert.SerializeObject(item)
                    };

                    await executor.AppendAsync(action, "");
                    _onTaskSaved.OnNext(true);
                }
                else
                {
                    _onTaskSaved.OnNext(false);
                }
             
                return Unit.Default;
            });

            ProjectMembers = new ReactiveList<Member>();

            //Observables
            _onTaskSaved = new Subject<bool>();
        }

        /// <summary>
        /// ProjectMembers is replaced by a new list rather than refilled, and the property raises
        /// no change notification, so read it after Init completes.
        /// </summary>
        public async Task Init(Guid taskId)
        {
            IQuerySetOne<TaskInfo> query = await _registry.GetTaskAsync(taskId);
            if(query.IsFound)
            {
                Task = query.Item;
                if(Task.Project != null)
                {
                    IQuerySetOne<Project> projectQuery = await _projectRegistry.GetProjectAsync(Task.Project.Id);
                    if(projectQuery.IsFound)
                    {
                        ProjectMembers = new ReactiveList<Member>(projectQuery.Item.Members);
                    }
                }
            }
        }

        /// <summary>
        /// Saves locally only: the stamp uses local time, no pending action is queued and the save
        /// result is discarded.
        /// </summary>
        public async Task SaveTaskAsync()
        {
            Task.LastUpdated = DateTime.Now;
            await _registry.SaveNewOrUpdateAsync(Task);
        }
    }
}
