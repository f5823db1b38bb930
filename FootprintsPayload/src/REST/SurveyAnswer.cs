/*
 * Models a completed survey for REST transfer. SurveyAnswer holds who conducted it, its approval
 * state, its location and its per-question answers, and nests reply types and an Approve request.
 * Each QuestionAnswer links to a survey and a question, and optionally to a headline, a note or a
 * segment. GetAnswerModel picks the subclass that holds the typed value for a question type, and
 * the subclasses store text, yes/no, choices, locations, numbers, dates, ranges, scales and times,
 * most of them marked [Optional].
 */
namespace Footprints.Payload.REST
{
    using JsonConverters;
    using Newtonsoft.Json;
    using System;

    public class SurveyAnswer
    {
        /// <summary>
        /// ConductSurveyResult serves both Reply and ListReply, and ApproveAnswerResult serves
        /// ApproveReply. Each enum lists OK first, so a status left unset reads as OK.
        /// </summary>
        public enum ConductSurveyResult
        {
            OK,
            SurveyNotFound,
            Error
        }
        public enum ApproveAnswerResult
        {
            OK,
            AnswerNotFound,
            Error
        }

        public class Reply : Response
        {
            public ConductSurveyResult Status { get; set; }
            public string Message { get; set; }
            public SurveyAnswer SurveyAnswer { get; set; }
        }

        public class ListReply : Response
        {
            public ConductSurveyResult Status { get; set; }
            public string Message { get; set; }
            public System.Collections.Generic.List<SurveyAnswer> SurveyAnswers { get; set; }
        }

        public class ApproveReply : Response
        {
            public ApproveAnswerResult Status { get; set; }
            public string Message { get; set; }

            public static ApproveReply OK()
            {
                return new ApproveReply {Status = ApproveAnswerResult.OK};
            }

            public static ApproveReply Error(string message)
            {
                return new ApproveReply {Status = ApproveAnswerResult.Error, Message = message};
            }
        }

        /// <summary>
        /// Request to approve one answer. It names the answer, its survey, the approving user id
        /// and the approval time.
        /// </summary>
        public class Approve : Request
        {
            public Guid SurveyAnswerId { get; set; }
            public Guid SurveyId { get; set; }
            public int UserId { get; set; }
            public DateTime ApprovalDate { get; set; }
        }

        /// <summary>
        /// Id is nullable but SurveyId is a plain Guid, so every answer names a survey, Guid.Empty
        /// if unset.
        /// </summary>
        public Guid? Id { get; set; }
        public Guid SurveyId { get; set; }
        [Optional]
        public string SurveyName { get; set; }
        /// <summary>
        /// ConductedBy and ApprovedByUserId are int ids, paired with the text fields
        /// ConductedByUser and ApprovedBy. Both ids read as 0 when unset.
        /// </summary>
        [Optional]
        public int ConductedBy { get; set; }
        [Optional]
        public string ConductedByUser { get; set; }
        [Optional]
        public bool IsApproved { get; set; }
        public bool IsConductedOnWeb { get; set; }
        public int? SurveyAnswerTagId { get; set; }
        [Optional]
        public int ApprovedByUserId { get; set; }
        [Optional]
        public string ApprovedBy { get; set; }
        /// <summary>
        /// DateCreated and ApprovalDateTime are not nullable, so unset values read as
        /// DateTime.MinValue instead of null.
        /// </summary>
        [Optional]
        public DateTime DateCreated { get; set; }
        [Optional]
        public DateTime ApprovalDateTime { get; set; }
        [Optional]
        public QuestionAnswer[] Answers { get; set; }
        /// <summary>
        /// Here Location is a bare Coordinate, not the Location wrapper that LocationAnswer uses.
        /// </summary>
        [Optional]
        public Coordinate Location { get; set; }
        [Optional]
        public string CountryCode { get; set; }
        [Optional]
        public string UniqueNumber { get; set; }
    }

    public class SurveyAnswerTag
    {
        [Optional]
        public int? Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Json.NET hands serialization of QuestionAnswer values to QuestionAnswerConverter.
    /// </summary>
    [JsonConverter(typeof(QuestionAnswerConverter))]
    public class QuestionAnswer
    {
        public Guid? Id { get; set; }
        [Optional]
        public Guid? SurveyAnswerId { get; set; }
        public Guid? SurveyId { get; set; }
        [Optional]
        public Survey Survey { get; set; }
        public Guid? QuestionId { get; set; }
        public int QuestionTypeId { get; set; }
        [Optional]
        public Question Question { get; set; }
        [Optional]
        public int? SegmentNo { get; set; }
        [Optional]
        public string SegmentName { get; set; }
        [Optional]
        public Guid? QuestionHeadlineId { get; set; }
        [Optional]
        public QuestionHeadline QuestionHeadline { get; set; }
        [Optional]
        public QuestionNote Note { get; set; }

        /// <summary>
        /// Casts the int to QuestionTypeEnum and returns an empty answer subclass for fifteen
        /// members. Unlike Question.GetQuestionModel, it does not throw on any other value: it
        /// returns a plain QuestionAnswer, which has no value field. Decimal maps to FloatAnswer,
        /// whose value is a decimal, and DropDownList maps to SingleChoiceAnswer.
        /// </summary>
        public static QuestionAnswer GetAnswerModel(int questionTypeId)
        {
            switch ((QuestionTypeEnum)questionTypeId)
            {
                case QuestionTypeEnum.ShortText: return new ShortTextAnswer();
                case QuestionTypeEnum.LongText: return new LongTextAnswer();
                case QuestionTypeEnum.MultipleChoices: return new MultipleChoiceAnswer();
                case QuestionTypeEnum.DropDownList: return new SingleChoiceAnswer();
                case QuestionTypeEnum.Language: return new LanguageAnswer();
                case QuestionTypeEnum.Location: return new LocationAnswer();
                case QuestionTypeEnum.Segment: return new SegmentAnswer();
                case QuestionTypeEnum.Contextual: return new ContextualAnswer();
                case QuestionTypeEnum.YesNo: return new YesNoAnswer();
                case QuestionTypeEnum.Time: return new TimeAnswer();
                case QuestionTypeEnum.Integer: return new IntegerAnswer();
                case QuestionTypeEnum.Decimal: return new FloatAnswer();
                case QuestionTypeEnum.Date: return new DateAnswer();
                case QuestionTypeEnum.ScaleRange: return new ScaleAnswer();
                case QuestionTypeEnum.DateRange: return new DateRangeAnswer();
                default: return new QuestionAnswer();
            }
        }
    }

    public class LongTextAnswer : QuestionAnswer
    {
        [Optional]
        public string LongTextValue { get; set; }
    }

    public class ShortTextAnswer : QuestionAnswer
    {
        [Optional]
        public string ShortTextValue { get; set; }
    }

    /// <summary>
    /// Three states: true, false, or null when not given.
    /// </summary>
    public class YesNoAnswer : QuestionAnswer
    {
        [Optional]
        public bool? TrueFalseNaValue { get; set; }
    }

    /// <summary>
    /// MultipleChoiceAnswer and LanguageAnswer hold a list of ChoiceAnswer, while
    /// SingleChoiceAnswer holds a single one.
    /// </summary>
    public class MultipleChoiceAnswer : QuestionAnswer
    {
        [Optional]
        public System.Collections.Generic.List<ChoiceAnswer> Choices { get; set; }
    }

    public class SingleChoiceAnswer : QuestionAnswer
    {
        [Optional]
        public ChoiceAnswer Choice { get; set; }
    }

    public class LanguageAnswer : QuestionAnswer
    {
        [Optional]
        public System.Collections.Generic.List<ChoiceAnswer> Choices { get; set; }
    }

    public class LocationAnswer : QuestionAnswer
    {
        [Optional]
        public Location LocationValue { get; set; }
    }

    /// <summary>
    /// Unlike most answer kinds, its fields carry no [Optional] mark.
    /// </summary>
    public class SegmentAnswer : QuestionAnswer
    {
        public string SegmentTitle { get; set; }
        public Location StartLocationValue { get; set; }
        public Location EndLocationValue { get; set; }
    }

    /// <summary>
    /// Answers a headline with a nullable true or false, plus optional extra text.
    /// </summary>
    public class ContextualAnswer : QuestionAnswer
    {
        public bool? HeadlineAnswerTrueFalseValue { get; set; }
        [Optional]
        public string HeadlineAnswerAdditionalInput { get; set; }
    }

    public class IntegerAnswer : QuestionAnswer
    {
        [Optional]
        public int? IntegerValue { get; set; }
    }

    /// <summary>
    /// Named Float but stores a decimal, which keeps base-10 digits exactly; for example, 0.1 stays
    /// 0.1.
    /// </summary>
    public class FloatAnswer : QuestionAnswer
    {
        [Optional]
        public decimal? FloatValue { get; set; }
    }

    public class DateAnswer : QuestionAnswer
    {
        [Optional]
        public DateTime? DateValue { get; set; }
    }

    /// <summary>
    /// Carries a start, an end and a separate int span. Nothing here derives one of them from the
    /// others.
    /// </summary>
    public class DateRangeAnswer : QuestionAnswer
    {
        [Optional]
        public DateTime? StartDateValue { get; set; }
        [Optional]
        public DateTime? EndDateValue { get; set; }
        [Optional]
        public int? DateSpanValue { get; set; }
    }

    public class ScaleAnswer : QuestionAnswer
    {
        [Optional]
        public int? ScaleValue { get; set; }
    }

    public class TimeAnswer : QuestionAnswer
    {
        [Optional]
        public TimeSpan? TimeValue { get; set; }
    }

    /// <summary>
    /// Names a choice by ChoiceId, a plain Guid, with optional free text beside it.
    /// </summary>
    public class ChoiceAnswer
    {
        public Guid ChoiceId { get; set; }
        [Optional]
        public string AdditionalInput { get; set; }
    }
}
