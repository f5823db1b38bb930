/*
 * Replays a queued task update by reading the TaskItem payload with default settings and passing
 * it to TaskAPI.UpdateTaskAsync. Nothing is read back from the reply or stored locally, so the
 * action succeeds whenever the call returns. Any exception is kept in Message and returned as
 * False.
 */
using Footprints.Core.API;
using Footprints.Payload;
using Footprints.Payload.REST;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Footprints.Core.Offline
{
    public class UpdateTaskExecutor : IExecutor
    {
        public PendingActionType Type { get; set; }
        public ExecutionMessage Message { get; set; }

        public UpdateTaskExecutor()
        {
            Type = PendingActionType.UpdateTask;
        }

        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {
            try
            {
                TaskItem payload = JsonConvert.DeserializeObject<TaskItem>(action.Payload);

                var api = new TaskAPI();
                await api.UpdateTaskAsync(sessionId, payload);

                Message = new ExecutionMessage($"Execute TaskAPI.UpdateTask");
                return Result<ExecutionResult>.True(new ExecutionResult(action.Id, Message));
            }
            catch (Exception ex)
            {
                Message = new ExecutionMessage(ex);
                return Result<ExecutionResult>.False(ex);
            }
        }
    }
}
