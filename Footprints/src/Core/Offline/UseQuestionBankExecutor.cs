/*
 * Replays a queued request to use a question bank. The payload is a single JSON Guid, read with
 * the shared serializer settings and passed with the session id to
 * QuestionBankAPI.UseQuestionBankAsync. No reply is checked and no local state changes. A payload
 * that is not a Guid, or any failing call, is caught, kept in Message and returned as False.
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
    public class UseQuestionBankExecutor : IExecutor
    {
        public PendingActionType Type { get; set; }
        public ExecutionMessage Message { get; set; }

        public UseQuestionBankExecutor()
        {
            Type = PendingActionType.UseQuestionBank;
        }

        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {
            try
            {
                Guid payload = JsonConvert.DeserializeObject<Guid>(action.Payload,HttpClientExtensions.Settings);

                var api = new QuestionBankAPI();
                await api.UseQuestionBankAsync(sessionId, payload);

                Message = new ExecutionMessage($"Execute QuestionBankAPI.UseQuestionBankAsync");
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
