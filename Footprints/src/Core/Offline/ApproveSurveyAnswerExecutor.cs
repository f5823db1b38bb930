/*
 * Replays a queued survey-answer approval against the server, then copies the approval into the
 * local answer store. The action's JSON payload is read with the shared HTTP serializer settings
 * and sent through SurveyAnswerAPI. The local record is updated only when the reply has Status 0
 * and a Registry is assigned. Any thrown exception becomes a False result, with the exception kept
 * in Message.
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
    public class ApproveSurveyAnswerExecutor : IExecutor
    {
        public PendingActionType Type { get; set; }
        public ExecutionMessage Message { get; set; }

        /// <summary>
        /// Optional: when null, the server call still runs but no local answer is touched.
        /// </summary>
        public AnswerRegistry Registry { get; set; }

        public ApproveSurveyAnswerExecutor()
        {
            Type = PendingActionType.ApproveSurveyAnswer;
        }

        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {
            try
            {
                SurveyAnswer.Approve payload = JsonConvert.DeserializeObject<SurveyAnswer.Approve>(action.Payload,HttpClientExtensions.Settings);

                var api = new SurveyAnswerAPI();
                SurveyAnswer.ApproveReply res = await api.ApproveSurveyAnswerAsync(payload, sessionId);

                Message = new ExecutionMessage($"Execute SurveyAnswerAPI.UpdateSurveyAnswer");

                // A nonzero Status still ends in a True result below; it only skips the local
                // update.
                if (res.Status == 0 && Registry != null)
                {
                    var answersResult = await Registry.GetSurveyAnswerAsync(payload.SurveyId, payload.SurveyAnswerId);
                    if (answersResult.IsFound)
                    {
                        // The local copy gets the same approver and date that were sent, so both
                        // sides agree without fetching the answer again.
                        answersResult.Item.IsApproved = true;
                        answersResult.Item.ApprovedByUserId = payload.UserId;
                        answersResult.Item.ApprovalDateTime = payload.ApprovalDate;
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
