/*
 * Drives project creation. The CreateAsync command turns the Form's name and description into a
 * new Project, stores it through ProjectRegistry, and then queues UpdateProject and UpdateMembers
 * pending actions for the executor to send. OnProjectCompleted reports the outcome: true after a
 * successful save and queueing, false when the registry save fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using Footprints.Core.Extensions;
using Footprints.Core.Offline;
using Footprints.Payload;
using Footprints.Payload.REST;
using Newtonsoft.Json;
using ReactiveUI;

namespace Footprints.Core.Projects.ViewModels
{
    public class ProjectFormViewModel : ReactiveObject
    {
        bool _projectCreated;

        public ProjectViewModel Form { get; set; }

        public ProjectFormViewModel(ProjectRegistry registry,
                                    PendingActionExecutor executor,
                                    UserInfo currentUser)
        {
            CreateAsync = ReactiveCommand.CreateFromTask<object, Unit>(async _ =>
            {
                var project = new Project();
                project.Name = Form.Name;
                project.Description = Form.Description;

                // With a known user, that user becomes the creator and also a coordinating member,
                // so the members payload below includes them. Without one, the member list is
                // empty and that payload serializes to "[]".
                if (currentUser?.User != null)
                {
                    var creator = new Member(currentUser.User);
                    creator.IsCoordinator = true;
                    project.ProjectCreator = creator;
                    project.AddOrUpdateMember(creator);
                }

                // Later steps use result.Value, the saved copy, and its Id is copied back to Form
                // so the screen can refer to the new project.
                var result = await registry.SaveNewOrUpdateAsync(project);
                if (result.IsTrue)
                {
                    Form.Id = result.Value.Id;

                    var projectAction = new PendingAction
                                              {
                                                  Type = PendingActionType.UpdateProject,
                                                  Payload = JsonConvert.SerializeObject(result.Value.ToREST()),
                                                  DateCreated = System.DateTime.UtcNow,
                                                  Id = Guid.NewGuid()
                                              };

                    var membersAction = new PendingAction
                                              {
                                                  Type = PendingActionType.UpdateMembers,
                                                  DateCreated = DateTime.UtcNow,
                                                  Payload = JsonConvert.SerializeObject(result.Value.Members.Select(y => y.ToREST()))
                                              };

                    membersAction.ExtraValues = new System.Collections.Generic.List<Tuple<string, string>>
                                               {
                                                   new Tuple<string, string>("ProjectId", result.Value.Id.ToString())
                                               };


                    // These are appended only after the local save succeeded, project before
                    // members; if an append throws, OnProjectCompleted is left unchanged.
                    await executor.AppendAsync(projectAction, "");
                    await executor.AppendAsync(membersAction, "");

                    OnProjectCompleted = true;
                }
                else
                {
                    OnProjectCompleted = false;
                }
                return Unit.Default;

            });

            // The command reads Form when it runs, not when it is built, so Form only needs to be
            // set before the command executes.
            Form = new ProjectViewModel();
        }

        /// <summary>
        /// RaiseAndSetIfChanged notifies only on a change, so a second success after an earlier
        /// true sends no new notification.
        /// </summary>
        public bool OnProjectCompleted
        {
            get { return _projectCreated; }
            set { this.RaiseAndSetIfChanged(ref _projectCreated, value); }
        }

        public ReactiveCommand<object, Unit> CreateAsync { get; set; }


    }
}
