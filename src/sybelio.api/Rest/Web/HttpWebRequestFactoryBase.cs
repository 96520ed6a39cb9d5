/*
 * Builds configured IWebRequest objects for GET, POST, PUT and DELETE on top of four abstract Core
 * methods that a subclass implements to create the concrete request. Every public path first gets
 * a request from a Core method and then calls the OnRequestCreated hook. Only after that do the
 * verb-specific overloads assign Method, a body and ContentLength. POST with an object body is
 * left entirely to the subclass's Core method, while PUT with an object body is serialized here
 * with Json.NET as UTF-8. Stream overloads attach the caller's stream unread and take its Length
 * as ContentLength.
 */
using System.IO;
using System.Text;

using sybelio.api.Rest.Utility;
using sybelio.api.Rest.Web.JSON;

using Newtonsoft.Json;

namespace sybelio.api.Rest.Web
{
    public abstract class HttpWebRequestFactoryBase
    {
        protected abstract IWebRequest CreateRequestCore(string url);
        protected abstract IWebRequest CreateRequestCore(string url, ParameterCollection parameters);
        protected abstract IWebRequest CreatePostRequestCore(string url, object body);
        protected abstract IWebRequest CreatePostRequestCore(string url, object body, ParameterCollection parameters);

        /// <summary>
        /// Shared entry point for the verb helpers: the subclass creates the request and then the
        /// hook runs, so the hook sees the request before the callers below assign Method or a
        /// body.
        /// </summary>
        public IWebRequest CreateRequest(string url)
        {
            var request = CreateRequestCore(url);

            this.OnRequestCreated(request);

            return request;
        }
        public IWebRequest CreateRequest(string url, ParameterCollection parameters)
        {
            var request = CreateRequestCore(url, parameters);

            this.OnRequestCreated(request);

            return request;
        }

        public IWebRequest CreateGetRequest(string url)
        {
            var request = CreateRequest(url);

            request.Method = "GET";

            return request;
        }
        public IWebRequest CreateGetRequest(string url, ParameterCollection parameters)
        {
            var request = CreateRequest(url, parameters);

            request.Method = "GET";

            return request;
        }

        /// <summary>
        /// A body-less POST gets ContentLength 0 explicitly; the stream overloads reuse this method
        /// and then overwrite that length with the stream's.
        /// </summary>
        public IWebRequest CreatePostRequest(string url)
        {
            var request = CreateRequest(url);

            request.Method = "POST";
            request.ContentLength = 0;

            return request;
        }
        public IWebRequest CreatePostRequest(string url, ParameterCollection parameters)
        {
            var request = CreateRequest(url, parameters);

            request.Method = "POST";
            request.ContentLength = 0;

            return request;
        }

        /// <summary>
        /// Unlike the PUT object overloads, serialization, Method and body are all chosen by
        /// CreatePostRequestCore here; the hook runs after that, so it sees the finished POST.
        /// </summary>
        public IWebRequest CreatePostRequest(string url, object body)
        {
            var request = CreatePostRequestCore(url, body);

            this.OnRequestCreated(request);

            return request;
        }
        public IWebRequest CreatePostRequest(string url, object body, ParameterCollection parameters)
        {
            var request = CreatePostRequestCore(url, body, parameters);

            this.OnRequestCreated(request);

            return request;
        }
        /// <summary>
        /// Reading body.Length needs a stream that can report its length: a non-seekable stream
        /// throws NotSupportedException and a null stream throws NullReferenceException, in both
        /// cases after the request was already created and passed to the hook.
        /// </summary>
        public IWebRequest CreatePostRequest(string url, Stream body)
        {
            var request = this.CreatePostRequest(url);

            request.BodyStream = body;
            request.ContentLength = body.Length;

            return request;
        }
        public IWebRequest CreatePostRequest(string url, Stream body, ParameterCollection parameters)
        {
            var request = this.CreatePostRequest(url, parameters);

            request.BodyStream = body;
            request.ContentLength = body.Length;

            return request;
        }

        public IWebRequest CreatePutRequest(string url)
        {
            var request = CreateRequest(url);

            request.Method = "PUT";

            return request;
        }
        public IWebRequest CreatePutRequest(string url, ParameterCollection parameters)
        {
            var request = CreateRequest(url, parameters);

            request.Method = "PUT";

            return request;
        }

        /// <summary>
        /// Serializes before creating the request, so a serialization error creates no request and
        /// never reaches the hook. Example: new { a = 1 } becomes {"a":1}, which is 7 UTF-8 bytes,
        /// so ContentLength is 7.
        /// </summary>
        public IWebRequest CreatePutRequest(string url, object body)
        {
            string jsonContent = JsonConvert.SerializeObject(body);
            var request = this.CreatePutRequest(url);

            request.Body = Encoding.UTF8.GetBytes(jsonContent);
            request.ContentLength = request.Body.Length;

            return request;
        }
        public IWebRequest CreatePutRequest(string url, object body, ParameterCollection parameters)
        {
            string jsonContent = JsonConvert.SerializeObject(body);
            var request = this.CreatePutRequest(url, parameters);

            request.Body = Encoding.UTF8.GetBytes(jsonContent);
            request.ContentLength = request.Body.Length;

            return request;
        }
        public IWebRequest CreatePutRequest(string url, Stream body)
        {
            var request = this.CreatePutRequest(url);

            request.BodyStream = body;
            request.ContentLength = body.Length;

            return request;
        }
        public IWebRequest CreatePutRequest(string url, Stream body, ParameterCollection parameters)
        {
            var request = this.CreatePutRequest(url, parameters);

            request.BodyStream = body;
            request.ContentLength = body.Length;

            return request;
        }

        public IWebRequest CreateDeleteRequest(string url)
        {
            var request = CreateRequest(url);

            request.Method = "DELETE";

            return request;
        }
        public IWebRequest CreateDeleteRequest(string url, ParameterCollection parameters)
        {
            var request = CreateRequest(url, parameters);

            request.Method = "DELETE";

            return request;
        }

        /// <summary>
        /// Empty hook that subclasses may override; each public factory method triggers it exactly
        /// once, through CreateRequest or through one of the object-body POST overloads.
        /// </summary>
        protected virtual void OnRequestCreated(IWebRequest request) { }
    }
}
