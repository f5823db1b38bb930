/*
 * Summarizes one survey version: keys, name, question count, categories, objectives, draft flag
 * and last submission time.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Footprints.Payload
{
    public class SurveyVersionMeta
    {
        public Guid VersionId { get; set; }
        public Guid SurveyId { get; set; }
        public Guid? ProjectId { get; set; }
        public string SurveyName { get; set; }
        public int QuestionsCount { get; set; }
        public DateTime LastSubmitted { get; set; }
        public IEnumerable<Guid> SurveyCategoryIds { get; set; }
        public string Objectives { get; set; }

        public bool IsDraft { get; set; }

        /// <summary>
        /// Copies everything except VersionId, SurveyId and ProjectId; the first two are the key
        /// Project.AddOrUpdateSurvey matches on, so they stay fixed.
        /// </summary>
        public void Update(SurveyVersionMeta other)
        {
            SurveyName = other.SurveyName;
            QuestionsCount = other.QuestionsCount;
            LastSubmitted = other.LastSubmitted;
            SurveyCategoryIds = other.SurveyCategoryIds;
            Objectives = other.Objectives;
            IsDraft = other.IsDraft;
        }



    }
}
