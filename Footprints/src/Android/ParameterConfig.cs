/*
 * Shared string keys kept in one place, so the code that writes a value and the code that reads it
 * spell the key the same way. Each value is its constant's name in Pascal case without
 * underscores; for example, SURVEY_VERSION_ID is "SurveyVersionId".
 */
namespace Footprints.Android
{
    /// <summary>
    /// Because these are const, their values are copied into every assembly that uses them at
    /// compile time, so changing one means rebuilding those assemblies.
    /// </summary>
    public static class ParameterConfig
    {
        public const string CONDITION_ID = "ConditionId";
		public const string CATEGORY_ID = "CategoryId";
		public const string GROUP_MESSAGING_ID = "GroupMessagingId";
        public const string NOTE_ID = "NoteId";
        public const string PARENT_QUESTION_ID = "ParentQuestionId";
        public const string PREVIOUS_QUESTION_ID = "PreviousQuestionId";
        public const string QUESTION_CHART_DATA = "QuestionChartData";
        public const string QUESTION_ID = "QuestionId";
        public const string SELECTED_MEMBERS = "SelectedMembers";
        public const string SINGLE_MESSAGING_ID = "SingleMessagingId";
        public const string SURVEY_ID = "SurveyId";
        public const string SURVEY_VERSION_ID = "SurveyVersionId";
        public const string SURVEY_ANSWERS_ID = "SurveyAnswersId";
        public const string PROJECT_ID = "ProjectId";
        public const string TASK_ID = "TaskId";
        public const string USER_OBJECT = "UserObject";
        public const string WEB_URL = "WebUrl";

        public const string QUESTION_BANK_ID = "QuestionBankId";
        public const string QUESTION_ANSWERS_ID = "QuestionAnswersId";
        public const string HEADLINE_ID = "HeadlineId";
        public const string SEGMENT_NUM = "SegmentNum";
    }
}
