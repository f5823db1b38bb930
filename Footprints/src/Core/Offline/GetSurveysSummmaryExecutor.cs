/*
 * Fetches the user's survey summary for one project and flags local surveys whose server copy
 * carries a newer date. The payload is a bare JSON integer holding the project id. Local surveys
 * are gathered from every stored version in the SurveyRegistry. After flagging, the whole list is
 * written back in one call, whether or not anything changed.
 */
using Footprints.Core.API;
using Footprints.Core.Surveys;
using Footprints.Payload;
using Footprints.Payload.REST;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;

namespace Footprints.Core.Offline
{
    public class GetSurveysSummmaryExecutor : IExecutor
    {
        public PendingActionType Type { get; set; }
        public ExecutionMessage Message { get; set; }

        public SurveyRegistry Registry { get; set; }

        public GetSurveysSummmaryExecutor()
        {
            Type = PendingActionType.GetSurveysSummary;
        }

        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {
            try
            {
                int projectId = JsonConvert.DeserializeObject<int>(action.Payload, HttpClientExtensions.Settings);

                var api = new SurveyAPI();
                var res = await api.GetUserSurveysSummaryAsync(sessionId, projectId);

                Message = new ExecutionMessage($"Execute SurveyAPI.GetUserSurveysSummaryAsync");

                if (res.Status == 0 && Registry != null)
                {
                    var downloadedSurveys = res.Surveys;
                    // Each stored version contributes its Survey, so one survey id can appear more
                    // than once; FirstOrDefault below flags only the first match in this list.
                    var current = (await Registry.GetAllVersionsAsync()).Items.Select(x => x.Survey).ToList();

                    foreach (var item in downloadedSurveys)
                    {
                        var surv = current.FirstOrDefault(c => c.Id == item.Id);
                        if (surv != null)
                        {
                            // Only calendar dates are compared, so a server copy changed later on
                            // the same day is not flagged. Surveys that exist only on the server
                            // are ignored, and this code only sets the flag, never clears it.
                            if (item.LastUpdated.Date > surv.LastUpdated.Date)
                            {
                                surv.IsOutDated = true;
                            }
                        }
                    }
                    await Registry.UpdateMultipleSurveys(current);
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
