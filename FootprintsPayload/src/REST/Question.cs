/*
 * Models survey questions for REST transfer. An abstract Question base holds the shared fields and
 * child links, one subclass stands for each question kind, and GetQuestionModel creates the right
 * subclass from a type number. The choice, scale, segment and contextual kinds add their own
 * fields, while the rest add none. Conditions hang off a question as QuestionCondition subclasses
 * that reach other questions through ordered LinkToQuestion paths, and reply types with Error and
 * OK factories carry the results of question bank calls.
 */
namespace Footprints.Payload.REST
{
    using JsonConverters;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Json.NET hands serialization of Question values to QuestionConverter. The default
    /// deserializer cannot create an abstract type.
    /// </summary>
    [JsonConverter(typeof(QuestionConverter))]
    public abstract class Question
    {
        public Guid? Id { get; set; }
        public int TypeId { get; set; }
        [Optional]
        public bool IsActive { get; set; } = true;
        [Optional]
        public int SortField { get; set; }
        [Optional]
        public string SN { get; set; }
        [Optional]
        public QuestionType Type { get; set; }
        [Optional]
        public string Text { get; set; }
        [Optional]
        public string Blurb { get; set; }
        [Optional]
        public Guid[] Categories { get; set; }
        [Optional]
        public bool IsHeader { get; set; }
        [Optional]
        public bool IsConditional { get; set; }
        [Optional]
        public bool IsSubQuestion { get; set; }
        [Optional]
        public bool IsAvailableToCommunity { get; set; }
        [Optional]
        public Guid? SectionId { get; set; }
        [Optional]
        public Guid? SubQuestionOfId { get; set; }
        [Optional]
        public Question[] SubQuestions { get; set; }
        [Optional]
        public QuestionCondition[] Conditions { get; set; }

        /// <summary>
        /// Casts the int to QuestionTypeEnum and returns a new, empty subclass for fifteen handled
        /// members. Any other value, including an int that matches no enum member, throws a plain
        /// Exception. Only the class is chosen here: Id, Text and the other fields stay at their
        /// defaults, and TypeId stays 0, so the caller must fill them.
        /// </summary>
        public static Question GetQuestionModel(int questionTypeId)
        {
            switch ((QuestionTypeEnum) questionTypeId)
            {
                case QuestionTypeEnum.ShortText:                return new ShortTextQuestion();
                case QuestionTypeEnum.Date:                     return new DateQuestion();
                case QuestionTypeEnum.DateRange:                return new DateRangeQuestion();
                case QuestionTypeEnum.Time:                     return new TimeQuestion();
                case QuestionTypeEnum.LongText:                 return new LongTextQuestion();
            
                // DropDownList is served by SingleChoiceQuestion, so the enum name and the class
                // name differ here.
                case QuestionTypeEnum.DropDownList:             return new SingleChoiceQuestion();
                case QuestionTypeEnum.MultipleChoices:          return new MultipleChoicesQuestion();
                case QuestionTypeEnum.Language:                 return new LanguageQuestion();

                case QuestionTypeEnum.Location:                 return new LocationQuestion();
                case QuestionTypeEnum.Segment:                  return new SegmentQuestion();

                case QuestionTypeEnum.YesNo:                    return new YesNoQuestion();
                case QuestionTypeEnum.ScaleRange:               return new ScaleRangeQuestion();
                case QuestionTypeEnum.Integer:                  return new IntegerQuestion();
                case QuestionTypeEnum.Decimal:                  return new DecimalQuestion();

                case QuestionTypeEnum.Contextual:               return new ContextualQuestion();
                default: throw new Exception("Not supported Question type.");
            }
        }
    }

    public static class QuestionTypeDescription
    {
        /// <summary>
        /// Ids run from 1 to 15 in order, so an entry sits at index Id minus 1; for example Id 8 is
        /// at index 7, "Yes / No". readonly fixes only the array reference. Its slots and the
        /// QuestionType objects in it can still be changed, and every reader sees the change.
        /// </summary>
        public static readonly QuestionType[] TypesDescriptions =
        {
            new QuestionType { Id = 1, Name = "Short Text" },
            new QuestionType { Id = 2, Name = "Long Text" },
            new QuestionType { Id = 3, Name = "Select one" },
            new QuestionType { Id = 4, Name = "Select all that apply" },
            new QuestionType { Id = 5, Name = "Language" },
            new QuestionType { Id = 6, Name = "Location" },
            new QuestionType { Id = 7, Name = "Time (Work in Progress)" },
            new QuestionType { Id = 8, Name = "Yes / No" },
            new QuestionType { Id = 9, Name = "Integer" },
            new QuestionType { Id = 10, Name = "Decimal (Work in Progress)" },
            new QuestionType { Id = 11, Name = "Date" },
            new QuestionType { Id = 12, Name = "Date Range" },
            new QuestionType { Id = 13, Name = "Scale Range" },
            new QuestionType { Id = 14, Name = "Journey / Route details" },
            new QuestionType { Id = 15, Name = "Contextual" }
        };
    }

    /// <summary>
    /// Id is the only member without [Optional]. SystemEnumValue and ParentId read as 0 when left
    /// unset.
    /// </summary>
    public class QuestionType
    {
        public int Id { get; set; }
        [Optional]
        public string Name { get; set; }
        [Optional]
        public QuestionTypeEnum SystemEnumValue { get; set; }
        [Optional]
        public int ParentId { get; set; }
    }

    public class YesNoQuestion : Question
    {
    }

    public class IntegerQuestion : Question
    {
    }

    public class ShortTextQuestion : Question
    {
    }

    public class LongTextQuestion : Question
    {
    }

    public class LocationQuestion : Question
    {
    }

    public class DateQuestion : Question
    {
    }

    public class DateRangeQuestion : Question
    {
    }

    public class TimeQuestion : Question
    {
    }

    public class DecimalQuestion : Question
    {
    }

    /// <summary>
    /// SingleChoice, MultipleChoices and Language questions each declare their own Choices list
    /// instead of sharing a base. Code that reaches Choices must test for each of the three types.
    /// </summary>
    public class SingleChoiceQuestion : Question
    {
        [Optional]
        public List<QuestionChoice> Choices { get; set; }
    }

    public class MultipleChoicesQuestion : Question
    {
        [Optional]
        public List<QuestionChoice> Choices { get; set; }
    }

    public class LanguageQuestion : Question
    {
        [Optional]
        public List<QuestionChoice> Choices { get; set; }
    }

    /// <summary>
    /// Nullable, so a scale question can leave its upper end unset.
    /// </summary>
    public class ScaleRangeQuestion : Question
    {
        [Optional]
        public int? AnswerScaleRangeEnd { get; set; }
    }

    /// <summary>
    /// Holds header text for a segment's start and end. SegmentAnswer fills those two ends with
    /// locations.
    /// </summary>
    public class SegmentQuestion : Question
    {
        public string SegmentStartHeader { get; set; }
        public string SegmentEndHeader { get; set; }
        public bool IsSegmentAnotatedWithStrings { get; set; }
    }

    /// <summary>
    /// Each QuestionHeadline in Contexts also carries a nullable QuestionId pointing back to a
    /// question.
    /// </summary>
    public class ContextualQuestion : Question
    {
        [Optional]
        public List<QuestionHeadline> Contexts { get; set; }
    }

    /// <summary>
    /// Error leaves Questions null and OK leaves Message null, so readers should branch on Status
    /// first. Note that the method is named OK while the enum member is Ok.
    /// </summary>
    public class QuestionBankReply
    {
        public QuestionBankResult Status { get; set; }
        public string Message { get; set; }
        public List<Question> Questions { get; set; }

        public static QuestionBankReply Error(string msg)
        {
            return new QuestionBankReply { Status = QuestionBankResult.Error, Message = msg };
        }

        public static QuestionBankReply OK(List<Question> questions)
        {
            return new QuestionBankReply { Status = QuestionBankResult.Ok, Questions = questions };
        }
    }

    /// <summary>
    /// Follows the QuestionBankReply pattern but carries one Question, which is null on Error.
    /// </summary>
    public class SubmitQuestionBankReply
    {
        public QuestionBankResult Status { get; set; }
        public string Message { get; set; }
        public Question Question { get; set; }

        public static SubmitQuestionBankReply Error(string msg)
        {
            return new SubmitQuestionBankReply { Status = QuestionBankResult.Error, Message = msg };
        }

        public static SubmitQuestionBankReply OK(Question question)
        {
            return new SubmitQuestionBankReply { Status = QuestionBankResult.Ok, Question = question };
        }
    }

    public class QuestionBankUsageReply
    {
        public QuestionBankResult Status { get; set; }
        public string Message { get; set; }

        public static QuestionBankUsageReply Error(string msg)
        {
            return new QuestionBankUsageReply { Status = QuestionBankResult.Error, Message = msg };
        }

        public static QuestionBankUsageReply OK()
        {
            return new QuestionBankUsageReply { Status = QuestionBankResult.Ok };
        }
    }

    /// <summary>
    /// Language and Country each come as an optional object plus an optional id, while LocationId
    /// has no object partner. Id is nullable but QuestionId is a plain Guid, so a choice always
    /// names a question, Guid.Empty if unset.
    /// </summary>
    public class QuestionChoice
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public Guid QuestionId { get; set; }
        [Optional]
        public Language Language { get; set; }
        [Optional]
        public int? LanguageId { get; set; }
        [Optional]
        public int? LocationId { get; set; }
        [Optional]
        public Country Country { get; set; }
        [Optional]
        public string CountryId { get; set; }
        [Optional]
        public bool? NeedsAdditionalInput { get; set; }
    }

    /// <summary>
    /// Json.NET hands serialization of QuestionCondition values to ConditionConverter.
    /// </summary>
    [JsonConverter(typeof(ConditionConverter))]
    public class QuestionCondition
    {
        [Optional]
        public Guid? Id { get; set; }
        [Optional]
        public Guid? QuestionId { get; set; }
        /// <summary>
        /// Each step names one question and carries an Order number giving its place in the path.
        /// </summary>
        [Optional]
        public LinkToQuestion[] LinkedToQuestionPath { get; set; }
        /// <summary>
        /// Only QuestionBooleanCondition sets this to true, in its constructor. The simple and
        /// complex kinds leave it false unless it is assigned.
        /// </summary>
        public bool IsBooleanStatement { get; set; }
        public bool IsActive { get; set; }
    }

    public class LinkToQuestion
    {
        public Guid? Id { get; set; }
        public Guid QuestionId { get; set; }
        public int Order { get; set; }
    }

    public class QuestionBooleanCondition : QuestionCondition
    {
        /// <summary>
        /// Sets the flag at creation, so every boolean condition reports itself as one. Later code
        /// can still overwrite it.
        /// </summary>
        public QuestionBooleanCondition()
        {
            this.IsBooleanStatement = true;
        }
        [Optional]
        public ConditionBinaryOperator Operator { get; set; }
        [Optional]
        public int NumericalValue { get; set; }
    }

    public class QuestionSimpleCondition : QuestionCondition
    {
        [Optional]
        public bool? TrueFalseNaChoice { get; set; }
        [Optional]
        public QuestionChoice Choice { get; set; }
    }

    public class QuestionComplexCondition : QuestionCondition
    {
        [Optional]
        public QuestionChoice[] Choices { get; set; }
    }

    public class QuestionHeadline
    {
        public Guid Id { get; set; }
        public Guid? QuestionId { get; set; }
        public string Text { get; set; }
        [Optional]
        public int? SortField { get; set; }
        [Optional]
        public bool NeedsAdditionalInput { get; set; }
        /// <summary>
        /// Nullable but defaults to true, so a new headline counts as active unless set to false or
        /// null.
        /// </summary>
        [Optional]
        public bool? IsActive { get; set; } = true;
    }

    /// <summary>
    /// Ties a Media item to one question answer in one survey. MediaId is a plain Guid, while the
    /// Media object itself is optional.
    /// </summary>
    public class QuestionNote
    {
        public Guid Id { get; set; }
        public Guid QuestionAnswerId { get; set; }
        public Guid SurveyId { get; set; }
        [Optional]
        public Media Media { get; set; }
        public Guid MediaId { get; set; }
    }
}
