/*
 * The payload is a ProjectMedia read with default serializer settings. After the upload, the
 * project is loaded from ProjectRegistry by payload.ProjectId and saved back whole through
 * SaveNewOrUpdateAsync. A non-200 reply or a null Registry still gives a True result, just without
 * the local change. Exceptions are kept in Message and returned as False.
 */
using Footprints.Core.API;
using Footprints.Core.Projects;
using Footprints.Payload;
using Footprints.Payload.REST;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Footprints.Core.Offline
{
    /// <summary>
    /// Uploads project media and, on HTTP 200, marks the media on the local project as submitted.
    /// </summary>
    public class UploadProjectMediaExecutor : IExecutor
    {
        public PendingActionType Type { get; set; }

        /// <summary>
        /// Public field; when null, the upload still happens but the stored project is not touched.
        /// </summary>
        public ProjectRegistry Registry;
        public ExecutionMessage Message { get; set; }

        public UploadProjectMediaExecutor()
        {
            Type = PendingActionType.UploadProjectMedia;
        }

        public async Task<Result<ExecutionResult>> ExecuteAsync(PendingAction action, string sessionId)
        {
            try
            {
                ProjectMedia payload = JsonConvert.DeserializeObject<ProjectMedia>(action.Payload);

                var api = new ProjectAPI();
                HttpResponseMessage res = await api.UploadMediaAsync(sessionId, payload);

                Message = new ExecutionMessage($"Execute ProjectAPI.UploadMedia");

                if (res.StatusCode == System.Net.HttpStatusCode.OK && Registry != null)
                {
                    var projResult = await Registry.GetProjectAsync(payload.ProjectId);
                    // Only media the project still holds is marked: one deleted before the send
                    // stays deleted.
                    if (projResult.IsFound && projResult.Item.MediaList?.Any(c => c.Id == payload.Id) == true)
                    {
                        // The queued payload itself, flagged as submitted, is what goes to
                        // AddOrUpdateMedia, not the entry found in MediaList. The Any check above,
                        // with its == true, treats a null MediaList as no match.
                        payload.IsSubmitted = true;
                        projResult.Item.AddOrUpdateMedia(payload);
                        await Registry.SaveNewOrUpdateAsync(projResult.Item);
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
