/*
 * Keeps the project list screen in step with the server and local storage. RefreshDataAsync checks
 * connectivity and fetches projects for the current user, or all projects when no user is signed
 * in. It merges their survey summaries into the locally stored survey version metadata and saves
 * the result to the project registry. Outcomes go out through four subjects rather than return
 * values, so the view subscribes to them. Load then rebuilds the bound Projects and Tasks lists
 * from the registries, so it reads only what has already been stored.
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
using Footprints.Core.Extensions;
using Footprints.Core.Services;
using Footprints.Core.Surveys;
using Footprints.Payload;
using Footprints.Payload.REST;
using Newtonsoft.Json;
using ReactiveUI;

namespace Footprints.Core.Projects.ViewModels
{
    public class ProjectListViewModel : ReactiveObject
    {
        ProjectRegistry _registry;
        TaskRegistry _taskRegistry;
        ProjectAPI _projectAPI;
        Sensors _sensors;
        UserService _userService;
        SurveyRegistry _surveyResitry;

        //Observable for No Connection
        Subject<bool> _onNoConnection;  
        /// <summary>
        /// These are plain subjects, so values emitted before a view subscribes are not replayed.
        /// </summary>
        Subject<bool> _onRefreshDone;
        Subject<string> _refreshMessage;
        Subject<bool> _onUnauthorized;

        public ReactiveList<ProjectSummaryViewModel> Projects { get; set; }
        public ReactiveCommand<object, object> NewProject { get; set; }
        public ReactiveCommand<object, Unit> RefreshAsync { get; set; }
        public ReactiveList<TaskInfo> Tasks { get; set; }

        public IObservable<bool> OnNoConnection => _onNoConnection;
        public IObservable<bool> OnRefreshDone => _onRefreshDone;
        public IObservable<string> OnRefreshMessage => _refreshMessage;

        public IObservable<bool> OnUnAuthorized => _onUnauthorized;
        //End of Observable
        public ProjectListViewModel(ProjectRegistry registry, TaskRegistry taskRegistry, SurveyRegistry surveyRegistry, Sensors sensors, UserService userService)
        {
            Projects = new ReactiveList<ProjectSummaryViewModel>();
            Tasks = new ReactiveList<TaskInfo>();

            // Echoes its parameter so subscribers receive whatever the view passes in.
            NewProject = ReactiveCommand.Create<object, object>(p => p);
            // Runs the refresh as a command so ReactiveUI tracks its execution and the view can
            // bind to it. Errors are already caught inside RefreshDataAsync.
            RefreshAsync = ReactiveCommand.CreateFromTask<object, Unit>(async _ =>
            {
                await RefreshDataAsync();
                return Unit.Default;
            });

            //Init the Observable
            _onNoConnection = new Subject<bool>();
            _onRefreshDone  = new Subject<bool>();
            _refreshMessage = new Subject<string>();
            _onUnauthorized = new Subject<bool>();
            //End

            _registry = registry;
            _taskRegistry = taskRegistry;
            _surveyResitry = surveyRegistry;
            _projectAPI = new ProjectAPI();
            _sensors = sensors;
            _userService = userService;
        }

        public async Task RefreshDataAsync()
        {
            try
            {
                SensorData<ConnectivitySensorData> connectivity = await _sensors.GetConnectivityAsync();
                // Without connectivity only OnNoConnection fires, nothing else is emitted and no
                // request is made.
                if (!connectivity.Value.IsOK)
                {
                    _onNoConnection.OnNext(true);
                    return;
                }

                User currentUser = await _userService.GetCurrentUserAsync();

                ProjectItem.ListReply result = null;
                // A signed-in user gets their own projects through their session; with no user the
                // unscoped list is requested.
                if (currentUser != null)
                {
                    result = await _projectAPI.GetUserProjectsAsync(currentUser.SessionId, currentUser.Id);
                }
                else
                {
                    result = await _projectAPI.GetAllProjectsAsync();
                }

                // A null reply is reported as a failed refresh with a generic message.
                if(result == null)
                {
                    _onRefreshDone.OnNext(false);
                    _refreshMessage.OnNext("Unknown error occurred, Please try again later.");

                    return;
                }

                if (result.Status == ProjectItem.UpdateProjectResult.OK && result.Projects != null)
                {
                    List<Project> projectList = new List<Project>();
                    SurveyVersionKeyRegistry surveyRegisty = await _surveyResitry.GetRegistryAsync();

                    foreach (ProjectItem proj in result.Projects)
                    {
                        Project project = proj.ToInternal(null);
                        // Collects every locally known survey version, across all surveys, that
                        // belongs to this project.
                        List<SurveyVersionMeta> surveyMetas = surveyRegisty.Versions.SelectMany(x => x.Versions.Where(y => y.ProjectId == proj.Id)).ToList();

                        //Sync new found summary of surveys to existing surveys
                        foreach (SurveySummary newSurvey in proj.Surveys)
                        {
                            // Adds a metadata entry for each server survey that has no local
                            // version yet. Example: the server lists surveys A and B and local
                            // versions exist only for A. B is added with LastSubmitted taken from
                            // its summary, and A's entries are kept as they are.
                            if(!surveyMetas.Any(x => x.SurveyId == newSurvey.Id))
                            {
                                surveyMetas.Add(new SurveyVersionMeta
                                {
                                    SurveyId = newSurvey.Id,
                                    SurveyName = newSurvey.Name,
                                    ProjectId = proj.Id,
                                    LastSubmitted = newSurvey.LastUpdated
                                });
                            }
                        }

                        project.Surveys = surveyMetas;

                        projectList.Add(project);
                    }

                    // All projects are saved in one call, and OnRefreshDone reports whether that
                    // save succeeded.
                    Result<None> saveResult = await _registry.SaveOrUpdateAsync(projectList);
                    if (saveResult.IsTrue)
                    {
                        _onRefreshDone.OnNext(true);
                    }
                    else
                    {
                        _onRefreshDone.OnNext(false);
                        _refreshMessage.OnNext(saveResult.Message);
                    }

                }
                else
                {
                    // A non-OK status or a missing project list only sends the server message;
                    // OnRefreshDone receives no value on this path.
                    _refreshMessage.OnNext(result.Message);
                }

            }
            catch(UnauthorizedAccessException uaex)
            {
                // An authorization failure sends its message and also raises OnUnAuthorized, so
                // the view can handle it apart from other errors.
                _refreshMessage.OnNext(uaex.Message);
                _onUnauthorized.OnNext(true);
            }
            catch (Exception ex)
            {
                _refreshMessage.OnNext(ex.Message);
            }
        }

        public async Task Load()
        {
            ProjectCollection data = await _registry.GetCollectionAsync();
            TaskInfoCollection tasks = await _taskRegistry.GetCollectionAsync();

            // Each list is cleared before notifications are suppressed, then refilled in bulk. The
            // Reset calls afterwards make bound views reload once instead of once per item.
            Projects.Clear();
            using (Projects.SuppressChangeNotifications())
            {
                Projects.AddRange(data.Projects.Select(x => new ProjectSummaryViewModel
                {
                    Id = x.Id,
                    Creator = ((Person)x.ProjectCreator)?.FirstName,
                    Name = x.Name,
                    SurveyCount = x.Surveys.Count(),
                    MemberCount = x.Members.Count()
                }));
            }

            Tasks.Clear();
            using (Tasks.SuppressChangeNotifications())
            {
                Tasks.AddRange(tasks.Tasks);
            }

            Tasks.Reset();
            Projects.Reset();
        }
    }

    /// <summary>
    /// Each setter raises a property change only when the new value differs.
    /// </summary>
    public class ProjectSummaryViewModel : ReactiveObject
    {
        Guid _id;
        string _name;
        int _surveyCount;
        int _memberCount;
        string _creator;
        public Guid Id { get { return _id; } set { this.RaiseAndSetIfChanged(ref _id, value, "Id"); } }
        public string Name { get { return _name; } set { this.RaiseAndSetIfChanged(ref _name, value, "Name"); } }
        public int SurveyCount { get { return _surveyCount; } set { this.RaiseAndSetIfChanged(ref _surveyCount, value, "SurveyCount"); } }
        public int MemberCount { get { return _memberCount; } set { this.RaiseAndSetIfChanged(ref _memberCount, value, "MemberCount"); } }

        public string Creator
        {
            get
            {
                return _creator;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _creator, value, "Creator");
            }
        }
    }
}
