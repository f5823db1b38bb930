/*
 * Implements ICurrentUserInfo by reading the static MainApplication.CurrentUser, which counts as
 * logged in whenever it is non-null.
 */
using Footprints.Payload.REST;
using Footprints.Core;

namespace Footprints.Android
{
	public class CurrentUserInfo : ICurrentUserInfo
	{
		public bool IsLoggedIn 
		{ 
			get { return MainApplication.CurrentUser != null; }
		}
			
		public User User 
		{ 
			// Returns null rather than throwing when no user is logged in.
			get { return MainApplication.CurrentUser?.User; } 
		}
	}
}
