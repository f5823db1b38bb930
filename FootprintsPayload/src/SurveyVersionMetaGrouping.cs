/*
 * Groups version summaries of one survey, skipping duplicate VersionIds, and hands out increasing
 * version numbers from a counter.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Footprints.Payload
{
    public class SurveyVersionMetaGrouping
    {
        public Guid SurveyId { get; set; }
        public int VersionCounter { get; set; }

        public List<SurveyVersionMeta> Versions { get; set; }

        public SurveyVersionMetaGrouping()
        {
            Versions = new List<SurveyVersionMeta>();
        }

        public SurveyVersionMetaGrouping(Guid surveyId) : this()
        {
            SurveyId = surveyId;
        }

        public void Add(SurveyVersionMeta meta)
        {
            if(!Versions.Any(x => x.VersionId == meta.VersionId))
            {
                Versions.Add(meta);
            }
        }

        /// <summary>
        /// Increments before returning, so from 0 the first call returns 1 and the next 2; the
        /// counter is not derived from Versions.Count.
        /// </summary>
        public int GetNewVersionCounter()
        {
            VersionCounter++;
            return VersionCounter;
        }
        
    }
}
