/*
 * Registers at most one SurveyVersionMetaGrouping per SurveyId.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Footprints.Payload
{
    public class SurveyVersionKeyRegistry
    {
        public List<SurveyVersionMetaGrouping> Versions { get; set; }
 
        public void Add(SurveyVersionMetaGrouping grouping)
        {
            // A grouping for an already registered survey is dropped, even if it holds different
            // versions; nothing is merged.
            if(!Versions.Any(x => x.SurveyId == grouping.SurveyId))
            {
                Versions.Add(grouping);
            }
        }


        public DateTime DateCreated { get; set; }

        public SurveyVersionKeyRegistry()
        {
            Versions = new List<SurveyVersionMetaGrouping>();
        }
    }
}
