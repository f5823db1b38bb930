/*
 * Holds a survey's local state and converts it to and from the REST survey shape. Update
 * overwrites fields from a REST survey, merges sections by Id and rebuilds Questions with one
 * numbering across all sections. ToREST does the reverse: it groups questions under their sections
 * and puts questions that have no section into a "General" section. The collection helpers copy
 * the current sequence into a list, change it and assign the list back, so a reference taken
 * earlier is not altered.
 */
using Footprints.Payload.REST;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Footprints.Payload
{
    public class Survey
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? TemplateId { get; set; }        
        public Guid? ProjectId { get; set; }
        public IEnumerable<Question> Questions { get; set; }
        public IEnumerable<Section> Sections { get; set; }
        public int? CreatedByUserId { get; set; }
        public DateTime DateCreated { get; set; }
        public IEnumerable<Location> Locations { get; set; }
        public IEnumerable<string> TargetGroupIds { get; set; }
        public IEnumerable<Guid> SurveyCategoryIds { get; set; }
        public int? TargetNumberOfInterviews { get; set; }
        public string Objective { get; set; }
        public bool IsTemplate { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public string LocaleId { get; set; }
        public bool IsSynchronized { get; set; }
        public bool IsDraft { get; set; }
        public DateTime LastUpdated { get; set; }
        public bool IsOutDated { get; set; }

        public bool IsRequireConsent { get; set; }
        public string ConsentForm { get; set; }

        /// <summary>
        /// Starts every collection as an empty array so the LINQ calls in Update, ToREST and the
        /// helpers never meet a null sequence; Id and DateCreated stay at their defaults.
        /// </summary>
        public Survey()
        {
            Questions = new Question[0];
            Locations = new Location[0];
            TargetGroupIds = new string[0];
            SurveyCategoryIds = new Guid[0];
            Sections = new Section[0];
            LocaleId = "en-us";
        }

        /// <summary>
        /// Builds on the parameterless constructor, then adds a fresh Guid and a UTC creation time.
        /// </summary>
        public Survey(string name)
            : this()
        {
            Id = Guid.NewGuid();
            Name = name;
            DateCreated = DateTime.UtcNow;
        }

        /// <summary>
        /// Name, ProjectId, Objective and the consent fields are copied even when null, while the
        /// three dates are copied only when not DateTime.MinValue, so an unset REST date keeps the
        /// value held here.
        /// </summary>
        public void Update(Footprints.Payload.REST.Survey other)
        {
            int id;
            // A null or empty REST Id leaves the current Id in place.
            if (other.Id != null && other.Id != Guid.Empty)
                Id = other.Id.Value;
            Name = other.Name;
            ProjectId = other.ProjectId;
            Objective = other.Objective;
            if (other.LastModified != DateTime.MinValue)
                LastUpdated = other.LastModified;
            if (other.TimePeriodStart != DateTime.MinValue)
                DateFrom = other.TimePeriodStart;
            if (other.TimePeriodEnd != DateTime.MinValue)
                DateTo = other.TimePeriodEnd;
            TargetNumberOfInterviews = other.TargetedNoOfInterviews;
            
            IsSynchronized = true;
            // IsDraft takes IsLocked, and ToREST maps it back the same way, so a round trip keeps
            // the flag.
            IsDraft = other.IsLocked;
            IsRequireConsent = other.IsRequireConsent;
            ConsentForm = other.ConsentForm;

            // A missing or non-numeric SubmitedByUserId leaves CreatedByUserId unchanged.
            if (int.TryParse(other.SubmitedByUserId, out id))
                CreatedByUserId = id;

            // Held sections are matched by Id and kept even when other lacks them. An unmatched
            // section named "default" is never added, but its questions are still read.
            var sections = Sections.ToList();
            var questions = new List<Question>();
            // The counter runs over all sections in SortField order, so two sections with 3 and 2
            // questions give numbers 1–3 and 4–5.
            int questionSN = 1;
            foreach (var section in other.Sections.OrderBy(x => x.SortField))
            {
                var dbSection = sections.Find(x => x.Id == section.Id);
                if (dbSection == null)
                {
                    dbSection = new Section(section.Name);
                    if (dbSection.Name != "default")
                        sections.Add(dbSection);
                }
                // The questions are taken from every section, one already held included, since
                // Questions is replaced below.
                if (section.Questions != null)
                {
                    foreach (var q in GetSortedQuestions(section.Questions))
                    {
                        var question = new Footprints.Payload.Question();
                        question.Update(q);

                        // Questions from a "default" section keep a null SectionId, and ToREST
                        // later places them in "General".
                        if (!question.SectionId.HasValue && section.Name != "default")
                            question.SectionId = section.Id;
                        
                        question.QuestionNumber = questionSN++;
                        questions.Add(question);
                    }
                }
                dbSection.Update(section);
            }
            Sections = sections.ToArray();
            // Questions is replaced as a whole, so a question held before and absent from other is
            // dropped.
            Questions = questions.OrderBy(x=>x.QuestionNumber).ToArray();

            //Category Id's
            if (other.Categories != null)
                SurveyCategoryIds = other.Categories;

            //TG Id's
            if (other.TargetGroups != null)
                TargetGroupIds = other.TargetGroups;
        }

        /// <summary>
        /// Sorts by SN as an integer, e.g. "10", "2", "1" becomes 1, 2, 10, not string order. If
        /// any SN contains a dot, or parsing throws on a null or non-numeric SN, the list comes
        /// back in its given order.
        /// </summary>
        private List<Footprints.Payload.REST.Question> GetSortedQuestions(List<Footprints.Payload.REST.Question> questions)
        {
            try
            {
                if (questions.Any(x=>x.SN.Contains(".")))
                    return questions;
                else 
                    return questions.OrderBy(x=>int.Parse(x.SN)).ToList();
            }
            catch (Exception)
            {
                return questions;
            }
        }

        /// <summary>
        /// Sections get SortField 1, 2, … in their current order. A question whose SectionId
        /// matches none of the held sections is in no section and is not null, so it appears
        /// nowhere in the result.
        /// </summary>
        public Footprints.Payload.REST.Survey ToREST()
        {
            var otherSurvey = new Footprints.Payload.REST.Survey
            {
                Id = Id,
                Name = Name,
                Objective = Objective,
                ProjectId = ProjectId,
                TargetedNoOfInterviews = TargetNumberOfInterviews,
                Sections = new List<Footprints.Payload.REST.Section>(),
                TargetGroups = TargetGroupIds.ToArray(),
                Categories = SurveyCategoryIds.ToArray(),
                LocaleCode = LocaleId,
                IsLocked = IsDraft,
                IsRequireConsent = this.IsRequireConsent,
                ConsentForm = this.ConsentForm
            };

            // An absent date leaves the REST field at its own default.
            if (DateFrom.HasValue)
                otherSurvey.TimePeriodStart = DateFrom.Value;
            if (DateTo.HasValue)
                otherSurvey.TimePeriodEnd = DateTo.Value;

            if (Locations != null)
                otherSurvey.Locations = Locations.ToArray();
            else
                otherSurvey.Locations = new Location[0];

            // Writes the id as a string, the form Update reads back with TryParse.
            if (CreatedByUserId != null)
                otherSurvey.SubmitedByUserId = CreatedByUserId.Value.ToString();

            int sectionSN = 1;
            foreach (var section in Sections)
            {
                var newSection = new Footprints.Payload.REST.Section
                {
                    Id = section.Id,
                    Name = section.Name,
                    SortField= sectionSN++
                };

                //Add Questions
                var qs = Questions.Where(x =>
                {
                    if (x.SectionId == null)
                        return false;
                   
                    return x.SectionId.Value == (section.Id);
                });
                newSection.Questions = qs.Select(x => x.ToREST()).ToList();

                otherSurvey.Sections.Add(newSection);
            }

            // Questions without a section join an existing "General" section or a new one with a
            // fresh Guid and no SortField. Only the REST copies get that SectionId, so the local
            // questions stay unsectioned.
            var uncategorizedQ = Questions.Where(x => x.SectionId == null);
            if (uncategorizedQ.Any())
            {
                var orgQuestions = uncategorizedQ.Select(x => x.ToREST()).ToList();
                var section = otherSurvey.Sections.FirstOrDefault(x => x.Name == "General");
                if (section == null)
                {
                    section = new Footprints.Payload.REST.Section
                    {
                        Id = Guid.NewGuid(),
                        Name = "General",
                        Questions = new List<Footprints.Payload.REST.Question>()
                    };
                    otherSurvey.Sections.Add(section);
                }
                foreach (var orgQuestion in orgQuestions)
                {
                    orgQuestion.SectionId = section.Id;
                }
                section.Questions.AddRange(orgQuestions);
            }

            return otherSurvey;
        }

        /// <summary>
        /// Skips ids already present, including repeats within the same call, e.g. ("a", "a") adds
        /// "a" once.
        /// </summary>
        public void AddTargetGroupId(params string[] ids)
        {
            var tgIds = this.TargetGroupIds.ToList();
            foreach (var id in ids)
            {
                if (!tgIds.Contains(id))
                    tgIds.Add(id);
            }
            this.TargetGroupIds = tgIds;
        }

        /// <summary>
        /// Duplicates are judged by List.Contains, so by Location's equality.
        /// </summary>
        public void AddLocationId(params Location[] ids)
        {
            var locs = this.Locations.ToList();
            foreach (var id in ids)
            {
                if (!locs.Contains(id))
                    locs.Add(id);
            }
            this.Locations = locs;
        }

        /// <summary>
        /// Adds each category Guid not yet present, like AddTargetGroupId.
        /// </summary>
        public void SurveyCategoryId(params Guid[] ids)
        {
            var categoryIds = this.SurveyCategoryIds.ToList();
            foreach (var id in ids)
            {
                if (!categoryIds.Contains(id))
                    categoryIds.Add(id);
            }
            this.SurveyCategoryIds = categoryIds;
        }

        /// <summary>
        /// An index at or past the end appends. A negative index makes List.Insert throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void InsertSection(int index, Section section)
        {
            var sections = this.Sections.ToList();
            if (index >= sections.Count)
            {
                sections.Add(section);
            }
            else
            {
                sections.Insert(index, section);
            }
            this.Sections = sections;
        }

        /// <summary>
        /// No duplicate check: a section with an Id already present is added a second time.
        /// </summary>
        public void AddSection(Section section)
        {
            var sections = this.Sections.ToList();
            sections.Add(section);
            this.Sections = sections;
        }

        /// <summary>
        /// Replaces the first section with the same Id. With no match the sections are unchanged.
        /// </summary>
        public void UpdateSection(Section section)
        {
            var sections = this.Sections.ToList();
            int index = sections.FindIndex(c => c.Id == section.Id);
            if (index >= 0)
            {
                sections[index] = section;
            }
            this.Sections = sections;
        }

        /// <summary>
        /// Removes every section with that Id and sets the affected questions' SectionId to null in
        /// place, so ToREST moves them to "General".
        /// </summary>
        public void DeleteSection(Guid sectionId)
        {
            var sections = this.Sections.ToList();
            sections.RemoveAll(c => c.Id == sectionId);
            foreach (var question in Questions)
            {
                if (question.SectionId == sectionId)
                    question.SectionId = null;
            }
            this.Sections = sections;
        }
    }
}
