/*
 * Adds an extension that reads the current token string from the request service's
 * AccessTokenData.
 */
using sybelio.api.Rest.Data;
using sybelio.api.Rest.Utility;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
	internal static class IRequestServiceExtensions
	{

		public static string AccessToken(this IRequestService requestService)
		{
			return requestService.AccessTokenData.Token;
		}

	}
}
