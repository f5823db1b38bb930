using Footprints.Payload.REST;

namespace Footprints.Core.Surveys
{
    /// <summary>
    /// The names the app gives the question types; the values are those of QuestionTypeEnum.
    /// </summary>
    public enum QuestionType
    {
        SingleChoice = QuestionTypeEnum.DropDownList,
        MultipleChoiceOrSpecify = QuestionTypeEnum.Language,
        // The journey's GPS collection: its parts (segments) repeat.
        Location = QuestionTypeEnum.Segment,
        Boolean = QuestionTypeEnum.YesNo,
        NumberOnly = QuestionTypeEnum.Integer,
        Segment = QuestionTypeEnum.Segment,
        Grid = QuestionTypeEnum.Contextual,
        FamilyTiesList = QuestionTypeEnum.Contextual,
        Contextual = QuestionTypeEnum.Contextual,
        ContextualGroup = QuestionTypeEnum.Contextual,
        Segmented = QuestionTypeEnum.Segment,
        Question = QuestionTypeEnum.Segment,
        Select = QuestionTypeEnum.DropDownList,
        MultiChoice = QuestionTypeEnum.MultipleChoices,
        Number = QuestionTypeEnum.Integer,
        Percent = QuestionTypeEnum.Decimal,
        Range = QuestionTypeEnum.ScaleRange
    }
}
