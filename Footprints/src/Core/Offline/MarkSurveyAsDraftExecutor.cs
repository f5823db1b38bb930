/*
 * Replays a queued request to put a survey back into draft state on the server. The payload is a
 * SurveyPayload.SetAsDraft, and only its SurveyId is sent. The API reply is not inspected, so any
 * call that does not throw counts as success.
 */
using Footprints.Core.API;
using Footprints.Core.Surveys;
using Footprints.Payload;
using Footprints.Payload.REST;
using SurveyPayload = Footprints.Payload.REST.SurveyPayload;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Footprints.Core.Offline
{
    public class MarkSurveyAsDraftExecutor : IExecutor
    {
        public PendingActionType Type { get; set; }
        public ExecutionMessage Message { get; set; }

        public SurveyRegistry Registry { get; set; }

        public MarkSurveyAsDraftExecutor()
        {
            Type = PendingActionType.MarkSurveyAsDraft;
        }

        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {
            try
            {
                SurveyPayload.SetAsDraft payload = JsonConvert.DeserializeObject<SurveyPayload.SetAsDraft>(action.Payload,HttpClientExtensions.Settings);

                var api = new SurveyAPI();
                // The reply is discarded; only an exception, including a payload that fails to
                // deserialize, turns the result into False.
                await api.MarkSurveyAsDraftAsync(sessionId, payload.SurveyId);

                Message = new ExecutionMessage($"Execute SurveyAPI.SetSurveyAsDraft");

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
