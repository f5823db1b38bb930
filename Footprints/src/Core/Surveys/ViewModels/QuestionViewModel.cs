/*
 * Holds the editable fields of one survey question for binding. QuestionFormViewModel fills it
 * from a survey question or a question bank entry and reads it back in GetQuestion. Scalar fields
 * raise change notifications through RaiseAndSetIfChanged; the three list properties and the
 * internal collections are plain properties that raise nothing when replaced. SurveyVersionId must
 * be set before loading or saving, because the form view model reads its Value unchecked.
 */
using System;
using System.Collections.Generic;

using Footprints.Payload;
using ReactiveUI;

namespace Footprints.Core.Surveys.ViewModels
{
    public class QuestionViewModel : ReactiveObject
    {
        /// <summary>
        /// Empty for a new question; GetQuestion gives a newly built question this id when it is
        /// non-empty, and each save sets it to the stored question's id.
        /// </summary>
        Guid _id;
        public Guid Id
        {
            get { return _id; }
            set { this.RaiseAndSetIfChanged(ref _id, value); }
        }

        string _content;
        public string Content
        {
            get { return _content; }
            set { this.RaiseAndSetIfChanged(ref _content, value); }
        }

        int _questionTypeId;
        public int QuestionTypeId
        {
            get { return _questionTypeId; }
            set { this.RaiseAndSetIfChanged(ref _questionTypeId, value); }
        }

        public ReactiveList<Guid> QuestionCategoryIds { get; set; }

        public ReactiveList<QuestionChoice> QuestionChoices { get; set; }

        public ReactiveList<QuestionConditionalNavigation> Conditions { get; set; }

        Guid? _sectionId;
        public Guid? SectionId
        {
            get { return _sectionId; }
            set { this.RaiseAndSetIfChanged(ref _sectionId, value); }
        }

        /// <summary>
        /// Null unless a loaded question or bank entry supplies a maximum; copied to the question
        /// as it is.
        /// </summary>
        int? _rangeMaximum;
        public int? RangeMaximum
        {
            get { return _rangeMaximum; }
            set { this.RaiseAndSetIfChanged(ref _rangeMaximum, value); }
        }

        int _level;
        public int Level
        {
            get { return _level; }
            set { this.RaiseAndSetIfChanged(ref _level, value); }
        }

        Guid? _surveyId;
        public Guid? SurveyId
        {
            get { return _surveyId; }
            set { this.RaiseAndSetIfChanged(ref _surveyId, value); }
        }

        Guid? _surveyVersionId;
        public Guid? SurveyVersionId
        {
            get { return _surveyVersionId; }
            set { this.RaiseAndSetIfChanged(ref _surveyVersionId, value); }
        }
        
        /// <summary>
        /// Starts as an empty list; GetQuestion copies it to the question only when it has items,
        /// and only the bank and other-survey loaders replace it.
        /// </summary>
        internal IEnumerable<Question> SubQuestions { get; set; }

        /// <summary>
        /// Null unless a bank question brought headlines; GetQuestion copies them only when set.
        /// </summary>
        internal IEnumerable<QuestionHeadline> Headlines { get; set; }

        /// <summary>
        /// The lists start empty rather than null, so GetQuestion can call Any on SubQuestions and
        /// loaders can replace them; Headlines alone starts null.
        /// </summary>
        public QuestionViewModel()
        {
            this.QuestionCategoryIds = new ReactiveList<Guid>();
            this.QuestionChoices = new ReactiveList<QuestionChoice>();
            this.Conditions = new ReactiveList<QuestionConditionalNavigation>();
            this.SubQuestions = new List<Question>();
        }
    }
}
