/*
 * Manages the list of answer sets for one survey and the outgoing changes to them. LoadAsync fills
 * Answers from the local registry. RefreshAsync downloads answers from the server, stores them and
 * reloads, reporting through four subjects. IsCoordinator decides whether the user fetches every
 * answer or only their own, and caches a found result. SubmitAsync, ApproveAsync and UpdateIdAsync
 * do not call the server; each builds a payload, serializes it to JSON with Newtonsoft.Json and
 * appends it as a PendingAction to the executor.
 */
using Footprints.Core.Offline;
using Footprints.Core.Projects;
using Footprints.Payload;
using Footprints.Payload.REST;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace Footprints.Core.Surveys.ViewModels
{
    public class SurveyAnswersViewModel:ReactiveObject
    {
        AnswerRegistry _registry;
        SurveyRegistry _surveyRegistry;
        ProjectRegistry _projectRegistry;
        Sensors _sensors;

        /// <summary>
        /// Receives every outgoing change as a PendingAction. _currentUser supplies the id, session
        /// and country used to fill in the payloads.
        /// </summary>
        PendingActionExecutor _executor;
        UserInfo _currentUser;

        /// <summary>
        /// These subjects do not replay, so values emitted before a view subscribes are lost to it.
        /// </summary>
        Subject<bool> _onNoConnection;
        Subject<bool> _onRefreshDone;
        Subject<string> _onRefreshMessage;
        Subject<bool> _onUnauthorized;

        public ReactiveList<SurveyAnswersMeta> Answers { get; set; }
        public IObservable<bool> OnNoConnection
        {
            get
            {
                return _onNoConnection;
            }
        }
        public IObservable<bool> OnRefreshDone
        {
            get
            {
                return _onRefreshDone;
            }
        }
        public IObservable<string> OnRefreshMessage
        {
            get
            {
                return _onRefreshMessage;
            }
        }
        public IObservable<bool> OnUnAuthorized
        {
            get
            {
                return _onUnauthorized;
            }
        }

        /// <summary>
        /// Cache for IsCoordinator. Null means the value is not yet determined. Once set, it is
        /// returned for every later call on this instance, whatever survey id is passed.
        /// </summary>
        bool? _isCoordinator { get; set; }

        public SurveyAnswersViewModel(AnswerRegistry registry,
            SurveyRegistry surveyRegistry,
            ProjectRegistry projectRegistry,
            Sensors sensors,
            PendingActionExecutor executor,
            UserInfo currentUser)
        {
            Answers = new ReactiveList<SurveyAnswersMeta>();
            _registry = registry;
            _surveyRegistry = surveyRegistry;
            _projectRegistry = projectRegistry;
            _sensors = sensors;

            _executor = executor;
            _currentUser = currentUser;
            _onNoConnection = new Subject<bool>();
            _onRefreshDone = new Subject<bool>();
            _onRefreshMessage = new Subject<string>();
            _onUnauthorized = new Subject<bool>();
        }
        /// <summary>
        /// Replaces Answers with the registry's metadata, newest DateCreated first, and announces
        /// it with one Reset.
        /// </summary>
        public async Task LoadAsync(Guid surveyId, bool isCoordinator)
        {
            var result = await _registry.GetAllSurveyAnswersMetaAsync(surveyId);
            using (Answers.SuppressChangeNotifications())
            {
                Answers.Clear();
                Answers.AddRange(result.Items.OrderByDescending(c => c.DateCreated));
            }
            Answers.Reset();
        }
        /// <summary>
        /// Determines if the current user is a coordinator of the parent project of the survey
        /// </summary>
        public async Task<bool> IsCoordinator(Guid surveyId,int? userId)
        {
            // A null user id returns false without touching the cache.
            if (userId == null)
            {
                return false;
            }
            if (_isCoordinator != null)//we'll try to reduce doing a query everytime
            {
                return _isCoordinator.Value;
            }

            // The project is taken from the first version in the grouping. If that version has no
            // project id, or the project or the user's membership is not found, false is returned
            // and nothing is cached, so the next call queries again.
            var svGrouping = await _surveyRegistry.GetGroupingAsync(surveyId);
            var projectId = svGrouping.Item.Versions[0]?.ProjectId;
            IQuerySetOne<Footprints.Payload.Project> project = null;
            if (projectId != null)
            {
                project = await _projectRegistry.GetProjectAsync(projectId.Value);
            }

            if (project != null && project.IsFound)
            {
                var member = project.Item.Members.FirstOrDefault(c => c.UserId == userId);
                if (member != null)
                {
                    _isCoordinator = member.IsCoordinator;
                    return _isCoordinator.Value;
                }
            }

            return false;
        }
        /// <summary>
        /// Downloads answers and reports through the subjects. A null reply raises
        /// OnRefreshDone(false), but a failed save or a non-OK status emits only a message and no
        /// OnRefreshDone.
        /// </summary>
        public async Task RefreshAsync(Guid surveyId)
        {
            try
            {
                var connectivity = await _sensors.GetConnectivityAsync();

                if (!connectivity.Value.IsOK)
                {
                    _onNoConnection.OnNext(true);
                    return;
                }

                //get the latest version id
                var svGrouping = await _surveyRegistry.GetGroupingAsync(surveyId);
                // The last version in the grouping's list is treated as the latest and stamped on
                // every downloaded answer. If the grouping has no versions, the answers keep
                // whatever version Update gave them.
                Guid? versionId = null;
                if(svGrouping.IsFound && svGrouping.Item.Versions.Any())
                {
                    versionId = svGrouping.Item.Versions.Last().VersionId;
                }

                API.SurveyAnswerAPI api =
                    new API.SurveyAnswerAPI();

                SurveyAnswer.ListReply reply;

                // Coordinators fetch all answers for the survey, and other users only those
                // returned for their user id; both requests pass the session id.
                var isCoordinator = await IsCoordinator(surveyId, _currentUser.User.Id);
                if (isCoordinator)
                {
                    reply = await api.GetSurveyAnswersAsync(surveyId,
                     _currentUser.User.SessionId);
                }
                else
                {
                    reply = await api.GetSurveyAnswersByUserAsync(surveyId,
                                            _currentUser.User.Id,
                     _currentUser.User.SessionId);
                }
               
                 if (reply == null)
                {
                    _onRefreshDone.OnNext(false);
                    _onRefreshMessage.OnNext("Unknown error occurred, Please try again later.");
                    return;
                }
                else if (reply.Status == SurveyAnswer.ConductSurveyResult.OK && reply.SurveyAnswers != null)
                {
                    //update the answers 
                    List<SurveyAnswers> answers = new List<SurveyAnswers>();
                    foreach (var item in reply.SurveyAnswers)
                    {
                        // Each REST item is copied into a new SurveyAnswers model via Update.
                        SurveyAnswers model = new SurveyAnswers();
                        model.Update(item);
                        if (versionId != null)
                        {
                            model.SurveyVersionId = versionId.Value;
                        }

                        answers.Add(model);
                    }

                    // All models are saved in one registry call keyed by the survey id.
                    var save = await _registry.AddOrUpdateMultipleAnswersAsync(surveyId,
                        answers);

                    if (save.IsTrue)
                    {
                        // This second call hits the cache when the first one found a membership;
                        // otherwise it queries the registries again.
                        var isCoord = await IsCoordinator(surveyId, _currentUser?.User?.Id);
                        await LoadAsync(surveyId, isCoord);
                        _onRefreshDone.OnNext(true);
                        return;
                    }
                    else
                    {
                        _onRefreshMessage.OnNext(save.Message);
                        return;
                    }
                }
                _onRefreshMessage.OnNext(reply.Message);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Unauthorized errors also raise OnUnAuthorized; the general handler below only
                // emits the message.
                _onRefreshMessage.OnNext(ex.Message);
                _onUnauthorized.OnNext(true);
            }
            catch (Exception ex)
            {
                _onRefreshMessage.OnNext(ex.Message);
            }
        }
        /// <summary>
        /// Reads the stored answers and converts them with ToREST. A ConductedBy of 0 becomes the
        /// current user's id, and a blank CountryCode becomes the user's current country id. When
        /// the answers are not found, the method returns without queueing anything.
        /// </summary>
        public async Task SubmitAsync(Guid surveyId, Guid surveyAnswersId)
        {
            var result = await _registry.GetSurveyAnswerAsync(surveyId,
                surveyAnswersId);
            if (!result.IsFound)
            {
                return;
            }

            var rest = result.Item.ToREST();

            if (rest.ConductedBy == 0)
            {
                if (_currentUser?.User != null)
                {
                    rest.ConductedBy = _currentUser.User.Id;
                }
            }
            // A default DateTime has the same date as DateTime.MinValue, so an unset creation time
            // is replaced with local now. The action's own DateCreated is in UTC.
            if (rest.DateCreated.Date == DateTime.MinValue.Date)
            { 
                rest.DateCreated = DateTime.Now;
            }
            if (string.IsNullOrWhiteSpace(rest.CountryCode) &&
                _currentUser.User.CurrentCountry != null)
            {
                rest.CountryCode = _currentUser.User.CurrentCountry.Id;
            }
            var action = new PendingAction()
            {
                DateCreated = DateTime.UtcNow,
                Type = PendingActionType.UpdateSurveyAnswer,
                Payload = Newtonsoft.Json.JsonConvert.SerializeObject(rest)
            };
            // Keyed by the answer id as a string, whereas the approve and id-update actions pass
            // an empty string.
            await _executor.AppendAsync(action, rest.Id.ToString());
        }

        /// <summary>
        /// Perform approving of survey answers
        /// </summary>
        public async Task ApproveAsync(Guid surveyId, Guid surveyAnswersId)
        {
            // The stored answers are only checked for existence; the approval payload is built
            // from the passed ids.
            var result = await _registry.GetSurveyAnswerAsync(surveyId,
                surveyAnswersId);
            if (!result.IsFound)
            {
                return;
            }

            // ApprovalDate and RequestMade both use local now. UserId keeps its default when
            // _currentUser or its User is null.
            SurveyAnswer.Approve rest = new SurveyAnswer.Approve()
            {
                SurveyId = surveyId,
                SurveyAnswerId = surveyAnswersId,
                ApprovalDate = DateTime.Now,
                RequestMade = DateTime.Now
            };

            if (_currentUser?.User != null)
            {
                rest.UserId = _currentUser.User.Id;
            }

            var action = new PendingAction()
            {
                DateCreated = DateTime.UtcNow,
                Type = PendingActionType.ApproveSurveyAnswer,
                Payload = Newtonsoft.Json.JsonConvert.SerializeObject(rest)
            };
            await _executor.AppendAsync(action, "");
        }
        /// <summary>
        /// Queues an UpdateInterviewId action carrying the answer set's id, survey, conductor and
        /// country. It applies the same conductor and country defaults as SubmitAsync.
        /// </summary>
        public async Task UpdateIdAsync(Guid surveyId, Guid surveyAnswersId)
        {
            var answers = await _registry.GetSurveyAnswerAsync(surveyId,
                surveyAnswersId);
            if (!answers.IsFound)
            {
                return;
            }

            UpdateSurveyAnswerId rest = new UpdateSurveyAnswerId()
            {
                Id = answers.Item.Id,
                SurveyId = answers.Item.SurveyId,
                ConductedById = answers.Item.ConductedById,
                CountryCode = answers.Item.CountryCode
            };

            if (rest.ConductedById == 0)
            {
                if (_currentUser?.User != null)
                {
                    rest.ConductedById = _currentUser.User.Id;
                }
            }
            if (string.IsNullOrWhiteSpace(rest.CountryCode) &&
                _currentUser.User.CurrentCountry != null)
            {
                rest.CountryCode = _currentUser.User.CurrentCountry.Id;
            }

            var action = new PendingAction()
            {
                DateCreated = DateTime.UtcNow,
                Type = PendingActionType.UpdateInterviewId,
                Payload = Newtonsoft.Json.JsonConvert.SerializeObject(rest)
            };
            await _executor.AppendAsync(action, "");
        }
    }
}
