/*
 * Sends a survey answer's segment locations to the server and lists the survey answer ids the
 * server already holds. Each call uses its own client, which is disposed afterwards.
 */
using Footprints.Core.API;
using Footprints.Payload.REST;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Footprints.Core.CrossPlatform.API
{
    public class SegmentLocationAPI
    {
        public async Task<SurveyAnswerLocations.Reply> UpdateSurveyAnswerLocationsAsync(SurveyAnswerLocations locations, string sessionId)
        {
            using (var client = HttpClientExtensions.Instance())
            {
                var url = string.Format(@"v2/SegementLocation/Update/{0}?{1}={2}", locations.SurveyAnswerId, ApiConfig.SESSION_ID, sessionId);
                // The locations object is the JSON body, and its SurveyAnswerId also goes in the
                // path. ConfigureAwait(false) lets the rest of the method resume without returning
                // to the caller's synchronization context.
                var reply = await client.PostJsonAsync<SurveyAnswerLocations.Reply>(url, locations).ConfigureAwait(false);
                return reply;
            }
        }

        public async Task<List<System.Guid>> GetExistingSurveyAnswersAsync(string sessionId)
        {
            using (var client = HttpClientExtensions.Instance())
            {
                return await client.GetJsonAsync<List<System.Guid>>("v2/SegementLocation/Existing?sessionId=" + sessionId);
            }

        }
    }


}
