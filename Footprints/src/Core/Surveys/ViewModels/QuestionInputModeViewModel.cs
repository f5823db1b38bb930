/*
 * Holds five current values for binding: a question, an answer, a section, a headline and a
 * segment. Each setter raises a change notification only when the new value differs from the old
 * one. The class does no work of its own.
 */
using Footprints.Core;
using Footprints.Payload;

using ReactiveUI;

namespace Footprints.Core.Surveys.ViewModels
{
    public class QuestionInputModeViewModel : ReactiveObject
    {
        Question _currentQuestion;
        public Question CurrentQuestion
        {
            get { return _currentQuestion; }
            set { this.RaiseAndSetIfChanged(ref _currentQuestion, value); }
        }

        Answer _currentAnswer;
        public Answer CurrentAnswer
        {
            get { return _currentAnswer; }
            set { this.RaiseAndSetIfChanged(ref _currentAnswer, value); }
        }

        Section _currentSection;
        public Section CurrentSection
        {
            get { return _currentSection; }
            set { this.RaiseAndSetIfChanged(ref _currentSection, value); }
        }

        QuestionHeadline _currentHeadline;
        public QuestionHeadline CurrentHeadline
        {
            get { return _currentHeadline; }
            set { this.RaiseAndSetIfChanged(ref _currentHeadline, value); }
        }

        Segment _currentSegment;
        public Segment CurrentSegment
        {
            get { return _currentSegment; }
            set { this.RaiseAndSetIfChanged(ref _currentSegment, value); }
        }

        /// <summary>
        /// Every value starts null and stays so until other code assigns it.
        /// </summary>
        public QuestionInputModeViewModel()
        {
            
        }
    }
}
