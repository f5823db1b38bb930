/*
 * Holds the shared set of offline executors and the result type they return. Each executor takes a
 * PendingAction and a session id and yields an ExecutionResult that ties a message back to that
 * action's Id. TestCall1Executor is a minimal executor that only records a fixed message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Footprints.Core.Offline
{
    public static class Executors
    {
        /// <summary>
        /// One instance per executor type, built once when the class is first touched. The list is
        /// public and mutable, so every caller sees the same instances and any change made to it.
        /// </summary>
        public static List<IExecutor> List = new List<IExecutor> {
                new UpdateProjectExecutor(),
                new UpdateTaskExecutor(),
                new UpdateSurveyExecutor(),
                new UpdateMembersExecutor(),
                new UpdateSurveyAnswerExecutor(),
                new ApproveSurveyAnswerExecutor(),
                new UpdateTaskMediaExecutor(),
                new MarkSurveyAsDraftExecutor(),
                new UploadProjectMediaExecutor(),
                new SubmitQuestionBankExecutor(),
                new UseQuestionBankExecutor(),
                new GetSurveysSummmaryExecutor(),
                new UploadAnswerMediaExecutor(),
                new UpdateInterviewIdExecutor()
            };
    }

    public class ExecutionResult
    {
        public Guid PendingActionId { get; set; }
        public ExecutionMessage Message { get; set; }

        public ExecutionResult()
        {
        }

        public ExecutionResult(Guid pendingActionId, ExecutionMessage msg)
        {
            PendingActionId = pendingActionId;
            Message = msg;
        }
    }

    #region Test

    public class TestCall1Executor : IExecutor
    {

        public ExecutionMessage Message { get; set; }

        public PendingActionType Type { get; set; }

        public TestCall1Executor()
        {
            Type = PendingActionType.TestCall1;
        }

        /// <summary>
        /// Both paths wrap a true Result, and an exception shows up only in the ExecutionMessage.
        /// That message is also kept on the Message property, which each call overwrites.
        /// </summary>
        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {
            try
            {
                Message = new ExecutionMessage("Execute TestCall 1");
                return  Result<ExecutionResult>.True(new ExecutionResult(action.Id, Message));

            }
            catch (Exception ex)
            {
                Message = new ExecutionMessage(ex);
                return Result<ExecutionResult>.True(new ExecutionResult(action.Id, Message));

            }
        }
    }

    #endregion
}
