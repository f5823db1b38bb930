/*
 * Wraps the v2/identity endpoints: registration, authentication, password reset, the community and
 * active user lists, and the community flag. Each method creates its own client with the default
 * base address and disposes it once its request completes, so calls share no state. A 401 from any
 * endpoint surfaces as UnauthorizedAccessException. ConfigureAwait(false) lets each continuation
 * run off the caller's synchronization context.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using Footprints.Payload.REST;
using Footprints.Payload;

namespace Footprints.Core.API
{
	public class IdentityAPI
	{
		/// <summary>
		/// Registers a request account.
		/// </summary>
		/// <returns>The async.</returns>
		/// <param name="registration">Registration.</param>
		public async Task<Registration.Reply> RegisterAsync( Registration registration )
		{
			using (var client = HttpClientExtensions.Instance())
			{
				// Unlike the community and active-user calls, no session id is sent.
				return await client.PostJsonAsync<Registration.Reply> ("v2/identity/requestaccount", registration ).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Gets the community users async.
		/// </summary>
		/// <returns>The community users async.</returns>
		/// <param name="sessionId">Session identifier.</param>
		public async Task<List<User>> GetCommunityUsersAsync( string sessionId )
		{
			using (var client = HttpClientExtensions.Instance())
			{
				// The sessionId is concatenated without URL escaping, and a null sessionId yields
				// an empty query value.
				return await client.GetJsonAsync<List<User>>("v2/identity/community?sessionId="+sessionId).ConfigureAwait(false);
			}
		}

		public async Task<List<User>> GetActiveUsersAsync(string sessionId)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.GetJsonAsync<List<User>>("v2/identity/active?sessionId="+sessionId).ConfigureAwait(false);
			}
		}
			

		/// <summary>
		/// Sets the community flag async.
		/// </summary>
		/// <returns>The community flag async.</returns>
		/// <param name="updateUser">Update user.</param>
		public async Task<UpdateUserCommunityFlag.Reply> SetCommunityFlagAsync( UpdateUserCommunityFlag updateUser, string sessionId )
		{
			using (var client = HttpClientExtensions.Instance())
			{
				// The session id travels in the query string, while the flag update is the JSON
				// body.
				return await client.PostJsonAsync<UpdateUserCommunityFlag.Reply>("v2/identity/updateCommunityFlag?sessionId="+sessionId, updateUser).ConfigureAwait(false);
			}
		}

		public async Task<ResetPassword.Reply> ResetPasswordAsync(ResetPassword resetPassword)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				return await client.PostJsonAsync<ResetPassword.Reply>("v2/identity/resetpassword", resetPassword).ConfigureAwait(false);
			}
		}

		public async Task<Login.Reply> AuthenticateAsync(Login login)
		{
			using (var client = HttpClientExtensions.Instance())
			{
				// The Login object is posted as JSON, and the reply body is deserialized into
				// Login.Reply.
				return await client.PostJsonAsync<Login.Reply>("v2/identity/authenticate", login).ConfigureAwait(false);
			}
		}
	}
}
