/*
 * Holds the session query-parameter name and the base address shared by REST calls.
 */
namespace Footprints.Core.API
{ 
	public class ApiConfig
	{
		public const string SESSION_ID = "sessionId";

		public static string BaseUrl = @"https://survey-data.example/";
    }
}
