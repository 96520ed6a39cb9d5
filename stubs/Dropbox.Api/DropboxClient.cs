// Stand-in for Dropbox.Api's DropboxClient, its exceptions (ApiException<TError>, AuthException,
// BadInputException) and Auth.AuthError, written from the callers in 017 (DropboxFileService,
// DropboxStorageProvider). Each route is one HTTPS call to the Dropbox HTTP API (v2): arguments
// and results are JSON, errors come back as 400 (bad input, plain text), 401 (auth, JSON) or 409
// (route error, JSON with a tagged union under "error").
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dropbox.Api
{
    /// <summary>
    /// Client of one Dropbox account, authorised by an OAuth2 access token.
    /// </summary>
    public sealed class DropboxClient : IDisposable
    {
        private readonly DropboxTransport mTransport;

        public DropboxClient(string oauth2AccessToken)
        {
            if (String.IsNullOrEmpty(oauth2AccessToken))
                throw new ArgumentNullException(nameof(oauth2AccessToken));

            mTransport = new DropboxTransport(oauth2AccessToken);
            Files = new Files.FilesUserRoutes(mTransport);
            Sharing = new Sharing.SharingUserRoutes(mTransport);
        }

        public Files.FilesUserRoutes Files { get; }

        public Sharing.SharingUserRoutes Sharing { get; }

        public void Dispose()
        {
            mTransport.Dispose();
        }
    }

    /// <summary>
    /// A route failed with an error of the route's own kind (HTTP 409).
    /// </summary>
    public class ApiException<TError> : Exception
    {
        public ApiException(TError errorResponse, string message)
            : base(message)
        {
            ErrorResponse = errorResponse;
        }

        public TError ErrorResponse { get; }
    }

    /// <summary>
    /// The access token was refused (HTTP 401).
    /// </summary>
    public class AuthException : Exception
    {
        public AuthException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The request was malformed (HTTP 400); the message is the server's text.
    /// </summary>
    public class BadInputException : Exception
    {
        public BadInputException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Any other failed HTTP status (rate limit, server error).
    /// </summary>
    public class HttpException : Exception
    {
        public HttpException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A tagged union read from the API's JSON: ".tag" names the case, the case's value (if any)
    /// lies under the property of the same name.
    /// </summary>
    public abstract class Union
    {
        internal string Tag { get; private set; }

        internal JToken Json { get; private set; }

        internal static TUnion Read<TUnion>(JToken json) where TUnion : Union, new()
        {
            var union = new TUnion();
            union.Json = json ?? JValue.CreateNull();
            union.Tag = json?.Type == JTokenType.String ? (string)json : (string)json?[".tag"];
            return union;
        }

        internal bool Is(string tag)
        {
            return Tag == tag;
        }

        internal JToken Value(string tag)
        {
            return Is(tag) ? Json[tag] : null;
        }
    }

    /// <summary>
    /// Sends the routes to the API and turns failures into the exceptions above.
    /// </summary>
    internal sealed class DropboxTransport : IDisposable
    {
        private const string RpcUrl = "https://api.dropboxapi.com/2/";
        private const string ContentUrl = "https://content.dropboxapi.com/2/";

        private static readonly JsonSerializerSettings HeaderJsonSettings = new JsonSerializerSettings
        {
            // HTTP headers carry ASCII only.
            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,
        };

        private readonly HttpClient mHttpClient = new HttpClient();

        public DropboxTransport(string accessToken)
        {
            mHttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }

        /// <summary>
        /// A route with JSON argument and JSON result.
        /// </summary>
        public async Task<JToken> RpcAsync<TError>(string route, JObject arg) where TError : Union, new()
        {
            var content = new StringContent(arg.ToString(Formatting.None), Encoding.UTF8, "application/json");
            using (var response = await mHttpClient.PostAsync(RpcUrl + route, content).ConfigureAwait(false))
            {
                await ThrowIfFailedAsync<TError>(response).ConfigureAwait(false);
                return ParseJson(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }

        /// <summary>
        /// A route that sends the body as file content; the argument travels in a header.
        /// </summary>
        public async Task<JToken> UploadAsync<TError>(string route, JObject arg, Stream body) where TError : Union, new()
        {
            var request = new HttpRequestMessage(HttpMethod.Post, ContentUrl + route);
            request.Headers.Add("Dropbox-API-Arg", JsonConvert.SerializeObject(arg, HeaderJsonSettings));
            request.Content = new StreamContent(body ?? new MemoryStream());
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

            using (request)
            using (var response = await mHttpClient.SendAsync(request).ConfigureAwait(false))
            {
                await ThrowIfFailedAsync<TError>(response).ConfigureAwait(false);
                return ParseJson(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }

        /// <summary>
        /// A route that answers with file content; its JSON result travels in a header. The
        /// response stays open until the caller disposes it.
        /// </summary>
        public async Task<HttpResponseMessage> DownloadAsync<TError>(string route, JObject arg) where TError : Union, new()
        {
            var request = new HttpRequestMessage(HttpMethod.Post, ContentUrl + route);
            request.Headers.Add("Dropbox-API-Arg", JsonConvert.SerializeObject(arg, HeaderJsonSettings));

            var response = await mHttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            try
            {
                await ThrowIfFailedAsync<TError>(response).ConfigureAwait(false);
            }
            catch
            {
                response.Dispose();
                throw;
            }
            return response;
        }

        public void Dispose()
        {
            mHttpClient.Dispose();
        }

        internal static JToken ParseJson(string text)
        {
            return String.IsNullOrWhiteSpace(text) ? JValue.CreateNull() : JToken.Parse(text);
        }

        private static async Task ThrowIfFailedAsync<TError>(HttpResponseMessage response) where TError : Union, new()
        {
            if (response.IsSuccessStatusCode)
                return;

            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            switch ((int)response.StatusCode)
            {
                case 400:
                    throw new BadInputException(text);
                case 401:
                {
                    var json = TryParseJson(text);
                    throw new AuthException((string)json?["error_summary"] ?? text);
                }
                case 409:
                {
                    var json = TryParseJson(text);
                    throw new ApiException<TError>(Union.Read<TError>(json?["error"]), (string)json?["error_summary"] ?? text);
                }
                default:
                    throw new HttpException(String.Format("Dropbox answered {0} {1}: {2}", (int)response.StatusCode, response.ReasonPhrase, text));
            }
        }

        private static JToken TryParseJson(string text)
        {
            try
            {
                return ParseJson(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}

namespace Dropbox.Api.Auth
{
    /// <summary>
    /// Why the access token was refused.
    /// </summary>
    public sealed class AuthError : Union
    {
        public bool IsInvalidAccessToken
        {
            get { return Is("invalid_access_token"); }
        }
    }
}
