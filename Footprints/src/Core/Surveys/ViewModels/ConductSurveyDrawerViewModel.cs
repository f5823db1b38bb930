/*
 * Plain data holders. ConductSurveyDrawerViewModel pairs a survey question with its answer, the
 * optional headline and segment it is shown under, and two flags: IsSelected and
 * PreventNavigation. QuestionNavigationInfo carries only a current question id. Neither class
 * holds logic or raises change notifications.
 */
using Footprints.Core.Services;
using Footprints.Core.Surveys.ViewModels;
using Footprints.Payload;
using ReactiveUI;
using System;

namespace Footprints.Core.Surveys.ViewModels
{
    public class ConductSurveyDrawerViewModel
    {
        public Question Question
        {
            get;
            set;
        }

        public Answer Answer
        {
            get;
            set;
        }

        public QuestionHeadline Headline
        {
            get;
            set;
        }

        public Segment Segment
        {
            get;
            set;
        }

        public bool IsSelected
        {
            get;
            set;
        }

        public bool PreventNavigation
        {
            get;
            set;
        }
    }

    public class QuestionNavigationInfo
    {
        public Guid CurrentQuestionId { get; set; }
    }
}
