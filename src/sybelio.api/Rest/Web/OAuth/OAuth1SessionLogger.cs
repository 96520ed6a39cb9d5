/*
 * Logs in by POSTing a JSON username/password body, signed with an OAuth Authorization header
 * generated for the same URL, and turns the ampersand-separated reply into an AccessToken. Only a
 * WebException becomes a failed result, carrying a status and, when it can be read, the server's
 * error body. Any other exception, including a reply that GetToken cannot split, reaches the
 * caller.
 */
using System;
using System.IO;
using System.Net;

namespace sybelio.api.Rest.Web.OAuth
{
    public static class OAuth1SessionLogger
    {
        public static OAuth1SessionLoggerResult Login(string url, UserCredentials userCredentials)
        {
            OAuth1SessionLoggerResult result = null;

            try
            {
                var body = new
                {
                    username = userCredentials.Username,
                    password = userCredentials.Password
                };

                var request = JSON.HttpWebRequestFactoryJSON.Instance
                    .CreatePostRequestWithAuthorization(url,
                                                        OAuthUtility.GenerateAuthorizationHeader(url, HttpMethodType.Post),
                                                        body);

                // 30 seconds converted to milliseconds gives 30000.
                request.Timeout = (int)TimeSpan.FromSeconds(30).TotalMilliseconds;

                string getOAuthLoginResult = request.GetResponseText();

                result = OAuth1SessionLoggerResult.Successful(GetToken(getOAuthLoginResult));
            }
            catch (WebException webException)
            {
                OAuth1SessionLoginStatus errorStatusCode = OAuth1SessionLoginStatus.Failed;
                string detailedError = null;

                var response = webException.Response as HttpWebResponse;

                // Only a 401 reply counts as bad credentials; other failures, including ones with
                // no response, stay as Failed.
                if (response != null && response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    errorStatusCode = OAuth1SessionLoginStatus.InvalidCredentials;
                }

                // Response can be null, for example after a timeout or a connection failure; the
                // resulting NullReferenceException is swallowed by the catch below and
                // detailedError stays null.
                try
                {
                    using (var responseStream = webException.Response.GetResponseStream())
                    using (var reader = new StreamReader(responseStream))
                    {
                        detailedError = reader.ReadToEnd();
                    }
                }
                catch (Exception)
                {
                    // unable to get detailed error message ignore it.
                }

                result = OAuth1SessionLoggerResult.Failed(errorStatusCode, detailedError);
            }

            return result;
        }

        /// <summary>
        /// Reads by position, not by key: the first pair's value becomes the token and the second
        /// pair's value the secret. Example: oauth_token=abc&amp;oauth_token_secret=xyz yields
        /// token abc and secret xyz. Values are not percent-decoded, and a value that contains '='
        /// keeps only the text before that sign.
        /// </summary>
        private static AccessToken GetToken(string response)
        {
            var items = response.Split('&');

            var tokenParts = items[0].Split('=');
            var secretParts = items[1].Split('=');
            
            return new AccessToken(tokenParts[1], secretParts[1]);
        }
    }
}
