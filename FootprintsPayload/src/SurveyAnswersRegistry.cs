/*
 * Keeps metadata about recorded answer sets, grouped by survey. The registry's Add keeps one
 * grouping per SurveyId by skipping any grouping whose survey is already present. Each grouping's
 * AddOrUpdate keys its records by SurveyAnswersId and merges a repeat into the stored record
 * through SurveyAnswersMeta.Update instead of adding a second one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Footprints.Payload
{
    public class SurveyAnswersRegistry
    {
        public List<SurveyAnswersMetaGrouping> SurveyAnswersMetas { get; set; }

        /// <summary>
        /// The first grouping for a survey wins; a later one with the same SurveyId is dropped
        /// whole, and its records are not merged in.
        /// </summary>
        public void Add(SurveyAnswersMetaGrouping grouping)
        {
            if (SurveyAnswersMetas.Any(x => x.SurveyId == grouping.SurveyId))
                return;

            SurveyAnswersMetas.Add(grouping);
        }

        public DateTime DateCreated { get; set; }

        public SurveyAnswersRegistry()
        {
            SurveyAnswersMetas = new List<SurveyAnswersMetaGrouping>();
        }
    }


    

    public class SurveyAnswersMetaGrouping
    {
        public Guid SurveyId { get; set; }
        public List<SurveyAnswersMeta> AnswersMetas { get; set; }

        public SurveyAnswersMetaGrouping()
        {
            AnswersMetas = new List<SurveyAnswersMeta>();
        }

        public SurveyAnswersMetaGrouping(Guid surveyId) : this()
        {
            this.SurveyId = surveyId;
        }

        /// <summary>
        /// A new record is stored as the very object passed in; a known SurveyAnswersId updates the
        /// stored record in place, and the passed object is not kept.
        /// </summary>
        public void AddOrUpdate(SurveyAnswersMeta meta)
        {
            var m = AnswersMetas.FirstOrDefault(x => x.SurveyAnswersId == meta.SurveyAnswersId);

            if (m == null)
            {
                AnswersMetas.Add(meta);
                return;
            }
            m.Update(meta);
        }

        /// <summary>
        /// Where is deferred, so the result reflects AnswersMetas as it stands when enumerated.
        /// </summary>
        public IEnumerable<SurveyAnswersMeta> GetBySurveyVersionId(Guid versionId)
        {
            return AnswersMetas.Where(x => x.SurveyVersionId == versionId);
        }
    }

    public class SurveyAnswersMeta
    {
        public Guid SurveyAnswersId { get; set; }
        public Guid SurveyVersionId { get; set; }
        public Guid SurveyId { get; set; }
        public string SurveyName { get; set; }
        public int AnswersCount { get; set; }
        public DateTime LastUpdated { get; set; }
        public bool IsSubmitted { get; set; }
        public bool IsApproved { get; set; }
        public int ConductedById { get; set; }
        public string ConductedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public string UniqueNumber { get; set; }


        /// <summary>
        /// SurveyName, SurveyId and SurveyVersionId are only filled while still blank or
        /// Guid.Empty, so once set they keep their first value; the other fields take other's
        /// values, and SurveyAnswersId is never changed.
        /// </summary>
        public void Update(SurveyAnswersMeta other)
        {
            AnswersCount = other.AnswersCount;

            if(string.IsNullOrWhiteSpace(SurveyName))
            SurveyName = other.SurveyName;

            if (SurveyId == Guid.Empty)
                SurveyId = other.SurveyId;

            if (SurveyVersionId == Guid.Empty)
                SurveyVersionId = other.SurveyVersionId;

            LastUpdated = other.LastUpdated;
            IsSubmitted = other.IsSubmitted;
            IsApproved = other.IsApproved;
            ConductedById = other.ConductedById;
            ConductedBy = other.ConductedBy;
            DateCreated = other.DateCreated;
            UniqueNumber = other.UniqueNumber;
        }
    }
}
