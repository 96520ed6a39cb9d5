/*
 * Builds and sends HTTP requests through HttpWebRequest, with retries on transport failures, for
 * callers that set a URL, query parameters, headers and an optional body given as a byte array or
 * a stream. Each send goes through GetResponse or GetResponseAsync, which build a fresh request on
 * every attempt via CreateRequest and then write the body. Text reading and fire-and-forget
 * sending are layered on top of those two methods. Derived classes supply the typed response
 * methods. Property values are read at send time, so changes made between sends take effect on the
 * next attempt.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Security;
using System.Threading.Tasks;
using sybelio.api.Rest.Utility;

namespace sybelio.api.Rest.Web
{
    public abstract class HttpWebRequestBase : IWebRequest
    {
        public string Method { get; set; }
        public string Url { get; private set; }
        public string ContentType { get; set; }
        public long ContentLength { get; set; }
        public byte[] Body { get; set; }
        public Stream BodyStream { get; set; }
        public int RetriesCount { get; set; }
        public int Timeout { get; set; }
        public bool IgnoreSslCertificateChecks { get; set; }
        public bool ResetStreamPositionBeforeSend { get; set; }
        public IWebProxy Proxy { get; set; }
        public ParameterCollection Parameters { get; private set; }
        public WebHeaderCollection Headers { get; private set; }

        public HttpWebRequestBase(string url) 
            : this(url, new ParameterCollection()) { }

        /// <summary>
        /// Every other constructor chains here, so these defaults apply to all of them: method GET,
        /// no proxy, and a ContentLength of -1, which stands for unknown length.
        /// </summary>
        public HttpWebRequestBase(string url, ParameterCollection parameters)
        {
            Url = url;
            Method = "GET";
            RetriesCount = WebRequesDefaultSettings.DefaultRetriesCount;
            Timeout = WebRequesDefaultSettings.DefaultTimeoutCount;
            ResetStreamPositionBeforeSend = WebRequesDefaultSettings.ResetStreamPositionBeforeSend;
            Parameters = parameters;
            Headers = new WebHeaderCollection();
            Proxy = null;
            // -1 is the sentinel checked by CreateRequest and SetRequestContentLengthIfNecessary;
            // while it stays negative, no length is put on the request until a body is written.
            ContentLength = -1;
        }

        public HttpWebRequestBase(string url, byte[] body) 
            : this(url, body, new ParameterCollection()) { }

        /// <summary>
        /// Takes the length from the array right away, so the later length check in
        /// SetRequestContentLengthIfNecessary does nothing unless the caller sets ContentLength
        /// back below zero.
        /// </summary>
        public HttpWebRequestBase(string url, byte[] body, ParameterCollection parameters) : this(url, parameters)
        {
            Body = body;
            ContentLength = body.Length;
        }

        public HttpWebRequestBase(string url, Stream bodyStream) 
            : this(url, bodyStream, new ParameterCollection()) { }

        /// <summary>
        /// Reads Length from the stream, so the constructor throws for a stream that cannot report
        /// its length.
        /// </summary>
        public HttpWebRequestBase(string url, Stream bodyStream, ParameterCollection parameters) : this(url, parameters)
        {
            BodyStream = bodyStream;
            ContentLength = bodyStream.Length;
        }

        /// <summary>
        /// Disposes the response at once; only the side effect of issuing the request, with its
        /// retries and exceptions, is kept.
        /// </summary>
        public void Send()
        {
            using(var response = GetResponse())
            {   }
        }

        /// <summary>
        /// Attempts run from 1 to RetriesCount. With RetriesCount = 3, a Timeout on attempts 1 and
        /// 2 leads to another try, and a failure on attempt 3 is rethrown. With RetriesCount of 0
        /// or less, no request is made and null is returned.
        /// </summary>
        public WebResponse GetResponse()
        {
            WebResponse response = null;
            for (int i = 1; i <= RetriesCount; i++)
            {
                // A new HttpWebRequest, with its URL and body, is built for each attempt rather
                // than reusing the previous one.
                var request = InitializeWebRequest();
                try
                {
                    response = request.GetResponse();
                }
                catch(WebException ex)
                {
                    // Non-retryable statuses, such as an HTTP error response reported as
                    // ProtocolError, are rethrown on the first attempt; other exception types are
                    // not caught at all.
                    if (i == RetriesCount || !CanRetryForException(ex))
                        throw;
                    continue;
                }
                break;
            }

            return response;
        }

        /// <summary>
        /// Disposes the response, its stream and the reader together, so the returned string is all
        /// that remains.
        /// </summary>
        public string GetResponseText()
        {
            var result = string.Empty;

            using (var response = GetResponse())
            using (var responseStream = response.GetResponseStream())
            using(var reader = new StreamReader(responseStream))
                result = reader.ReadToEnd();

            return result;
        }

        /// <summary>
        /// Typed and object results are left to derived classes, which may build on GetResponseText
        /// or GetResponseTextAsync.
        /// </summary>
        public abstract object GetResponseObject();
        public abstract TResponse GetResponse<TResponse>();
        public abstract Task<object> GetResponseObjectAsync();
        public abstract Task<TResponse> GetResponseAsync<TResponse>();

        public async Task SendAsync()
        {
            using (await GetResponseAsync().ConfigureAwait(false))
            { }
        }

        /// <summary>
        /// Mirrors GetResponse step for step, including the retry rules and the null result when
        /// RetriesCount is not positive.
        /// </summary>
        public async Task<WebResponse> GetResponseAsync()
        {
            WebResponse response = null;
            for (int i = 1; i <= RetriesCount; i++)
            {
                var request = await InitializeWebRequestAsync().ConfigureAwait(false);
                try
                {
                    response = await request.GetResponseAsync()
                        .ConfigureAwait(false);
                }
                catch (WebException ex)
                {
                    if (i == RetriesCount || !CanRetryForException(ex))
                        throw;
                    continue;
                }
                break;
            }

            return response;
        }

        public async Task<string> GetResponseTextAsync()
        {
            var result = string.Empty;

            using (var response = await GetResponseAsync().ConfigureAwait(false))
            using (var responseStream = response.GetResponseStream())
            using (var reader = new StreamReader(responseStream))
                result = await reader.ReadToEndAsync().ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Body takes precedence: if both Body and BodyStream are set, only the byte array is sent.
        /// </summary>
        private HttpWebRequest InitializeWebRequest()
        {
            var request = CreateRequest();
            if (Body != null)
                SetBodyFromByteArray(request);
            else if (BodyStream != null)
                SetBodyFromStream(request);
            return request;
        }

        private async Task<HttpWebRequest> InitializeWebRequestAsync()
        {
            var request = CreateRequest();
            if (Body != null)
                await SetBodyFromByteArrayAsync(request).ConfigureAwait(false);
            else if (BodyStream != null)
                await SetBodyFromStreamAsync(request).ConfigureAwait(false);
            return request;
        }

        /// <summary>
        /// Each property is copied onto the new request here, so the Headers collection and Proxy
        /// object are handed to every attempt.
        /// </summary>
        private HttpWebRequest CreateRequest()
        {
            var url = String.Format("{0}{1}", Url, BuildArgs());
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Proxy = Proxy;
            request.Method = Method;
            request.Headers = Headers;
            request.Timeout = Timeout;
            request.ContentType = ContentType;
            // Leaves the request's own default length when the length is still unknown; the body
            // writers may fill it in later.
            if (ContentLength > -1) request.ContentLength = ContentLength;
            if(IgnoreSslCertificateChecks)
                request.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => true;
            return request;
        }

        /// <summary>
        /// Joins parameters in collection order with no encoding. For example, a=1 and b=x give
        /// "?a=1&amp;b=x=". The trailing "&amp;" appended after the last pair is removed by the
        /// Remove call.
        /// </summary>
        private string BuildArgs()
        {
            if (Parameters.Count == 0)
                return string.Empty;

            var builder = new StringBuilder("?");
            foreach (var param in Parameters)
                builder.AppendFormat("{0}={1}&", param.Key, param.Value);
            builder.Remove(builder.Length - 1, 1);
            return builder.ToString();
        }

        private void SetBodyFromByteArray(HttpWebRequest request)
        {
            SetRequestContentLengthIfNecessary(request, Body.Length);
            using (var requestStream = request.GetRequestStream())
                requestStream.Write(Body, 0, Body.Length);
        }

        private void SetBodyFromStream(HttpWebRequest request)
        {
            // The rewind must come before reading Length and copying, because a retry finds the
            // stream already read to its end by the previous attempt.
            TryResetStreamPositionOrThrow(BodyStream);
            SetRequestContentLengthIfNecessary(request, BodyStream.Length);
            using (var requestStream = request.GetRequestStream())
            {
                BodyStream.CopyTo(requestStream);
            }
        }

        /// <summary>
        /// The async body writers follow the same steps as their sync counterparts, awaiting only
        /// the stream acquisition and the write.
        /// </summary>
        private async Task SetBodyFromByteArrayAsync(HttpWebRequest request)
        {
            SetRequestContentLengthIfNecessary(request, Body.Length);
            using (var requestStream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                await requestStream.WriteAsync(Body, 0, Body.Length).ConfigureAwait(false);
        }

        private async Task SetBodyFromStreamAsync(HttpWebRequest request)
        {
            TryResetStreamPositionOrThrow(BodyStream);
            SetRequestContentLengthIfNecessary(request, BodyStream.Length);
            using (var requestStream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                await BodyStream.CopyToAsync(requestStream).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the measured length back into ContentLength, so later attempts see it as known
        /// and CreateRequest sets it directly.
        /// </summary>
        private void SetRequestContentLengthIfNecessary(HttpWebRequest request, long length)
        {
            if (ContentLength < 0)
            {
                ContentLength = length;
                request.ContentLength = ContentLength;
            }
        }

        /// <summary>
        /// Lists transport-level failures, including timeouts, connect and send failures, closed
        /// connections, cancellation and DNS failures, as worth another attempt. Server responses
        /// are not in the list.
        /// </summary>
        private bool CanRetryForException(WebException ex)
        {
            return ex.Status == WebExceptionStatus.Timeout || 
                ex.Status == WebExceptionStatus.SendFailure || 
                ex.Status == WebExceptionStatus.ConnectFailure ||
                ex.Status == WebExceptionStatus.ConnectionClosed ||
                ex.Status == WebExceptionStatus.RequestCanceled ||
                ex.Status == WebExceptionStatus.KeepAliveFailure ||
                ex.Status == WebExceptionStatus.NameResolutionFailure ||
                ex.Status == WebExceptionStatus.UnknownError;
        }

        /// <summary>
        /// A stream already at position 0 passes untouched even when it is not seekable. When
        /// ResetStreamPositionBeforeSend is false, the stream is copied from wherever its position
        /// currently is.
        /// </summary>
        private void TryResetStreamPositionOrThrow(Stream stream)
        {
            if (ResetStreamPositionBeforeSend && stream.Position != 0)
            {
                if (stream.CanSeek)
                    stream.Position = 0;
                else
                    throw new InvalidOperationException("Cannot operate on stream that is not seekable and is not at beginning");
            }
        }
    }
}
