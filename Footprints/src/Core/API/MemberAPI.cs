/*
 * Replaces a project's member list through a JSON PUT and returns the deserialized reply.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;
using Footprints.Payload.REST;
using Footprints.Payload;

namespace Footprints.Core.API
{
	public class MemberAPI
	{
		public async Task<MemberItem.Reply> UpdateMembersAsync( Guid projectId, string sessionId, List<MemberItem> members)
		{
			using (var client = HttpClientExtensions.Instance ()) {
				// {"sessionId"} inserts the literal text sessionId, so the query reads
				// sessionId=value, and projectId is written in the Guid's default hyphenated form.
				return await client.PutJsonAsync<MemberItem.Reply> ($"v2/member/{projectId}/update?{"sessionId"}={sessionId}", members).ConfigureAwait(false);
			}
		}
	}
}
