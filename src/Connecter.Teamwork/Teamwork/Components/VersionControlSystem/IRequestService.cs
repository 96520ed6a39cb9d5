/*
 * Contract for running storage API calls with an access token and optional handling of failed HTTP
 * status codes.
 */
using Connecter.Authentication;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    interface IRequestService
    {
        AccessTokenData AccessTokenData { get; }
        string GetBearerTokenAuthHeaderValue();

        /// <summary>
        /// onError defaults to null; when given, it turns an HttpStatusCode into a
        /// HandleErrorResult.
        /// </summary>
        Task MakeRequestAsync(
            Func<Task> asyncAction,
            Func<HttpStatusCode, HandleErrorResult> onError = null);

        Task<TResult> MakeRequestAsync<TResult>(
            Func<Task<TResult>> asyncAction,
            Func<HttpStatusCode, HandleErrorResult<TResult>> onError = null);
    }
}
