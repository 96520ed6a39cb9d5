/*
 * Declares factory methods that produce IWebRequest objects: one group per HTTP verb (GET, POST,
 * PUT, DELETE) plus CreateRequest, whose name names no verb. Each method has an overload that also
 * takes a ParameterCollection. POST and PUT also accept a body, either as an object or as a
 * Stream; IWebRequest itself offers both Body bytes and BodyStream.
 */
using System.IO;
using sybelio.api.Rest.Utility;

namespace sybelio.api.Rest.Web
{
    /// <summary>
    /// Provides the support for creating <see cref="IWebRequest"/> objects with different parameters and methods.
    /// </summary>
    public interface IWebRequestFactory
    {
        /// <summary>
        /// The name sets no verb, and IWebRequest.Method has a setter, so callers can still set the
        /// method on the returned request.
        /// </summary>
        IWebRequest CreateRequest(string url);

        IWebRequest CreateRequest(string url, ParameterCollection parameters);

        IWebRequest CreateGetRequest(string url);

        IWebRequest CreateGetRequest(string url, ParameterCollection parameters);

        IWebRequest CreatePostRequest(string url);

        IWebRequest CreatePostRequest(string url, ParameterCollection parameters);

        /// <summary>
        /// The object body overloads leave turning the object into content to the implementation;
        /// the Stream overloads take content already in stream form.
        /// </summary>
        IWebRequest CreatePostRequest(string url, object body);

        IWebRequest CreatePostRequest(string url, object body, ParameterCollection parameters);

        IWebRequest CreatePostRequest(string url, Stream body);

        IWebRequest CreatePostRequest(string url, Stream body, ParameterCollection parameters);

        IWebRequest CreatePutRequest(string url);

        IWebRequest CreatePutRequest(string url, ParameterCollection parameters);

        IWebRequest CreatePutRequest(string url, object body);

        IWebRequest CreatePutRequest(string url, object body, ParameterCollection parameters);

        IWebRequest CreatePutRequest(string url, Stream body);

        IWebRequest CreatePutRequest(string url, Stream body, ParameterCollection parameters);

        /// <summary>
        /// Like GET, DELETE takes no body argument.
        /// </summary>
        IWebRequest CreateDeleteRequest(string url);

        IWebRequest CreateDeleteRequest(string url, ParameterCollection parameters);
    }
}
