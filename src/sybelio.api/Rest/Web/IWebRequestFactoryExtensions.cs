/*
 * Wraps IWebRequestFactory with overloads that build requests for each HTTP verb, optionally with
 * an Authorization header, and return them without sending them. Parameter arrays are wrapped into
 * a ParameterCollection and forwarded to the matching factory overload. Each authorized variant
 * creates the request first and then calls SetAuthorizationHeader on it. Authorized PUT requests
 * that carry a body, and all PATCH requests, are produced by the POST paths, which attach the
 * body; only the Method string is then overwritten, so any settings the POST path made stay in
 * place. Callers still send the request themselves, for instance with the Send helpers on
 * IWebRequest.
 */
using System.IO;
using sybelio.api.Rest.Utility;

namespace sybelio.api.Rest.Web
{
    public static class IWebRequestFactoryExtensions
    {
        #region Request Creation Extensions
        public static IWebRequest CreateRequest(
            this IWebRequestFactory factory,
            string url,
            params Parameter[] parameters)
        {
            // With no parameters the params array is empty, not null, before it is wrapped.
            return factory.CreateRequest(url, new ParameterCollection(parameters));
        }

        #region GET Requests

        public static IWebRequest CreateGetRequest(
            this IWebRequestFactory factory,
            string url,
            params Parameter[] parameters)
        {
            return factory.CreateGetRequest(url, new ParameterCollection(parameters));
        }

        public static IWebRequest CreateGetRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue)
        {
            // The request is built first and the header is set afterwards, so the factory never
            // sees the authorization value.
            var request = factory.CreateGetRequest(url);
            request.SetAuthorizationHeader(authorizationHeaderValue);
            return request;
        }

        public static IWebRequest CreateGetRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            ParameterCollection parameters)
        {
            // Parameters and header are independent: the collection goes to the factory, and the
            // header is set on the resulting request.
            var request = factory.CreateGetRequest(url, parameters);
            request.SetAuthorizationHeader(authorizationHeaderValue);
            return request;
        }

        public static IWebRequest CreateGetRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            params Parameter[] parameters)
        {
            // Delegates to the ParameterCollection overload above, which performs the
            // create-then-authorize steps.
            return factory.CreateGetRequestWithAuthorization
                (url, authorizationHeaderValue, new ParameterCollection(parameters));
        }

        #endregion

        #region POST Requests

        public static IWebRequest CreatePostRequest(
            this IWebRequestFactory factory,
            string url,
            object body,
            params Parameter[] parameters)
        {
            return factory.CreatePostRequest(url, body, new ParameterCollection(parameters));
        }

        /// <summary>
        /// Object bodies and Stream bodies go to separate factory overloads; a Stream argument
        /// binds here rather than to the object overload because Stream is the more specific type.
        /// </summary>
        public static IWebRequest CreatePostRequest(
            this IWebRequestFactory factory,
            string url,
            Stream body,
            params Parameter[] parameters)
        {
            return factory.CreatePostRequest(url, body, new ParameterCollection(parameters));
        }

        public static IWebRequest CreatePostRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue)
        {
            // Only the URL is passed to the factory, and nothing besides the header is set
            // afterwards.
            var request = factory.CreatePostRequest(url);
            request.SetAuthorizationHeader(authorizationHeaderValue);
            return request;
        }

        public static IWebRequest CreatePostRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            params Parameter[] parameters)
        {
            // No body-less authorized POST overload in this class takes a ParameterCollection, so
            // the array is wrapped inline here.
            var request = factory.CreatePostRequest(url, new ParameterCollection(parameters));
            request.SetAuthorizationHeader(authorizationHeaderValue);
            return request;
        }

        public static IWebRequest CreatePostRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            object body)
        {
            // With only an object body, the factory decides how the body is written; this method
            // adds nothing but the header.
            var request = factory.CreatePostRequest(url, body);
            request.SetAuthorizationHeader(authorizationHeaderValue);
            return request;
        }

        public static IWebRequest CreatePostRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            object body,
            params Parameter[] parameters)
        {
            // Forwards to the object-body overload that takes a ParameterCollection, where the
            // factory call and the header step happen for this shape.
            return factory.CreatePostRequestWithAuthorization
                (url, authorizationHeaderValue, body, new ParameterCollection(parameters));
        }

        public static IWebRequest CreatePostRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            object body,
            ParameterCollection parameters)
        {
            // This is where object bodies with parameters end up; the object-body PUT and PATCH
            // variants that take parameters all arrive here.
            var request = factory.CreatePostRequest(url, body, parameters);
            request.SetAuthorizationHeader(authorizationHeaderValue);
            return request;
        }

        public static IWebRequest CreatePostRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            Stream body)
        {
            var request = factory.CreatePostRequest(url, body);
            request.SetAuthorizationHeader(authorizationHeaderValue);
            return request;
        }

        public static IWebRequest CreatePostRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            Stream body,
            params Parameter[] parameters)
        {
            // Same pattern as the object-body variant, ending in the Stream overload that takes a
            // ParameterCollection.
            return factory.CreatePostRequestWithAuthorization
                (url, authorizationHeaderValue, body, new ParameterCollection(parameters));
        }

        public static IWebRequest CreatePostRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            Stream body,
            ParameterCollection parameters)
        {
            // This is where Stream bodies with parameters end up; the Stream PUT and PATCH
            // variants with parameters all arrive here.
            var request = factory.CreatePostRequest(url, body, parameters);
            request.SetAuthorizationHeader(authorizationHeaderValue);
            return request;
        }

        #endregion

        #region PUT Requests

        /// <summary>
        /// Unauthorized PUT goes straight to the factory's own PUT overloads, unlike the authorized
        /// PUT variants below that carry a body, which reuse the POST paths.
        /// </summary>
        public static IWebRequest CreatePutRequest(
            this IWebRequestFactory factory,
            string url,
            object body,
            params Parameter[] parameters)
        {
            return factory.CreatePutRequest(url, body, new ParameterCollection(parameters));
        }

        public static IWebRequest CreatePutRequest(
            this IWebRequestFactory factory,
            string url,
            Stream body,
            params Parameter[] parameters)
        {
            return factory.CreatePutRequest(url, body, new ParameterCollection(parameters));
        }

        public static IWebRequest CreatePutRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue)
        {
            // Without a body, the generic CreateRequest is used and the verb is set by hand, so
            // whatever method the factory assigned is overwritten with PUT.
            var request = factory.CreateRequest(url);
            request.Method = "PUT";
            request.SetAuthorizationHeader(authorizationHeaderValue);
            return request;
        }

        public static IWebRequest CreatePutRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            ParameterCollection parameters)
        {
            // Same as above, with the parameters passed to the generic factory overload before the
            // verb changes to PUT.
            var request = factory.CreateRequest(url, parameters);
            request.Method = "PUT";
            request.SetAuthorizationHeader(authorizationHeaderValue);
            return request;
        }

        public static IWebRequest CreatePutRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            object body)
        {
            // The request is built completely as an authorized POST, with body and header, and
            // only then is the verb replaced, so PUT and POST carry the body the same way. An
            // object argument resolves to the object overload; the Stream variants below resolve
            // to the Stream overloads.
            var request = factory.CreatePostRequestWithAuthorization(url, authorizationHeaderValue, body);
            request.Method = "PUT";
            return request;
        }

        public static IWebRequest CreatePutRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            object body,
            ParameterCollection parameters)
        {
            var request = factory.CreatePostRequestWithAuthorization
                             (url, authorizationHeaderValue, body, parameters);
            request.Method = "PUT";
            return request;
        }

        public static IWebRequest CreatePutRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            object body,
            params Parameter[] parameters)
        {
            // The array is wrapped here and handed to the object-body overload that takes a
            // ParameterCollection.
            var request = factory.CreatePostRequestWithAuthorization
                             (url, authorizationHeaderValue, body, new ParameterCollection(parameters));
            request.Method = "PUT";
            return request;
        }

        public static IWebRequest CreatePutRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            Stream body)
        {
            // A Stream argument selects the Stream overload of the authorized POST builder,
            // because Stream is more specific than object.
            var request = factory.CreatePostRequestWithAuthorization(url, authorizationHeaderValue, body);
            request.Method = "PUT";
            return request;
        }

        public static IWebRequest CreatePutRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            Stream body,
            ParameterCollection parameters)
        {
            var request = factory.CreatePostRequestWithAuthorization
                             (url, authorizationHeaderValue, body, parameters);
            // Only the verb changes after the POST builder returns; the body stream, parameters
            // and header stay as the POST path set them.
            request.Method = "PUT";
            return request;
        }

        public static IWebRequest CreatePutRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            Stream body,
            params Parameter[] parameters)
        {
            var request = factory.CreatePostRequestWithAuthorization
                             (url, authorizationHeaderValue, body, new ParameterCollection(parameters));
            request.Method = "PUT";
            return request;
        }

        #endregion

        #region PATCH Requests

        public static IWebRequest CreatePatchRequest(
            this IWebRequestFactory factory,
            string url,
            object body)
        {
            // PATCH requests without authorization also start as a POST with the body attached,
            // and the verb is switched afterwards.
            var request = factory.CreatePostRequest(url, body);
            request.Method = "PATCH";
            return request;
        }

        public static IWebRequest CreatePatchRequest(
            this IWebRequestFactory factory,
            string url,
            object body,
            ParameterCollection parameters)
        {
            // The ParameterCollection is passed straight through, with no wrapping.
            var request = factory.CreatePostRequest(url, body, parameters);
            request.Method = "PATCH";
            return request;
        }

        public static IWebRequest CreatePatchRequest(
            this IWebRequestFactory factory,
            string url,
            object body,
            params Parameter[] parameters)
        {
            var request = factory.CreatePostRequest(url, body, new ParameterCollection(parameters));
            request.Method = "PATCH";
            return request;
        }

        public static IWebRequest CreatePatchRequest(
            this IWebRequestFactory factory,
            string url,
            Stream body)
        {
            // A Stream body goes to the factory's Stream overload; the result differs from the
            // POST only in its Method.
            var request = factory.CreatePostRequest(url, body);
            request.Method = "PATCH";
            return request;
        }

        public static IWebRequest CreatePatchRequest(
            this IWebRequestFactory factory,
            string url,
            Stream body,
            ParameterCollection parameters)
        {
            var request = factory.CreatePostRequest(url, body, parameters);
            request.Method = "PATCH";
            return request;
        }

        public static IWebRequest CreatePatchRequest(
            this IWebRequestFactory factory,
            string url,
            Stream body,
            params Parameter[] parameters)
        {
            // Same pattern as the object version: a POST with the Stream body and the wrapped
            // parameters, then PATCH.
            var request = factory.CreatePostRequest(url, body, new ParameterCollection(parameters));
            request.Method = "PATCH";
            return request;
        }


        public static IWebRequest CreatePatchRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            object body)
        {
            // Reuses the authorized POST builder, so the Authorization header is already set when
            // the verb becomes PATCH.
            var request = factory.CreatePostRequestWithAuthorization(url, authorizationHeaderValue, body);
            request.Method = "PATCH";
            return request;
        }

        public static IWebRequest CreatePatchRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            object body,
            ParameterCollection parameters)
        {
            var request = factory.CreatePostRequestWithAuthorization
                             (url, authorizationHeaderValue, body, parameters);
            request.Method = "PATCH";
            return request;
        }

        public static IWebRequest CreatePatchRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            object body,
            params Parameter[] parameters)
        {
            // The Parameter array is passed as is and binds to the params overload of the
            // authorized POST builder, which wraps it into a ParameterCollection; the PUT variants
            // wrap it here instead, with the same outcome.
            var request = factory.CreatePostRequestWithAuthorization
                             (url, authorizationHeaderValue, body, parameters);
            request.Method = "PATCH";
            return request;
        }

        public static IWebRequest CreatePatchRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            Stream body)
        {
            // The Stream overload of the authorized POST builder attaches the body and the header
            // before PATCH replaces the verb.
            var request = factory.CreatePostRequestWithAuthorization(url, authorizationHeaderValue, body);
            request.Method = "PATCH";
            return request;
        }

        public static IWebRequest CreatePatchRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            Stream body,
            ParameterCollection parameters)
        {
            var request = factory.CreatePostRequestWithAuthorization
                             (url, authorizationHeaderValue, body, parameters);
            request.Method = "PATCH";
            return request;
        }

        public static IWebRequest CreatePatchRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            Stream body,
            params Parameter[] parameters)
        {
            // As with the object body, the raw array binds to the Stream params overload of the
            // POST builder, which wraps it before the factory call.
            var request = factory.CreatePostRequestWithAuthorization
                             (url, authorizationHeaderValue, body, parameters);
            request.Method = "PATCH";
            return request;
        }

        #endregion

        #region DELETE Requests

        public static IWebRequest CreateDeleteRequest(
            this IWebRequestFactory factory,
            string url,
            params Parameter[] parameters)
        {
            // Only the URL and the parameters reach the factory for DELETE.
            return factory.CreateDeleteRequest(url, new ParameterCollection(parameters));
        }

        public static IWebRequest CreateDeleteRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue)
        {
            // Create, then authorize, the same as the GET and POST variants.
            var request = factory.CreateDeleteRequest(url);
            request.SetAuthorizationHeader(authorizationHeaderValue);
            return request;
        }

        public static IWebRequest CreateDeleteRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            ParameterCollection parameters)
        {
            var request = factory.CreateDeleteRequest(url, parameters);
            request.SetAuthorizationHeader(authorizationHeaderValue);
            return request;
        }

        public static IWebRequest CreateDeleteRequestWithAuthorization(
            this IWebRequestFactory factory,
            string url,
            string authorizationHeaderValue,
            params Parameter[] parameters)
        {
            // Forwards to the ParameterCollection overload above after wrapping the array.
            return factory.CreateDeleteRequestWithAuthorization
                            (url, authorizationHeaderValue, new ParameterCollection(parameters));
        }

        #endregion

        #endregion

    }
}
