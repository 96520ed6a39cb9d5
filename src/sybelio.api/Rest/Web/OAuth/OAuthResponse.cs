/*
 * Wraps an HttpWebResponse by reading its whole body into ResponseText at construction and copying
 * its metadata into read-only properties. It keeps the response itself so that Dispose can release
 * it. The body can also be viewed as XML through XElement, which is parsed on first use and then
 * cached. Construction is internal, and all three constructors end in the one that does the work.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Linq;

namespace sybelio.api.Rest.Web.OAuth
{
    public class OAuthResponse : IDisposable
    {
        private HttpWebResponse _response;

        private XElement _xElement;

        /// <summary>
        /// Chains to a retry count of 0 and then to isSuccess true, so responses built this way
        /// always report success.
        /// </summary>
        internal OAuthResponse(HttpWebResponse response) : this(response, 0)
        { }

        internal OAuthResponse(HttpWebResponse response, int retryCount)
            : this(response, true, retryCount)
        { }

        internal OAuthResponse(HttpWebResponse response,
                               bool isSuccess,
                               int retryCount)
        {
            // Assigned before the null check; with a null response the constructor throws
            // OAuthAccessException and no object is returned.
            IsSuccess = isSuccess;

            if (response == null)
            {
                throw new OAuthAccessException("Response is Null");
            }

            _response = response;

            using (Stream responseStream = response.GetResponseStream())
            {
                // Uses StreamReader's default UTF-8 decoding with byte-order-mark detection; the
                // response's CharacterSet is not consulted.
                using (var reader = new StreamReader(responseStream))
                {
                    ResponseText = reader.ReadToEnd();
                }
            }

            ContentEncoding = _response.ContentEncoding;
            CharacterSet = _response.CharacterSet;
            ContentLength = _response.ContentLength;
            ContentType = _response.ContentType;
            Cookies = _response.Cookies;
            Headers = _response.Headers;
            IsFromCache = _response.IsFromCache;
            IsMutuallyAuthenticated = _response.IsMutuallyAuthenticated;
            LastModified = _response.LastModified;
            Method = _response.Method;
            ProtocolVersion = _response.ProtocolVersion;
            ResponseUri = _response.ResponseUri;
            Server = _response.Server;
            StatusCode = _response.StatusCode;
            StatusDescription = _response.StatusDescription;
        }

        public bool IsSuccess { get; private set; }

        public string ResponseText { get; private set; }

        public string GetResponseText()
        {
            return this.ResponseText;
        }

        /// <summary>
        /// XElement.Parse throws XmlException on a non-XML body, such as a form-encoded token
        /// reply; a failed parse is not cached, so each access tries again.
        /// </summary>
        public XElement XElement
        {
            get
            {
                if (_xElement == null)
                {
                    _xElement = XElement.Parse(ResponseText);
                }

                return _xElement;
            }
        }

        public XElement GetXElement()
        {
            return this.XElement;
        }

        #region HttpWebResponse Members

        public string ContentEncoding { get; private set; }

        public string CharacterSet { get; private set; }

        public long ContentLength { get; private set; }

        public string ContentType { get; private set; }

        public CookieCollection Cookies { get; private set; }

        public WebHeaderCollection Headers { get; private set; }

        public bool IsFromCache { get; private set; }

        public bool IsMutuallyAuthenticated { get; private set; }

        public DateTime LastModified { get; private set; }

        public string Method { get; private set; }

        public Version ProtocolVersion { get; private set; }

        public Uri ResponseUri { get; private set; }

        public string Server { get; private set; }

        public HttpStatusCode StatusCode { get; private set; }

        public string StatusDescription { get; private set; }

        #endregion

        #region Dispose

        /// <summary>
        /// ResponseText and StatusCode stay readable after Dispose, because they were captured in
        /// the constructor.
        /// </summary>
        public void Dispose()
        {
            if (_response != null)
            {
                ((IDisposable)_response).Dispose();
            }
        }

        #endregion

    }
}
