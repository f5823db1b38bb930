/*
 * Wraps the task endpoints: listing by project or user, reading one task with its media, saving,
 * and uploading media. Each call opens and disposes its own client and parses a JSON reply, with
 * the session id in the query string.
 */
using System;
using System.Threading.Tasks;
using Footprints.Payload.REST;

namespace Footprints.Core.API
{
	/// <summary>
	/// Tasks and their media; the session id travels in the query string.
	/// </summary>
	public class TaskAPI
	{
		/// <summary>
		/// The project Guid goes into the path in its default text form.
		/// </summary>
		public async Task<TaskItem.ListReply> GetProjectTasksAsync(string sessionId, Guid projectId)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.GetJsonAsync<TaskItem.ListReply>("v2/task/project/" + projectId + "?sessionId=" + sessionId).ConfigureAwait(false);
			}
		}

		public async Task<TaskItem.ListReply> GetUserTasksAsync(string sessionId, int userId)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.GetJsonAsync<TaskItem.ListReply>("v2/task/user/" + userId + "?sessionId=" + sessionId).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Reads one task through its own path. The reply type is the same TaskItem.Reply returned
		/// by saves.
		/// </summary>
		public async Task<TaskItem.Reply> GetTaskWithMediaAsync(string sessionId, Guid taskId)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.GetJsonAsync<TaskItem.Reply>("v2/task/" + taskId + "?sessionId=" + sessionId).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// The whole task is posted as the body.
		/// </summary>
		public async Task<TaskItem.Reply> UpdateTaskAsync(string sessionId, TaskItem task)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.PostJsonAsync<TaskItem.Reply>("v2/task/update?sessionId=" + sessionId, task).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Unlike the other APIs' media uploads, this one parses the reply into a TaskItem.Reply
		/// instead of returning the raw response. The task id comes from the media.
		/// </summary>
		public async Task<TaskItem.Reply> UploadMediaAsync(string sessionId, TaskMedia media)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.PostJsonAsync<TaskItem.Reply>("v2/task/" + media.TaskId + "/media?sessionId=" + sessionId, media).ConfigureAwait(false);
			}
		}
	}
}
