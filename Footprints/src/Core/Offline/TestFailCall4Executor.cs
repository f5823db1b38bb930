/*
 * Test executor registered under the TestCall4 action type that always throws inside its try block
 * to simulate a service fault. The catch stores the exception in Message but still returns a True
 * result for the action id, so callers see a completed action that carries an error message.
 */
using Footprints.Payload;
using System;
using System.Threading.Tasks;

namespace Footprints.Core.Offline
{
    public class TestFailCall4Executor : IExecutor
    {
        public ExecutionMessage Message { get; set; }

        public PendingActionType Type { get; set; }

        public TestFailCall4Executor()
        {
            Type = PendingActionType.TestCall4;
        }

        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {
            try
            {
                //Simulate service fault
                throw new Exception("Trigger for test");
            }
            catch (Exception ex)
            {
                Message = new ExecutionMessage(ex);
                return Result<ExecutionResult>.True(new ExecutionResult(action.Id, Message));
            }
        }
    }
}
