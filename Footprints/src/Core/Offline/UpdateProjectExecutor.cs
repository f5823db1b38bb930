/*
 * Replays a queued project update: the ProjectItem payload, read with default serializer settings,
 * is passed to ProjectAPI.UpdateProjectAsync. The reply is not checked and nothing is stored
 * locally, so the action counts as done whenever the call returns. A thrown exception is kept in
 * Message and returned as False.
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
    public class UpdateProjectExecutor : IExecutor
    {
        public PendingActionType Type { get; set; }
        public ExecutionMessage Message { get; set; }

        public UpdateProjectExecutor()
        {
            Type = PendingActionType.UpdateProject;
        }

        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {
            try
            {
                ProjectItem payload = JsonConvert.DeserializeObject<ProjectItem>(action.Payload);

                var api = new ProjectAPI();
                await api.UpdateProjectAsync(sessionId, payload);

                Message = new ExecutionMessage($"Execute ProjectAPI.UpdateProject");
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
