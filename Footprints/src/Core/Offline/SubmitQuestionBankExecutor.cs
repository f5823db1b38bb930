/*
 * Replays a queued question-bank submission. The payload is a single JSON Guid, passed straight to
 * QuestionBankAPI.SubmitQuestionAsync with the session id. Nothing is stored locally, so success
 * means only that the call returned without throwing. Any exception, including a payload that is
 * not a Guid, gives a False result.
 */
using Footprints.Core.API;
using Footprints.Payload;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Footprints.Core.CrossPlatform.API;

namespace Footprints.Core.Offline
{
    public class SubmitQuestionBankExecutor : IExecutor
    {
        public PendingActionType Type { get; set; }
        public ExecutionMessage Message { get; set; }

        public SubmitQuestionBankExecutor()
        {
            Type = PendingActionType.SubmitQuestionBank;
        }

        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {
            try
            {
                Guid payload = JsonConvert.DeserializeObject<Guid>(action.Payload,HttpClientExtensions.Settings);

                var api = new QuestionBankAPI();
                await api.SubmitQuestionAsync(sessionId, payload);

                Message = new ExecutionMessage($"Execute QuestionBankAPI.SubmitQuestionAsync");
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
