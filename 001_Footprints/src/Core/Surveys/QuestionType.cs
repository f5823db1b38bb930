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
        Location = QuestionTypeEnum.Location,
        Boolean = QuestionTypeEnum.YesNo,
        NumberOnly = QuestionTypeEnum.Integer,
        Segment = QuestionTypeEnum.Segment,
        Grid = QuestionTypeEnum.Contextual,
        FamilyTiesList = QuestionTypeEnum.Contextual
    }
}
