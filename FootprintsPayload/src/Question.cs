/*
 * Converts survey questions between an in-memory form and the REST question models in both
 * directions, and tests recorded answers against a question's branching conditions.
 * Update(REST.Question) copies a REST model into a Question: it recurses into sub-questions and
 * flattens the subclass-specific choices, conditions, scale maximum and contexts into plain lists.
 * ToREST goes the other way, and the runtime type of the model obtained for QuestionTypeId decides
 * which of those parts are written back. QuestionConditionalNavigation holds one condition
 * together with the ordered ids of the questions it leads to, and IsMatched decides whether an
 * Answer satisfies it. QuestionChoice and QuestionHeadline are the flattened choice and context
 * entries.
 */
using Footprints.Payload.REST;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Footprints.Payload
{
    /// <summary>
    /// After Update from REST, the collection properties hold lists or a deferred ordered sequence
    /// rather than the empty arrays the constructor sets.
    /// </summary>
    public class Question
    {
        /// <summary>
        /// Filled from the REST SubQuestionOfId, and ToREST reports IsSubQuestion exactly when it
        /// is non-null.
        /// </summary>
        public Guid? ParentId { get; set; }
        public Guid Id { get; set; }
        public Guid? SectionId { get; set; }
        public Guid? CloneId { get; set; }
        public string Content { get; set; }
        public int Level { get; set; }
        /// <summary>
        /// Stored as given, so it may be null; ToREST sends a null list as an empty array.
        /// </summary>
        public IEnumerable<Guid> CategoryIds { get; set; }
        public int QuestionTypeId { get; set; }
        public DateTime DateCreated { get; set; }
        public IEnumerable<Question> SubQuestions { get; set; }
        public IEnumerable<QuestionConditionalNavigation> ConditionalNavigations { get; set; }
        public IEnumerable<QuestionChoice> Choices { get; set; }
        /// <summary>
        /// Only set from a scale-range model with a positive end; ToREST sends null as 0.
        /// </summary>
        public int? RangeMaximum { get; set; }
        public bool IsHeader { get; set; }
        /// <summary>
        /// Maps to the REST SortField and is the key used to order sub-questions.
        /// </summary>
        public int QuestionNumber { get; set; }
        public string NumberForDisplay { get; set; }
        public IEnumerable<QuestionHeadline> Headlines { get; set ; }

        /// <summary>
        /// Every collection starts as an empty array so code that enumerates them does not meet
        /// null; DateCreated keeps its default value here.
        /// </summary>
        public Question()
        {
            Id = Guid.NewGuid();
            SubQuestions = new Question[] { };
            ConditionalNavigations = new QuestionConditionalNavigation[] { };
            Choices = new QuestionChoice[] { };
            Headlines = new QuestionHeadline[] { };
        }

        /// <summary>
        /// Stamps DateCreated with the current UTC time after the parameterless constructor has set
        /// the Id and the empty collections.
        /// </summary>
        public Question(string content, IEnumerable<Guid> categoryIds, int questionTypeId) : this()
        {
            Content = content;
            CategoryIds = categoryIds;
            QuestionTypeId = questionTypeId;
            DateCreated = DateTime.UtcNow;
        }

        /// <summary>
        /// Copies every property, Id included, so this question takes on other's identity; the
        /// collections are assigned by reference, so both instances share the same sequences
        /// afterwards.
        /// </summary>
        public void Update(Question other)
        {
            Id = other.Id;
            QuestionTypeId = other.QuestionTypeId;
            Content = other.Content;
            SectionId = other.SectionId;
            ParentId = other.ParentId;
            CategoryIds = other.CategoryIds;
            IsHeader = other.IsHeader;
            QuestionNumber = other.QuestionNumber;
            NumberForDisplay = other.NumberForDisplay;
            Choices = other.Choices;
            SubQuestions = other.SubQuestions;
            ConditionalNavigations = other.ConditionalNavigations;
            Headlines = other.Headlines;
            RangeMaximum = other.RangeMaximum;
            Level = other.Level;
            DateCreated = other.DateCreated;
            CloneId = other.CloneId;
        }

        /// <summary>
        /// Level, DateCreated and CloneId are left untouched. Choices, ConditionalNavigations and
        /// Headlines are always replaced by new lists, so they end up empty rather than keeping old
        /// entries when the model has none.
        /// </summary>
        public void Update(REST.Question other)
        {
            // A model without an id leaves the current Id, such as the one the constructor
            // generated, in place.
            if (other.Id != null)
                Id = other.Id.Value;

            QuestionTypeId = other.TypeId;
            Content = other.Text;
            SectionId = other.SectionId;
            ParentId = other.SubQuestionOfId;
            CategoryIds = other.Categories;
            IsHeader = other.IsHeader;
            QuestionNumber = other.SortField;
            NumberForDisplay = other.SN;

            var subq = new List<Question>();
            if (other.SubQuestions != null)
            {
                foreach (var sQ in other.SubQuestions)
                {
                    // Each REST sub-question becomes a fresh Question, so it has a new Id unless
                    // the REST one carries its own.
                    var h = new Question();
                    // Depth is taken from this question's Level at the moment of conversion, so a
                    // top-level question (Level 0) gives its children Level 1; Level is set
                    // before Update, which hands it on to the child's own sub-questions.
                    h.Level = this.Level + 1;
                    h.Update(sQ);
                    subq.Add(h);
                }
            }

            // OrderBy is deferred, so the list is sorted by QuestionNumber each time SubQuestions
            // is enumerated; equal numbers keep their REST order because the sort is stable.
            this.SubQuestions = subq.OrderBy(x => x.QuestionNumber);

            var choices = new List<QuestionChoice>();
            // Starts empty, so a model of none of the three choice-bearing types yields an empty
            // Choices list; a matching type whose Choices is null sets this to null, and the check
            // below guards that case.
            var restChoices = new List<REST.QuestionChoice>();

            if (other is ScaleRangeQuestion)
            {
                var sq = other as ScaleRangeQuestion;
                // Only a positive end is taken; 0 or a missing end leaves any earlier RangeMaximum
                // unchanged, which matters because ToREST sends a null maximum as 0.
                if (sq.AnswerScaleRangeEnd != null && sq.AnswerScaleRangeEnd > 0)
                    this.RangeMaximum = sq.AnswerScaleRangeEnd;
            }

            if (other is MultipleChoicesQuestion)
                restChoices = (other as MultipleChoicesQuestion).Choices;

            if (other is LanguageQuestion)
                restChoices = (other as LanguageQuestion).Choices;

            if (other is SingleChoiceQuestion)
                restChoices = (other as SingleChoiceQuestion).Choices;

            if (restChoices != null)
            {
                foreach (var choice in restChoices)
                {
                    // The constructor gives each choice a new Id, which is replaced when the REST
                    // choice has one.
                    var questionChoice = new QuestionChoice(choice.Name);
                    if (choice.Id != null)
                        questionChoice.Id = choice.Id.Value;
                    questionChoice.LanguageId = choice.LanguageId;
                    questionChoice.LocationId = choice.LocationId;
                    questionChoice.CountryId = choice.CountryId;
                    questionChoice.NeedsAdditionalInput = choice.NeedsAdditionalInput;

                    choices.Add(questionChoice);
                }
            }

            this.Choices = choices;


            var conds = new List<QuestionConditionalNavigation>();

            if (other.Conditions != null)
            {
                // Every REST condition becomes exactly one navigation entry; a condition of none
                // of the three kinds below keeps only its Id and Navigation.
                foreach (var co in other.Conditions)
                {
                    var h = new QuestionConditionalNavigation();
                    if (co.Id != null)
                        h.Id = co.Id.Value;

                    if (co is QuestionBooleanCondition)
                    {
                        h.NumericalValue = (co as QuestionBooleanCondition).NumericalValue;
                        h.Operator = (co as QuestionBooleanCondition).Operator;
                        // The name is the number as text, e.g. 5 gives "5", or null when no number
                        // is set.
                        h.Name = h.NumericalValue?.ToString();
                    }
                    if (co is QuestionSimpleCondition)
                    {
                        h.ChoiceId = (co as QuestionSimpleCondition).Choice?.Id;
                        h.BooleanValue = (co as QuestionSimpleCondition).TrueFalseNaChoice;
                        h.Name = (co as QuestionSimpleCondition).Choice?.Name;
                        // Falls back to the text of the true/false value when the linked choice
                        // has no usable name.
                        if (string.IsNullOrWhiteSpace(h.Name))
                            h.Name = (co as QuestionSimpleCondition).TrueFalseNaChoice?.ToString();
                    }
                    if (co is QuestionComplexCondition && (co as QuestionComplexCondition).Choices != null)
                    {
                        // Choices without an id are left out of the id list but still add their
                        // name below, e.g. choices named Red and Blue give the name "Red , Blue".
                        h.Choices = (co as QuestionComplexCondition).Choices.Where(x => x.Id != null).Select(x => x.Id.Value).ToList();
                        h.Name = string.Join(" , ", (co as QuestionComplexCondition).Choices.Select(x => x.Name));
                    }

                    // Keeps the linked question ids in the order the REST path enumerates them;
                    // the links' own ordering values are not read here.
                    var nav = new List<Guid>();
                    if (co.LinkedToQuestionPath != null)
                        foreach (var link in co.LinkedToQuestionPath)
                        {
                            nav.Add(link.QuestionId);
                        }
                    h.Navigation = nav;
                    conds.Add(h);
                }
            }

            this.ConditionalNavigations = conds;


            var headlines = new List<QuestionHeadline>();

            if (other is ContextualQuestion)
            {
                // Context entries are mapped only from contextual models, and a missing SortField
                // becomes 0.
                var oth = other as ContextualQuestion;
                if (oth.Contexts != null)
                {
                    foreach (var hed in oth.Contexts)
                    {
                        var newComer = new QuestionHeadline()
                        {
                            Id = hed.Id,
                            Text = hed.Text,
                            SortField = (hed.SortField != null) ? (hed.SortField.Value) : 0,
                            NeedsAdditionalInput = hed.NeedsAdditionalInput
                        };

                        headlines.Add(newComer);
                    }
                }
            }

            this.Headlines = headlines;
        }

        /// <summary>
        /// GetQuestionModel supplies the model for QuestionTypeId, and its runtime type decides
        /// which of the scale, choice and context blocks run; sub-questions are converted by
        /// recursion.
        /// </summary>
        public REST.Question ToREST()
        {
            var model = REST.Question.GetQuestionModel(this.QuestionTypeId);
            model.Id = this.Id;
            model.Text = this.Content;
            model.SortField = this.QuestionNumber;
            model.SN = this.NumberForDisplay;
            model.SectionId = this.SectionId;
            model.Categories = this.CategoryIds?.ToArray() ?? new Guid[] { };
            // A question counts as conditional when it has at least one navigation entry.
            model.IsConditional = this.ConditionalNavigations != null && this.ConditionalNavigations.Any();
            model.IsSubQuestion = this.ParentId != null;
            model.SubQuestionOfId = this.ParentId;
            model.TypeId = this.QuestionTypeId;

            if (model is ScaleRangeQuestion)
            {
                var sq = model as ScaleRangeQuestion;
                // A missing maximum is sent as 0, which Update ignores on the way back rather than
                // storing.
                sq.AnswerScaleRangeEnd = this.RangeMaximum ?? 0;
            }

            if (this.Choices != null)
            {
                // model.Id was assigned from Id just above, so .Value succeeds; ToList runs the
                // projection at once.
                if (model is MultipleChoicesQuestion)
                    (model as MultipleChoicesQuestion).Choices = this.Choices.Select(x => new REST.QuestionChoice()
                    {
                        Id = x.Id,
                        Name = x.Text,
                        LanguageId = x.LanguageId,
                        LocationId = x.LocationId,
                        CountryId = x.CountryId,
                        NeedsAdditionalInput = x.NeedsAdditionalInput,
                        QuestionId = model.Id.Value
                    }).ToList();

                if (model is LanguageQuestion)
                    (model as LanguageQuestion).Choices = this.Choices.Select(x => new REST.QuestionChoice()
                    {
                        Id = x.Id,
                        Name = x.Text,
                        LanguageId = x.LanguageId,
                        LocationId = x.LocationId,
                        CountryId = x.CountryId,
                        NeedsAdditionalInput = x.NeedsAdditionalInput,
                        QuestionId = model.Id.Value
                    }).ToList();

                if (model is SingleChoiceQuestion)
                    (model as SingleChoiceQuestion).Choices = this.Choices.Select(x => new REST.QuestionChoice()
                    {
                        Id = x.Id,
                        Name = x.Text,
                        LanguageId = x.LanguageId,
                        LocationId = x.LocationId,
                        CountryId = x.CountryId,
                        NeedsAdditionalInput = x.NeedsAdditionalInput,
                        QuestionId = model.Id.Value
                    }).ToList();
            }

            var conds = new List<QuestionCondition>();

            if (this.ConditionalNavigations != null)
            {
                foreach (var nav in this.ConditionalNavigations)
                {
                    QuestionCondition f = null;

                    // The condition kind comes from the first test that holds: a single choice id,
                    // then question type 8, then a number with an operator, then a non-empty
                    // choice list. A navigation with both ChoiceId and NumericalValue therefore
                    // becomes a simple choice condition and its number is not sent, and one that
                    // passes no test is not sent at all.
                    if (nav.ChoiceId != null)
                        f = new QuestionSimpleCondition() { Choice = new REST.QuestionChoice() { Id = nav.ChoiceId.Value, Name = this.Choices?.FirstOrDefault(y => y.Id == nav.ChoiceId)?.Text, QuestionId = this.Id }, QuestionId = this.Id };
                    else if (this.QuestionTypeId == 8)
                        f = new QuestionSimpleCondition() { TrueFalseNaChoice = nav.BooleanValue, QuestionId = this.Id };
                    else if (nav.NumericalValue != null && nav.Operator != null)
                        f = new QuestionBooleanCondition() { NumericalValue = nav.NumericalValue.Value, Operator = nav.Operator.Value, QuestionId = this.Id };
                    else if (nav.Choices != null && nav.Choices.Any())
                        f = new QuestionComplexCondition() { Choices = nav.Choices.Select(x => new REST.QuestionChoice() { Id = x, Name = this.Choices.FirstOrDefault(y => y.Id == x)?.Text }).ToArray(), QuestionId = this.Id };

                    if (f != null)
                    {
                        f.Id = nav.Id;
                        // order is captured by the lambda and incremented as ToArray walks
                        // Navigation, so Navigation [A, B] gives A with Order 1 and B with Order
                        // 2; each call also creates new link ids.
                        var order = 1;
                        if (nav.Navigation != null)
                            f.LinkedToQuestionPath = nav.Navigation.Select(x => new LinkToQuestion() { Id = Guid.NewGuid(), QuestionId = x, Order = order++ }).ToArray();

                        conds.Add(f);
                    }
                }

                // Conditions is only replaced when ConditionalNavigations is non-null; otherwise
                // the model keeps whatever it already held.
                model.Conditions = conds.ToArray();
            }

            var subq = new List<REST.Question>();

            if (this.SubQuestions != null)
            {
                foreach (var sQ in this.SubQuestions)
                {
                    var hj = sQ.ToREST();

                    subq.Add(hj);
                }
            }

            // A null SubQuestions is sent as an empty array.
            model.SubQuestions = subq.ToArray();

            if (this.Headlines != null)
            {
                // Every headline is sent as active and tied to this question's Id.
                if (model is ContextualQuestion)
                {
                    (model as ContextualQuestion).Contexts = this.Headlines.Select(y => new REST.QuestionHeadline()
                    {
                        Id = y.Id,
                        Text = y.Text,
                        SortField = y.SortField,
                        IsActive = true,
                        QuestionId = this.Id,
                        NeedsAdditionalInput = y.NeedsAdditionalInput
                    }).ToList();
                }
            }

            return model;
        }
    }


    /// <summary>
    /// Which of ChoiceId, BooleanValue, NumericalValue with Operator, or Choices is set decides how
    /// the condition is matched, and Navigation lists the ids of the questions it leads to.
    /// </summary>
    public class QuestionConditionalNavigation
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? ChoiceId { get; set; }
        public bool? BooleanValue { get; set; }
        public int? NumericalValue { get; set; }
        public ConditionBinaryOperator? Operator { get; set; }
        public List<Guid> Choices { get; set; }
        public List<Guid> Navigation { get; set; }
        /// <summary>
        /// Each new instance gets its own Id and empty lists, so IsMatched and ToREST see empty
        /// lists rather than null.
        /// </summary>
        public QuestionConditionalNavigation()
        {
            Id = Guid.NewGuid();
            Navigation = new List<Guid>();
            Choices = new List<Guid>();
        }

        /// <summary>
        /// Returns true as soon as any of the numeric, boolean, all-choices or single-choice tests
        /// passes, so several criteria act as alternatives rather than all being required; a test
        /// is skipped when either of its sides is null.
        /// </summary>
        public bool IsMatched(Answer answer)
        {
            if (answer.IntValue != null && this.NumericalValue != null && this.Operator != null)
            {
                // The answer is on the left of the comparison: with GreaterThan and a
                // NumericalValue of 5, an IntValue of 7 matches and 5 does not. A failed
                // comparison, or an operator not listed, falls through to the later tests.
                switch (this.Operator.Value)
                {
                    case ConditionBinaryOperator.Equal:
                        if (answer.IntValue.Value == this.NumericalValue.Value)
                            return true;
                        break;
                    case ConditionBinaryOperator.NotEqual:
                        if (answer.IntValue.Value != this.NumericalValue.Value)
                            return true;
                        break;
                    case ConditionBinaryOperator.GreaterThan:
                        if (answer.IntValue.Value > this.NumericalValue.Value)
                            return true;
                        break;
                    case ConditionBinaryOperator.GreaterThanOrEqual:
                        if (answer.IntValue.Value >= this.NumericalValue.Value)
                            return true;
                        break;
                    case ConditionBinaryOperator.LessThan:
                        if (answer.IntValue.Value < this.NumericalValue.Value)
                            return true;
                        break;
                    case ConditionBinaryOperator.LessThanOrEqual:
                        if (answer.IntValue.Value <= this.NumericalValue.Value)
                            return true;
                        break;
                }
            }

            if (answer.BooleanValue != null && this.BooleanValue != null && this.BooleanValue.GetValueOrDefault() == answer.BooleanValue.Value)
                return true;

            if (answer.ChoiceValues != null)
            {
                // Every listed choice must be among the answer's chosen ids, and extra ones are
                // allowed, e.g. {A, B} matches a choice of {A, B, C} but not {A}; the Any check is
                // needed because All on an empty list is true and would match every choice answer.
                if (this.Choices != null && this.Choices.Any() && this.Choices.All(y => answer.ChoiceValues.Select(z => z.ChoiceId).Contains(y)))
                    return true;
                if (this.ChoiceId != null && answer.ChoiceValues.Select(z => z.ChoiceId).Contains(this.ChoiceId.Value))
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Text maps to the REST choice Name in both directions.
    /// </summary>
    public class QuestionChoice
    {
        public QuestionChoice(string text)
        {
            Id = Guid.NewGuid();
            Text = text;
        }

        public Guid Id { get; set; }
        public string Text { get; set; }
        public int? LanguageId { get; set; }
        public int? LocationId { get; set; }
        public string CountryId { get; set; }
        public bool? NeedsAdditionalInput { get; set; }
    }

    public class QuestionHeadline
    {
        public QuestionHeadline() { }

        public Guid Id { get; set; }
        public string Text { get; set; }
        public int SortField { get; set; }
        public bool NeedsAdditionalInput { get; set; }
    }
}
