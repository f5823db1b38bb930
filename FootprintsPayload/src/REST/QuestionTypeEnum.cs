namespace Footprints.Payload.REST
{
    //Do not sort by alphabetically
    //Sorted the same as the screen types displayed in the Design your survey part (Administration)
    public enum QuestionTypeEnum
    {
        /// <summary>
        /// Starts at 1, so 0 is never a valid type. The converters cast raw integers to this enum,
        /// so reordering it would change how stored questions and answers are read.
        /// </summary>
        ShortText = 1,
        LongText,
        DropDownList,
        MultipleChoices,
        Language,
        Location,
        Time,
        YesNo,
        Integer,
        Decimal,
        Date,
        DateRange,
        ScaleRange,
        Segment,
        Contextual
    }
}
