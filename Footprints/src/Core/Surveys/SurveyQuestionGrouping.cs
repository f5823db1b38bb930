/*
 * Carries a survey's Id, a version Id and a collection of questions as a settable data object.
 */
using System;

using Footprints.Payload;
using System.Collections.Generic;

namespace Footprints.Core.Surveys
{
    public class SurveyQuestionGrouping
    {
        public Guid SurveyId { get;set; }
        public Guid VersionId { get;set; }
        public IEnumerable<Question> Questions{get;set;}
    }
}
