/*
 * Test executor for the TestCall3 action type that ignores the payload and session id, records a
 * fixed message and returns a True result for the action id. The catch branch likewise returns
 * True, with the exception stored in Message.
 */
using Footprints.Payload;
using System;
using System.Threading.Tasks;

namespace Footprints.Core.Offline
{
    public class TestCall3Executor : IExecutor
    {
        public ExecutionMessage Message { get; set; }

        public PendingActionType Type { get; set; }

        public TestCall3Executor()
        {
            Type = PendingActionType.TestCall3;
        }

        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {

            try
            {
                Message = new ExecutionMessage($"Execute TestCall 3");

                //Return
                return Result<ExecutionResult>.True(new ExecutionResult(action.Id, Message));
            }
            catch (Exception ex)
            {
                Message = new ExecutionMessage(ex);
                return Result<ExecutionResult>.True(new ExecutionResult(action.Id, Message));
            }
        }
    }
}
