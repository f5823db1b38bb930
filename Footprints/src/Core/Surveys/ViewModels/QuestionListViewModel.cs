/*
 * Fills a bindable list of question summaries from three sources and refreshes the local question
 * bank from the server. Each loader maps stored questions into QuestionSummaryViewModel rows,
 * cutting long content to 100 characters, and batches its list edits under suppressed
 * notifications followed by one Reset. RefreshDataAsync checks connectivity, downloads the bank
 * with the current user's session id, and saves it through the bank registry. On success it
 * reloads the list via LoadQuestionBankAsync. Outcomes are not returned to the caller; they are
 * pushed through four subjects that views subscribe to through the read-only observable
 * properties.
 */
using Footprints.Core.Services;
using Footprints.Payload;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Footprints.Core.Surveys.ViewModels
{
    public class QuestionListViewModel:ReactiveObject
    {
        /// <summary>
        /// Data sources injected through the constructor: _registry serves survey versions and
        /// category searches, and _questionBankRegistry holds the locally saved bank.
        /// </summary>
        SurveyRegistry _registry;
        QuestionBankRegistry _questionBankRegistry;
        Sensors _sensors;

        /// <summary>
        /// Created inside the constructor rather than injected, and used only by RefreshDataAsync
        /// to fetch the bank.
        /// </summary>
        Footprints.Core.CrossPlatform.API.QuestionBankAPI _questionBankAPI;
        UserService _userService;

        /// <summary>
        /// Subjects carrying refresh outcomes. They do not replay, so a view only receives values
        /// emitted after it subscribes. They are exposed below only as IObservable, so callers
        /// cannot push values into them.
        /// </summary>
        Subject<bool> _onNoConnection;
        Subject<bool> _onRefreshDone;
        Subject<string> _refreshMessage;
        Subject<bool> _onUnauthorized;
        /// <summary>
        /// The loaders modify this instance in place rather than assigning a new list.
        /// </summary>
        public ReactiveList<QuestionSummaryViewModel> Questions { get; set; }
        public ReactiveCommand<object, object> ClickQuestionItem { get; set; }
        public ReactiveCommand<object, object> NewQuestion { get; set; }
        public ReactiveCommand<object, Unit> RefreshAsync { get; set; }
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
                return _refreshMessage;
            }
        }
        public IObservable<bool> OnUnAuthorized
        {
            get
            {
                return _onUnauthorized;
            }
        }
        public QuestionListViewModel(SurveyRegistry registry, QuestionBankRegistry bankRegistry, Sensors sensors, UserService userService)
        {
            // ClickQuestionItem and NewQuestion only echo their parameter, so subscribers receive
            // the tapped item or argument as the command's result; the commands do no work
            // themselves.
            ClickQuestionItem = ReactiveCommand.Create<object, object>(p => p);
            NewQuestion = ReactiveCommand.Create<object, object>(p => p);
            Questions = new ReactiveList<QuestionSummaryViewModel>();
            // Wraps RefreshDataAsync so a view can bind to it. The command's result is Unit, and
            // outcomes arrive through the subjects instead.
            RefreshAsync = ReactiveCommand.CreateFromTask<object, Unit>(
async _ =>
{
    await RefreshDataAsync();
    return Unit.Default;
});
            // The subjects are created here, so the observable properties never return null once
            // the object exists.
            _onNoConnection = new Subject<bool>();
            _onRefreshDone = new Subject<bool>();
            _refreshMessage = new Subject<string>();
            _onUnauthorized = new Subject<bool>();

            _registry = registry;
            _questionBankRegistry = bankRegistry;
            _sensors = sensors;
            _questionBankAPI = new CrossPlatform.API.QuestionBankAPI();
            _userService = userService;
        }

        /// <summary>
        /// Loads the questions of one survey version. Rows are appended to whatever Questions
        /// already holds. Nothing is added when the version is not found, though Reset still fires.
        /// </summary>
        public async Task LoadAsync(Guid surveyId,Guid versionId)
        {
            var result = await _registry.GetVersionAsync(versionId);

            if (result.IsFound)
            {
                // SurveyManager is enumerated directly; each yielded item supplies the Id,
                // Content, QuestionTypeId and NumberForDisplay for one row.
                SurveyManager surveyManager = new SurveyManager(result.Item.Survey);
                using (Questions.SuppressChangeNotifications())
                {
                    // Content over 100 characters keeps its first 100 characters plus "...". A
                    // 150-character text becomes 103 characters, while a text of exactly 100 is
                    // kept whole.
                    Questions.AddRange(surveyManager.Select(x => new QuestionSummaryViewModel
                    {
                        SurveyId = surveyId,
                        VersionId = versionId,
                        QuestionId = x.Id,
                        Content = x.Content.Length > 100 ?
                        x.Content.Substring(0, 100) + "..." :
                        x.Content,
                        QuestionTypeId = x.QuestionTypeId,
                        QuestionNumber = x.NumberForDisplay
                    }));
                }
            }
            // Runs outside the using block, after notifications are restored, so bound views
            // redraw once for the whole batch.
            Questions.Reset();
        }

        /// <summary>
        /// Searches by category ids across surveys. Each row takes its SurveyId and VersionId from
        /// the survey version it came from, so the results can mix several surveys.
        /// </summary>
        public async Task LoadAsync(Guid[] categories)
        {
            var result = await _registry.SearchQuestionsAsync(categories);

            if (result.IsFound)
            {
                using (Questions.SuppressChangeNotifications())
                {
                    foreach (var surveyVersion in result.Items)
                    {
                        Questions.AddRange(surveyVersion.Questions.Select(x => new QuestionSummaryViewModel
                        {
                            SurveyId = surveyVersion.SurveyId,
                            VersionId =surveyVersion.VersionId,
                            QuestionId = x.Id,
                            Content = x.Content.Length > 100 ?
                            x.Content.Substring(0, 100) + "..." :
                            x.Content,
                            QuestionTypeId = x.QuestionTypeId,
                            QuestionNumber = x.NumberForDisplay
                        }));
                    }
                    // This refills the same list object, so anything bound to Questions sees the
                    // result. Distinct uses the view model's equality, which
                    // is not overridden here, so only repeated references are removed.
                    var distinct = Questions.Distinct().ToList();
                    Questions.Clear();
                    Questions.AddRange(distinct);
                }
            }
            // Resets the same Questions list that bound views hold.
            Questions.Reset();
        }

        /// <summary>
        /// Replaces the list with the locally saved bank. Bank rows have IsFromBank set and no
        /// SurveyId or VersionId, so those stay Guid.Empty. When the registry returns null, the
        /// list is left as it was.
        /// </summary>
        public async Task LoadQuestionBankAsync()
        {
            var data = await _questionBankRegistry.GetCollectionAsync();

            if (data != null)
            {
                using (Questions.SuppressChangeNotifications())
                {
                    Questions.Clear();

                    foreach (var question in data.Questions)
                    {
                        Questions.Add(new QuestionSummaryViewModel()
                        {
                            QuestionId = question.Id,
                            Content = question.Content.Length > 100 ?
                            question.Content.Substring(0, 100) + "..." :
                            question.Content,
                            QuestionTypeId = question.QuestionTypeId,
                            QuestionNumber = question.NumberForDisplay,
                            IsFromBank = true
                        });
                    }

                    // Same reference-based de-duplication as in the category search.
                    var distinct = Questions.Distinct().ToList();
                    Questions.Clear();
                    Questions.AddRange(distinct);
                }
            }

            Questions.Reset();
        }
        /// <summary>
        /// Refreshes the bank from the server. OnRefreshDone is raised only on the null-reply and
        /// save paths. A reply with another status or with no questions only emits its Message.
        /// </summary>
        public async Task RefreshDataAsync()
        {
            try
            {
                var connectivity = await _sensors.GetConnectivityAsync();

                // With no network, this signals OnNoConnection and stops before the user or the
                // server is touched.
                if (!connectivity.Value.IsOK)
                {
                    _onNoConnection.OnNext(true);
                    return;
                }

                var user = await _userService.GetCurrentUserAsync();

                var reply = await _questionBankAPI.GetQuestionBankAsync(user.SessionId);

                if (reply == null)
                {
                    _onRefreshDone.OnNext(false);
                    _refreshMessage.OnNext("Unknown error occurred, Please try again later.");
                    return;
                }
                else if (reply.Status == Footprints.Payload.REST.QuestionBankResult.Ok && reply.Questions != null)
                {
                    List<Question> result = new List<Question>();
                    foreach(var item in reply.Questions)
                    {
                        Question question = new Question();
                        question.Update(item);
                        result.Add(question);
                    }
                    var save = await _questionBankRegistry.SaveOrUpdateAsync(result, true);

                    if (save.IsTrue)
                    {
                        // The list is reloaded before OnRefreshDone(true), so subscribers reacting
                        // to completion already see the new rows.
                        await LoadQuestionBankAsync();

                        _onRefreshDone.OnNext(true);
                        return;
                    }
                    else
                    {
                        _onRefreshDone.OnNext(false);
                        _refreshMessage.OnNext(save.Message);

                        return;
                    }
                }

                _refreshMessage.OnNext(reply.Message);
                return;

            }
            catch (UnauthorizedAccessException ex)
            {
                // This handler comes before the general one, so an unauthorized error also raises
                // OnUnAuthorized in addition to the message.
                _refreshMessage.OnNext(ex.Message);
                _onUnauthorized.OnNext(true);
            }
            catch (Exception ex)
            {
                // Any other failure only emits its message; OnRefreshDone is not raised.
                _refreshMessage.OnNext(ex.Message);
            }
        }
    }
    /// <summary>
    /// Display row for one question. Every property except IsFromBank raises change notifications
    /// through RaiseAndSetIfChanged.
    /// </summary>
    public class QuestionSummaryViewModel:ReactiveObject
    {
        Guid _surveyId;
        public Guid SurveyId
        {
            get
            {
                return _surveyId;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _surveyId, value);
            }
        }
        Guid _versionId;
        public Guid VersionId
        {
            get
            {
                return _versionId;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _versionId, value);
            }
        }
        Guid _questionId;
        public Guid QuestionId
        {
            get
            {
                return _questionId;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _questionId, value);
            }
        }
        string _content;
        /// <summary>
        /// up to 100 chars, with "..." if length > 100
        /// </summary>
        public string Content
        {
            get
            {
                return _content;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _content, value);
            }
        }
        int _questionTypeId;
        public int QuestionTypeId
        {
            get
            {
                return _questionTypeId;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _questionTypeId, value);
            }
        }
        string _questionNumber;
        public string QuestionNumber
        {
            get
            {
                return _questionNumber;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _questionNumber, value);
            }
        }
        /// <summary>
        /// A plain auto-property, so changes after binding are not announced. In this code it is
        /// set only at creation, by LoadQuestionBankAsync.
        /// </summary>
        public bool IsFromBank { get; set; }
    }
}
