/*
 * Wraps a survey as one numbered version with its own Guid, creation time and last submission
 * time, and can summarize itself as a SurveyVersionMeta.
 */
using System;
using Footprints.Payload;
using Newtonsoft.Json;
using System.Linq;

namespace Footprints.Payload
{
    public class SurveyVersion
    {
        public Guid VersionId { get; set; }

        public int VersionNumber { get; set; }

        public Survey Survey { get; set; }

        public DateTime DateCreated { get; set; }
        public DateTime LastSubmitted { get; set; }


        public SurveyVersionMeta Meta
        {
            // Builds a fresh summary on each read; Survey and its Questions must be non-null, and
            // the question count enumerates them every time.
            get
            {
                
                return new SurveyVersionMeta()
                {
                    VersionId = VersionId,
                    SurveyId = Survey.Id,
                    ProjectId = Survey.ProjectId,
                    SurveyName = Survey.Name,
                    QuestionsCount = Survey.Questions.Count(),
                    SurveyCategoryIds = Survey.SurveyCategoryIds,
                    Objectives = Survey.Objective,
                    LastSubmitted = LastSubmitted,
                    IsDraft = Survey.IsDraft
                };
            }
        }


        public SurveyVersion()
        {
        }

        /// <summary>
        /// LastSubmitted starts equal to DateCreated rather than at the default date.
        /// </summary>
        public SurveyVersion(Survey survey, int versionNumber)
        {
            VersionId = Guid.NewGuid();
            VersionNumber = versionNumber;
            Survey = survey;
            DateCreated = DateTime.UtcNow;
            LastSubmitted = DateCreated;
        }

        /// <summary>
        /// Returns answers with only a new Guid id set.
        /// </summary>
        public SurveyAnswers CreateAnswers()
        {
            return new SurveyAnswers { Id = Guid.NewGuid() };
        }
    }
}
