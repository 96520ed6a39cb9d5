/*
 * Request type whose response helpers read the reply as text through the base class and turn it
 * into objects with Json.NET. A null or empty body returns null or default at once and is never
 * passed to the deserializer. Each synchronous helper has an async twin that awaits
 * GetResponseTextAsync with ConfigureAwait(false), so its continuation does not return to the
 * caller's synchronization context.
 */
using Newtonsoft.Json;

using System;
using System.IO;
using System.Threading.Tasks;

namespace sybelio.api.Rest.Web.JSON
{
    public class HttpWebRequestJSON : HttpWebRequestBase
    {
        public HttpWebRequestJSON(string url)
            : base(url)
        {
        }

        public HttpWebRequestJSON(string url, sybelio.api.Rest.Utility.ParameterCollection parameters)
            : base(url, parameters)
        {
        }

        public HttpWebRequestJSON(string url, byte[] body)
            : base(url, body)
        {
        }

        /// <summary>
        /// Goes through the parameters-only base constructor and then sets Body and ContentLength
        /// itself; a null body throws NullReferenceException on body.Length.
        /// </summary>
        public HttpWebRequestJSON(string url, byte[] body, sybelio.api.Rest.Utility.ParameterCollection parameters)
            : base(url, parameters)
        {
            Body = body;
            ContentLength = body.Length;
        }

        public HttpWebRequestJSON(string url, Stream bodyStream)
            : base(url, bodyStream)
        {
        }

        public HttpWebRequestJSON(string url, Stream bodyStream, sybelio.api.Rest.Utility.ParameterCollection parameters)
            : base(url, bodyStream, parameters)
        {
        }

        /// <summary>
        /// Without a target type, Json.NET returns its own token objects, such as JObject for a
        /// JSON object or JArray for an array.
        /// </summary>
        public override object GetResponseObject()
        {
            string responseText = GetResponseText();
            return string.IsNullOrEmpty(responseText) ? null : JsonConvert.DeserializeObject(responseText);
        }

        /// <summary>
        /// An empty reply yields default(TResponse): null for reference types, 0 for an int and
        /// false for a bool.
        /// </summary>
        public override TResponse GetResponse<TResponse>()
        {
            string responseText = GetResponseText();
            return string.IsNullOrEmpty(responseText) ? default(TResponse) : JsonConvert.DeserializeObject<TResponse>(responseText);
        }

        public override async Task<object> GetResponseObjectAsync()
        {
            string responseText = await GetResponseTextAsync().ConfigureAwait(false);
            return string.IsNullOrEmpty(responseText) ? null : JsonConvert.DeserializeObject(responseText);
        }

        public override async Task<TResponse> GetResponseAsync<TResponse>()
        {
            string responseText = await GetResponseTextAsync().ConfigureAwait(false);
            return string.IsNullOrEmpty(responseText) ? default(TResponse) : JsonConvert.DeserializeObject<TResponse>(responseText);
        }

        /// <summary>
        /// The argument only supplies the anonymous type to fill; its property values are not used
        /// as fallbacks.
        /// </summary>
        public TAnonymous GetResponse<TAnonymous>(TAnonymous anonymousType)
        {
            string responseText = GetResponseText();
            return string.IsNullOrEmpty(responseText) ? default(TAnonymous) : JsonConvert.DeserializeAnonymousType<TAnonymous>(responseText, anonymousType);
        }

        public async Task<TAnonymous> GetResponseAsync<TAnonymous>(TAnonymous anonymousType)
        {
            string responseText = await GetResponseTextAsync().ConfigureAwait(false);
            return string.IsNullOrEmpty(responseText) ? default(TAnonymous) : JsonConvert.DeserializeAnonymousType<TAnonymous>(responseText, anonymousType);
        }
    }
}
