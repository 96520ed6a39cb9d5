/*
 * Runs the OAuth 1.0 token exchange. GetRequestToken obtains an unauthorized request token,
 * GetUserAuthorizationURL builds the page the user visits with it, and GetAccessToken trades the
 * request token plus the user's verifier for an access token. Both token calls sign an
 * Authorization header through OAuthUtility, send it with HttpWebRequest using the caller's method
 * and optional proxy, and wrap the reply in OAuthResponse to read its body. From the parsed reply,
 * oauth_token and oauth_token_secret are percent-decoded into the token, and every other parameter
 * is passed along as an extra.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

using sybelio.api.Extensions;
using sybelio.api.Rest.Utility;

namespace sybelio.api.Rest.Web.OAuth
{
    public static class OAuthAuthorizationService
    {
        /// <summary>
        /// Convenience overload that passes a null proxy, so the request keeps WebRequest's default
        /// proxy settings.
        /// </summary>
        public static TokenResponse GetRequestToken(Consumer consumer,
                                                    string requestTokenUrl,
                                                    string realm,
                                                    HttpMethodType type)
        {
            return GetRequestToken(consumer,
                                   requestTokenUrl,
                                   realm,
                                   type,
                                   null);
        }

        public static TokenResponse GetRequestToken(Consumer consumer,
                                                    string requestTokenUrl,
                                                    string realm,
                                                    HttpMethodType type,
                                                    WebProxy proxy)
        {
            // get unauthorized request token
            string authorization =
                OAuthUtility.GenerateAuthorizationHeader(realm,
                                                         requestTokenUrl,
                                                         type,
                                                         consumer,
                                                         null,
                                                         null,
                                                         new Parameter[0]);

            // The request goes out with the same method type that the signature uses.
            var request = WebRequest.Create(requestTokenUrl) as HttpWebRequest;
            // Example: HttpMethodType.Post turns into POST; the verb text comes from the enum
            // member's name, uppercased.
            request.Method = type.ToString().ToUpperInvariant();
            request.Headers["Authorization"] = authorization;

            if (proxy != null)
            {
                request.Proxy = proxy;
            }

            // GetResponse throws WebException for error statuses, and that exception reaches the
            // caller; if the cast to HttpWebResponse gives null, OAuthResponse throws
            // OAuthAccessException instead. Disposing the wrapper releases the HTTP response.
            using (var response = new OAuthResponse(request.GetResponse() as HttpWebResponse))
            {
                List<Parameter> parameters =
                    response.ResponseText.ParseParameters();

                // Example: a reply carrying oauth_token, oauth_token_secret and
                // oauth_callback_confirmed builds the token from the first two and leaves
                // oauth_callback_confirmed as the only extra parameter.
                var requestToken =
                    new RequestToken(parameters.Find(p => p.Key == "oauth_token")
                                               .Value.OAuthPercentDecode(),
                                     parameters.Find(p => p.Key == "oauth_token_secret")
                                               .Value.OAuthPercentDecode());

                // Deferred LINQ query over the parsed list; this method does not run it, so it is
                // evaluated whenever the TokenResponse or its user enumerates it.
                IEnumerable<Parameter> extraParameters =
                    from p in parameters
                    where p.Key != "oauth_token" && p.Key != "oauth_token_secret"
                    select p;

                return new TokenResponse(requestToken, extraParameters);
            }
        }

        /// <summary>
        /// Appends the token as it is, without escaping, after a literal ?oauth_token=. Example:
        /// /authorize with token abc gives /authorize?oauth_token=abc.
        /// </summary>
        public static string GetUserAuthorizationURL(string url, RequestToken rToken)
        {
            return url + "?oauth_token=" + rToken.Token;
        }

        /// <summary>
        /// Convenience overload that passes a null proxy, leaving the request's default proxy in
        /// place.
        /// </summary>
        public static TokenResponse GetAccessToken(Consumer consumer,
                                                   string accessTokenUrl,
                                                   string realm,
                                                   RequestToken requestToken,
                                                   string verifier,
                                                   HttpMethodType type)
        {
            return GetAccessToken(consumer,
                                  accessTokenUrl,
                                  realm,
                                  requestToken,
                                  verifier,
                                  type,
                                  null);
        }

        /// <summary>
        /// Passes the request token and the verifier into the signed header, where GetRequestToken
        /// passes null for both.
        /// </summary>
        public static TokenResponse GetAccessToken(Consumer consumer,
                                                   string accessTokenUrl,
                                                   string realm,
                                                   RequestToken requestToken,
                                                   string verifier,
                                                   HttpMethodType type,
                                                   WebProxy proxy)
        {
            // get authorized access token
            string authorization = OAuthUtility.GenerateAuthorizationHeader(realm,
                                                                           accessTokenUrl,
                                                                           type,
                                                                           consumer,
                                                                           requestToken,
                                                                           verifier,
                                                                           new Parameter[0]);

            var request = WebRequest.Create(accessTokenUrl) as HttpWebRequest;
            request.Method = type.ToString().ToUpperInvariant();
            request.Headers["Authorization"] = authorization;
            // The form-urlencoded content type is set only here, not in GetRequestToken, and this
            // method writes no request body.
            request.ContentType = "application/x-www-form-urlencoded";

            if (proxy != null)
            {
                request.Proxy = proxy;
            }

            using (var response = new OAuthResponse(request.GetResponse() as HttpWebResponse))
            {
                List<Parameter> parameters = response.ResponseText.ParseParameters();

                // Both the token and the secret are percent-decoded, as in GetRequestToken.
                var accessToken =
                    new AccessToken(parameters.Find(p => p.Key == "oauth_token")
                                              .Value.OAuthPercentDecode(),
                                    parameters.Find(p => p.Key == "oauth_token_secret")
                                              .Value.OAuthPercentDecode());

                IEnumerable<Parameter> extraParameters =
                    from p in parameters
                    where p.Key != "oauth_token" && p.Key != "oauth_token_secret"
                    select p;

                // Returns the same TokenResponse shape as GetRequestToken, but holding an
                // AccessToken, with the remaining parameters as extras.
                return new TokenResponse(accessToken, extraParameters);
            }
        }
    }
}
