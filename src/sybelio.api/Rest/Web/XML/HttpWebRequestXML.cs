using System.IO;
using System.Threading.Tasks;
using sybelio.api.Rest.Utility;
using sybelio.api.Rest.Web.XML.Serialization;

namespace sybelio.api.Rest.Web.XML
{
    /// <summary>
    /// Every read method returns null or the type's default when the reply text is null or empty,
    /// and parses XML otherwise.
    /// </summary>
    public class HttpWebRequestXML : HttpWebRequestBase
    {
        /// <summary>
        /// Create a new HTTP request which consumes XML responses
        /// </summary>
        /// <param name="url">URL of the API method</param>
        public HttpWebRequestXML(string url) : base (url)
        {}

        /// <summary>
        /// Create a new HTTP request which consumes XML responses
        /// </summary>
        /// <param name="url">URL of the API method</param>
        /// <param name="parameters">A collection of additional parameters for the request</param>
        public HttpWebRequestXML(string url, ParameterCollection parameters) : base (url, parameters)
        {}

        /// <summary>
        /// Create a new HTTP request which consumes XML responses
        /// </summary>
        /// <param name="url">URL of the API method</param>
        /// <param name="body">The body of the request as a byte array</param>
        public HttpWebRequestXML(string url, byte[] body) : base (url, body)
        {}

        /// <summary>
        /// Create a new HTTP request which consumes XML responses
        /// </summary>
        /// <param name="url">URL of the API method</param>
        /// <param name="body">The body of the request as a byte array</param>
        /// <param name="parameters">A collection of additional parameters for the request</param>
        public HttpWebRequestXML(string url, byte[] body, ParameterCollection parameters) : base (url, parameters)
        {
            // This overload passes only url and parameters to the base constructor, so the body
            // and its length are set here.
            Body = body;
            // body must not be null, because its Length is read here. ContentLength is the byte
            // count, so a 512-byte body gives 512.
            ContentLength = body.Length;
        }

        /// <summary>
        /// Create a new HTTP request which consumes XML responses
        /// </summary>
        /// <param name="url">URL of the API method</param>
        /// <param name="bodyStream">The body of the request as a .NET stream</param>
        public HttpWebRequestXML(string url, Stream bodyStream) : base (url, bodyStream)
        {}

        /// <summary>
        /// Create a new HTTP request which consumes XML responses
        /// </summary>
        /// <param name="url">URL of the API method</param>
        /// <param name="bodyStream">The body of the request as a .NET stream</param>
        /// <param name="parameters">A collection of additional parameters for the request</param>
        public HttpWebRequestXML(string url, Stream bodyStream, ParameterCollection parameters) : base (url, bodyStream, parameters)
        {}

        /// <summary>
        /// Send the request and get response deserialized into an object.
        /// </summary>
        /// <returns>An object containing the deserialized response</returns>
        public override object GetResponseObject()
        {
            string responseText = GetResponseText();
            // A null or empty reply never reaches the deserializer.
            if (string.IsNullOrEmpty(responseText))
            {
                return null;
            }

            // Deserialize the XML response to object.
            return XmlWebRequestSerializer.DeserializeObject(responseText);
        }

        /// <summary>
        /// Send the request and get response deserialized into a strongly typed object.
        /// </summary>
        /// <typeparam name="TResponse">The class type to deserialize the response into</typeparam>
        /// <returns>A strongly typed object containing the deserialized response</returns>
        public override TResponse GetResponse<TResponse>()
        {
            string responseText = GetResponseText();
            if (string.IsNullOrEmpty(responseText))
            {
                // For a value type this is its default, such as 0 for int, so an empty reply looks
                // the same as a real zero.
                return default(TResponse);
            }

            // Deserialize the XML response to object.
            return XmlWebRequestSerializer.DeserializeObject<TResponse>(responseText);   
        }

        public override async Task<object> GetResponseObjectAsync()
        {
            // ConfigureAwait(false) runs the rest without the caller's synchronization context, so
            // a caller that blocks on this task from a UI context does not deadlock.
            string responseText = await GetResponseTextAsync().ConfigureAwait(false);
            if (string.IsNullOrEmpty(responseText))
            {
                return null;
            }

            // Deserialize the XML response to object.
            return XmlWebRequestSerializer.DeserializeObject(responseText);
        }

        public override async Task<TResponse> GetResponseAsync<TResponse>()
        {
            // The continuation does not return to the caller's context, as in
            // GetResponseObjectAsync.
            string responseText = await GetResponseTextAsync().ConfigureAwait(false);
            if (string.IsNullOrEmpty(responseText))
            {
                return default(TResponse);
            }

            // Deserialize the XML response to object.
            return XmlWebRequestSerializer.DeserializeObject<TResponse>(responseText);      
        }
    }
}
