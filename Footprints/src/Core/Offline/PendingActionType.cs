/*
 * Kinds of queued offline work, grouped by area.
 */
namespace Footprints.Core.Offline
{
    public enum PendingActionType
    {
        // Project, Task, Survey:
        UpdateProject,
        UpdateTask,
        UpdateSurvey,
        UpdateMembers,

        // Survey Answer:
        UpdateSurveyAnswer,
        ApproveSurveyAnswer,
        UpdateTaskMedia,
        MarkSurveyAsDraft,
        UploadProjectMedia,

        SubmitQuestionBank,
        UseQuestionBank,
        GetSurveysSummary,
        UploadAnswerMedia,
        UpdateInterviewId,

        TestCall1,
        TestCall2,
        TestCall3,
        TestCall4
    }
}
