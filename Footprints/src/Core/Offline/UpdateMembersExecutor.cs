/*
 * Replays a queued member-list update for one project. The member list comes from the JSON
 * payload, read with default settings. The project id travels separately, as a string in the
 * action's ExtraValues under the key ProjectId.
 */
using Footprints.Core.API;
using Footprints.Payload;
using Footprints.Payload.REST;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;

namespace Footprints.Core.Offline
{
    public class UpdateMembersExecutor : IExecutor
    {
        public PendingActionType Type { get; set; }
        public ExecutionMessage Message { get; set; }

        public UpdateMembersExecutor()
        {
            Type = PendingActionType.UpdateMembers;
        }

        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {
            try
            {
                List<MemberItem> payload = JsonConvert.DeserializeObject<List<MemberItem>>(action.Payload);

                var api = new MemberAPI();
                // If ExtraValues is null or has no ProjectId entry, extraVal is null and new Guid
                // below throws; a string that is not a Guid throws as well, and either case ends
                // as a False result. With duplicate keys, Find takes the first.
                var extraVal = action.ExtraValues?.Find(x => x.Item1 == "ProjectId")?.Item2;

                await api.UpdateMembersAsync(new Guid(extraVal), sessionId, payload);

                Message = new ExecutionMessage($"Execute MemberAPI.UpdateMembers");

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
