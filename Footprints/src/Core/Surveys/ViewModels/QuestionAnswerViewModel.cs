/*
 * Holds one display row for reviewing recorded answers: a question, the grid headline or segment
 * it sits under if any, the matching answer if one exists, and whether the question header is
 * repeated.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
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
	public class QuestionAnswerViewModel
	{
        public Question Question { get; set; }

        public QuestionHeadline Headline { get; set; }

        public Segment Segment { get; set; }

        public Answer Answer { get; set; }

        public bool SkipQuestionHeader { get; set; }
    }
}
