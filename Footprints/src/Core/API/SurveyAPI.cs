/*
 * Wraps the survey endpoints: listing by project, by user or as a user summary, saving a survey,
 * and marking one as a draft. Each call opens and disposes its own client and reads a JSON reply,
 * with the session id sent in the query string.
 */
using System;
using System.Threading.Tasks;
using Footprints.Payload.REST;
using Footprints.Payload.REST.SurveyPayload;

namespace Footprints.Core.API
{
	/// <summary>
	/// Surveys as the user designs them; the session id travels in the query string.
	/// </summary>
	public class SurveyAPI
	{
		/// <summary>
		/// The project Guid is written into the path in its default text form.
		/// </summary>
		public async Task<ListReply> GetProjectSurveysAsync(string sessionId, Guid projectId)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.GetJsonAsync<ListReply>("v2/survey/project/" + projectId + "?sessionId=" + sessionId).ConfigureAwait(false);
			}
		}

		public async Task<ListReply> GetUserSurveysAsync(string sessionId, int userId)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.GetJsonAsync<ListReply>("v2/survey/user/" + userId + "?sessionId=" + sessionId).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Calls the separate summary path and returns a SurveySummaryReply, not the full survey
		/// list.
		/// </summary>
		public async Task<SurveySummaryReply> GetUserSurveysSummaryAsync(string sessionId, int userId)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.GetJsonAsync<SurveySummaryReply>("v2/survey/summary/user/" + userId + "?sessionId=" + sessionId).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// The whole survey is posted as the body to the update path.
		/// </summary>
		public async Task<Reply> UpdateSurveyAsync(string sessionId, Survey survey)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.PostJsonAsync<Reply>("v2/survey/update?sessionId=" + sessionId, survey).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// The survey id is sent twice, in the path and in the SetAsDraft body.
		/// </summary>
		public async Task<DraftReply> MarkSurveyAsDraftAsync(string sessionId, Guid surveyId)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				// ConfigureAwait(false) means code after the await may run off the calling thread.
				return await client.PostJsonAsync<DraftReply>("v2/survey/" + surveyId + "/draft?sessionId=" + sessionId, new SetAsDraft { SurveyId = surveyId }).ConfigureAwait(false);
			}
		}
	}
}
