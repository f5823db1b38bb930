/*
 * Wraps three question-bank REST calls: fetching the bank, submitting a question, and marking a
 * bank as used. Each call gets its own client that is disposed when the call ends, and each passes
 * the session id as a query parameter.
 */
using System;
using System.Threading.Tasks;

using Footprints.Payload;
using Footprints.Payload.REST;
using Footprints.Core.API;


namespace Footprints.Core.CrossPlatform.API
{
	public class QuestionBankAPI
    {
		public async Task<QuestionBankReply> GetQuestionBankAsync(string sessionId)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.GetJsonAsync<QuestionBankReply>("v2/questionbank?sessionId=" + sessionId);
			}
		}

		public async Task<SubmitQuestionBankReply> SubmitQuestionAsync(string sessionId, Guid questionId)
		{
            // Posts with no body. The question id goes in the path and the session id in the
            // query, under the same parameter name the fetch call writes out literally.
            var url = string.Format(@"v2/questionbank/submit/{0}?{1}={2}", questionId, ApiConfig.SESSION_ID, sessionId);
            using (var client = HttpClientExtensions.Instance())
            {
                var reply = await client.PostJsonAsync<SubmitQuestionBankReply>(url, null);
                return reply;
            }
        }

        public async Task<QuestionBankUsageReply> UseQuestionBankAsync(string sessionId, Guid questionBankId)
        {
			var url = string.Format(@"v2/questionbank/{0}/Used?{1}={2}", questionBankId, ApiConfig.SESSION_ID, sessionId);
			using (var client = HttpClientExtensions.Instance())
			{
				var reply = await client.PostJsonAsync<QuestionBankUsageReply>(url, null);

				return reply;
			}
        }
    }
		
}
