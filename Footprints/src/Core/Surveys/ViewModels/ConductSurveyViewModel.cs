/*
 * Drives the screen that conducts a survey. It loads a survey version and an answer set, tracks
 * which question, contextual headline and numbered segment are on show, and saves answers through
 * AnswerRegistry. LoadAsync must succeed before the question and navigation methods are used,
 * since they go through the SurveyManager it creates. ShowAnswer and both ShowQuestion overloads
 * set the segment and headline state first and CurrentQuestion last, so observers of
 * CurrentQuestion see the matching context. GetAnswer, the Next and Previous commands, SaveAsync
 * and SaveGPSLocation all read or write the same shared SurveyAnswers object.
 */
using Footprints.Core.Services;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OxyPlot;

namespace Footprints.Core.Surveys.ViewModels
{
    public class ConductSurveyViewModel : ReactiveObject
    {
        /// <summary>
        /// Letters used for segment names: index n gives the letter of segment n, so only numbers 0
        /// to 25 get a letter.
        /// </summary>
        private const string ALPHA_SERIES = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// These two type ids are compared with Question.QuestionTypeId to tell a segment or
        /// contextual question apart from one of its children.
        /// </summary>
        private const int SegmentQuestionType = 14;
        private const int ContextualQuestionType = 15;

        /// <summary>
        /// Backing fields for the change-notifying properties in the Properties region.
        /// </summary>
        private Payload.Question _currentQuestion = null;
        private Payload.QuestionHeadline _currentHeadline = null;
        private Payload.Question _parentContextualQuestion = null;
        private Payload.Segment _currentSegment = null;
        private Payload.Question _parentSegmentQuestion = null;

        public SurveyRegistry _surveyRegistry;
        public AnswerRegistry _registry;
        public Sensors _sensors;

        /// <summary>
        /// Starts a fresh answer set with a new id and the current time as both created and updated
        /// stamps. If a user is supplied, a Member record with its own new id is built from that
        /// user's name and id.
        /// </summary>
        public ConductSurveyViewModel(SurveyRegistry surveyRegistry, AnswerRegistry registry, UserInfo currentUser, Sensors sensors)
        {
            _surveyRegistry = surveyRegistry;
            _registry = registry;
            this._sensors = sensors;

            // Both commands just return their parameter. The work happens in the subscriptions
            // below, which stamp LastUpdated and save the whole answer set on each execution.
            Next = ReactiveCommand.Create<object, object>(p => p);
            Previous = ReactiveCommand.Create<object, object>(p => p);

            CurrentQuestion = null;
            SurveyAnswers = new Payload.SurveyAnswers()
            {
                Id = Guid.NewGuid(),
                LastUpdated = DateTime.Now,
                DateCreated = DateTime.Now
            };

            if (currentUser?.User != null)
            {
                SurveyAnswers.ConductedById = currentUser.User.Id;
                SurveyAnswers.ConductedBy = new Payload.Member()
                {
                    Id = Guid.NewGuid(),
                    FirstName = currentUser.User.FirstName,
                    LastName = currentUser.User.LastName,
                    UserId = currentUser.User.Id
                };

                if (currentUser.User.CurrentCountry != null)
                {
                    // The current country is cast to a StringOption and its Id is stored as the
                    // code; the cast throws if the object is of another type.
                    SurveyAnswers.CountryCode = ((Payload.REST.StringOption)currentUser.User.CurrentCountry).Id;
                }
            }

            Next.Subscribe(async x =>
            {
                SurveyAnswers.LastUpdated = DateTime.Now;
                await registry.SaveAnswersAsync(SurveyAnswers);
                return;
            });

            Previous.Subscribe(async x =>
            {
                SurveyAnswers.LastUpdated = DateTime.Now; 
                await registry.SaveAnswersAsync(SurveyAnswers);
                return;
            });

            // Empty subscriptions observe the commands' errors, so ReactiveUI does not route them
            // to its default exception handler.
            Next.ThrownExceptions.Subscribe();

            Previous.ThrownExceptions.Subscribe();
        }

        /// <summary>
        /// Replaces the in-memory answer set with the stored one when it is found; otherwise the
        /// fresh set built by the constructor stays in place.
        /// </summary>
        public async Task LoadSurveyAnswer(Guid surveyId, Guid surveyAnswerId)
        {
            var anwserRes = await _registry.GetSurveyAnswerAsync(surveyId, surveyAnswerId);
            if (anwserRes.IsFound)
                SurveyAnswers = anwserRes.Item;
        }

        /// <summary>
        /// Moves the view to where an existing answer belongs. A non-negative SegmentNumber selects
        /// that segment, and ParentSegmentQuestion becomes the answered question itself when it is
        /// of the segment type, otherwise its direct parent. A resolvable HeadlineId does the same
        /// on the contextual side. Example: an answer with SegmentNumber 1 on a child of a segment
        /// question shows "Part B", with that parent as ParentSegmentQuestion.
        /// </summary>
        public void ShowAnswer(Payload.Answer answer)
        {
            if (answer == null) return;

            var question = SurveyManager.Find(answer.QuestionId);
            if (answer.SegmentNumber.HasValue && answer.SegmentNumber >= 0)
            {
                CurrentSegment = GetSegment(answer.SegmentNumber.Value);
                if (question.QuestionTypeId == SegmentQuestionType)
                {
                    ParentSegmentQuestion = question;
                }
                else if (question.ParentId.HasValue)
                {
                    ParentSegmentQuestion = SurveyManager.Find(question.ParentId.Value);
                }
            }
            else
            {
                CurrentSegment = null;
            }

            // A HeadlineId that SearchHeadline cannot resolve clears the headline, just as having
            // no id does.
            if (answer.HeadlineId.HasValue)
            {
                var headline = SurveyManager.SearchHeadline(answer.HeadlineId.Value);
                if (headline != null)
                {
                    CurrentHeadline = headline;
                    if (question.QuestionTypeId == ContextualQuestionType)
                    {
                        ParentContextualQuestion = question;
                    }
                    else if (question.ParentId.HasValue)
                    {
                        ParentContextualQuestion = SurveyManager.Find(question.ParentId.Value);
                    }
                }
                else
                    CurrentHeadline = null;
            }
            else
            {
                CurrentHeadline = null;
            }


            //hack
            CurrentQuestion = null;
            // The null assignment just above is needed because RaiseAndSetIfChanged only notifies
            // on a change. Clearing first makes observers react even when the same question is
            // shown again, for example under another segment or headline.
            CurrentQuestion = question;
        }


        /// <summary>
        /// Does the same context setup as ShowAnswer, but takes it from a drawer entry that already
        /// carries its Segment and Headline objects. A null questionView does nothing.
        /// </summary>
        public void ShowQuestion(ConductSurveyDrawerViewModel questionView)
        {
            if (questionView == null) return;

            var question = questionView.Question;
            var isContextual = question.QuestionTypeId == ContextualQuestionType;
            var isSegment = question.QuestionTypeId == SegmentQuestionType;

            if (questionView.Segment != null)
            {
                CurrentSegment = questionView.Segment;
                if (isSegment)
                {
                    ParentSegmentQuestion = question;
                }
                else if (question.ParentId.HasValue)
                {
                    ParentSegmentQuestion = SurveyManager.Find(question.ParentId.Value);
                }
            }
            else
            {
                CurrentSegment = null;
            }

            if (questionView.Headline != null)
            {
                CurrentHeadline = questionView.Headline;
                if (isContextual)
                {
                    ParentContextualQuestion = question;
                }
                else if (question.ParentId.HasValue)
                {
                    ParentContextualQuestion = SurveyManager.Find(question.ParentId.Value);
                }
            }
            else
            {
                CurrentHeadline = null;
            }

            //hack
            CurrentQuestion = null; 
            // Cleared just above for the same reason as in ShowAnswer, so re-showing the same
            // question still raises a change.
            CurrentQuestion = questionView.Question;
        }


        /// <summary>
        /// Resolves the ids into a drawer entry and hands it to the drawer overload. A segment
        /// number becomes a freshly named Segment, so 2 gives "Part C". If SearchHeadline returns
        /// null, Headline stays null and the current headline is cleared.
        /// </summary>
        public void ShowQuestion(Guid questionId, Guid? headlineId, int? segmentNum)
        {
            var question = SurveyManager.Find(questionId);

            var drawer = new ConductSurveyDrawerViewModel() { Question = question };
            
            if (headlineId.HasValue)
            {
                drawer.Headline = SurveyManager.SearchHeadline(headlineId.Value);
            }
            
            if (segmentNum.HasValue)
            {
                drawer.Segment = GetSegment(segmentNum.Value);
            }

            ShowQuestion(drawer);
        }

        /// <summary>
        /// Performs the same save as the command subscriptions, but can be awaited so callers know
        /// when it has finished.
        /// </summary>
        public async Task SaveAsync()
        {
            SurveyAnswers.LastUpdated = DateTime.Now;
            await _registry.SaveAnswersAsync(SurveyAnswers);
        }

        /// <summary>
        /// Asks the sensors for a GPS reading. Only when one is available does it write longitude
        /// and latitude, cast to float, into the answer set's location. Nothing is saved here; a
        /// later save persists it.
        /// </summary>
        public async Task SaveGPSLocation()
        {
            var sensorData = await _sensors.GetGpsAsync(true);
            if (sensorData.Value.IsAvailable)
            {
                SurveyAnswers.Location.Lng= (float)sensorData.Value.CurrentLocation.Longitude;
                SurveyAnswers.Location.Lat = (float)sensorData.Value.CurrentLocation.Latitude;
            }
        }

        /// <summary>
        /// Fetches the survey version by id. Only when it is found and has at least one question
        /// does it set up Survey, the SurveyManager, the survey ids and name on the answer set, the
        /// sections and the project id, and then show the first question. Otherwise all state is
        /// left as it was. The surveyId argument goes onto SurveyAnswers, not onto the SurveyId
        /// property.
        /// </summary>
        public async Task LoadAsync(Guid surveyId, Guid surveyVersionId)
        {
            var result = await _surveyRegistry.GetVersionAsync(surveyVersionId);

            if (result.IsFound == true && result.Item.Survey.Questions.Any())
            {
                Survey = result.Item.Survey;
                SurveyManager = new SurveyManager(result.Item.Survey);
                SurveyAnswers.SurveyId = surveyId; 
                SurveyAnswers.SurveyVersionId = surveyVersionId;
                SurveyAnswers.SurveyName = result.Item.Survey.Name;

                Sections = result.Item.Survey.Sections.ToList();
                ProjectId = result.Item.Survey.ProjectId.Value;

                //
                // set default question
                //
                CurrentQuestion = SurveyManager.First();
            }
        }

        /// <summary>
        /// Delegates to SurveyManager, so LoadAsync must have succeeded first.
        /// </summary>
        public bool HasPrevious()
        {
            return SurveyManager.HasPrevious(CurrentQuestion);
        }

        /// <summary>
        /// Returns true without checking for a further headline or segment whenever a contextual
        /// question has a headline on show or any segment is current. Only outside both cases does
        /// SurveyManager decide.
        /// </summary>
        public bool HasNext()
        {
            if ((ParentContextualQuestion != null && CurrentHeadline != null) || CurrentSegment != null)
            {
                return true;
            }
            return SurveyManager.HasNext(CurrentQuestion);
        }

        /// <summary>
        /// Picks the answer with the same precedence as GetAnswer: a segment number wins over a
        /// headline id, and with neither, the first answer for the question is used. The result is
        /// true only when a matching answer exists and reports HasValue.
        /// </summary>
        public bool HasAnswer(Guid questionId, int questionTypeId, Guid? headlineId = null, int? segmentNo = null)
        {
            Payload.Answer answer = null;
            if (segmentNo.HasValue)
                answer = SurveyAnswers.Answers.FirstOrDefault(c => c.QuestionId == questionId && c.SegmentNumber == segmentNo.Value);
            else if (headlineId.HasValue)
                answer = SurveyAnswers.Answers.FirstOrDefault(c => c.QuestionId == questionId && c.HeadlineId == headlineId.Value);
            else
                answer = SurveyAnswers.Answers.FirstOrDefault(c => c.QuestionId == questionId);

            if (answer == null)
                return false;

            return answer.HasValue();
        }

        /// <summary>
        /// Returns the answer for a question in the given segment or headline, creating one when
        /// none matches. A segment number takes precedence, so passing both looks up by segment
        /// only. A new answer gets a fresh id, the given keys and type, and is passed to
        /// AddOrUpdateAnswer before it is returned for the caller to fill in.
        /// </summary>
        public Payload.Answer GetAnswer(Guid questionId, int questionTypeId, Guid? headlineId = null, int? segmentNo = null)
        {
            Payload.Answer answer;

            //
            // get existing answer.
            //
            if (segmentNo.HasValue)
                answer = SurveyAnswers.Answers.FirstOrDefault(c => c.QuestionId == questionId && c.SegmentNumber == segmentNo.Value);
            else if (headlineId.HasValue)
                answer = SurveyAnswers.Answers.FirstOrDefault(c => c.QuestionId == questionId && c.HeadlineId == headlineId.Value);
            else
                answer = SurveyAnswers.Answers.FirstOrDefault(c => c.QuestionId == questionId);


            //
            // found. exit
            //
            if (answer != null)
                return answer;


            //
            // create new and add
            //
            answer = new Payload.Answer()
            {
                Id = Guid.NewGuid(),
                QuestionId = questionId,
                HeadlineId = headlineId,
                SegmentNumber = segmentNo,
                QuestionTypeId = questionTypeId,
                DateCreated = DateTime.Now
            };

            SurveyAnswers.AddOrUpdateAnswer(answer);

            return answer;
        }

        public Guid[] GetConditionalPaths(Payload.Question question, Payload.Answer answer)
        {
            return SurveyManager.GetConditionPathQuestions(question, answer);
        }

        /// <summary>
        /// Walks the parent contextual question's headlines in order, starting at the first when no
        /// headline is current. For headlines [h1, h2, h3], a current h2 gives index 1 and returns
        /// h3, while a current h3 returns null. A current headline that is not in the list gives
        /// index -1, so the first headline is returned.
        /// </summary>
        public Payload.QuestionHeadline GetNextHeadline()
        {
            if (ParentContextualQuestion == null)
                return null;

            if (ParentContextualQuestion.Headlines.Any() == false)
                return null;

            if (CurrentHeadline == null)
            {
                return ParentContextualQuestion.Headlines.First();
            }

            var lastSegments = ParentContextualQuestion.Headlines.ToList();
            var idx = lastSegments.FindIndex(x => x.Id == CurrentHeadline.Id);
            if (idx < lastSegments.Count() - 1)
                return lastSegments[idx + 1];

            return null;
        }

        /// <summary>
        /// Mirrors GetNextHeadline. The first headline (index 0), a current headline not in the
        /// list (index -1) and no current headline all give null.
        /// </summary>
        public Payload.QuestionHeadline GetPreviousHeadline()
        {
            if (ParentContextualQuestion == null)
                return null;

            if (ParentContextualQuestion.Headlines.Any() == false)
                return null;

            if (CurrentHeadline == null)
            {
                return null;
            }

            var lastSegments = ParentContextualQuestion.Headlines.ToList();
            var idx = lastSegments.FindIndex(x => x.Id == CurrentHeadline.Id);
            if (idx > 0)
                return lastSegments[idx - 1];

            return null;
        }

        /// <summary>
        /// Segments have no upper bound here. With no current segment it starts at number 0, "Part
        /// A"; otherwise it adds one, so 1 ("Part B") gives 2 ("Part C"). Past 25 the name has no
        /// letter.
        /// </summary>
        public Payload.Segment GetNextSegment()
        {
            if (CurrentSegment == null) return new Payload.Segment() { Number = 0, Name = "Part A" };
            return new Payload.Segment() { Number = CurrentSegment.Number + 1, Name = GetSegmentName(CurrentSegment.Number + 1) };
        }

        /// <summary>
        /// Returns null both when no segment is current and at segment 0, so callers cannot step
        /// below "Part A".
        /// </summary>
        public Payload.Segment GetPreviousSegment()
        {
            if (CurrentSegment == null)
                return null;

            if (CurrentSegment.Number == 0)
                return null;

            return new Payload.Segment() { Number = CurrentSegment.Number - 1, Name = GetSegmentName(CurrentSegment.Number - 1) };
        }

        /// <summary>
        /// Finds the highest segment number among this question's answers, falling back to 0 when
        /// none has a segment. Answers in segments 0, 2 and 1 sort to 0, 1, 2 and give segment 2,
        /// "Part C".
        /// </summary>
        public Payload.Segment GetLastSegment(Payload.Question question)
        {
            var lastSegments = SurveyAnswers.Answers.Where(x => x.QuestionId == question.Id && x.SegmentNumber.HasValue).Select(x => x.SegmentNumber.Value).OrderBy(x => x);
            int answeredSegment = 0;

            if (lastSegments.Any())
                answeredSegment = lastSegments.Last();

            return new Payload.Segment() { Number = answeredSegment, Name = GetSegmentName(answeredSegment) };
        }

        public Payload.Segment GetSegment(int segmentNumber)
        {
            return new Payload.Segment() { Number = segmentNumber, Name = GetSegmentName(segmentNumber) };
        }

        /// <summary>
        /// Checks if the specified question is under the current contextual question
        /// </summary>
        /// <param name="questionId"></param>
        /// <returns></returns>
        public bool IsUnderCurrentContextualQuestion(Guid questionId)
        {
            if (ParentContextualQuestion == null)
                return false;

            // Walks up the parent chain one level per call. For a question q whose parent p has
            // the contextual question as its parent, the first call sees p, recurses on p and
            // returns true. Reaching a question with no parent ends with false.
            var question = SurveyManager.Find(questionId);
            if (question.ParentId == null)
                return false;

            if (question.ParentId == ParentContextualQuestion.Id)
                return true;

            return IsUnderCurrentContextualQuestion(question.ParentId.Value);
        }

        /// <summary>
        /// Checks if the specified question is under the current segment question
        /// </summary>
        /// <param name="questionId"></param>
        /// <returns></returns>
        public bool IsUnderCurrentSegmentQuestion(Guid questionId)
        {
            if (ParentSegmentQuestion == null)
                return false;

            // Uses the same upward walk as IsUnderCurrentContextualQuestion, matched against
            // ParentSegmentQuestion.
            var question = SurveyManager.Find(questionId);
            if (question.ParentId == null)
                return false;

            if (question.ParentId == ParentSegmentQuestion.Id)
                return true;

            return IsUnderCurrentSegmentQuestion(question.ParentId.Value);
        }

        /// <summary>
        /// Maps 0 to "Part A" through 25 to "Part Z". Any other number, including a negative one,
        /// yields just "Part " with no letter.
        /// </summary>
        private string GetSegmentName(int segmentNum)
        {
            string name = "";
            if (segmentNum >= 0 && segmentNum < ALPHA_SERIES.Length)
                name += ALPHA_SERIES[segmentNum];

            name = "Part " + name;
            return name;
        }

        #region Properties

        /// <summary>
        /// Each of these five properties raises a change notification only when the new value
        /// differs from the old one.
        /// </summary>
        public Payload.Question CurrentQuestion
        {
            get { return this._currentQuestion; }
            set { this.RaiseAndSetIfChanged(ref _currentQuestion, value); }
        }

        public Payload.QuestionHeadline CurrentHeadline
        {
            get { return this._currentHeadline; }
            set { this.RaiseAndSetIfChanged(ref _currentHeadline, value); }
        }

        public Payload.Question ParentContextualQuestion
        {
            get { return this._parentContextualQuestion; }
            set { this.RaiseAndSetIfChanged(ref _parentContextualQuestion, value); }
        }

        public Payload.Segment CurrentSegment
        {
            get { return this._currentSegment; }
            set { this.RaiseAndSetIfChanged(ref _currentSegment, value); }
        }

        public Payload.Question ParentSegmentQuestion
        {
            get { return this._parentSegmentQuestion; }
            set { this.RaiseAndSetIfChanged(ref _parentSegmentQuestion, value); }
        }

        public Guid SurveyId { get; set; }
        public Guid SurveyVersionId { get; set; }
        /// <summary>
        /// The single answer set that the commands, SaveAsync, GetAnswer and SaveGPSLocation all
        /// work on; LoadSurveyAnswer may replace it.
        /// </summary>
        public Payload.SurveyAnswers SurveyAnswers { get; set; }
        public ReactiveCommand<object, object> Next { get; set; }
        public ReactiveCommand<object, object> Previous { get; set; }
        /// <summary>
        /// Null until LoadAsync succeeds, and every method that navigates or resolves ids goes
        /// through it.
        /// </summary>
        public SurveyManager SurveyManager { get; set; }
        public Payload.Survey Survey { get; set; }
        public List<Payload.Section> Sections { get; set; }
        public Guid ProjectId { get; set; }
        #endregion

    }
}
