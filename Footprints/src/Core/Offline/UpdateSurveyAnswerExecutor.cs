/*
 * Uploads a queued survey answer and, once the server accepts it, marks the local copy as
 * submitted. The payload is the full SurveyAnswer, read with the shared serializer settings. Its
 * SurveyId and Id locate the stored answer in AnswerRegistry.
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
    public class UpdateSurveyAnswerExecutor : IExecutor
    {
        public PendingActionType Type { get; set; }
        public ExecutionMessage Message { get; set; }

        public AnswerRegistry Registry { get; set; }

        public UpdateSurveyAnswerExecutor()
        {
            Type = PendingActionType.UpdateSurveyAnswer;
        }

        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {
            try
            {
                SurveyAnswer payload = JsonConvert.DeserializeObject<SurveyAnswer>(action.Payload,HttpClientExtensions.Settings);

                var api = new SurveyAnswerAPI();
                SurveyAnswer.Reply res = await api.UpdateSurveyAnswerAsync(payload, sessionId);

                Message = new ExecutionMessage($"Execute SurveyAnswerAPI.UpdateSurveyAnswer");

                if (res.Status == 0 && Registry != null)
                {
                    // Id is nullable; a payload without one makes .Value throw here, and the catch
                    // returns False even though the server call has already run.
                    var answersResult = await Registry.GetSurveyAnswerAsync(payload.SurveyId, payload.Id.Value);
                    if (answersResult.IsFound)
                    {
                        // Only IsSubmitted changes; the rest of the stored answer keeps its local
                        // values and is not replaced by the payload.
                        answersResult.Item.IsSubmitted = true;
                        await Registry.SaveAnswersAsync(answersResult.Item);
                    }
                }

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
