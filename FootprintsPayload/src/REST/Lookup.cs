/*
 * Defines named options keyed by int, string or Guid ids, each with a language tag. The Lookup
 * bundle groups lists of them with question types, organizations, survey locales and languages.
 * SurveyCategory, QuestionCategory and Nationality add no members and differ from their bases only
 * as distinct types.
 */
namespace Footprints.Payload.REST
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Base for every option: a display name plus a language tag. Each subclass adds an Id of its
    /// own type.
    /// </summary>
    public abstract class Option
    {
        public string Name { get; set; }
        public string Lang { get; set; }
    }

    public class IntOption : Option
    {
        public int Id { get; set; }
    }

    public class StringOption : Option
    {
        public string Id { get; set; }
    }

    public class GuidOption : Option
    {
        public Guid Id { get; set; }
    }

    public class SurveyCategory : GuidOption
    {
    }

    public class QuestionCategory : GuidOption
    {
    }

    public class Nationality : StringOption
    {
    }

    public class Lookup
    {
        public List<SurveyCategory> SurveyCategories { get; set; }
        public List<QuestionCategory> QuestionCategories { get; set; }
        public List<Nationality> Nationalities { get; set; }
        public List<QuestionType> QuestionTypes { get; set; }
        public List<Organization> Organizations { get; set; }
        public List<SurveyLocale> SurveyLocales { get; set; }
        public List<Language> Languages { get; set; }

        /// <summary>
        /// Starts six of the seven lists empty so callers can add to them at once. Languages keeps
        /// its default null until assigned.
        /// </summary>
        public Lookup()
        {
            SurveyCategories = new List<SurveyCategory>();
            QuestionCategories = new List<QuestionCategory>();
            Nationalities = new List<Nationality>();
            QuestionTypes = new List<QuestionType>();
            Organizations = new List<Organization>();
            SurveyLocales = new List<SurveyLocale>();
        }
    }
}
