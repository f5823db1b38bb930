/*
 * Wraps the project endpoints as relative paths with JSON replies. Every call opens its own client
 * from HttpClientExtensions.Instance and disposes it when the reply has been read.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Footprints.Payload.REST;

namespace Footprints.Core.API
{
	/// <summary>
	/// Projects and their media; the session id travels in the query string.
	/// </summary>
	public class ProjectAPI
	{
		/// <summary>
		/// The session id is appended to the query string without escaping.
		/// </summary>
		public async Task<ProjectItem.ListReply> GetUserProjectsAsync(string sessionId, int userId)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.GetJsonAsync<ProjectItem.ListReply>("v2/project/user/" + userId + "?sessionId=" + sessionId).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// The only call here sent without a session id.
		/// </summary>
		public async Task<ProjectItem.ListReply> GetAllProjectsAsync()
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.GetJsonAsync<ProjectItem.ListReply>("v2/project").ConfigureAwait(false);
			}
		}

		public async Task<ProjectItem.Reply> UpdateProjectAsync(string sessionId, ProjectItem project)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.PostJsonAsync<ProjectItem.Reply>("v2/project/update?sessionId=" + sessionId, project).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Returns the raw response rather than a parsed reply, so the caller must check its
		/// status. The project id comes from the media itself.
		/// </summary>
		public async Task<HttpResponseMessage> UploadMediaAsync(string sessionId, ProjectMedia media)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				// ConfigureAwait(false) lets the method resume off the calling context, so callers
				// must not touch views directly after awaiting it.
				return await client.PostJsonForResponseAsync("v2/project/" + media.ProjectId + "/media?sessionId=" + sessionId, media).ConfigureAwait(false);
			}
		}
	}
}
