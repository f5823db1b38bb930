/*
 * Loads a survey version and one set of recorded answers, then flattens the question tree into
 * Answers rows for display. GetQuestions walks grid, segment and plain questions recursively and
 * reads the SurveyAnswers property, so LoadAsync sets that before building rows. SubmitAsync reads
 * the answers from the registry again and queues them as a pending action through the executor.
 * Submit results go out through the two subjects rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Akavache;
using Footprints.Core.Offline;
using Footprints.Payload;
using Footprints.Payload.REST;
using Question = Footprints.Payload.Question;
using QuestionHeadline = Footprints.Payload.QuestionHeadline;
using Newtonsoft.Json;
using ReactiveUI;


namespace Footprints.Core.Surveys.ViewModels
{
	/// <summary>
	///	This model allows recorded survey answers to be shown to enumerator and submitted
	/// </summary>
	public class SurveyAnswerDetailsViewModel : ReactiveObject
	{
        private SurveyVersion _surveyVersion;
        private SurveyAnswers _surveyAnswers;
      
		/// <summary>
		/// Emits true once a submit is queued, or false when the answer is missing or any step
		/// throws.
		/// </summary>
		private readonly Subject<bool> _onSubmitDone;
        /// <summary>
        /// Carries a message only on failure; a successful submit pushes nothing here.
        /// </summary>
        private readonly Subject<string> _onSubmitMessage;
       

		/// <summary>
		/// Surveys registry to get all surveys and its versions
		/// </summary>
		protected SurveyRegistry _surveyRegistry;
		/// <summary>
		/// Answers registry to get all answers
		/// </summary>
		protected AnswerRegistry _answerRegistry;
		private PendingActionExecutor _executor;
		private UserInfo _currentUser;

		/// <summary>
		/// Rows follow question order, and each question's nested sub-question rows come right
		/// after its own row.
		/// </summary>
		public ReactiveList<QuestionAnswerViewModel> Answers { get; set; }



	    public SurveyVersion SurveyVersion
	    {
	        get { return _surveyVersion; }
	        set { this.RaiseAndSetIfChanged(ref _surveyVersion, value); }
	    }

        public SurveyAnswers SurveyAnswers
	    {
	        get { return _surveyAnswers; }
	        set { this.RaiseAndSetIfChanged(ref _surveyAnswers, value); }
	    }

       



        /// <summary>
        /// Observable subscribed to know job is finished or not.
        /// </summary>
        public IObservable<bool> OnSubmitDone
		{
			get { return _onSubmitDone; }
		}
        public IObservable<string> OnSubmitMessage
        {
            get { return _onSubmitMessage; }
        }

        /// <summary>
        /// Sets survey and answer registries, pending action executor and current user
        /// </summary>
        /// <param name="surveyRegistry"></param>
        public SurveyAnswerDetailsViewModel(SurveyRegistry surveyRegistry, AnswerRegistry answersRegistry, PendingActionExecutor executor, UserInfo currentUser)
		{
            _surveyRegistry = surveyRegistry;
            _answerRegistry = answersRegistry;
		    _executor = executor;
		    _currentUser = currentUser;

			_onSubmitDone = new Subject<bool>();
			_onSubmitMessage = new Subject<string>();

		    Answers = new ReactiveUI.ReactiveList<QuestionAnswerViewModel>();

		}

		/// <summary>
		/// Loads the survey version (the last one when none is given) and the survey answers,
		/// then builds the list of questions with their answers.
		/// </summary>
		/// <param name="surveyId">GUID</param>
		/// <returns>
		/// <see cref="Task" />
		/// </returns>
        public async Task LoadAsync(Guid surveyId, Guid surveyVersionId, Guid surveyAnswersId)
        {
            //Load survey version
            if (surveyVersionId == Guid.Empty)
            {
                //Get last version of survey

                var groupingResult = await _surveyRegistry.GetGroupingAsync(surveyId);

                // The last entry in Versions is taken as the latest, so this depends on the order
                // the grouping returns.
                if (groupingResult.IsFound && groupingResult.Item.Versions.Any())
                {
                    //get last version
                    surveyVersionId = groupingResult.Item.Versions.Last().VersionId;
                }
            }

	        // If no version id is given or found, or the lookup misses, SurveyVersion keeps
	        // whatever it held before.
	        if (surveyVersionId != Guid.Empty)
	        {
                //get survey version
                var surveyVersionResult = await _surveyRegistry.GetVersionAsync(surveyVersionId);

                if (surveyVersionResult.IsFound)
                {
                    this.SurveyVersion = surveyVersionResult.Item;
                }
            }

            //load survey answers

            var surveyAnsersResult = await _answerRegistry.GetSurveyAnswerAsync(surveyId, surveyAnswersId);

		    if (surveyAnsersResult.IsFound)
		    {
		        this.SurveyAnswers = surveyAnsersResult.Item;
		    }
		    else
		    {
		        // When the answers are not found, both SurveyAnswers and Answers keep their
		        // earlier contents.
		        return;
		    }

		    var answerList = new List<QuestionAnswerViewModel>();

            // Uses SurveyVersion as set above or by an earlier load; each top-level question
            // expands into its own rows plus nested ones.
            foreach (var question in SurveyVersion.Survey.Questions)
            {
                answerList.AddRange(GetQuestions(question));
            }

		    // The existing Answers list is refilled rather than replaced, so views bound to it
		    // show the new contents.
		    Answers.Clear();
		    Answers.AddRange(answerList);
        }

        /// <summary>
        /// Converts the stored answers to their REST form, fills in a missing conductor and country
        /// from the current user, and appends an UpdateSurveyAnswer action keyed by the answer id.
        /// </summary>
        public async Task SubmitAsync(Guid surveyId, Guid surveyAnswersId)
        {
            try
            {

                var surveyAnsersResult = await _answerRegistry.GetSurveyAnswerAsync(surveyId, surveyAnswersId);

                if (!surveyAnsersResult.IsFound)
                {
                    this._onSubmitDone.OnNext(false);
                    this._onSubmitMessage.OnNext("Survey answer not found.");
                    return;
                }

                var surveyAnswer = surveyAnsersResult.Item.ToREST();

		        // A ConductedBy of 0 counts as unset; it stays 0 when there is no current user.
		        if (surveyAnswer.ConductedBy == 0)
		        {
                    if (_currentUser?.User != null)
                        surveyAnswer.ConductedBy = _currentUser.User.Id;
                }

                if (string.IsNullOrWhiteSpace(surveyAnswer.CountryCode) && _currentUser?.User?.CurrentCountry != null)
                {
                    // The cast expects CurrentCountry to be a StringOption; any other type throws
                    // and is reported through the generic error below.
                    surveyAnswer.CountryCode = ((StringOption)_currentUser.User.CurrentCountry).Id;
                }

                //Formulate pending action
                var action = new PendingAction()
                {
                    DateCreated = DateTime.UtcNow,
                    Type = PendingActionType.UpdateSurveyAnswer,
                    //Add survey answer to payload
                    Payload = JsonConvert.SerializeObject(surveyAnswer)
                };
               
                //Append to pending actions
                await _executor.AppendAsync(action, surveyAnswer.Id.ToString());

				// Reached only after the append completes.
				_onSubmitDone.OnNext(true);
			}
			catch (Exception)
			{
				// Every exception, whether from the lookup, the conversion, the cast or the
				// append, reports false with the same generic message.
				_onSubmitDone.OnNext(false);
			    _onSubmitMessage.OnNext("Unknown error occurred, Please try again later.");
			}

        }

	    /// <summary>
	    /// Turns one question into display rows. A headline or segment passed down from an
	    /// enclosing grid or segment question narrows which answer a plain question matches.
	    /// </summary>
	    private IEnumerable<QuestionAnswerViewModel> GetQuestions(Question question, QuestionHeadline headline = null, Segment segment = null)
	    {
	        var outputList = new List<QuestionAnswerViewModel>();
	        // Grid questions get one row per headline, each matched to the answer with this
	        // question id and that headline id.
	        if (question.QuestionTypeId == (int)QuestionType.Grid)
	        {
	            // Only the first headline row shows the question header: headlines H1, H2, H3 give
	            // SkipQuestionHeader false, true, true.
	            bool skipHeader = false;
	            foreach (var header in question.Headlines)
	            {
	                var answer = SurveyAnswers.Answers.FirstOrDefault(c => c.QuestionId == question.Id && c.HeadlineId == header.Id);

	                var vm = new QuestionAnswerViewModel()
	                {
	                    Question = question,
	                    Headline = header,
                        Answer = answer,
                        SkipQuestionHeader = skipHeader
	                };

	                outputList.Add(vm);

	                // Sub-questions expand under a headline only when its answer is true, and they
	                // receive the headline but no segment.
	                if (answer?.BooleanValue == true)
	                {
	                    foreach (var subQ in question.SubQuestions)
	                    {
	                        outputList.AddRange(GetQuestions(subQ, header));
	                    }
	                }
                    skipHeader = true;
	            }

	        }
	        else if (question.QuestionTypeId == (int)QuestionType.Segment)
	        {
	            // On a nullable number, >= 0 is false for null, so answers without a segment are
	            // left out and .Value below always has a value.
	            var allAnswers = SurveyAnswers.Answers
	                .Where(c => c.QuestionId == question.Id && c.SegmentNumber >= 0)
	                .ToList();

	            // Each answer yields one segment; two answers with the same number yield two
	            // segments, and both match the first such answer below.
	            var segments = allAnswers.Select(c => new Segment() { Number = c.SegmentNumber.Value, Name = c.SegmentName }).ToList();
	            if (!segments.Any())
	            {
	                // With no segment answers, one default segment numbered 0 is used, so the
	                // question still gets a row.
	                segments = new List<Segment>() { new Segment() { Number = 0, Name = "Part A" } };
	            }
                bool skipHeader = false;
                foreach (var seg in segments)
	            {
	                var answer = allAnswers.FirstOrDefault(c => c.SegmentNumber == seg.Number);

	                // Counts answers to any other question in this segment number, not only to
	                // this question's sub-questions.
	                bool hasSubAnswers = SurveyAnswers.Answers.Any(c => c.QuestionId != question.Id && c.SegmentNumber == seg.Number);
                    var vm = new QuestionAnswerViewModel()
	                {
	                    Question = question,
	                    Segment = seg,
                        Answer = answer,
                        SkipQuestionHeader = skipHeader
	                };

	                // Example: segment 1 answered false, but another question has an answer in
	                // segment 1, gives a row plus sub-question rows; segment 2 answered false with
	                // no such answers is hidden unless it comes first.
	                if (answer != null && (answer.BooleanValue == true || hasSubAnswers)) //show segments with true or with respective sub answers
	                {
	                    outputList.Add(vm);

	                    foreach (var subQ in question.SubQuestions)
	                    {
	                        outputList.AddRange(GetQuestions(subQ, null, seg));
	                    }
	                }
	                else
	                {
	                    // The first segment always yields a row through one branch or the other,
	                    // so the question header appears at least once.
	                    if (!skipHeader)
	                        outputList.Add(vm);
	                }
                    skipHeader = true;
                }
	        }
	        else
	        {
	            // Matches the first answer for this question id, also requiring the headline id
	            // under a grid headline and the segment number under a segment; with neither, the
	            // question id alone decides.
	            var answer = SurveyAnswers.Answers.FirstOrDefault(c =>
	            {
	                if (c.QuestionId == question.Id)
	                {
                        if (headline != null)
	                        if (c.HeadlineId != headline.Id)
	                            return false;

	                    if (segment != null)
	                        return c.SegmentNumber == segment.Number;

	                    return true;
	                }

	                return false;
	            });

	            var vm = new QuestionAnswerViewModel()
	            {
	                Question = question,
	                Answer = answer,
	            };

	            // Plain questions always get a row, with Answer null when nothing matched, and
	            // their sub-questions expand unconditionally with the same headline and segment.
	            outputList.Add(vm);

	            foreach (var subQ in question.SubQuestions)
	            {
	                outputList.AddRange(GetQuestions(subQ, headline, segment));
	            } 
	        }

	        return outputList;
        }
	}
}
