/*
 * Backs a project details screen. Init loads a Project from ProjectRegistry, IsCoordinator checks
 * a user's rights on it, and Save writes it to the local registry. The SynchronizeAsync command
 * queues the project and its members as pending actions for the executor. Project must be set
 * before SynchronizeAsync or IsCoordinator run, since both read it directly.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Footprints.Core.Extensions;
using Footprints.Core.Offline;
using Footprints.Payload;
using Newtonsoft.Json;
using ReactiveUI;

namespace Footprints.Core.Projects.ViewModels
{
    public class ProjectDetailsViewModel : ReactiveObject
    {
        ProjectRegistry _registry;
        public Project _project;
        public Project Project
        {
            get { return _project; }
            set { this.RaiseAndSetIfChanged(ref _project, value); }
        }

        public Guid ProjectId { get; set; }

        public ReactiveCommand<object, System.Reactive.Unit> SynchronizeAsync { get; set; }

        Subject<bool> _onSaveDone;
        public IObservable<bool> OnSaveDone => _onSaveDone;

        public ProjectDetailsViewModel(ProjectRegistry registry,
                                       PendingActionExecutor executor,
                                       UserInfo currentUser)
        {
            _registry = registry;
            _onSaveDone = new Subject<bool>();
            // The command only queues work built from the current Project; writing that project to
            // the local registry is left to Save.
            SynchronizeAsync = ReactiveCommand.CreateFromTask<object, System.Reactive.Unit>(async _ =>
            {
                var projectAction = new PendingAction
                                              {
                                                  Type = PendingActionType.UpdateProject,
                                                  DateCreated = DateTime.UtcNow,
                                                  Payload = JsonConvert.SerializeObject(Project.ToREST())
                                              };



                var membersAction = new PendingAction
                                          {
                                              Type = PendingActionType.UpdateMembers,
                                              DateCreated = DateTime.UtcNow,
                                              Payload = JsonConvert.SerializeObject(Project.Members.Select(y => y.ToREST()))
                                          };


                // The members payload is only the member list, so the owning project's id travels
                // separately as the ProjectId extra value.
                membersAction.ExtraValues = new System.Collections.Generic.List<Tuple<string, string>>
                {
                    new Tuple<string, string>("ProjectId", Project.Id.ToString())
                };


                // The appends are awaited one after the other, so the project action is appended
                // before the members action is started.
                await executor.AppendAsync(projectAction, "");
                await executor.AppendAsync(membersAction, "");

                // The signal is emitted only after both appends finish; if either throws, the
                // command faults and no value is sent.
                _onSaveDone.OnNext(true);

                return System.Reactive.Unit.Default;

            });



        }

        public async Task Init(Guid projectId)
        {
            var result = await _registry.GetProjectAsync(projectId);
            // When the project is not found, Project keeps its previous value.
            if (result.IsFound)
                Project = result.Item;
        }

        public bool IsCoordinator(UserInfo userInfo)
        {
            if (userInfo == null || userInfo.User == null)
                return false;

            // The creator counts as coordinator even without the member flag. For example, user 7
            // with a null creator and a member whose UserId is 7 but whose IsCoordinator is false
            // gives false.
            if (Project.ProjectCreator != null && Project.ProjectCreator.UserId == userInfo.User.Id)
                return true;

            if (Project.Members.Any(x => x.UserId == userInfo.User.Id && x.IsCoordinator))
                return true;

            return false;
        }

        public async Task<Result<Project>> Save()
        {
            return await _registry.SaveNewOrUpdateAsync(Project);
        }
    }
}
