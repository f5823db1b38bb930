/*
 * Replays a queued task media upload: the TaskMedia payload is read with default settings and
 * handed to TaskAPI.UploadMediaAsync. Unlike the answer and project media executors, this one does
 * not inspect the response and marks no local record as submitted, so any upload that does not
 * throw is reported as done.
 */
using Newtonsoft.Json;

using System;
using System.Threading.Tasks;
using Footprints.Core.API;
using Footprints.Payload;
using Footprints.Payload.REST;

using System.Net.Http;

namespace Footprints.Core.Offline
{
    public class UpdateTaskMediaExecutor : IExecutor
    {
        public PendingActionType Type { get; set; }

        public ExecutionMessage Message { get; set; }

        public UpdateTaskMediaExecutor()
        {
            Type = PendingActionType.UpdateTaskMedia;
        }

        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {
            try
            {
                TaskMedia payload = JsonConvert.DeserializeObject<TaskMedia>(action.Payload);

                var api = new TaskAPI();
                await api.UploadMediaAsync(sessionId, payload);

                Message = new ExecutionMessage($"Execute TaskAPI.UploadMedia");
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
