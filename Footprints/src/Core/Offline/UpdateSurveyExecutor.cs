/*
 * Uploads a queued survey definition and, on success, marks the newest local version of that
 * survey as synchronized and no longer a draft. The registry groups versions by survey id: the
 * grouping is found from payload.Id, and its last listed version is loaded, changed and saved back
 * through UpdateAsync. Both catch branches build the same False result and store the exception in
 * Message.
 */
using Footprints.Core.API;
using Footprints.Core.Surveys;
using Footprints.Payload;
using Footprints.Payload.REST;
using SurveyPayload = Footprints.Payload.REST.SurveyPayload;
using Survey = Footprints.Payload.REST.Survey;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Footprints.Core.Offline
{
    public class UpdateSurveyExecutor : IExecutor
    {
        public PendingActionType Type { get; set; }
        public ExecutionMessage Message { get; set; }

        public SurveyRegistry Registry { get; set; }

        public UpdateSurveyExecutor()
        {
            Type = PendingActionType.UpdateSurvey;
        }

        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {
            try
            {
                Survey payload = JsonConvert.DeserializeObject<Survey>(action.Payload,HttpClientExtensions.Settings);

                var api = new SurveyAPI();
                SurveyPayload.Reply res = await api.UpdateSurveyAsync(sessionId, payload);

                Message = new ExecutionMessage($"Execute SurveyAPI.UpdateSurvey");
                if (res.Status == 0 && Registry != null)
                {
                    // payload.Id is nullable; .Value throws when it is missing, which ends as
                    // False after the server call has already run.
                    var grpResult = await Registry.GetGroupingAsync(payload.Id.Value);
                    if (grpResult.IsFound && grpResult.Item.Versions.Any())
                    {
                        // Only the last entry in Versions is changed; the Any() check above keeps
                        // Last() from throwing on an empty list.
                        var versionId = grpResult.Item.Versions.Last().VersionId;
                        var versionResult = await Registry.GetVersionAsync(versionId);

                        if (versionResult.IsFound)
                        {
                            versionResult.Item.Survey.IsSynchronized = true;
                            versionResult.Item.Survey.IsDraft = false;
                            // LastSubmitted is taken from the device clock in UTC, not from the
                            // server reply.
                            versionResult.Item.LastSubmitted = DateTime.UtcNow;

                            await Registry.UpdateAsync(versionResult.Item.VersionId, versionResult.Item.Survey,true);
                        }
                    }
                }

                return Result<ExecutionResult>.True(new ExecutionResult(action.Id, Message));
            }
            catch (UnauthorizedAccessException unEx)
            {
                Message = new ExecutionMessage(unEx);
                return Result<ExecutionResult>.False(unEx);
            }
            catch (Exception ex)
            {
                Message = new ExecutionMessage(ex);
                return Result<ExecutionResult>.False(ex);
            }
        }
    }
}
