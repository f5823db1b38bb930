/*
 * Sends a queued interview-id update to the server and stores the unique number the server returns
 * on the matching local survey answer. The payload is read with default serializer settings. The
 * local record is written only when the reply has Status 0, a Registry is set and UniqueNumber is
 * non-empty, so an empty number never overwrites one already stored.
 */
using Footprints.Core.API;
using Footprints.Core.Surveys;
using Footprints.Payload;
using Footprints.Payload.REST;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Footprints.Core.Offline
{
    public class UpdateInterviewIdExecutor : IExecutor
    {
        public PendingActionType Type { get; set; }

        /// <summary>
        /// Public field, not a property; when null, the server call still runs and the local answer
        /// is left as it is.
        /// </summary>
        public AnswerRegistry Registry;

        public ExecutionMessage Message { get; set; }

        public UpdateInterviewIdExecutor()
        {
            Type = PendingActionType.UpdateInterviewId;
        }

        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {
            try
            {
                UpdateSurveyAnswerId payload = JsonConvert.DeserializeObject<UpdateSurveyAnswerId>(action.Payload);

                var api = new SurveyAnswerAPI();
                UpdateSurveyAnswerId.Reply res = await api.UpdateInterviewIdAsync(payload, sessionId);

                Message = new ExecutionMessage($"Execute SurveyAnswerAPI.UpdateInterivewId");

                if (res.Status == 0 && Registry != null && !string.IsNullOrEmpty(res.UniqueNumber))
                {
                    // payload.Id picks the answer within payload.SurveyId; if no such answer is
                    // stored, the update is skipped without error.
                    var answResult = await Registry.GetSurveyAnswerAsync(payload.SurveyId, payload.Id);
                    if (answResult.IsFound)
                    {
                        answResult.Item.UniqueNumber = res.UniqueNumber;
                        await Registry.SaveAnswersAsync(answResult.Item);
                    }
                }
                return Result<ExecutionResult>.True(new ExecutionResult(action.Id, Message));
            }
            catch (Exception ex)
            {
                return Result<ExecutionResult>.False(ex);
            }
        }
    }
}
