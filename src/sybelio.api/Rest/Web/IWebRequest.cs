using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using sybelio.api.Rest.Utility;

namespace sybelio.api.Rest.Web
{
    /// <summary>
    /// Provides support for sending a http or https request, retrieving a response or error message if any occured.
    /// </summary>
    public interface IWebRequest
    {
        #region Properties

        /// <summary>
        /// Gets the url.
        /// </summary>
        string Url { get; }

        /// <summary>
        /// Gets or sets the method.
        /// </summary>
        string Method { get; set; }

        /// <summary>
        /// Gets or sets the type of the content.
        /// </summary>
        string ContentType { get; set; }

        /// <summary>
        /// Gets or sets the length of the content.
        /// </summary>
        long ContentLength { get; set; }

        /// <summary>
        /// Gets or sets the retries count.
        /// </summary>
        int RetriesCount { get; set; }

        /// <summary>
        /// Gets or sets the timeout.
        /// </summary>
        int Timeout { get; set; }

        /// <summary>
        /// Gets or sets the ignore SSL certificate checks.
        /// </summary>
        bool IgnoreSslCertificateChecks { get; set; }

        /// <summary>
        /// Gets or sets the proxy.
        /// </summary>
        IWebProxy Proxy { get; set; }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        ParameterCollection Parameters { get; }
        
        /// <summary>
        /// Gets the headers.
        /// </summary>
        /// <value>
        /// The headers.
        /// </value>
        WebHeaderCollection Headers { get; }

        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        /// <value>
        /// The body.
        /// </value>
        byte[] Body { get; set; }

        /// <summary>
        /// Gets or sets the body stream.
        /// </summary>
        /// <value>
        /// The body stream.
        /// </value>
        Stream BodyStream { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Sends this instance.
        /// </summary>
        void Send();

        /// <summary>
        /// Gets the response (as a WebResponse without converting/parsing).
        /// </summary>
        /// <returns></returns>
        /// <exception cref="TooManyAttemptsException">Thrown if the maximum number of attempts exceeds.</exception>
        WebResponse GetResponse();

        /// <summary>
        /// Gets the response and try to convert the Http content to an Object.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="TooManyAttemptsException">Thrown if the maximum number of attempts exceeds.</exception>
        /// <exception cref="InvalidJsonException">Thrown if the response is not a valid Json.</exception>
        /// <exception cref="System.Exception">Other unknown error occurred, see exception details.</exception>
        object GetResponseObject();

        /// <summary>
        /// Gets the response as a typed object.
        /// </summary>
        /// <typeparam name="TResponse">The type of the response.</typeparam>
        /// <returns></returns>
        /// <exception cref="TooManyAttemptsException">Thrown if the maximum number of attempts exceeds.</exception>
        /// <exception cref="InvalidJsonException">Thrown if the response is not a valid Json.</exception>
        /// <exception cref="System.Exception">Other unknown error occurred, see exception details.</exception>
        TResponse GetResponse<TResponse>();

        /// <summary>
        /// Gets the response as a string.
        /// </summary>
        /// <returns>Response as string.</returns>
        /// <exception cref="TooManyAttemptsException">Thrown if the maximum number of attempts exceeds.</exception>
        string GetResponseText();

        /// <summary>
        /// Async counterparts below mirror the synchronous methods above and are expected to throw
        /// the same exceptions through the returned task.
        /// </summary>
        Task SendAsync();

        /// <summary>
        /// Returns the raw WebResponse, which the caller owns and should dispose to free the
        /// connection.
        /// </summary>
        Task<WebResponse> GetResponseAsync();

        /// <summary>
        /// Untyped result, as with GetResponseObject; callers must cast it themselves.
        /// </summary>
        Task<object> GetResponseObjectAsync();

        /// <summary>
        /// Typed form of GetResponseAsync; a response that is not valid Json surfaces as a faulted
        /// task.
        /// </summary>
        Task<TResponse> GetResponseAsync<TResponse>();

        /// <summary>
        /// Reads the whole body as text, so it suits small responses more than file downloads.
        /// </summary>
        Task<string> GetResponseTextAsync();

        #endregion
    }
}
