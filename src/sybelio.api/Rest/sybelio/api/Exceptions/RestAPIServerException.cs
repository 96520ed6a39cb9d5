using System;
using System.Net;

namespace sybelio.api.Exceptions {
    [Serializable]
    public class RestAPIServerException : Exception {
        /// <summary>
        /// Shared by both data-carrying constructors, so ErrorCode, Server and StatusCode are
        /// always set together.
        /// </summary>
        private void initialize( string server, int errorCode, HttpStatusCode statusCode ) {
            // Set the server error code we are wrapping.
            this.ErrorCode = errorCode;

            // Set the server this error occurred on.
            this.Server = server;
            StatusCode = statusCode;
        }
        /// <summary>
        /// Returns the server error code wrapped by the exception.
        /// </summary>
        public int ErrorCode { get; private set; }
        /// <summary>
        /// Returns the server the error occurred on.
        /// </summary>
        public string Server { get; private set; }
        /// <summary>
        /// Returns the servers http status code in response.
        /// </summary>
        public HttpStatusCode StatusCode { get; private set; }

        /// <summary>
        /// Leaves ErrorCode 0, Server null and StatusCode 0, which is not a named HttpStatusCode
        /// value.
        /// </summary>
        public RestAPIServerException()
            : base() {
        }

        public RestAPIServerException( string server, int errorCode, string message, HttpStatusCode statusCode )
            : base( message ) {
            initialize( server, errorCode, statusCode );
        }

        public RestAPIServerException( string server, int errorCode, string message, Exception inner, HttpStatusCode statusCode )
            : base( message, inner ) {
            initialize( server, errorCode, statusCode );
        }

        protected RestAPIServerException( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
            : base( info, context ) {
        }
    }
}
