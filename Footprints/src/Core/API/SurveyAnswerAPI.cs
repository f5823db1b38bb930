/*
 * Wraps the survey answer endpoints: listing answers for a survey or for one user, saving,
 * approving, changing an interview id and uploading answer media. Each call opens and disposes its
 * own client. Except for UploadMediaAsync, the payload or ids come first and the session id last.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Footprints.Payload.REST;

namespace Footprints.Core.API
{
	/// <summary>
	/// Conducted surveys (answers), their approval and media; the payload comes first and the
	/// session id last.
	/// </summary>
	public class SurveyAnswerAPI
	{
		/// <summary>
		/// Lists every answer to the survey. The survey Guid is written into the path.
		/// </summary>
		public async Task<SurveyAnswer.ListReply> GetSurveyAnswersAsync(Guid surveyId, string sessionId)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.GetJsonAsync<SurveyAnswer.ListReply>("v2/surveyanswer/" + surveyId + "?sessionId=" + sessionId).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Narrows the list to the answers of one user by adding the user id to the path.
		/// </summary>
		public async Task<SurveyAnswer.ListReply> GetSurveyAnswersByUserAsync(Guid surveyId, int userId, string sessionId)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.GetJsonAsync<SurveyAnswer.ListReply>("v2/surveyanswer/" + surveyId + "/user/" + userId + "?sessionId=" + sessionId).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Posts the whole answer as the body. The reply comes back as a SurveyAnswer.Reply.
		/// </summary>
		public async Task<SurveyAnswer.Reply> UpdateSurveyAnswerAsync(SurveyAnswer answer, string sessionId)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.PostJsonAsync<SurveyAnswer.Reply>("v2/surveyanswer/update?sessionId=" + sessionId, answer).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// The approval payload is posted as is, and the server's ApproveReply is returned.
		/// </summary>
		public async Task<SurveyAnswer.ApproveReply> ApproveSurveyAnswerAsync(SurveyAnswer.Approve approve, string sessionId)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.PostJsonAsync<SurveyAnswer.ApproveReply>("v2/surveyanswer/approve?sessionId=" + sessionId, approve).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Posts to the interviewid path with its own reply type, UpdateSurveyAnswerId.Reply.
		/// </summary>
		public async Task<UpdateSurveyAnswerId.Reply> UpdateInterviewIdAsync(UpdateSurveyAnswerId update, string sessionId)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.PostJsonAsync<UpdateSurveyAnswerId.Reply>("v2/surveyanswer/interviewid?sessionId=" + sessionId, update).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Breaks the class's argument order by taking the session id first. It returns the raw
		/// response, so the caller must check the status itself.
		/// </summary>
		public async Task<HttpResponseMessage> UploadMediaAsync(string sessionId, QuestionAnswerMedia media)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.PostJsonForResponseAsync("v2/surveyanswer/media?sessionId=" + sessionId, media).ConfigureAwait(false);
			}
		}
	}
}
