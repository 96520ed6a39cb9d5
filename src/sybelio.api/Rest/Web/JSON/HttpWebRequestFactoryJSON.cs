/*
 * Produces HttpWebRequestJSON requests whose ContentType is always application/json by filling in
 * the base factory's Core methods. It also adds POST helpers that take a prebuilt JSON string,
 * optionally with an Authorization header. Object bodies are serialized with Json.NET and encoded
 * as UTF-8 bytes before they are handed to the request constructor.
 */
using System.Text;

using Newtonsoft.Json;

namespace sybelio.api.Rest.Web.JSON
{
    public class HttpWebRequestFactoryJSON : HttpWebRequestFactoryBase, IWebRequestFactory
    {
        /// <summary>
        /// Shared instance used directly by callers; neither this class nor its base declares
        /// fields, so sharing it carries no state from one request to the next.
        /// </summary>
        public static readonly HttpWebRequestFactoryJSON Instance = new HttpWebRequestFactoryJSON();

        /// <summary>
        /// The string is encoded exactly as given and is not checked to be valid JSON.
        /// </summary>
        public IWebRequest CreatePostRequestWithJsonBody(string url, string jsonBody)
        {
            var request = CreatePostRequestWithJsonBodyCore(url, jsonBody);

            this.OnRequestCreated(request);

            return request;
        }

        public IWebRequest CreatePostRequestWithJsonBodyAndAuthorization(string url, string authorizationHeaderValue, string jsonBody)
        {
            var request = this.CreatePostRequestWithJsonBodyAndAuthorizationCore(url, authorizationHeaderValue, jsonBody);

            this.OnRequestCreated(request);

            return request;
        }

        protected override IWebRequest CreateRequestCore(string url)
        {
            return new HttpWebRequestJSON(url)
            {
                ContentType = "application/json"
            };
        }
        protected override IWebRequest CreateRequestCore(string url, sybelio.api.Rest.Utility.ParameterCollection parameters)
        {
            return new HttpWebRequestJSON(url, parameters)
            {
                ContentType = "application/json"
            };
        }

        protected override IWebRequest CreatePostRequestCore(string url, object body)
        {
            string jsonContent = JsonConvert.SerializeObject(body);

            return this.CreatePostRequestWithJsonBodyCore(url, jsonContent);
        }
        /// <summary>
        /// Builds the request inline, since CreatePostRequestWithJsonBodyCore takes no parameters;
        /// the result still gets the same ContentType and the POST method.
        /// </summary>
        protected override IWebRequest CreatePostRequestCore(string url, object body, sybelio.api.Rest.Utility.ParameterCollection parameters)
        {
            string jsonContent = JsonConvert.SerializeObject(body);

            return new HttpWebRequestJSON(url,
                                          Encoding.UTF8.GetBytes(jsonContent),
                                          parameters)
            {
                ContentType = "application/json",
                Method = "POST"
            };
        }

        protected IWebRequest CreatePostRequestWithJsonBodyCore(string url, string jsonBody)
        {
            return new HttpWebRequestJSON(url, Encoding.UTF8.GetBytes(jsonBody))
            {
                ContentType = "application/json",
                Method = "POST"
            };
        }
        /// <summary>
        /// The header is set here, before the public wrapper calls OnRequestCreated, so an
        /// overriding hook already sees it.
        /// </summary>
        protected IWebRequest CreatePostRequestWithJsonBodyAndAuthorizationCore(string url, string authorizationHeaderValue, string jsonBody)
        {
            var request = new HttpWebRequestJSON(url, Encoding.UTF8.GetBytes(jsonBody))
            {
                ContentType = "application/json",
                Method = "POST"
            };

            request.SetAuthorizationHeader(authorizationHeaderValue);

            return request;
        }
    }
}
